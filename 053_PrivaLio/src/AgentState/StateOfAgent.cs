/*
 * Defines the root object serialized to the agent's XML state file, with a USB blocker section and
 * a power-saving section, a shared StateManager around one instance, and the file's path.
 */
#region

using System;
using System.IO;
using System.Xml.Serialization;

#endregion

namespace PrivaLio.AgentState
{
    public class StateOfAgent
    {
        /*это класс состояния агента, структура которого отражает
         * содержимое его файла состояния agentstate.xml
   */
        public USBBlockerState USBBlockerState = new USBBlockerState();

        /// <summary>
        /// Serialized under the element name PowerSavingState instead of the field name WPMState.
        /// </summary>
        [XmlElement("PowerSavingState")]
        public PowerSavingState WPMState = new PowerSavingState();
        
        public StateOfAgent()
        {
        }

        public static StateManager<StateOfAgent> CurrentState = new StateManager<StateOfAgent>(new StateOfAgent());

        public static readonly string statePathTemplate = @"{0}\EllaVan\Endpoint Protector\agentstate.xml";
        /// <summary>
        /// Computed once when the type initializes, by putting the parent of the system directory
        /// into the {0} placeholder of the template.
        /// </summary>
        public static string pathState = String.Format(statePathTemplate, Path.GetDirectoryName(Environment.SystemDirectory));
    }
}

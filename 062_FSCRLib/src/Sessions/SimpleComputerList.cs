/*
 * Implements IComputerList as a plain data holder: a list of IComputer entries and three strings,
 * each with direct get/set and no validation.
 */
using System.Collections.Generic;
using sessioninterfaces;

namespace FSCRLib.Sessions
{
    public class SimpleComputerList : IComputerList
    {
        /// <summary>
        /// Starts empty, so the list can be enumerated before any assignment.
        /// </summary>
        private List<IComputer> computerList = new List<IComputer>();

        public List<IComputer> ComputerList
        {
            get { return computerList; }
            // Swaps the reference outright and accepts null.
            set { computerList = value;} 
        }

        /// <summary>
        /// All three strings start empty rather than null.
        /// </summary>
        private string selectServer = string.Empty;

        public string SelectServer
        {
            get { return selectServer; }
            set { selectServer = value; }
        }

        private string pathManagedObject = string.Empty;

        public string PathManagedObject
        {
            get { return pathManagedObject; }
            set { pathManagedObject = value; }
        }

        private string selectDump = string.Empty;

        public string SelectDump
        {
            get { return selectDump; }
            set { selectDump = value; }
        }
    }
}

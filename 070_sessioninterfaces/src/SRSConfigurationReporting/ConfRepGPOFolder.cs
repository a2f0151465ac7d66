/*
 * Holds one GPO folder: a display name, an internal name, ten header strings Header0 to Header9
 * and a list of setting rows. The ten headers match in count the ten Value slots of
 * ConfRepGPOProperties.
 */
using System.Collections.Generic;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepGPOFolder : IConfRepGPOFolder
    {
        string csFolderName;
        string csFolderInternalName;
        string csHeader0;
        string csHeader1;
        string csHeader2;
        string csHeader3;
        string csHeader4;
        string csHeader5;
        string csHeader6;
        string csHeader7;
        string csHeader8;
        string csHeader9;
        /// <summary>
        /// There is no constructor, so this list and every string start null; callers must assign a
        /// list before adding rows.
        /// </summary>
        List<IConfRepGPOProperties> gpoListOfProperties;

        public string FolderName { get { return csFolderName; } set { csFolderName = value; } }
        public string FolderInternalName { get { return csFolderInternalName; } set { csFolderInternalName = value; } }
        public string Header0 { get { return csHeader0; } set { csHeader0 = value; } }
        public string Header1 { get { return csHeader1; } set { csHeader1 = value; } }
        public string Header2 { get { return csHeader2; } set { csHeader2 = value; } }
        public string Header3 { get { return csHeader3; } set { csHeader3 = value; } }
        public string Header4 { get { return csHeader4; } set { csHeader4 = value; } }
        public string Header5 { get { return csHeader5; } set { csHeader5 = value; } }
        public string Header6 { get { return csHeader6; } set { csHeader6 = value; } }
        public string Header7 { get { return csHeader7; } set { csHeader7 = value; } }
        public string Header8 { get { return csHeader8; } set { csHeader8 = value; } }
        public string Header9 { get { return csHeader9; } set { csHeader9 = value; } }
        /// <summary>
        /// The getter returns the stored list itself, so changes made through it show in this
        /// folder; the setter replaces the reference.
        /// </summary>
        public List<IConfRepGPOProperties> GPOProperties { get { return gpoListOfProperties; } set { gpoListOfProperties = value; } }

    }
}

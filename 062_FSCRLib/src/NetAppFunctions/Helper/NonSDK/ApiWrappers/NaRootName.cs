/*
 * Holds the root name returned for the current vfiler as a settable string.
 */
using System;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaRootName
    {
        private String name;

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    }
}

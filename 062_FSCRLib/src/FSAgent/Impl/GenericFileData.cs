/*
 * A serializable holder for one data path, set in the constructor and read-only afterwards.
 */
using System;




namespace FSCRLib.FSAgent.Impl
{
    [Serializable]
    internal class GenericFileData
    {
        string dataPath;

        public string DataPath
        {
            get { return dataPath; }
        }

        public GenericFileData(String dataPath)
            
        {
            this.dataPath = dataPath;
           
        }
    }
}

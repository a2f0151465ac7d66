namespace SCMLib.ConfigVersion
{
    /// <summary>
    /// Provides basic functions for loading and saving configurations
    /// </summary>
    public abstract class ConfigLoader<T>
    {
        private IDataSerializerProvider serializerProvider;
        /// <summary>
        /// Version number stamped on every file this loader writes.
        /// </summary>
        private readonly uint configVersion;

        protected ConfigLoader(uint cv, IDataSerializerProvider sp)
        {
            configVersion = cv;
            serializerProvider = sp;
        }

        /// <summary>
        /// Saves config to file, path - path to file 
        /// </summary>
        public void SaveToFile( T ti, string path)
        {
            ConfigHelper.SaveToFile( ti, this.serializerProvider, this.configVersion, path);
        } 

        /// <summary>
        /// Loads config from 'path' file, if config was saved using
        /// an older version of T then it will be automatically transformed into 
        /// current version and saved into same file 
        /// </summary>
        public T LoadFromFileAndUpdate(string path)
        {
            T data;

            bool isConverted;
            data = ConfigHelper.LoadFromFile<T>(path, out isConverted, serializerProvider);

            // save data if it has to be converted
            if(isConverted)
            {
                // A null result means nothing could be read, and writing it back would fail, so
                // nothing is saved.
                if (data != null)
                    SaveToFile(data, path);
            }

            return data;
        }
    }

}

/*
 * Reads whole-number settings from the User Rights section of an INI file.
 */
using LocalPolicyEditor;

namespace FSCRLib.AuditConfigurator.Celerra
{
    class GpoCacheFile
    {
        IniFile _file;

        public GpoCacheFile(string pathToFile)
        {
            _file = new IniFile(pathToFile);
        }

        public int ReadVdmPolicy(string setting)
        {
            // int.Parse throws when the text is not a whole number.
            return int.Parse(_file.ReadString("User Rights", setting));
        }

    }
}

/*
 * Adds a command's output text and numeric result to NaResult; ToString formats both using the
 * current culture.
 */
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi
{
    internal class NaCommandResult : FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi.NaResult
    {
        public string cliOutput;

        public int cliResultValue;

        public override string ToString()
        {
            return Funcs.CurrentCultureFormatter(
                v.mv(912343243),
                new object[2] { cliOutput, cliResultValue }
            );
        }
    }
}

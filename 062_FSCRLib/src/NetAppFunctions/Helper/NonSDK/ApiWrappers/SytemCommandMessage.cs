/*
 * Sends a program name with its arguments and reads back the command output and an integer result
 * value. The request lists the program and then each argument as elements that share one name,
 * kept in order.
 */
using System.Xml;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using System.Globalization;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    internal class SystemCommandMessage : NaMessage
    {
        public SystemCommandMessage(string program, params string[] args)
		{
			XmlElement elem;
			XmlElement el = Xml.CreateElement(v.mv(912344698));
			el.InnerText = program;
			XmlElement args_xml = Xml.CreateElement(v.mv(912344689));
			// The program goes first, so the order is program, args[0], args[1] and so on; an
			// empty args array sends the program alone.
			args_xml.AppendChild(el);
			foreach (string arg in args)
			{
				el = Xml.CreateElement(v.mv(912344698));
				el.InnerText = arg;
				args_xml.AppendChild(el);
			}
			elem = Xml.CreateElement(v.mv(912344646));
			elem.AppendChild(args_xml);
			Xml[v.mv(912344935)].AppendChild(elem);
        }
    }

    internal class SytemCommandResultMessage : ResultMessage
    {
        public NaCommandResult CommandResult
        {
            get
            {
                Result.CheckStatus();
                NaCommandResult cli_result = new NaCommandResult(this.Result);
                XmlNodeList output = Xml.GetElementsByTagName(v.mv(912344373));
                // Both parts of the reply are optional; a missing part leaves its field at the
                // value NaCommandResult gave it.
                if (output.Count > 0)
                    cli_result.cliOutput = output[0].InnerText;
                XmlNodeList cli_res = Xml.GetElementsByTagName(v.mv(912344356));
                if (cli_res.Count > 0)
                    cli_result.cliResultValue = int.Parse(cli_res[0].InnerText, CultureInfo.InvariantCulture);
                return cli_result;
            }
        }
    }
}

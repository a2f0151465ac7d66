using System.Text;

namespace ELMLib
{
	public interface IEmailSender
	{
		void Send(string @from, string recipient, string subject, string message, bool isBodyHtml, Encoding encoding);
	}
}

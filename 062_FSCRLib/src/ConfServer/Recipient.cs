/*
 * Holds one mailbox string and an enabled flag; the private backing fields carry the
 * TranslateMember names "Mailbox" and "Enabled".
 */
namespace FSCRLib.ConfServer
{
	public class Recipient
	{
		public string Mailbox
		{
			get
			{
				return this.mailbox;
			}
			set
			{
				this.mailbox = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		[TranslateMember("Mailbox")]
		private string mailbox;

		[TranslateMember("Enabled")]
		private bool enabled;
	}
}

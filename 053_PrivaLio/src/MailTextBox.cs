/*
 * A TextBox that validates its text as a list of email addresses joined by a delimiter. When
 * validation runs, EmailIsValid splits and checks each entry, fills the ValidMails and
 * InvalidMails lists, and the Validating handler shows an ErrorProvider message and cancels focus
 * change when there are invalid entries or, if CheckForEmpty is set, no text. Editing the text,
 * disabling the control or calling Focus clears the shown error.
 */
namespace PrivaLio
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;
	using System.Drawing;
	
	public class MailTextBox : TextBox
	{
		public delegate void InvalidMailEventHandler(object sender, InvalidMailEventArgs e);

		private event InvalidMailEventHandler invalidMailEvent;
		private ErrorProvider errorProvider;

		/// <summary>
		/// Splits the text into entries; empty pieces between repeated delimiters are dropped.
		/// </summary>
		private string _delimiter = ";";

		public MailTextBox()
		{
			InitializeComponent();
		}

		public MailTextBox(string delimiter) :
			this()
		{
			_delimiter = delimiter;
		}

		public MailTextBox(bool checkForEmpty) :
			this()
		{
			_checkForEmpty = checkForEmpty;
		}

		public MailTextBox(string delimiter, bool checkForEmpty) :
			this(delimiter)
		{
			_checkForEmpty = checkForEmpty;
		}

		private void InitializeComponent()
		{
			this.errorProvider = new ErrorProvider();

			this.SuspendLayout();
			
			// errorProvider
			this.errorProvider.BlinkRate = 500;
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
			this.errorProvider.SetIconPadding(this, -20);

			this.EnabledChanged += new System.EventHandler(delegate
			{
				if (!Enabled)
					this.errorProvider.SetError(this, string.Empty);
			});

			this.TextChanged += new System.EventHandler(this.MailTextBox_TextChanged);
			this.Validating += new System.ComponentModel.CancelEventHandler(this.MailTextBox_Validating);

			// MailTextBox
			this.Text = "";
			this.Name = "mailTextBox";
			this.MaximumSize = new System.Drawing.Size(1000, 20);
			this.MinimumSize = new System.Drawing.Size(20, 20);
			this.Size = new System.Drawing.Size(200, 20);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void MailTextBox_Validating(object sender, CancelEventArgs e)
		{
			if (!Enabled)
				return;

			bool validMail = EmailIsValid();

			// Empty text yields no entries and passes EmailIsValid, so emptiness is checked on its
			// own here.
			if (IsEmpty() && _checkForEmpty)
			{
				this.errorProvider.SetError(this, "Incorrect Email address format");
				e.Cancel = true;
			}
			if (!validMail)
			{
				this.errorProvider.SetError(this, "Invalid email addresses");
				e.Cancel = true;

				// Subscribers get the list kept in _invalidMails, which the next validation clears
				// and refills.
				if (invalidMailEvent != null)
					invalidMailEvent(this, new InvalidMailEventArgs(_invalidMails));
			}
		}

		private void MailTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this.errorProvider.SetError(this, string.Empty);
		}

		public event InvalidMailEventHandler InvalidMailEvent
		{
			add { invalidMailEvent += value; }
			remove { invalidMailEvent -= value; }
		}

		private bool IsEmpty()
		{
			return string.IsNullOrEmpty(Text.Trim());
		}

		private bool EmailIsValid()
		{
			// Both lists are rebuilt on every call, so they only reflect the most recent
			// validation.
			_invalidMails.Clear();
			_validMails.Clear();
			string[] mails = this.Text.Split(new string[] { _delimiter }, StringSplitOptions.RemoveEmptyEntries);
			
			// Accepts letters, digits, underscore, hyphen and dot before @, then either a
			// bracketed three-number prefix or dot-ended domain labels, ending in letters or one
			// to three digits.
			Regex mailExp = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
										  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
										  @".)+))([a-zA-Z]+|[0-9]{1,3})(\]?)$");
			foreach (string mail2Testing in mails)
			{
				string mail = mail2Testing.Trim();
				// Matching runs on the lowercased entry, but the trimmed entry keeps its original
				// case in the stored lists.
				if (!mailExp.IsMatch(mail.ToLower()))
					_invalidMails.Add(mail);
				else
					_validMails.Add(mail);

			}
			return (_invalidMails.Count == 0);
		}

		public List<string> InvalidMails
		{
			get { return _invalidMails; }
		}

		public List<string> ValidMails
		{
			get { return _validMails; }
		}

		public new bool Focus()
		{
			errorProvider.SetError(this, string.Empty);
			return base.Focus();
		}

		private List<string> _invalidMails = new List<string>();
		private List<string> _validMails = new List<string>();
		private bool _checkForEmpty = true;
		
		public bool CheckForEmpty
		{
			get { return _checkForEmpty; }
			set { _checkForEmpty = value; }
		}
	}
}

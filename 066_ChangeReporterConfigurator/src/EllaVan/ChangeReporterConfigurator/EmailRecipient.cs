/*
 * Describes one email recipient with an Id, an address and an Enabled flag. The constructor
 * assigns a fresh random Guid, and Enabled starts out false.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class EmailRecipient
    {
        private Guid _id;
        private string _email;
        private bool _enabled;

        public EmailRecipient()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}

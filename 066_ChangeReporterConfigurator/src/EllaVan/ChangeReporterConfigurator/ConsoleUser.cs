/*
 * Holds one console user's identifier, display name, Sid and AboutInfo as plain settable
 * properties. Every instance gets its Id at construction, either a fresh random Guid or one the
 * caller supplies.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ConsoleUser
    {
        private Guid _id;
        private string _displayName;
        private string _sid;
        private AboutInfo _aboutInfo;

        /// <summary>
        /// Used for a new user, because Guid.NewGuid gives an Id that will not clash with stored
        /// ones in practice.
        /// </summary>
        public ConsoleUser()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Used when the Id is already known, so it stays the same.
        /// </summary>
        public ConsoleUser(Guid id)
        {
            Id = id;
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Sid
        {
            get { return _sid; }
            set { _sid = value; }
        }

        public AboutInfo AboutInfo
        {
            get { return _aboutInfo; }
            set { _aboutInfo = value; }
        }
    }
}

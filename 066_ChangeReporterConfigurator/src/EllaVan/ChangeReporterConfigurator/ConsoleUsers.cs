/*
 * Bundles a list of ConsoleUser objects with an IACNode that callers can attach as DataNode. The
 * list is fixed at construction and must not be null.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ConsoleUsers
    {
        private IACNode _dataNode;

        public ConsoleUsers(IList<ConsoleUser> users)
        {
            // A null list throws ArgumentException rather than ArgumentNullException, while an
            // empty list is accepted.
            if(null == users)
                throw new ArgumentException();

            // Stores the caller's list reference, so later additions or removals through that list
            // show up in Users.
            Users = users;
        }

        public IACNode DataNode
        {
            get { return _dataNode; }
            set { _dataNode = value; }
        }

        public IList<ConsoleUser> Users
        {
            get;
            private set;
        }
    }
}

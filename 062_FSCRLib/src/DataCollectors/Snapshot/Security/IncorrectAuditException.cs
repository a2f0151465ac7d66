/*
 * Exception describing audit entries that an object's SACL lacks. It holds the object path,
 * whether the object is a folder, the actual audit section in SDDL, and the missing ACEs. Message
 * renders the missing ACEs as localized text through SDVisualizer and places that text and the
 * path into a resource template. ToString puts the actual SDDL before the base text.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using EllaVan.Parsers;
using FSCRLib.EventAnalysis.Locales;
using FSCRLib.Properties;

namespace FSCRLib.DataCollectors.Snapshot.Security
{
    internal class IncorrectAuditException : Exception
    {
        private string path;
        private bool isFolder;
        private string actualSdString;
        private List<GenericAce> missingAces = new List<GenericAce>();

        /// <summary>
        /// The ACE references are added to a private list, so later changes to the aceList
        /// collection don't alter it; a null aceList makes AddRange throw.
        /// </summary>
        public IncorrectAuditException(string path, bool isFolder, string actualSddl, ICollection<GenericAce> aceList)
        {
            this.path = path;
            this.isFolder = isFolder;
            this.missingAces.AddRange(aceList);
            this.actualSdString = actualSddl;
        }

        public string ObjectPath
        {
            get
            {
                return this.path;
            }
        }

        public bool IsContainer
        {
            get { return this.isFolder;
            }
        }

        public string ActualSdString
        {
            get
            {
                return this.actualSdString; 
            }
        }

        /// <summary>
        /// Hands out fresh copies of every stored ACE on each call, so callers can't change the
        /// ACEs that MissingAudit and Message render.
        /// </summary>
        public ICollection<GenericAce> MissingAces
        {
            get {
                List<GenericAce> missingAces = new List<GenericAce>(); 
                foreach (GenericAce ace in this.missingAces)
                {
                    GenericAce copy = ace.Copy();
                    missingAces.Add(copy);
                }
                return missingAces; 
            }
        }

        public string MissingAudit
        {
            get
            {
                // Builds a throwaway descriptor whose SACL, revision 2, holds only the missing
                // ACEs. Each ACE is inserted at the current end, so their order is kept.
                RawSecurityDescriptor securityDescriptor = new RawSecurityDescriptor(String.Empty);

                RawAcl rawAcl = new RawAcl(2, this.missingAces.Count);
                securityDescriptor.SystemAcl = rawAcl;
                foreach (GenericAce ace in this.missingAces)
                {
                    securityDescriptor.SystemAcl.InsertAce(rawAcl.Count, ace);
                }
                var parser =  new SDVisualizer(securityDescriptor);
                // Only the audit section is rendered, localized for a folder or a file depending
                // on isFolder.
                return parser.ToString(new SDLocalized(this.isFolder), AccessControlSections.Audit);
            }
        }

        public override string Message
        {
            get
            {
                // The resource template takes the rendered missing audit as {0} and the object
                // path as {1}.
                String message = Resources.MissingAuditMessage;
                return string.Format(message, this.MissingAudit, this.path);
            }
        }

        public override string ToString()
        {
            return "Actual audit: " + Environment.NewLine + this.actualSdString + 
                Environment.NewLine + base.ToString();
        }
    }
}

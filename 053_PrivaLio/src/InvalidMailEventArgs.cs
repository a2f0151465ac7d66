/*
 * Hands event handlers the invalid mail addresses; InvalidMails returns the very list given to the
 * constructor, so later changes show on both sides.
 */
using System.Collections.Generic;

namespace PrivaLio
{
    public class InvalidMailEventArgs
    {
        private List<string> m_invalidAaddresses;
        public InvalidMailEventArgs(List<string> invalidMails)
        {
            m_invalidAaddresses = invalidMails;
        }

        public List<string> InvalidMails
        {
            get
            {
                return m_invalidAaddresses;
            }
        }
    }
}

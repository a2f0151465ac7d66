/*
 * Serializable subject and body pair for a custom alert. Both fields start with the static
 * defaults, which are empty strings, and the setters accept any value, including null.
 */
using System;

namespace ELMLib
{
    [Serializable]
    public class CustomAlertTemplate
    {
        /// <summary>
        /// The static readonly defaults are initialized before any instance field initializer runs,
        /// so these fields always start from them.
        /// </summary>
        string _body = DefaultBody;
        string _subject = DefaultSubject;

        public static readonly String DefaultSubject = "";

        public static readonly String DefaultBody = "";

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
            }
        }

        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                _body = value;
            }
        }
    }
}

/*
 * Exception raised when a response contains errors; it carries the result, and its message is the
 * full response XML.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;

    [Serializable]
    public class IsiResultException : Exception
    {
        private IsiResult m_r;

        public IsiResultException(IsiResult result)
        {
            if (result == null)
                throw new ArgumentNullException(v.mv(0x36615E65));
            m_r = result;
        }

        public IsiResult Result
        {
            get
            {
                var t = this;

                return t.m_r;
            }
        }

        /// <summary>
        /// Returns the stored response XML instead of a generated text, which is null if that XML
        /// was never set.
        /// </summary>
        public override string Message
        {
            get
            {
                var u =
                    this;

                return u.m_r.Xml;
            }
        }
    }
}

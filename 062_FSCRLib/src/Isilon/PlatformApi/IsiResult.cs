/*
 * Collects the error entries of a response, plus its full XML text. The status is Failed as soon
 * as any error is present, and CheckStatus turns that into an IsiResultException.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Collections.ObjectModel;

    public class IsiResult
    {
        private Collection<IsiError> m_l = new Collection<IsiError>();

        private string m_x;

        public IsiResult()
        {
        }

        public IsiResult(IsiResult res)
        {
            if (res == null)
                throw new ArgumentNullException(v.mv(0x36615E70));

            // The copy shares the same error collection, so errors added to either result show up
            // in both.
            m_l = res.m_l;
            m_x = res.m_x;
        }

        public IsiResultStatus Status
        {
            get
            {
                var r = this;

                // Any error at all, even one with null code and message, marks the result as
                // failed.
                if (r.m_l.Count > 0)
                    return IsiResultStatus.Failed;

                return IsiResultStatus.Passed;
            }
        }

        public Collection<IsiError> Errors
        {
            get
            {
                var t = this;

                return t.m_l;
            }
        }

        public string Xml
        {
            get
            {
                var v = this;

                return v.m_x;
            }
            set
            {
                m_x = value;
            }
        }

        /// <summary>
        /// Throws only when at least one error was collected; with an empty list it returns
        /// normally.
        /// </summary>
        public void CheckStatus()
        {
            var u =
                this;

            if (u.m_l.Count > 0)
            {
                var tui = this;

                throw new IsiResultException(tui);
            }
        }
    }
}

using System;
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi
{
    public class NaResult
    {
        private NetAppResultStatus status;

        private int errno;

        private string reason;

        private string xml;

        /// <summary>
        /// This copy constructor is the only constructor shown, so a derived class must either call
        /// it or have a parameterless constructor of its own.
        /// </summary>
        public NaResult(NaResult res)
        {
            if (res == null) throw new ArgumentNullException(v.mv(912347047));
            status = res.status;
            errno = res.errno;
            reason = res.reason;
            xml = res.xml;
        }

        /// <summary>
        /// Gets or sets the result status.
        /// </summary>
        public NetAppResultStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Gets or sets the errno.
        /// </summary>
        public int Errno
        {
            get { return this.errno; }
            set { this.errno = value; }
        }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        public string Reason
        {
            get { return this.reason; }
            set { this.reason = value; }
        }
        /// <summary>
        /// XML for this result.
        /// </summary>
        public string Xml
        {
            get { return this.xml; }
            set { this.xml = value; }
        }

        /// <summary>
        /// Checks the status.
        /// </summary>
        /// <exception cref="NaResultException">
        /// A NetApp exception will be thrown if the NaResult.Status is not NetAppResultStatus.Passed.</exception>
        public void CheckStatus()
        {
            // Any status other than Passed throws, including the default value and an unrecognised
            // one.
            if (this.status != NetAppResultStatus.Passed)
                throw new NaResultException(this);
        }

    }
}

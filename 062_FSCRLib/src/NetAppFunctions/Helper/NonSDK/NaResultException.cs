using System;
using System.Globalization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
	/// <summary>
    /// An exception thrown as a result of a NetApp API error.
	/// </summary>
	/// 
	[Serializable()]
	public class NaResultException : Exception, ISerializable
	{
		#region Private Fields

		private readonly int naErrno;

		private readonly string naReason;

		#endregion //Private Fields

		#region Public NaResultException Constructor

		/// <summary>
		/// Instantiates a new NetApp result exception with the specified error information.
		/// </summary>
        /// 
        /// <param name="result">The result to use to initialize this exception.</param>
		///
		public NaResultException(XmlApi.NaResult result)
		{
			// Errno and Reason are copied when the exception is built, so later changes to the
			// result do not affect it.
			if (result == null) throw new ArgumentNullException(yk.mv(912347058));
			naErrno = result.Errno;
			naReason = result.Reason;
		}

        #endregion //Public NaResultException Constructor

        #region Public Properties

        /// <summary>
        /// Gets the NetApp XML API status code.
        /// </summary>
        /// 
        public int Errno
        {
            get { return naErrno; }
        }

        /// <summary>
        /// Gets the NetApp XML API status reason.
        /// </summary>
        /// 
        public string Reason
        {
            get { return naReason; }
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// 
		public override string Message
		{
            // The Message text is built anew on each read from the reason and errno, and the base
            // message is ignored.
            get { return string.Format(CultureInfo.CurrentCulture, yk.mv(912386185), naReason, naErrno); ; }
		}

        #endregion Public Properties

        #region Public Methods

        #region Serialization

        /// <summary>
		/// Assigns a System.Runtime.Serialization.SerializationInfo with the data needed to serialize
		/// the target object. 
		/// </summary>
		/// <param name="info">A System.Runtime.Serialization.SerializationInfo.</param>
		/// <param name="context">A System.Runtime.Serialization.StreamingContext.</param>
		///
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data must be written first; the errno and reason are then added under their
			// own keys.
			base.GetObjectData(info, context);
            // There is no deserialization constructor here, so these values are written out but
            // nothing is shown reading them back.
            info.AddValue(yk.mv(912344805), naErrno);
            info.AddValue(yk.mv(912344809), naReason);
		}

        #endregion //Serialization

        #endregion //Public Methods
    }
}

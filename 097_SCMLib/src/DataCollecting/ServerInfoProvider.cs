using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using Ellavan.WSA;
using SCMLib.DataCollecting;
using SCMLib.Omits;

namespace SCMLib.DataCollecting
{
    public abstract class ServerInfoProvider : IDisposable
    {
        #region Fields

        protected string _serverName;
        protected ErrorHandler _errorHandler;
        protected OmitCollectList _ocl;
        protected Ellavan.WSA.Common.ICancellationToken _cancel;

        #endregion

        #region Interface

        public abstract string[] WMIClassList { get; }

        public abstract void Init();

        public abstract IEnumerable<RecordBuilder> GetData();

        #endregion

        #region Constructor

        public ServerInfoProvider(string serverName, ErrorHandler errorHandler, OmitCollectList ocl, Ellavan.WSA.Common.ICancellationToken cancellationToken)
        {
            _serverName = serverName;
            _errorHandler = errorHandler;
            _ocl = ocl;
            _cancel = cancellationToken;
        }

        #endregion

        #region Common in-lib

        public virtual string NameSpace { get { return @"root\cimv2"; } }

        /// <summary>
        /// Win32 exceptions give their native code. Any other exception gets a hash of its message,
        /// so the value is only stable within one process and is not a real error code.
        /// </summary>
        public static int GetVaildErrorCodeFromException(Exception ex) { return (ex is System.ComponentModel.Win32Exception) ? (ex as System.ComponentModel.Win32Exception).NativeErrorCode : ex.Message.GetHashCode(); }

        public virtual void SetupAuditConfiguration()
        {
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {}

        #endregion

        #region Private

        /// <summary>
        /// A null omit list or an empty object name never matches.
        /// </summary>
        protected bool IsObjMatchToOmit(string str)
        {
            if (_ocl != null && !String.IsNullOrEmpty(str))
                return _ocl.IsMatch(_serverName, str);
            return false;
        }

        protected bool IsObjMatchToOmit(RecordBuilder obj)
        {
            if (_ocl == null)
                return false;

            // Property names are compared case-insensitively; properties with null values are left
            // out of the match.
            Dictionary<string, string> propsToChech = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string prop in obj.Keys)
            {
                string propValue;
                object objValue = obj[prop];
                if (objValue == null)
                    continue;
                propValue = objValue.ToString();
                // Add throws if two keys differ only in case.
                propsToChech.Add(prop, propValue);
            }
            return _ocl.IsMatch(_serverName, obj.ClassName, propsToChech);
        }



        #endregion
    }
}

/*
 * Holds a name, its SID and a ConfRepSecurityNameType as a plain mutable record behind
 * IConfRepSecurityName, with no validation or logic.
 */
using System;
using System.Data.SqlClient;
using SCMLib.StateInTime.StateInTimeUpload;
using System.Net.Mail;
using System.Security.Cryptography;

namespace SCMLib.StaticReports.DataBase
{
    public class ConfRepSecurtyName : IConfRepSecurityName
    {
        /// <summary>
        /// Both strings stay null until set, and the setters accept any value, including null or
        /// empty.
        /// </summary>
        string _name;
        string _SID;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string SID
        {
            get { return _SID; }
            set { _SID = value; }
        }
        /// <summary>
        /// Holds the enum's default value until Type is set, since no constructor assigns it.
        /// </summary>
        ConfRepSecurityNameType _Type;

        public ConfRepSecurityNameType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

    }

}

using SCMLib.StateInTime.StateInTimeUpload;
using System;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Security.Cryptography;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepSecurityName
    {
        string Name { get; set; }
        string SID { get; set; }
        ConfRepSecurityNameType Type { get; set; }
    }
}

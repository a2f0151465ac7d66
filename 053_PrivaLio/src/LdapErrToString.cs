/*
 * Turns a numeric LDAP result code into an English message. GetError builds the code table afresh
 * on each call, scans every entry for the code and falls back to "Unknown Error!" when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace PrivaLio
{
    public static class LdapErrToString
    {
        /// <summary>
        /// Example: 49 gives "Invalid login or password", while 14 has no entry and gives "Unknown
        /// Error!". The scan checks all entries without stopping, which yields the same text as a
        /// direct lookup because the keys are unique.
        /// </summary>
        public static string GetError(long errlong)
        {
             string err = string.Empty;
             var dict = GetDictionary();
             // The Count test is always true for this fixed table and only guards the scan.
             if (dict.Count != 0)
             {
                 foreach (var item in dict)
                 {
                     if (item.Key == errlong)
                         err = item.Value;
                 }
             }
             // Also catches an entry with empty text, though the table has none.
             if (String.IsNullOrEmpty(err))
                 err = "Unknown Error!"; 
             return err;
        }

        /// <summary>
        /// Returns a new dictionary on each call, so no caller can alter the table another one
        /// sees. Codes absent here, such as 14, 15 or 22 to 31, report as unknown, and a duplicate
        /// key in the initializer would make Add throw.
        /// </summary>
        private static Dictionary<long, string> GetDictionary()
        {
             // Several codes share a text: 4, 13 and 34 all read "Bad Object Name", and 7 and 48
             // both read "Inappropriate Authentication", so the message alone does not identify
             // the code.
             return new Dictionary<long, string>() {

            { 0, "Success" }, 
            { 1, "Operations Error" }, 
            { 2, "Protocol Error" },
            { 3, "Function refused" }, 
            { 4, "Bad Object Name"},   
            { 5, "Bad search filter" }, 
            { 6, "Invalid Password" }, 
            { 7, "Inappropriate Authentication" }, 
            { 8, "Unknown authentication method" }, 
            { 9, "Invalid syntax" },
            { 10, "Referral" }, 
            { 11, "Administrative Limit Exceeded" },     
            { 12, "Bad control" },
            { 13, "Bad Object Name" }, 
            { 16, "No such attribute" }, 
            { 17, "Undefined Type" }, 
            { 18, "Inappropriate Match" }, 
            { 19, "Constraint attribute type or value is invalid" }, 
            { 20, "Attribute or value exists" }, 
            { 21, "Invalid attribute syntax" },
            { 32, "No such object" }, 
            { 33, "Unexpected alias does not point to an object" },  
            { 34, "Bad Object Name" }, 
            { 35, "No such object in specified realm"},  
            { 36, "Alias problem" },	
            { 48, "Inappropriate Authentication" }, 
            { 49, "Invalid login or password" }, 
            { 50, "Insufficient User Rights" }, 
            { 51, "Server busy" }, 
            { 52, "Unavailable" }, 
            { 53, "Unwilling To Perform" }, 
            { 54, "Referral problem" }, 
            { 60, "Cannot establish a secure SSL or TLS connection" }, 
            { 61, "Bind Request to server is being denied" }, 
            { 64, "Naming Violation"}, 
            { 65, "Object class violation" }, 
            { 66, "Object is not leaf object" }, 
            { 67, "Invalid naming attribute" }, 
            { 68, "Already Object Exists" }, 
            { 69, "Object modification is not allowed" }, 
            { 70, "Modification (of point of view name) not allowed" }, 
            { 71, "Attribute change is not allowed" }, 
            { 76, "Connection Prohibited by Policy" }, 
            { 80, "An Internal LDAP Error" }, 
            { 81, "Server is disconnected" }, 
            { 82, "Local error" }, 
            { 83, "Encoding error" }, 
            { 84, "Decoding error" }, 
            { 85, "The timeout has expired" }, 
            { 86, "Authentication method is unknown" }, 
            { 87, "An unknown filter type was used"}, 
            { 88, "An invalid search criteria is specified or an unsupported criteria is requested" }, 
            { 89, "Parameters are in invalid state or specified parameters are invalid" },  
            { 90, "Error occurs during connection or while sending data to the server" }, 
            { 91, "Client has not connected to server yet" }, 
            { 92, "The client has already connected to the server" }, 
            { 93, "An LdapExtendedOperation is used call when SSL is already on" }, 
            { 94, "SSL is already turned off or the client is disconnected" }, 
            { 95, "Client authentication is already established" }, 
            { 96, "Client authentication is not established" }, 
            { 97, "Result Code has an unknown value" }	
            };
        }
    }
}

/*
 * Gathers exceptions reported through OnError and later turns them into user-facing Error entries
 * for one node. GetValidationErrors runs root-node validation and, if it throws, reports at most
 * one error. It prefers an earlier reported exception of the same exact type over the thrown one.
 * GetDomainLookupErrors scans every recorded exception and maps the primary-domain ones and the
 * account-domain ones to separate messages. OnError must run before these methods for its
 * exceptions to be seen.
 */
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using System;
using System.Collections.Generic;
using FSCRLib.Properties;

namespace FSCRLib.Impl
{
    class DiscoveryErrorsListener : IExceptionListener
    {
        string account;
        /// <summary>
        /// Grows in arrival order and is never cleared, so every later lookup sees all earlier
        /// reports.
        /// </summary>
        List<Exception> exceptions = new List<Exception>();

        public DiscoveryErrorsListener(string account)
        {
            this.account = account;
        }

        public ICollection<Error> GetValidationErrors(BaseNode node)
        {
            List<Error> lk = new List<Error>();

            Exception error = null;

            try
            {
                ShareNodeExplorer.ValidateRootNode(node);
            }
            catch (Exception ex)
            {
                // Example: if OnError earlier recorded an IOException saying "access denied" and
                // validation now throws an IOException, the message uses the recorded one's text.
                error = GetValidationException(exceptions, ex);

                string formatText = Resources.STR_ERR_UNABLE_CONN_SERVER;
                
                lk.Add(new Error(SeverityLevel.Error, System.Environment.MachineName, 
                    Funcs.Formatter(formatText, node.ServerData.ServerName, error.Message)));

                Tracer.TraceFormatInfo(formatText, node.ServerData.ServerName, error.Message);
            }

            return lk;
        }
        

        public ICollection<Error> GetDomainLookupErrors(BaseNode node)
        {
            Exception lookupError = null;

            List<Error> lk = new List<Error>();

            foreach (Exception ex in exceptions)
            {
                lookupError = ex;

                // An exception of either primary-domain type adds the trusted-domains enumeration
                // error; one Error is added per matching exception, so duplicates produce repeated
                // entries.
                if (lookupError is PrimaryDomainSidException || lookupError is PrimaryDomainException)
                {
                    Tracer.TraceFormatInfo
                        ("Primary domain information error while querying node '{0}'. Exception: {1}", node.ServerData.ServerName, lookupError);

                    string formatText = Resources.TrustedDomainsEnumError;

                    lk.Add(new Error(SeverityLevel.Error, System.Environment.MachineName, 
                        Funcs.Formatter(formatText, node.ServerData.ServerName, lookupError.Message)));
                }

                // A separate check rather than else-if, so an exception matching both tests would
                // add both errors.
                if (lookupError is AccountDomainSidException)
                {
                    Tracer.TraceFormatInfo
                        ("Account domain information error while querying node '{0}'. Exception: {1}", node.ServerData.ServerName, lookupError);

                    string formatText = Resources.LocalUsersAndGroupsEnumError;

                    lk.Add(new Error(SeverityLevel.Error, System.Environment.MachineName,
                        Funcs.Formatter(formatText, node.ServerData.ServerName, lookupError.Message)));
                }
            }

            return lk;
        }

        // fetch the first exception in the list whose type is of the given exception type

        private static Exception GetValidationException(ICollection<Exception> exceptions, Exception exception)
        {
            List<Exception> exList = new List<Exception>(exceptions);
            
            // Compares exact runtime types with GetType, so a subclass does not match its base
            // type; Find returns the earliest match.
            Exception ex = exList.Find(delegate(Exception item) { return (exception.GetType() == item.GetType()); });

            // With no recorded exception of that type, the exception that was just thrown is
            // reported.
            if (ex == null)
                ex = exception;

            return ex;
        }


        public void OnError(Exception value)
        {
            Tracer.TraceFormatInfo
                ("DiscoveryErrorsListener for '{0}' received exception {1}", account, value);
            exceptions.Add(value);
        }
    }
}

/*
 * Sends each log call to every registered ILogAppender, and formatted overloads build the text
 * once before the loop. The appender list is replaced, never changed in place: AddAppender and
 * RemoveAppender copy it under a lock and publish the copy through a volatile field. A logging
 * call already looping over the old list finishes on that snapshot while an add or remove goes
 * ahead. The exception overloads send the short message at their own level, then the full
 * exception text as Debug.
 */
using System;
using System.Collections.Generic;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Infrastructure.API.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Only writers lock on this; readers take no lock.
        /// </summary>
        static readonly object SyncObject = new object();

        /// <summary>
        /// Volatile so that readers see the newly published list after an add or remove.
        /// </summary>
        static volatile List<ILogAppender> loggerAppenders;

        static Logger()
        {
            loggerAppenders = new List<ILogAppender>();
        }

        /// <summary>
        /// Uses String.Format rules, so a placeholder such as {1} with a single argument throws
        /// FormatException before any appender is called.
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
            var message = ConstructMessage(format, args);
            loggerAppenders.ForEach(x => x.Debug(message));
        }

        /// <summary>
        /// Passes the text unformatted, so braces in it cause no error.
        /// </summary>
        public static void Debug(string message)
        {
            loggerAppenders.ForEach(x => x.Debug(message));
        }

        public static void Info(string format, params object[] args)
        {
            var message = ConstructMessage(format, args);
            loggerAppenders.ForEach(x => x.Info(message));
        }

        public static void Info(string message)
        {
            loggerAppenders.ForEach(x => x.Info(message));
        }

        public static void Error(string format, params object[] args)
        {
            var message = ConstructMessage(format, args);
            loggerAppenders.ForEach(x => x.Error(message));
        }

        public static void Error(string message)
        {
            loggerAppenders.ForEach(x => x.Error(message));
        }

        /// <summary>
        /// Each appender gets the MakeErrorMessage text as Error, then the full ToString text with
        /// the stack trace as Debug, in that order.
        /// </summary>
        public static void Error(Exception error)
        {
            var message = error.MakeErrorMessage(" -->> ");
            string details = error.ToString();

            loggerAppenders.ForEach(
                x =>
                    {
                        x.Error(message);
                        x.Debug(details);
                    });
        }

        public static void Fatal(string format, params object[] args)
        {
            string message = ConstructMessage(format, args);
            loggerAppenders.ForEach(x => x.Fatal(message));
        }

        public static void Fatal(string message)
        {
            loggerAppenders.ForEach(x => x.Fatal(message));
        }

        public static void Fatal(Exception error)
        {
            string message = error.MakeErrorMessage(" -->> ");
            string details = error.ToString();

            loggerAppenders.ForEach(
                x =>
                    {
                        x.Fatal(message); 
                        x.Debug(details);
                    });
        }

        public static void Warning(string format, params object[] args)
        {
            string message = ConstructMessage(format, args);
            loggerAppenders.ForEach(x => x.Warning(message));
        }

        public static void Warning(string message)
        {
            loggerAppenders.ForEach(x => x.Warning(message));
        }

        /// <summary>
        /// List.Add allows duplicates, so an appender added twice receives every message twice.
        /// </summary>
        public static void AddAppender(ILogAppender loggerAppender)
        {
            lock (SyncObject)
            {
                // new list instance is needed for iteration safety
                var list = new List<ILogAppender>(loggerAppenders);
                list.Add(loggerAppender);
                loggerAppenders = list;
            }
        }

        /// <summary>
        /// List.Remove drops only the first match and does nothing if the appender is not there.
        /// </summary>
        public static void RemoveAppender(ILogAppender loggerAppender)
        {
            lock (SyncObject)
            {
                var list = new List<ILogAppender>(loggerAppenders);
                list.Remove(loggerAppender);
                loggerAppenders = list;
            }
        }

        static string ConstructMessage(string format, object[] args)
        {
            return String.Format(format, args);
        }
    }
}

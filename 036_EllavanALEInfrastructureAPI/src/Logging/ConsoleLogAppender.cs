/*
 * Writes log messages to standard output, each with an ALE_ prefix naming its level.
 */
using System;

namespace Ellavan.ALE.Infrastructure.API.Logging
{
    public class ConsoleLogAppender : ILogAppender
    {
        /// <summary>
        /// Left empty, so Debug output never reaches the console, including the exception details
        /// that Logger.Error and Logger.Fatal send as Debug.
        /// </summary>
        public void Debug(string message)
        {
        }

        public void Error(string message)
        {
            Console.WriteLine("ALE_ERROR: " + message);
        }

        public void Fatal(string message)
        {
            Console.WriteLine("ALE_FATAL: " + message);
        }

        public void Info(string message)
        {
            Console.WriteLine("ALE_INFO: " + message);
        }

        public void Warning(string message)
        {
            Console.WriteLine("ALE_WARNING: " + message);
        }
    }
}

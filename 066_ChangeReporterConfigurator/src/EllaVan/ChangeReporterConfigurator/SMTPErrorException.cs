/*
 * Exception carrying an SMTP error message plus a separate description, which only the constructor
 * sets and callers can only read.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class SMTPErrorException : System.Exception 
    { 
        public SMTPErrorException(string message, string description) : base(message)
        {
            this.Description = description;
        }

        public string Description { get; private set; } = string.Empty;
    }
}

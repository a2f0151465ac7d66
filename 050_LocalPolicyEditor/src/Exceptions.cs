namespace LocalPolicyEditor
{
    using System;

    /// <summary>
    /// A process started on a server did not start or ended with a nonzero code.
    /// </summary>
    public class Win32_ProcessStartupException : Exception
    {
        public Win32_ProcessStartupException(int returnValue, Exception innerException)
            : base(string.Format("Process returned {0}", returnValue), innerException)
        {
            ReturnValue = returnValue;
        }

        public int ReturnValue { get; private set; }
    }

    public class IniFileNotFoundException : Exception
    {
        public IniFileNotFoundException(string fileName)
            : base(fileName)
        {
        }
    }

    /// <summary>
    /// A section or key asked for is not in the INI file.
    /// </summary>
    public class MissingIniEntryException : Exception
    {
        public MissingIniEntryException(string name)
            : base(name)
        {
        }
    }

    public class MissingIniSectionException : MissingIniEntryException
    {
        public MissingIniSectionException(string sectionName)
            : base(sectionName)
        {
        }
    }

    public class MissingIniKeyException : MissingIniEntryException
    {
        public MissingIniKeyException(string key)
            : base(key)
        {
        }
    }
}

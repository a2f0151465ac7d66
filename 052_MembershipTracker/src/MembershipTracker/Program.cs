/*
 * Declares the assembly entry point; Main takes no arguments and runs no statements, so launching
 * the executable returns at once without creating any tracker.
 */
using MembershipTracker.ErrorCollector;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using System.DirectoryServices.ActiveDirectory;
using MembershipTracker.Data.Exceptions;
using System.DirectoryServices;
using MembershipTracker.Legacy;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.AD;



namespace MembershipTracker
{
    public class Program
    {
        public static void Main()
        {
        }

    }
}

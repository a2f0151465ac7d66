/*
 * Wraps a process's argument array and answers whether given switches appear in it, comparing each
 * argument with its leading dashes stripped, ignoring case, against a looked-up text. IsValidInput
 * combines these switch checks with a check that the first argument parses as a GUID. LogMessage
 * writes all arguments to Trace, as an error or as information.
 */
using System;
using System.Linq;
using System.Diagnostics;


internal sealed class CommandLine {
    
    private readonly string[] args;
    
    public CommandLine(string[] args) {
        this.args = args;
    }
    
    /// <summary>
    /// Like the third, fifth and sixth checks, this reports false whenever there is only one
    /// argument, even if that argument matches.
    /// </summary>
    public bool HasFirstSwitch() {
        if ((this.args.Length > 1)) {
            return this.args.Any(arg => LocalizedText.cb(1491613680).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    public bool HasSecondSwitch() {
        if ((this.args.Length > 1)) {
            return this.args.Any(arg => LocalizedText.cb(1491613666).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    public bool HasThirdSwitch() {
        if ((this.args.Length > 1)) {
            return this.args.Any(arg => LocalizedText.cb(1491613583).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    /// <summary>
    /// Unlike the other switch checks, this needs only a non-empty array, so it finds the switch
    /// when it is the sole argument.
    /// </summary>
    public bool HasFourthSwitch() {
        if ((this.args.Length != 0)) {
            return this.args.Any(arg => LocalizedText.cb(1491613626).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    public bool HasFifthSwitch() {
        if ((this.args.Length > 1)) {
            return this.args.Any(arg => LocalizedText.cb(1491613529).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    public bool HasSixthSwitch() {
        if ((this.args.Length > 1)) {
            return this.args.Any(arg => LocalizedText.cb(1491613511).Equals(arg.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }
        return false;
    }
    
    public bool IsValidInput() {
        if ((this.args.Length == 0)) {
            return false;
        }
        // The first argument must parse as a GUID unless the fourth switch appears anywhere.
        if ((!this.HasFourthSwitch() && !Guid.TryParse(this.args[0], out Guid _))) {
            return false;
        }
        // With two or more arguments, input is valid if exactly one of the third and sixth
        // switches appears, or the fifth or fourth appears. Otherwise the first switch decides.
        // For example, {guid, third, sixth} fails the XOR and passes only if the first switch is
        // present.
        if ((this.args.Length != 1 && !(this.HasThirdSwitch() ^ this.HasSixthSwitch()) && !this.HasFifthSwitch() && !this.HasFourthSwitch())) {
            return this.HasFirstSwitch();
        }
        return true;
    }
    
    /// <summary>
    /// Returns an empty string rather than throwing when there are no arguments.
    /// </summary>
    public string FirstArgumentOrEmpty() {
        if ((this.args.Length > 0)) {
            return this.args[0];
        }
        return string.Empty;
    }
    
    public int ArgumentCount() {
        return this.args.Length;
    }
    
    public void LogMessage(bool isError) {
        // A null array yields a substitute text instead of a joined list.
        string joined = ((this.args == null) 
                    ? LocalizedText.cb(1491613562) 
                    : string.Join(LocalizedText.cb(1491613550), this.args));
        string message = ((LocalizedText.cb(1491613542) + (isError ? LocalizedText.cb(1491613497) : LocalizedText.cb(1491613451))) 
                    + (LocalizedText.cb(1491613479) + joined));
        // isError selects both the wording and the Trace channel.
        if (isError) {
            Trace.TraceError(message);
            return;
        }
        Trace.TraceInformation(message);
    }
}

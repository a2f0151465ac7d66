using System;

internal sealed partial class AccountEventFactory
{
    /// <summary>
    /// Parses an error code written in the given base ("0x" is allowed for base 16).
    /// </summary>
    private static bool TryConvert(string code, int fromBase, out long value)
    {
        try
        {
            value = Convert.ToInt64(code, fromBase);
            return true;
        }
        catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
        {
            value = 0;
            return false;
        }
    }
}

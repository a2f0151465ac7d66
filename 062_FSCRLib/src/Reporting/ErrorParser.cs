/*
 * Implements IErrorParser: ParseStringToError always reports failure with a null error,
 * ErrorTypeToKey returns an empty string, and only ErrorTypeToString does work, through
 * ADErrorStringParser.
 */
using sessioninterfaces.ErrorProcessing;

namespace FSCRLib.Reporting
{
    internal class ErrorParser : IErrorParser
    {
        private ADErrorStringParser applicationErrorsParser = new ADErrorStringParser();

        public ErrorParser()
        {
        }

        #region IErrorParser Members
        public bool ParseStringToError(string operation, string parsingString, out EllaVanError error)
        {
            error = null;
            return false;
        }

        public string ErrorTypeToKey(ErrorTypes errorType)
        {
            return string.Empty;
        }

        public string ErrorTypeToString(ErrorTypes errorType)
        {
            return applicationErrorsParser.ErrorTypeToString(errorType);
        }
        #endregion
    }
}

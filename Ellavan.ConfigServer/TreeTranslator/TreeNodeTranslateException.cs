using System;
using System.Globalization;

namespace Ellavan.ConfigServer.TreeTranslator
{
    /// <summary>
    /// A configuration element that could not be read from or written to the configuration tree;
    /// TargetPath names the element, the inner exception says why.
    /// </summary>
    [Serializable]
    public class TreeNodeTranslateException : Exception
    {
        private string path;

        public TreeNodeTranslateException(string path, Operation operation, Exception ex)
            : base(string.Format(CultureInfo.CurrentCulture, GetMessageTemplate(operation), path, ex.Message), ex)
        {
            this.path = path;
        }

        public string TargetPath
        {
            get { return path; }
            set { path = value; }
        }

        private static string GetMessageTemplate(Operation operation)
        {
            switch (operation)
            {
                case Operation.Read:
                    return "Cannot read the configuration element '{0}': {1}";
                case Operation.Write:
                    return "Cannot write the configuration element '{0}': {1}";
                default:
                    throw new ArgumentOutOfRangeException("operation", operation, string.Empty);
            }
        }

        public enum Operation
        {
            Read,
            Write
        }
    }
}

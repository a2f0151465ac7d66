namespace Ellavan.Spa.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Name of a file system object as parts; the part "?" stands for any text (a date).
    /// </summary>
    public class FileObjectNameTemplate
    {
        private readonly List<string> parts = new List<string>();

        public IList<string> Parts
        {
            get { return parts; }
        }
    }

    /// <summary>
    /// File name template: the name parts followed by the extension (with its leading dot).
    /// </summary>
    public class FileNameTemplate : FileObjectNameTemplate
    {
        public string Extension { get; set; }
    }
}

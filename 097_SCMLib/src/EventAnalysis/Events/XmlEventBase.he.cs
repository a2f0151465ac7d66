namespace SCMLib.EventAnalysis.Events
{
    public abstract partial class XmlEventBase
    {
        /// <summary>
        /// An XML event parsed without any type-specific fields (what Parse returns).
        /// </summary>
        internal sealed class he : XmlEventBase
        {
        }
    }
}

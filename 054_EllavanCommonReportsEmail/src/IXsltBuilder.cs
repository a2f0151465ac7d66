/*
 * Contract for producing a compiled XSLT transform that is ready to apply.
 */
using System.Xml.Xsl;

namespace Ellavan.Common.Reports.Email
{
    public interface IXsltBuilder
    {
        XslCompiledTransform Build();
    }
}

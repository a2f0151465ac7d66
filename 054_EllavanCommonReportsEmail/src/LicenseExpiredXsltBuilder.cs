/*
 * Overrides the XsltBuilder style and body template hooks with fixed EmailString text for the
 * license-expired email.
 */
using System.Text;

namespace Ellavan.Common.Reports.Email
{
    public class LicenseExpiredXsltBuilder : XsltBuilder
    {
        protected override string GetStylesTemplate()
        {
            return EmailString.StylesTemplateLicenseExpired;
        }

        protected override string GetBodyTemplate()
        {
            var sb = new StringBuilder { Capacity = 2048 };

            // The body is a plain concatenation in a fixed order: head, then head coloring, then
            // body.
            sb.Append(EmailString.HeadTemplateLicenseExpired)
                .Append(EmailString.HeadColoringTemplate)
                .Append(EmailString.BodyTemplateLicenseExpired);
            return sb.ToString();
        }
    }
}

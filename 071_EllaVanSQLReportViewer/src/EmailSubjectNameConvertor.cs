/*
 * Picks the email subject for a subscription: its own EmailSubject when that is non-empty,
 * otherwise the product display name given at construction.
 */
namespace EllaVan.SQLReportViewer
{
    public class EmailSubjectNameConvertor : IEmailSubjectNameConvertor
    {
        private string _productDisplayName;
        public EmailSubjectNameConvertor(string productDisplayName)
        {
            SetProductDisplayName(productDisplayName);
        }

        public string GetEmailSubjectName(ChangeReporterConfigurator.SubscriptionModel subscription)
        {
            // Null and empty subjects both fall back, e.g. an empty subject yields the product
            // display name.
            if (!string.IsNullOrEmpty(subscription.EmailSubject))
            {
                return subscription.EmailSubject;
            }

            return GetProductDisplayName();
        }

        private string GetProductDisplayName()
        {
            return _productDisplayName;
        }
        private void SetProductDisplayName(string value)
        {
            _productDisplayName = value;
        }

    }
}

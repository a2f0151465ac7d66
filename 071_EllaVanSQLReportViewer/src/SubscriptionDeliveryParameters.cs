/*
 * Holds three settable strings describing a delivery: a managed-object display name, a product
 * display name and the sender. Each is null until assigned, and nothing here checks the values.
 */
namespace EllaVan.SQLReportViewer
{
    public class SubscriptionDeliveryParameters
    {
        private string m_ManagedObjectDisplayName;
        private string m_ProductDisplayName;
        private string m_Sender;

        public string ManagedObjectDisplayName
        {
            get { return m_ManagedObjectDisplayName; }
            set { m_ManagedObjectDisplayName = value; }
        }

        public string ProductDisplayName
        {
            get { return m_ProductDisplayName; }
            set { m_ProductDisplayName = value; }
        }

        public string Sender
        {
            get { return m_Sender; }
            set { m_Sender = value; }
        }
    }
}

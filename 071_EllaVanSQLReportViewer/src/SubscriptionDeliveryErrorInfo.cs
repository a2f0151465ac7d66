/*
 * Records a failed subscription delivery: the subscriptions affected, the error text, and whether
 * the failure happened while rendering the report or while sending it. Values are set once in the
 * constructor and exposed through getters with private setters, so the object does not change
 * after creation. The subscriptions sequence is kept as the reference passed in.
 */
using EllaVan.ChangeReporterConfigurator;
using System.Collections.Generic;

namespace EllaVan.SQLReportViewer
{
    public class SubscriptionDeliveryErrorInfo

    {
        public enum DeliveryErrorType
        {
            RenderReport,
            SendReport
        }

        private IEnumerable<SubscriptionModel> m_Subscriptions;
        private string m_ErrorText;
        private DeliveryErrorType m_ErrorType;

        public SubscriptionDeliveryErrorInfo(
          IEnumerable<SubscriptionModel> subscriptions,
          string errorText,
          DeliveryErrorType errorType)
        {
            Subscriptions = subscriptions;
            ErrorText = errorText;
            ErrorType = errorType;
        }
        public IEnumerable<SubscriptionModel> Subscriptions
        {
            get { return m_Subscriptions; }

            private set { m_Subscriptions = value; }
        }

        public string ErrorText
        {
            get { return m_ErrorText; }

            private set { m_ErrorText = value; }
        }

        public DeliveryErrorType ErrorType
        {
            get { return m_ErrorType; }

            private set { m_ErrorType = value; }
        }
    }
}

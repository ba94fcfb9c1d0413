/*
 * Base of the dispatcher's agents. A subclass implements SendItem and uses the two helpers to
 * append reports to a list it returns. A failure report always carries Failed and a message. A
 * success report takes its acknowledge type from the caller and leaves ErrorMessage null.
 */
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace Fenlalio.Communication.Library.DispatcherAgent
{
    /// <summary>
    /// Base of the communication dispatcher's plug-ins: each sends an outbox item and answers with delivery reports.
    /// </summary>
    public abstract class DispatcherAgentBase
    {
        /// <summary>
        /// isAsyncCall tells the agent whether the dispatcher called it asynchronously.
        /// </summary>
        public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> reports, CommunicationAddress recipient, string errorMessage)
        {
            reports.Add(new DeliveryReport { Recipient = recipient, AcknowledgeType = AcknowledgeTypeEnum.Failed, ErrorMessage = errorMessage });
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> reports, CommunicationAddress recipient, AcknowledgeTypeEnum acknowledgeType)
        {
            reports.Add(new DeliveryReport { Recipient = recipient, AcknowledgeType = acknowledgeType });
        }
    }
}

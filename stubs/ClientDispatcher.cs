// Stand-in for the client of the platform's communication dispatcher service: a request is queued as a persisted
// outbox item whose ContentData holds the request's values as <key>/<value> pairs; no dispatcher service takes it further.
using System.Xml.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace NextWay.Communication.Dispatcher.Client
{
    public class ClientDispatcher
    {
        public void SendFinishPublishRequest(int procedureRequestId, string ppi, string requestUniqueIdentifier, string contractNoticeUniqueIdentifier,
            string countryCode, string comments, bool notify, BusinessTransaction calledBy)
        {
            XElement content = new XElement("content",
                Pair("ProcedureRequestId", procedureRequestId),
                Pair("PPI", ppi),
                Pair("RequestUniqueIdentifier", requestUniqueIdentifier),
                Pair("ContractNoticeUniqueIdentifier", contractNoticeUniqueIdentifier),
                Pair("CountryCode", countryCode),
                Pair("Comments", comments),
                Pair("Notify", notify),
                Pair("CalledBy", calledBy.ExchangeName));

            OutboxItem item = new OutboxItem { EventType = PETEventTypeEnum.FinishPublishRequest, ContentData = content.ToString() };
            item.Persist();
        }

        private static XElement Pair(string key, object value)
        {
            return new XElement("item", new XElement("key", key), new XElement("value", value));
        }
    }
}

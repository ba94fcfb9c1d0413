/*
 * Exercises XVergabeDispatcherAgent.SendItem against the sample tender. Send builds an outbox item
 * whose ContentData holds key/value pairs in the layout ClientDispatcher writes, gives it a
 * recipient whose XVergabeOperation field names the operation, and collects the delivery reports.
 * The tests then read procedure request REQ-1, contract CON-1 and the outbox items back from the
 * repositories. External integration identifiers and queued finish publish requests are compared
 * with counts taken before the send, because the static identifier list only grows from test to
 * test.
 */
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Entities.Communications;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.MetaModel;
using NextWay.Services.Community.Contracts.Common;
using Xunit;
using XVergabeDispatcherHost;

// The platform's store is shared: each test loads the sample tender anew, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenlalio.Communication.Library.XVergabeDispatcherAgent.Tests
{
    public class DispatcherAgentTests
    {
        /// <summary>
        /// The item last sent. Persist assigns a new unique identifier on the object itself when it
        /// has none, and the tests expect SendItem to persist the item, so they read the stored
        /// copy back through _item.UniqueIdentifier.
        /// </summary>
        private OutboxItem _item;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts right after a fresh load
        /// of the sample tender.
        /// </summary>
        public DispatcherAgentTests()
        {
            SampleTender.Load();
        }

        private List<DeliveryReport> Send(string operation, int retryCounter, params string[] keysAndValues)
        {
            // Takes the arguments two at a time as key and value. For example, ("A", "1", "B",
            // "2") gives one item element with key A and value 1, then one with key B and value 2.
            // The integer halving drops a lone trailing key.
            string content = string.Concat(Enumerable.Range(0, keysAndValues.Length / 2)
                .Select(i => string.Format("<item><key>{0}</key><value>{1}</value></item>", keysAndValues[2 * i], keysAndValues[2 * i + 1])));
            _item = new OutboxItem { ContentData = "<content>" + content + "</content>", RetryCounter = retryCounter };
            CommunicationAddress recipient = new CommunicationAddress();
            // The agent is expected to find the operation in this field;
            // MissingRecipientOrOperationIsReported covers a recipient without it.
            recipient.Fields.Add(new CommunicationAddressField { Name = AddressFieldNameEnum.XVergabeOperation, Value = operation });

            // ToList enumerates the reports at once, so all of them have been produced before the
            // test inspects the store.
            return new XVergabeDispatcherAgent().SendItem(_item, new[] { recipient }, false).ToList();
        }

        private static int FinishPublishRequestsQueued()
        {
            // ClientDispatcher.SendFinishPublishRequest persists its requests as outbox items of
            // this event type, so this count shows whether one was queued.
            return OutboxItem.Repository.GetAll().Count(item => item.EventType == PETEventTypeEnum.FinishPublishRequest);
        }

        [Fact]
        public void ContractFinishPublishesTheRequest()
        {
            // Both counts are taken before sending, so the asserts check the increase and not a
            // total left over from earlier tests.
            int identifiers = CommonServiceClient.ExternalIntegrationIdentifiers.Count;
            int requests = FinishPublishRequestsQueued();

            var reports = Send("contractfinish", 0, "RequestUniqueIdentifier", "REQ-1", "IntegrationResult", "true", "ExternalIdentifier", "XV-1", "MarketplaceName", "bund.de");

            // An item the agent handles is expected to give a single report with Sent.
            Assert.Equal(AcknowledgeTypeEnum.Sent, Assert.Single(reports).AcknowledgeType);
            ProcedureRequest request = ProcedureRequest.Repository.GetByUniqueIdentifier("REQ-1");
            Assert.Equal("PublishedOnXVergabe", request.State);
            Assert.Equal(ProcedureRequestStateEnum.Published, request.BaseState);

            // Exactly one new identifier is expected, and it links REQ-1 to XV-1 for the
            // contractfinish operation.
            Assert.Equal(identifiers + 1, CommonServiceClient.ExternalIntegrationIdentifiers.Count);
            var identifier = CommonServiceClient.ExternalIntegrationIdentifiers.Last();
            Assert.Equal(new[] { "XVERGABE", "contractfinish", "REQ-1", "XV-1", "bund.de" },
                new[] { identifier.IntegrationType, identifier.OperationType, identifier.InternalUniqueIdentifier, identifier.ExternalUniqueIdentifier, identifier.MarketplaceName });

            Assert.Equal(requests + 1, FinishPublishRequestsQueued());
            // The queued request is expected to carry the contract notice value CN-1 among its
            // key/value pairs.
            Assert.Contains(OutboxItem.Repository.GetAll(), item => item.EventType == PETEventTypeEnum.FinishPublishRequest && item.ContentData.Contains("<value>CN-1</value>"));

            // The sent item itself is expected to be stored as an XVergabe event, with REQ-1 and
            // XV-1 filled in as its internal and external ids.
            OutboxItem stored = OutboxItem.Repository.GetByUniqueIdentifier(_item.UniqueIdentifier);
            Assert.Equal(PETEventTypeEnum.XVergabe, stored.EventType);
            Assert.Equal("REQ-1", stored.InternalId);
            Assert.Equal("XV-1", stored.ExternalId);
        }

        [Fact]
        public void ContractFinishWithFailedIntegrationMarksTheRequestInvalid()
        {
            int identifiers = CommonServiceClient.ExternalIntegrationIdentifiers.Count;
            int requests = FinishPublishRequestsQueued();

            var reports = Send("contractfinish", 0, "RequestUniqueIdentifier", "REQ-1", "IntegrationResult", "false", "ErrorCode", "E-17");

            // The item still counts as sent; the failure is recorded on the request, and neither
            // an identifier nor a finish publish request follows.
            Assert.Equal(AcknowledgeTypeEnum.Sent, Assert.Single(reports).AcknowledgeType);
            ProcedureRequest request = ProcedureRequest.Repository.GetByUniqueIdentifier("REQ-1");
            Assert.Equal("E-17", request.IntegrationErrors);
            Assert.Equal("XVergabeDataInvalid", request.State);
            Assert.Equal(identifiers, CommonServiceClient.ExternalIntegrationIdentifiers.Count);
            Assert.Equal(requests, FinishPublishRequestsQueued());
        }

        /// <summary>
        /// In the first row the contract is not yet valid and XV-9 is given: its base state is
        /// expected to move to SentToSupplier, and one identifier is recorded. In the second row
        /// the contract is already ContractValid and the external identifier is empty: the base
        /// state stays, and none is recorded. Both inputs change together, so the rows do not show
        /// which of them decides.
        /// </summary>
        [Theory]
        [InlineData(false, "XV-9", ProcurementContractStateEnum.SentToSupplier, 1)]
        [InlineData(true, "", ProcurementContractStateEnum.ContractValid, 0)]
        public void ContractAwardFinishSendsOrCommitsTheContract(bool contractValid, string externalIdentifier, ProcurementContractStateEnum expectedBaseState, int identifiersRecorded)
        {
            if (contractValid)
            {
                // The repository hands out copies, so the changed base state has to be persisted
                // before the agent can see it.
                ProcurementContract valid = ProcurementContract.Repository.GetByUniqueIdentifier("CON-1");
                valid.BaseState = ProcurementContractStateEnum.ContractValid;
                valid.Persist();
            }

            int identifiers = CommonServiceClient.ExternalIntegrationIdentifiers.Count;

            var reports = Send("contractAwardFinish", 0, "ContractUniqueIdentifier", "CON-1", "IntegrationResult", "true", "ExternalIdentifier", externalIdentifier, "MarketplaceName", "bund.de");

            Assert.Equal(AcknowledgeTypeEnum.Sent, Assert.Single(reports).AcknowledgeType);
            ProcurementContract contract = ProcurementContract.Repository.GetByUniqueIdentifier("CON-1");
            Assert.Equal("PushedToXVergabe", contract.State);
            Assert.Equal(expectedBaseState, contract.BaseState);
            Assert.Equal(identifiers + identifiersRecorded, CommonServiceClient.ExternalIntegrationIdentifiers.Count);
            // The stored outbox item is expected to take the contract's identifier as its internal
            // id.
            Assert.Equal("CON-1", OutboxItem.Repository.GetByUniqueIdentifier(_item.UniqueIdentifier).InternalId);
        }

        [Fact]
        public void ContractAwardFinishWithFailedIntegrationMarksTheContractInvalid()
        {
            var reports = Send("contractAwardFinish", 0, "ContractUniqueIdentifier", "CON-1", "IntegrationResult", "false", "ErrorCode", "E-42");

            Assert.Equal(AcknowledgeTypeEnum.Sent, Assert.Single(reports).AcknowledgeType);
            ProcurementContract contract = ProcurementContract.Repository.GetByUniqueIdentifier("CON-1");
            Assert.Equal("E-42", contract.IntegrationErrors);
            Assert.Equal("XVergabeDataInvalid", contract.State);
        }

        [Fact]
        public void MissingRecipientOrOperationIsReported()
        {
            // Both checks are expected to report with a bare OutboxItem, whose ContentData is
            // never set.
            var agent = new XVergabeDispatcherAgent();

            DeliveryReport noRecipient = Assert.Single(agent.SendItem(new OutboxItem(), new CommunicationAddress[0], false));
            Assert.Equal(AcknowledgeTypeEnum.Failed, noRecipient.AcknowledgeType);
            Assert.Equal("No recipient specified.", noRecipient.ErrorMessage);

            DeliveryReport noOperation = Assert.Single(agent.SendItem(new OutboxItem(), new[] { new CommunicationAddress() }, false));
            Assert.Equal(AcknowledgeTypeEnum.Failed, noOperation.AcknowledgeType);
            Assert.Equal("XVergabe operation was not specified.", noOperation.ErrorMessage);
        }

        [Theory]
        [InlineData("publish", "System.ArgumentException")]
        [InlineData("7", "XVergabe operation '7' is not valid.")]
        public void UnknownOperationIsReported(string operation, string expectedError)
        {
            var reports = Send(operation, 0, "RequestUniqueIdentifier", "REQ-1");

            DeliveryReport report = Assert.Single(reports);
            Assert.Equal(AcknowledgeTypeEnum.Failed, report.AcknowledgeType);
            Assert.StartsWith(expectedError, report.ErrorMessage);
        }

        [Fact]
        public void NoneOperationReportsNothing()
        {
            // The none operation is expected to produce no report at all, not even Sent.
            Assert.Empty(Send("none", 0, "RequestUniqueIdentifier", "REQ-1"));
        }

        [Theory]
        [InlineData(4, 0)]
        [InlineData(5, 1)]
        public void RefusedActionIsReportedFromTheFifthRetry(int retryCounter, int expectedReports)
        {
            ProcedureProfileInstance ppi = ProcedureProfileInstance.Repository.GetProcedureProfileInstanceByUniqueIdentifier("PPI-1");
            // RemoveAll drops every transition for this action, and persisting the instance is
            // needed for the agent to read the change.
            ppi.Transitions.RemoveAll(transition => transition.Action == ActionNameEnum.procedurerequest_published);
            ppi.Persist();

            var reports = Send("contractfinish", retryCounter, "RequestUniqueIdentifier", "REQ-1", "IntegrationResult", "true", "ExternalIdentifier", "XV-1", "MarketplaceName", "bund.de");

            Assert.Equal(expectedReports, reports.Count);
            // Assert.All passes at once on the empty list of the first row.
            Assert.All(reports, report => Assert.Contains("procedurerequest_published' is not defined", report.ErrorMessage));
            Assert.Equal("Draft", ProcedureRequest.Repository.GetByUniqueIdentifier("REQ-1").State);
        }
    }
}

/*
 * Runs the sample tender through the XVergabe dispatcher agent or the XVergabe mapper from the
 * command line. Main first loads SampleTender into the in-memory store, so both commands find
 * their entities by the identifiers that SampleTender exposes. "send" builds one outbox item and
 * one recipient whose address field carries the operation, and hands them to the agent. It then
 * prints the delivery reports, the states of the request and the contract, the recorded external
 * integration identifiers and the outbox items the repository returns, so the agent's effects can
 * be seen. "map" writes the mapped contract to standard output with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.Communication.Library.MBD.Model;
using Fenlalio.Communication.Library.XVergabeDispatcherAgent;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.Services.Community.Contracts.Common;

namespace XVergabeDispatcherHost
{
    /// <summary>
    /// Does the communication dispatcher's part for the XVergabe agent, on the sample tender:
    ///   send OPERATION CONTENTFILE [RETRYCOUNTER]   hands an outbox item to the agent and prints what it did
    ///   map                                         prints the sample tender mapped to an XVergabe contract
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Load runs before the arguments are checked, so it fills the store even when only the
            // usage line is printed.
            SampleTender.Load();

            if (args.Length >= 3 && args[0] == "send")
            {
                // Needs at least three arguments, and a fourth sets the retry counter. For
                // example, "send contractfinish notice.xml 2" gives RetryCounter 2. A fourth
                // argument that is not an integer makes int.Parse throw, and arguments after the
                // fourth are ignored.
                Send(args[1], File.ReadAllText(args[2]), args.Length > 3 ? int.Parse(args[3]) : 0);
                return 0;
            }

            if (args.Length == 1 && args[0] == "map")
            {
                ContractType contract = XVergabeMapper.MapContract(
                    BuyerDossier.Repository.GetByUniqueIdentifier(SampleTender.DossierUniqueIdentifier),
                    ProcedureRequest.Repository.GetByUniqueIdentifier(SampleTender.RequestUniqueIdentifier),
                    SampleTender.ContractNoticeUniqueIdentifier);
                // The entities passed to the mapper are the dossier and request that Load
                // persisted, looked up by the same constants.
                new XmlSerializer(typeof(ContractType)).Serialize(Console.Out, contract);
                Console.WriteLine();
                return 0;
            }

            // An unknown command or a wrong argument count ends here with exit code 2; both
            // commands return 0.
            Console.Error.WriteLine("usage: XVergabeDispatcherHost send OPERATION CONTENTFILE [RETRYCOUNTER] | map");
            return 2;
        }

        private static void Send(string operation, string contentData, int retryCounter)
        {
            // EventType is not set, so it keeps the enum default, XVergabe, the first member of
            // PETEventTypeEnum.
            OutboxItem item = new OutboxItem { ContentData = contentData, RetryCounter = retryCounter };
            CommunicationAddress recipient = new CommunicationAddress();
            // The operation reaches the agent only through this address field, as the text given
            // on the command line.
            recipient.Fields.Add(new CommunicationAddressField { Name = AddressFieldNameEnum.XVergabeOperation, Value = operation });

            // Passes a single recipient and false for isAsyncCall. Each returned report is printed
            // with its acknowledge type and error message, and the message is empty for a
            // successful report.
            foreach (DeliveryReport report in new XVergabeDispatcherAgent().SendItem(item, new[] { recipient }, false))
            {
                Console.WriteLine("Delivery report: {0} {1}", report.AcknowledgeType, report.ErrorMessage);
            }

            // The request and contract are read again after sending, so the printed State,
            // BaseState and IntegrationErrors show what the agent changed.
            ProcedureRequest request = ProcedureRequest.Repository.GetByUniqueIdentifier(SampleTender.RequestUniqueIdentifier);
            Console.WriteLine("ProcedureRequest {0}: State={1} BaseState={2} IntegrationErrors={3}", request.UniqueIdentifier, request.State, request.BaseState, request.IntegrationErrors);
            ProcurementContract contract = ProcurementContract.Repository.GetByUniqueIdentifier(SampleTender.ContractUniqueIdentifier);
            Console.WriteLine("ProcurementContract {0}: State={1} BaseState={2} IntegrationErrors={3}", contract.UniqueIdentifier, contract.State, contract.BaseState, contract.IntegrationErrors);

            foreach (ExternalIntegrationIdentifierCreateDataContract identifier in CommonServiceClient.ExternalIntegrationIdentifiers)
            {
                Console.WriteLine("External integration identifier: {0} {1} {2} -> {3} ({4}, {5})", identifier.IntegrationType, identifier.OperationType,
                    identifier.InternalUniqueIdentifier, identifier.ExternalUniqueIdentifier, identifier.InternalIdentifierType, identifier.MarketplaceName);
            }

            // Each item's ContentData is parsed as XML and printed on one line. An item whose
            // content is not well-formed XML makes XElement.Parse throw.
            foreach (OutboxItem queued in OutboxItem.Repository.GetAll())
            {
                Console.WriteLine("Outbox item {0}: {1} InternalId={2} ExternalId={3}{4}{5}", queued.UniqueIdentifier, queued.EventType, queued.InternalId, queued.ExternalId, Environment.NewLine, XElement.Parse(queued.ContentData).ToString(SaveOptions.DisableFormatting));
            }
        }
    }
}

/*
 * Delivers outbox items for the XVergabe integration and turns the result carried in each item
 * into a workflow step on the matching procedure request or procurement contract. SendItem takes
 * the first recipient, reads the operation name from that recipient's address fields, and parses
 * it into an enum. FinishXVergabeIntegration then flattens the item's XML content into a key/value
 * dictionary and dispatches to one handler per operation. Each handler loads its document, commits
 * a state-changing business transaction, and on a successful publish records the external
 * identifier through the common service and persists the ids on the outbox item. The delivery
 * report list is passed down the chain and filled with either one success or an error entry.
 */
using NextWay.BLTemplate.Entities.ProcedureProfile.BusinessTransactions;
using NextWay.Communication.Dispatcher.Client;
using NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.References;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.Engine.Entities;
using NextWay.ProcurementProcedureProfile.MetaModel;
using NextWay.Services.Community.Contracts.Common;
using NextWay.Services.Community.Contracts.Tendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fenlalio.Communication.Library.DispatcherAgent;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.Communication.Library.XVergabeDispatcherAgent
{
    /// <summary>
    /// XVergabeAgent Class implementation.
    /// </summary>
    public class XVergabeDispatcherAgent : DispatcherAgentBase
    {
        private string _executableDir;

        #region Methods

        /// <summary>
        /// Returns a fresh report list on every call. It holds one error entry when the recipient
        /// or operation is missing, when parsing fails, or when the handler throws. It holds one
        /// success entry after a successful push. It can also stay empty, which happens when a
        /// handler fails but the item has not yet reached its retry limit.
        /// </summary>
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
            List<DeliveryReport> deliveryReport = new List<DeliveryReport>();

            // The event type is set before any validation, so items that end in an error report
            // are also tagged as XVergabe.
            item.EventType = PETEventTypeEnum.XVergabe;

            //Only one target recipient per dispacher.
            CommunicationAddress recipient = targetRecipients.FirstOrDefault();

            // An empty recipient sequence yields null here, and the error entry is then recorded
            // with a null recipient.
            if (recipient == null)
            {
                string exceptionMessage = "No recipient specified.";
                AddErrorsToDeliveryReportList(deliveryReport, recipient, exceptionMessage);
                return deliveryReport;
            }

            // The operation name travels as the value of a dedicated address field rather than in
            // the item content.
            CommunicationAddressField field = recipient.Fields.FirstOrDefault(addressField => addressField.Name == AddressFieldNameEnum.XVergabeOperation);
            if (field == null)
            {
                string exceptionMessage = "XVergabe operation was not specified.";
                AddErrorsToDeliveryReportList(deliveryReport, recipient, exceptionMessage);
                return deliveryReport;
            }

            // This catch also covers XML parsing and dictionary lookups done further down the call
            // chain. Any exception thrown there becomes an error entry whose message is the
            // exception's full text.
            try
            {
                // Enum.Parse is case-sensitive, so a value such as "ContractFinish" throws and
                // lands in the catch below. A numeric string such as "99" parses without error
                // even if no member has that value, and it then reaches the default branch of the
                // switch.
                CommunicationsHelper.XVergabeOperationEnum operation = (CommunicationsHelper.XVergabeOperationEnum)Enum.Parse(typeof(CommunicationsHelper.XVergabeOperationEnum), field.Value);
                FinishXVergabeIntegration(item, deliveryReport, recipient, operation);
            }
            catch (Exception ex)
            {
                AddErrorsToDeliveryReportList(deliveryReport, recipient, ex.ToString());
            }

            return deliveryReport;
        }

        #region Private methods.

        /// <summary>
        /// Parses the content before branching, so a malformed payload fails even for the none
        /// operation. The handler's success flag and error text decide which entry, if any, is
        /// added to the report.
        /// </summary>
        private void FinishXVergabeIntegration(OutboxItem item, List<DeliveryReport> reports, CommunicationAddress recipient, CommunicationsHelper.XVergabeOperationEnum operation)
        {
            Dictionary<string, string> keyvalueDict = GetKeyValuePairDictionary(item.ContentData);

            bool successfullyPushed = false;
            string err = null;
            switch (operation)
            {
                case CommunicationsHelper.XVergabeOperationEnum.contractfinish:
                    // The handlers report failure through the out error text. They also return
                    // false without setting any error text when the workflow step cannot be
                    // reached, for example when the integration result is false and the
                    // data-invalid action is committed.
                    successfullyPushed = this.pushContractFinish(item, keyvalueDict, operation, out err);
                    break;

                case CommunicationsHelper.XVergabeOperationEnum.contractAwardFinish:
                    successfullyPushed = this.pushContractAwardFinish(item, keyvalueDict, operation, out err);
                    break;

                // The none operation does nothing. Because the success flag stays false, an error
                // entry with a null message is added only once the retry counter reaches 5.
                case CommunicationsHelper.XVergabeOperationEnum.none:
                    break;

                default:
                    string exceptionMessage = string.Format("XVergabe operation '{0}' is not valid.", operation);
                    AddErrorsToDeliveryReportList(reports, recipient, exceptionMessage);
                    break;
            }

            // The retry threshold of 5 decides when a failure becomes visible. With RetryCounter 2
            // a failed push adds nothing, so the report list stays empty. With RetryCounter 5 or
            // more the error text is recorded.
            if (successfullyPushed)
            {
                AddSuccessToDeliveryReportList(reports, recipient, AcknowledgeTypeEnum.Sent);
            }
            else if (!successfullyPushed && item.RetryCounter >= 5) // !successfully && reply did not reached max retry, no error to add to delivery report
            {
                AddErrorsToDeliveryReportList(reports, recipient, err);
            }
        }

        /// <summary>
        /// Expects the keys RequestUniqueIdentifier and IntegrationResult. A true result also needs
        /// ExternalIdentifier and MarketplaceName, and a false result needs ErrorCode. The request
        /// and dossier lookups sit outside the try, so a missing request key or a failed lookup
        /// throws up to SendItem instead of setting err.
        /// </summary>
        private bool pushContractFinish(OutboxItem item, Dictionary<string, string> contentData, CommunicationsHelper.XVergabeOperationEnum operation, out string err)
        {
            err = null;
            bool pushedSuccessfully = false;

            ProcedureRequest procedureRequest = ProcedureRequest.Repository.GetByUniqueIdentifier(contentData["RequestUniqueIdentifier"]);

            ProcedureProfileInstance ppi = ProcedureProfileHelper.GetPPI(procedureRequest);
            BuyerDossier dossier = BuyerDossier.Repository.GetByUniqueIdentifier(procedureRequest.BuyerDossierUniqueIdentifier);
            try
            {
                //Publish was performed here
                if (Convert.ToBoolean(contentData["IntegrationResult"]))
                {
                    // The notice identifier is the empty string when the tendering service returns
                    // no notice, or a notice bound to a different request. It is only forwarded to
                    // the finish-publish dispatch.
                    var contractNoticeUID = this.GetContractNoticeUID(procedureRequest.PPI, procedureRequest.UniqueIdentifier);

                    //execute workflow to change Status being awarded and writing notification
                    pushedSuccessfully = this.ExecuteRequestAction(contractNoticeUID, dossier, procedureRequest, ppi, ActionNameEnum.procedurerequest_published);

                    // ExecuteRequestAction either returns true or throws, so this branch runs
                    // whenever the publish step completed.
                    if (pushedSuccessfully)
                    {
                        string externalIdentifier = contentData["ExternalIdentifier"];

                        // The external identifier is registered before the outbox item is updated.
                        // If the service call throws, the item keeps its previous ids and the
                        // method reports failure, even though the publish workflow step has
                        // already been committed.
                        this.CreateExternalIntegrationIdentifier(item, procedureRequest.UniqueIdentifier, externalIdentifier, contentData["MarketplaceName"], operation.ToString(), "ProcedureRequestUniqueIdentifier");

                        item.InternalId = procedureRequest.UniqueIdentifier;
                        item.ExternalId = externalIdentifier;
                        item.Persist();
                    }
                }
                else
                {
                    // The error code is stored on the request before the data-invalid action is
                    // committed, so it is persisted together with that state change.
                    procedureRequest.IntegrationErrors = contentData["ErrorCode"];

                    pushedSuccessfully = this.ExecuteRequestAction(null, dossier, procedureRequest, ppi, ActionNameEnum.procedurerequest_publishDataInvalid);
                }
            }
            catch (Exception ex)
            {
                pushedSuccessfully = false;
                err = ex.ToString();
            }

            return pushedSuccessfully;
        }

        /// <summary>
        /// Mirrors pushContractFinish for procurement contracts. It expects
        /// ContractUniqueIdentifier and IntegrationResult, plus ExternalIdentifier and
        /// MarketplaceName on success or ErrorCode on failure.
        /// </summary>
        private bool pushContractAwardFinish(OutboxItem item, Dictionary<string, string> contentData, CommunicationsHelper.XVergabeOperationEnum operation, out string err)
        {
            err = null;
            bool pushedSuccessfully = false;

            // The contract load and PPI lookup run outside the try, so failures there reach
            // SendItem's catch rather than err.
            ProcurementContract contract = ProcurementContract.Repository.GetByUniqueIdentifier(contentData["ContractUniqueIdentifier"]);

            ProcedureProfileInstance ppi = ProcedureProfileHelper.GetPPI(contract);

            try
            {
                //Publish was performed here
                if (Convert.ToBoolean(contentData["IntegrationResult"]))
                {
                    pushedSuccessfully = this.ExecuteProcurementContractAction(contract, ppi, ActionNameEnum.contract_pushedToXvergabe);

                    if (pushedSuccessfully)
                    {
                        string externalIdentifier = contentData["ExternalIdentifier"];
                        // Unlike the procedure request path, an empty external identifier skips
                        // registration, but the outbox item is still persisted with that empty
                        // value.
                        if (!string.IsNullOrEmpty(externalIdentifier))
                        {
                            this.CreateExternalIntegrationIdentifier(item, contract.UniqueIdentifier, externalIdentifier, contentData["MarketplaceName"], operation.ToString(), "ProcedureRequestUniqueIdentifier");
                        }

                        item.InternalId = contract.UniqueIdentifier;
                        item.ExternalId = externalIdentifier;
                        item.Persist();
                    }
                }
                else
                {
                    contract.IntegrationErrors = contentData["ErrorCode"];

                    pushedSuccessfully = this.ExecuteProcurementContractAction(contract, ppi, ActionNameEnum.contract_pushToXVergabDataInvalid);
                }
            }
            catch (Exception ex)
            {
                pushedSuccessfully = false;
                err = ex.ToString();
            }

            return pushedSuccessfully;
        }

        /// <summary>
        /// Builds the dictionary from every key element anywhere in the document. Each key is
        /// paired with the value child of its parent element. For example,
        /// &lt;entry&gt;&lt;key&gt;IntegrationResult&lt;/key&gt;&lt;value&gt;true&lt;/value&gt;&lt;/entry&gt;
        /// yields IntegrationResult → true.
        /// </summary>
        private Dictionary<string, string> GetKeyValuePairDictionary(string xml)
        {
            Dictionary<string, string> output = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            // With the resolver cleared, external entities and DTDs referenced by the payload are
            // not fetched while loading.
            doc.XmlResolver = null;
            doc.InnerXml = xml;

            XmlNodeList keyNode = doc.SelectNodes("//key");
            foreach (XmlNode item in keyNode)
            {
                string keyTxt = item.InnerText;
                // A key element whose parent has no value child makes SelectSingleNode return
                // null, and reading InnerText then throws.
                string valueTxt = item.ParentNode.SelectSingleNode("value").InnerText;

                // Dictionary.Add throws on a repeated key, so a payload that lists the same key
                // twice fails as a whole.
                output.Add(keyTxt, valueTxt);
            }

            return output;
        }

        /// <summary>
        /// Looks up the contract notice by procedure profile instance. It returns the notice's
        /// identifier only when that notice belongs to the given request, and the empty string
        /// otherwise.
        /// </summary>
        private string GetContractNoticeUID(string ppi, string requestUniqueIdentifier)
        {
            string output = string.Empty;

            // The proxy is created per call and disposed when the using block ends. The request
            // carries the system application, company and user codes.
            using (TenderingServiceClient serviceProxy = new TenderingServiceClient())
            {
                GetContractNoticeByPPIContractNoticeRequestMessage request = new GetContractNoticeByPPIContractNoticeRequestMessage(new RequestMessageInfo() { ApplicationName = CommonSettings.ApplicationName, CompanyCode = CommonSettings.SystemCompanyCode, UserCode = CommonSettings.SystemUserCode });
                request.PPI = ppi;

                GetContractNoticeByPPIContractNoticeResponseMessage response = serviceProxy.GetContractNoticeByPPIContractNotice(request);

                if (response != null && response.Notice != null && response.Notice.RequestUniqueIdentifier.CompareTo(requestUniqueIdentifier) == 0)
                {
                    output = response.Notice.UniqueIdentifier;
                }
            }

            return output;
        }

        /// <summary>
        /// Sends a single create entry through the common service's create/update/delete operation,
        /// tagging the link with the operation name and the internal identifier type passed in. The
        /// outbox item parameter is not read here.
        /// </summary>
        private void CreateExternalIntegrationIdentifier(OutboxItem outboxItem, string internalUniqueIdentifier, string externalUniqueIdentifier, string marketplaceName,
            string operationType, string internalIdentifierType)
        {
            using (CommonServiceClient serviceProxy = new CommonServiceClient())
            {
                CUDExternalIntegrationIdentifierRequestMessage request = new CUDExternalIntegrationIdentifierRequestMessage(new RequestMessageInfo() { ApplicationName = CommonSettings.ApplicationName, CompanyCode = CommonSettings.SystemCompanyCode, UserCode = CommonSettings.SystemUserCode });

                request.EntitiesToCreate = new CustomListDataContract<ExternalIntegrationIdentifierCreateDataContract>();

                ExternalIntegrationIdentifierCreateDataContract integrationData = CreateExternalIntegrationIdentifier(internalUniqueIdentifier, externalUniqueIdentifier, operationType, internalIdentifierType, marketplaceName);
                request.EntitiesToCreate.Add(integrationData);

                serviceProxy.CUDExternalIntegrationIdentifier(request);
            }
        }

        /// <summary>
        /// Fills the data contract with a fixed integration type, so every identifier written by
        /// this agent is marked XVERGABE.
        /// </summary>
        private ExternalIntegrationIdentifierCreateDataContract CreateExternalIntegrationIdentifier(string internalUniqueIdentifier, string externalUniqueIdentifier, string operationType, string internalIdentifierType, string marketplaceName)
        {
            ExternalIntegrationIdentifierCreateDataContract output = new ExternalIntegrationIdentifierCreateDataContract();
            output.InternalUniqueIdentifier = internalUniqueIdentifier;
            output.ExternalUniqueIdentifier = externalUniqueIdentifier;
            output.IntegrationType = "XVERGABE";
            output.OperationType = operationType;
            output.InternalIdentifierType = internalIdentifierType;
            output.MarketplaceName = marketplaceName;

            return output;
        }

        /// <summary>
        /// Applies the action to the request document, recomputes its base state from the profile,
        /// and persists it. It then commits the step through a CommitDocumentInstanceChange
        /// transaction, built with a system session and process info taken from the request.
        /// </summary>
        private bool ExecuteRequestAction(string contractNoticeUniqueIdentifier, BuyerDossier dossier, ProcedureRequest procedureRequest, ProcedureProfileInstance ppi, ActionNameEnum action)
        {
            ProcedureProfileHelper.ChangeDocumentAccordingToAction(ppi, procedureRequest, action);
            // The base state is derived from the state just changed by the action, so this line
            // must follow ChangeDocumentAccordingToAction.
            procedureRequest.BaseState = ProcedureProfileHelper.GetBaseState<ProcedureRequestStateEnum>(procedureRequest.ProfileDocUniqueName, procedureRequest.State, ppi);

            procedureRequest.Persist();

            string exchangeName = "CommitDocumentInstanceChangeBusinessTransaction";
            ApplicationInfo applicationInfo = new ApplicationInfo
            {
                ClientApplicationDateTime = DateTime.UtcNow,
                ClientApplicationName = CommonLibrary.Common.ApplicationNamesEnum.Service
            };
            SessionInfo sessionInfo = new SessionInfo
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            ProcessInfo processInfo = new ProcessInfo
            {
                ProcessCode = procedureRequest.PPI,
                ProcessCodeBuyerSide = procedureRequest.PPI,
                DocumentIdentifier = procedureRequest.UniqueIdentifier,
                DocumentType = procedureRequest.ClassName
            };

            var calledBy = new BusinessTransaction(exchangeName, applicationInfo, sessionInfo, processInfo);

            // The step metadata is read after the request has been changed and persisted, and it
            // is then labelled with the executed action name.
            StepMetaData stepMetaData = ProcedureProfileHelper.GetStepMetaData(procedureRequest, ppi, calledBy);
            stepMetaData.ExecutedActionName = action.ToString();

            using (CommitDocumentInstanceChangeBusinessTransaction commitTransaction = new CommitDocumentInstanceChangeBusinessTransaction(calledBy))
            {
                commitTransaction.Input = new CommitDocumentInstanceChangeBusinessTransactionInput();
                commitTransaction.Input.CurrentStep = stepMetaData;
                commitTransaction.Input.Document = procedureRequest;
                commitTransaction.Input.ChangeEffectiveDate = DateTime.Now;
                commitTransaction.Execute();

                // A non-empty error message from the commit becomes an exception. The callers
                // catch it and turn it into err.
                if (!string.IsNullOrEmpty(commitTransaction.Output.ErrorMessage))
                {
                    throw new Exception("An error has ocurred in method: ArchivePreviousMergedReply, action: CommitDocumentInstanceChangeBusinessTransaction! " + commitTransaction.Output.ErrorMessage);
                }
            }

            // Only a successful publish notifies the client dispatcher with the request, notice
            // and dossier country. The data-invalid action stops after the commit.
            if (action == ActionNameEnum.procedurerequest_published)
            {
                ClientDispatcher dispatcher = new ClientDispatcher();

                dispatcher.SendFinishPublishRequest(procedureRequest.Data.Id, procedureRequest.PPI, procedureRequest.UniqueIdentifier, contractNoticeUniqueIdentifier, dossier.ProcedureCountryCode, "", true, calledBy);
            }

            // The return value is always true, and failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Builds the same system transaction context as the request path, then picks one of two
        /// transactions.
        /// </summary>
        private bool ExecuteProcurementContractAction(ProcurementContract contract, ProcedureProfileInstance ppi, ActionNameEnum action)
        {
            string exchangeName = "CommitDocumentInstanceChangeBusinessTransaction";
            ApplicationInfo applicationInfo = new ApplicationInfo
            {
                ClientApplicationDateTime = DateTime.UtcNow,
                ClientApplicationName = CommonLibrary.Common.ApplicationNamesEnum.Service
            };
            SessionInfo sessionInfo = new SessionInfo
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            ProcessInfo processInfo = new ProcessInfo
            {
                ProcessCode = contract.PPI,
                ProcessCodeBuyerSide = contract.PPI,
                DocumentIdentifier = contract.UniqueIdentifier,
                DocumentType = contract.ClassName
            };

            var calledBy = new BusinessTransaction(exchangeName, applicationInfo, sessionInfo, processInfo);

            // A pushed action on a contract whose base state is not ContractValid goes through
            // SendContractToSupplier. Every other case is committed as a plain document change,
            // which includes the data-invalid action and a push on a contract that is already
            // valid. BaseState.Value throws if the contract has no base state.
            if (contract.BaseState.Value != ProcurementContractStateEnum.ContractValid && action == ActionNameEnum.contract_pushedToXvergabe)
            {
                StepMetaData stepMetaData = ProcedureProfileHelper.GetStepMetaData(contract, ppi, calledBy);
                stepMetaData.ExecutedActionName = action.ToString();

                using (SendContractToSupplierBusinessTransaction commitTransaction = new SendContractToSupplierBusinessTransaction(calledBy))
                {
                    commitTransaction.Input = new SendContractToSupplierBusinessTransactionInput()
                    {
                        SupplierCompanyCode = contract.SupplierCompanyCode,
                        CurrentStep = stepMetaData,
                        Contract = contract,
                        FinancialDossier = FinancialDossier.Repository.GetByUniqueIdentifier(contract.FinancialDossierUniqueIdentifier)
                    };

                    // This branch does not inspect any output error message, so only an exception
                    // thrown by Execute marks the push as failed.
                    commitTransaction.Execute();
                }
            }
            else
            {
                StepMetaData stepMetaData = ProcedureProfileHelper.GetStepMetaData(contract, ppi, calledBy);
                stepMetaData.ExecutedActionName = action.ToString();

                using (CommitDocumentInstanceChangeBusinessTransaction commitTransaction = new CommitDocumentInstanceChangeBusinessTransaction(calledBy))
                {
                    commitTransaction.Input = new CommitDocumentInstanceChangeBusinessTransactionInput();
                    commitTransaction.Input.CurrentStep = stepMetaData;
                    commitTransaction.Input.Document = contract;
                    commitTransaction.Input.ChangeEffectiveDate = DateTime.Now;
                    commitTransaction.Execute();

                    // As in the request path, a commit error message is raised as an exception,
                    // and the callers turn it into err.
                    if (!string.IsNullOrEmpty(commitTransaction.Output.ErrorMessage))
                    {
                        throw new Exception("An error has ocurred in method: ArchivePreviousMergedReply, action: CommitDocumentInstanceChangeBusinessTransaction! " + commitTransaction.Output.ErrorMessage);
                    }
                }
            }

            // Like ExecuteRequestAction, this method returns true unless an exception is thrown.
            return true;
        }
        #endregion
        #endregion
    }
}

/*
 * Sends a procurement contract to its supplier through the procedure profile. Execute sets the
 * contract's State from the step's action. It then looks up the base state that the profile
 * assigns to that new state and persists the contract. Nothing is caught, so an unknown or
 * undefined action throws before Persist and the stored contract is left as it was. The order
 * matters: the base state lookup needs the State that the first call has just set.
 */
using System;
using Fenlalio.CommonLibrary.BusinessTransactions;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.Engine.Entities;

namespace NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions
{
    /// <summary>
    /// Sends a contract to its supplier: applies the step's action, takes the base state that the profile gives and persists the contract.
    /// </summary>
    public class SendContractToSupplierBusinessTransaction : IDisposable
    {
        public SendContractToSupplierBusinessTransaction(BusinessTransaction calledBy)
        {
            this.CalledBy = calledBy;
        }

        public BusinessTransaction CalledBy { get; private set; }
        public SendContractToSupplierBusinessTransactionInput Input { get; set; }

        public void Execute()
        {
            ProcurementContract contract = this.Input.Contract;

            ProcedureProfileHelper.ChangeDocumentAccordingToStep(this.Input.CurrentStep, contract);
            // With the sample profile, the new State "PushedToXVergabe" yields SentToSupplier, and
            // "XVergabeDataInvalid" yields Draft. A state that no transition of this document
            // leads to yields null, so BaseState becomes null.
            contract.BaseState = ProcedureProfileHelper.GetBaseState<ProcurementContractStateEnum>(contract.ProfileDocUniqueName, contract.State, this.Input.CurrentStep.ProcedureProfile);
            contract.Persist();
        }

        public void Dispose()
        {
        }
    }

    public class SendContractToSupplierBusinessTransactionInput
    {
        public string SupplierCompanyCode { get; set; }
        public StepMetaData CurrentStep { get; set; }
        public ProcurementContract Contract { get; set; }
        public FinancialDossier FinancialDossier { get; set; }
    }
}

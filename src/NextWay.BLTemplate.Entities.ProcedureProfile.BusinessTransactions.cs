/*
 * Applies the action recorded in a step to a profile document and persists the document. Execute
 * creates a new Output on each call. Any exception raised inside it, such as a null Input, an
 * unknown action name or an action the profile does not define, is caught, and its message goes to
 * Output.ErrorMessage. Callers must therefore check that message rather than catch. Execute sets
 * only State, not BaseState. Dispose does nothing, so wrapping the transaction in a using block
 * has no effect on the outcome.
 */
using System;
using Fenlalio.CommonLibrary.BusinessTransactions;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.Engine.Entities;

namespace NextWay.BLTemplate.Entities.ProcedureProfile.BusinessTransactions
{
    /// <summary>
    /// Applies the step's action to a document through its procedure profile and persists the document.
    /// </summary>
    public class CommitDocumentInstanceChangeBusinessTransaction : IDisposable
    {
        public CommitDocumentInstanceChangeBusinessTransaction(BusinessTransaction calledBy)
        {
            this.CalledBy = calledBy;
        }

        public BusinessTransaction CalledBy { get; private set; }
        public CommitDocumentInstanceChangeBusinessTransactionInput Input { get; set; }
        public CommitDocumentInstanceChangeBusinessTransactionOutput Output { get; private set; }

        public void Execute()
        {
            this.Output = new CommitDocumentInstanceChangeBusinessTransactionOutput();
            try
            {
                // If the state change throws, Persist is never reached and State keeps its old
                // value. If Persist throws, the new State stays on the object in memory.
                ProcedureProfileHelper.ChangeDocumentAccordingToStep(this.Input.CurrentStep, this.Input.Document);
                this.Input.Document.Persist();
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception and its stack trace are dropped.
                this.Output.ErrorMessage = ex.Message;
            }
        }

        public void Dispose()
        {
        }
    }

    public class CommitDocumentInstanceChangeBusinessTransactionInput
    {
        public StepMetaData CurrentStep { get; set; }
        public ProfileDocument Document { get; set; }
        public DateTime ChangeEffectiveDate { get; set; }
    }

    public class CommitDocumentInstanceChangeBusinessTransactionOutput
    {
        public string ErrorMessage { get; set; }
    }
}

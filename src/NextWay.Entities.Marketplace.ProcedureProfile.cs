/*
 * Holds procedure profile instances and the helper that moves profile documents between states
 * according to them. Each transition names a document by its ProfileDocUniqueName, an action, the
 * State that the action sets, and the name of a base state. ChangeDocumentAccordingToStep parses
 * the step's executed action name and passes it to ChangeDocumentAccordingToAction, which sets
 * State from the matching transition or throws. GetBaseState works the other way round: from a
 * document's current State it finds the base state. GetPPI resolves a document's profile through
 * the static repository by the document's PPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Entities;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.Engine.Entities;
using NextWay.ProcurementProcedureProfile.MetaModel;

namespace NextWay.Entities.Marketplace.ProcedureProfile
{
    /// <summary>
    /// A procedure profile instance (PPI): its catalog procedure and, per document and action, the state that the action leads to.
    /// </summary>
    public class ProcedureProfileInstance : EntityBase
    {
        /// <summary>
        /// One static repository for the process. GetPPI and the sample loader both go through it.
        /// </summary>
        public static readonly ProcedureProfileInstanceRepository Repository = new ProcedureProfileInstanceRepository();

        public string CatalogName { get; set; }
        public List<ProcedureProfileTransition> Transitions { get; set; } = new List<ProcedureProfileTransition>();
    }

    public class ProcedureProfileTransition
    {
        public string DocumentName { get; set; }
        public ActionNameEnum Action { get; set; }
        public string TargetState { get; set; }
        public string TargetBaseState { get; set; }
    }

    public class ProcedureProfileInstanceRepository : EntityRepository<ProcedureProfileInstance>
    {
        public ProcedureProfileInstance GetProcedureProfileInstanceByUniqueIdentifier(string uniqueIdentifier)
        {
            return this.GetByUniqueIdentifier(uniqueIdentifier);
        }
    }

    public static class ProcedureProfileHelper
    {
        public static ProcedureProfileInstance GetPPI(ProfileDocument document)
        {
            return ProcedureProfileInstance.Repository.GetProcedureProfileInstanceByUniqueIdentifier(document.PPI);
        }

        public static void ChangeDocumentAccordingToAction(ProcedureProfileInstance ppi, ProfileDocument document, ActionNameEnum action)
        {
            // Matches on both document name and action, and the first matching transition wins.
            ProcedureProfileTransition transition = ppi.Transitions.FirstOrDefault(t => t.DocumentName == document.ProfileDocUniqueName && t.Action == action);
            if (transition == null)
            {
                // Thrown before State is touched, so the document keeps its previous state.
                throw new InvalidOperationException(string.Format("Action '{0}' is not defined for document '{1}' in procedure profile '{2}'.", action, document.ProfileDocUniqueName, ppi.UniqueIdentifier));
            }

            // Only State changes here. Setting BaseState is left to the caller, for example
            // through GetBaseState.
            document.State = transition.TargetState;
        }

        internal static void ChangeDocumentAccordingToStep(StepMetaData step, ProfileDocument document)
        {
            // Enum.Parse is case-sensitive. An executed action name that names no ActionNameEnum
            // member throws ArgumentException, and a null name throws ArgumentNullException.
            ChangeDocumentAccordingToAction(step.ProcedureProfile, document, (ActionNameEnum)Enum.Parse(typeof(ActionNameEnum), step.ExecutedActionName));
        }

        public static T? GetBaseState<T>(string profileDocUniqueName, string state, ProcedureProfileInstance ppi) where T : struct
        {
            ProcedureProfileTransition transition = ppi.Transitions.FirstOrDefault(t => t.DocumentName == profileDocUniqueName && t.TargetState == state);
            // TargetBaseState is parsed into T, for example "SentToSupplier" into the contract's
            // state enum. A name that T lacks makes Enum.Parse throw.
            return transition == null ? (T?)null : (T)Enum.Parse(typeof(T), transition.TargetBaseState);
        }

        public static StepMetaData GetStepMetaData(ProfileDocument document, ProcedureProfileInstance ppi, BusinessTransaction calledBy)
        {
            // Returns a step bound only to the profile. ExecutedActionName must be set on it
            // before it is passed to ChangeDocumentAccordingToStep.
            return new StepMetaData { ProcedureProfile = ppi };
        }
    }
}

/*
 * Declares the tendering entities: procedure requests and procurement contracts, which share the
 * profile document base with its PPI, string state and integration errors, plus buyer and
 * financial dossiers. Each entity class exposes one static repository for its type. The enums give
 * the typed base states, accepted bid formats and contract scope. Related records are held as
 * string codes and identifiers, or as direct object references on the buyer dossier.
 */
using System;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Common;
using NextWay.Entities.Marketplace.Common;
using NextWay.Entities.Marketplace.Operations;

namespace NextWay.Entities.Marketplace.Tendering
{
    /// <summary>
    /// Members take the implicit values 0 and 1, so inserting or reordering members changes their
    /// numeric values.
    /// </summary>
    public enum ProcedureRequestStateEnum
    {
        Draft,
        Published
    }

    public enum ProcurementContractStateEnum
    {
        Draft,
        SentToSupplier,
        ContractValid
    }

    public enum AcceptedBidsFormatEnum
    {
        Electronical,
        Physical,
        ElectronicalAndPhysical
    }

    public enum ContractScopeEnum
    {
        National,
        EU
    }

    /// <summary>
    /// A document that moves through the states of its procedure profile instance (PPI).
    /// </summary>
    public abstract class ProfileDocument : EntityBase
    {
        public string PPI { get; set; }
        public string ProfileDocUniqueName { get; set; }
        /// <summary>
        /// A free string, separate from the typed BaseState that each subclass declares; the two
        /// are set independently.
        /// </summary>
        public string State { get; set; }
        public string IntegrationErrors { get; set; }
    }

    public class ProcedureRequest : ProfileDocument
    {
        /// <summary>
        /// The static readonly field is created once per type and shared by every caller.
        /// </summary>
        public static readonly EntityRepository<ProcedureRequest> Repository = new EntityRepository<ProcedureRequest>();

        /// <summary>
        /// Initialised on construction, so Data is not null unless a caller assigns null.
        /// </summary>
        public ProcedureRequestData Data { get; set; } = new ProcedureRequestData();
        /// <summary>
        /// Nullable, so null means no state was set, which differs from Draft, the enum's default
        /// value.
        /// </summary>
        public ProcedureRequestStateEnum? BaseState { get; set; }
        public string BuyerDossierUniqueIdentifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// All three dates are nullable, so an unset date is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? RequestOnlinePublishingDate { get; set; }
        public DateTime? OpeningRepliesDate { get; set; }
        public DateTime? DueDateForReceivingReplies { get; set; }
        public AcceptedBidsFormatEnum? AcceptedBidsFormat { get; set; }
    }

    public class ProcedureRequestData
    {
        public int Id { get; set; }
    }

    public class BuyerDossier : EntityBase
    {
        public static readonly EntityRepository<BuyerDossier> Repository = new EntityRepository<BuyerDossier>();

        /// <summary>
        /// Derives directly from EntityBase, so this PPI is its own property and not the one from
        /// ProfileDocument.
        /// </summary>
        public string PPI { get; set; }
        public CompanyReference ManagingAuthority { get; set; }
        public bool? SameAddressOfOperation { get; set; }
        public Operation Operation { get; set; }
        public string ContractLocationUniqueIdentifier { get; set; }
        public ContractScopeEnum? ContractScope { get; set; }
        public Category Category { get; set; }
        public string LegalFrameworkCode { get; set; }
        public string ProcedureCountryCode { get; set; }
    }

    public class ProcurementContract : ProfileDocument
    {
        public static readonly EntityRepository<ProcurementContract> Repository = new EntityRepository<ProcurementContract>();

        public ProcurementContractStateEnum? BaseState { get; set; }
        public string SupplierCompanyCode { get; set; }
        public string FinancialDossierUniqueIdentifier { get; set; }
    }

    public class FinancialDossier : EntityBase
    {
        /// <summary>
        /// Adds no properties of its own and carries only what EntityBase provides.
        /// </summary>
        public static readonly EntityRepository<FinancialDossier> Repository = new EntityRepository<FinancialDossier>();
    }
}

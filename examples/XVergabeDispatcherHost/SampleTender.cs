/*
 * Fills the platform's in-memory store with one tender. The tender has a procedure profile
 * instance, the buying company, a buyer dossier with its location and CPV category, a draft
 * procedure request with its contract notice, and a draft procurement contract with its financial
 * dossier. Every document carries the same PPI, so the profile helper resolves all of them to the
 * profile persisted first. The profile's four transitions send each document's XVergabe success
 * action to a published or sent state, and its data-invalid action back to Draft. Location
 * reference data goes into the process-wide LocationRefDataCache rather than the store.
 */
using System;
using Fenlalio.CommonLibrary.Entities.Common;
using Fenlalio.ReferenceData.Entities.Core;
using NextWay.Entities.Marketplace.Common;
using NextWay.Entities.Marketplace.Operations;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.References;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.ProcurementProcedureProfile.MetaModel;
using NextWay.ReferenceData.Entities.Client.Helpers;
using NextWay.Services.Community.Contracts.Common;
using NextWay.Services.Community.Contracts.Tendering;

namespace XVergabeDispatcherHost
{
    /// <summary>
    /// One small tender, loaded into the platform's in-memory store as the platform would hold it.
    /// </summary>
    public static class SampleTender
    {
        /// <summary>
        /// These constants are the keys that Program uses to read the entities back after Load.
        /// </summary>
        public const string PPI = "PPI-1";
        public const string DossierUniqueIdentifier = "BD-1";
        public const string RequestUniqueIdentifier = "REQ-1";
        public const string ContractNoticeUniqueIdentifier = "CN-1";
        public const string ContractUniqueIdentifier = "CON-1";

        public static void Load()
        {
            // Each transition's TargetBaseState must name a member of its document's state enum,
            // because ProcedureProfileHelper.GetBaseState turns it into that enum with Enum.Parse.
            ProcedureProfileInstance ppi = new ProcedureProfileInstance { UniqueIdentifier = PPI, CatalogName = "DE-06-Offenes_Verfahren" };
            ppi.Transitions.Add(Transition("ProcedureRequest", ActionNameEnum.procedurerequest_published, "PublishedOnXVergabe", "Published"));
            // The request and the contract share the target state "XVergabeDataInvalid".
            // GetBaseState also matches on the document name, so each resolves to its own
            // transition.
            ppi.Transitions.Add(Transition("ProcedureRequest", ActionNameEnum.procedurerequest_publishDataInvalid, "XVergabeDataInvalid", "Draft"));
            // After contract_pushedToXvergabe, for example, the contract's State becomes
            // "PushedToXVergabe". GetBaseState then finds this transition by that state and gives
            // the base state "SentToSupplier".
            ppi.Transitions.Add(Transition("ProcurementContract", ActionNameEnum.contract_pushedToXvergabe, "PushedToXVergabe", "SentToSupplier"));
            ppi.Transitions.Add(Transition("ProcurementContract", ActionNameEnum.contract_pushToXVergabDataInvalid, "XVergabeDataInvalid", "Draft"));
            ppi.Persist();

            // The dossier's ManagingAuthority below refers to this company only by the code
            // BUYER-1.
            new CompanyRef { CompanyCode = "BUYER-1", CommercialName = "Stadt Musterstadt (Vergabestelle)" }.Persist();

            // Builds a three-level chain, country, region and city, linked through ParentLocation.
            // Starting from the city code, the region and the country are reached through the
            // parents.
            LocationRefData country = new LocationRefData { Code = "DE", Level = 1, Description = new LocalizedText { Value = "Deutschland" } };
            LocationRefData region = new LocationRefData { Code = "DE-BY", Level = 2, Description = new LocalizedText { Value = "Bayern" }, ParentLocation = country };
            LocationRefData city = new LocationRefData { Code = "DE-BY-MUC", Level = 3, Description = new LocalizedText { Value = "Muenchen" }, ParentLocation = region };
            foreach (LocationRefData location in new[] { country, region, city })
            {
                // Each location is cached under its own code, so a lookup of the city's code
                // returns the whole chain.
                LocationRefDataCache.Instance.Set(location.Code, location);
            }

            // The dossier's Operation points to this location as "LOC-1", and
            // SameAddressOfOperation is true.
            new LocationDataContract { UniqueIdentifier = "LOC-1", SelectedLocationCode = city.Code, StreetAddress = "Marienplatz 8", ZipCode = "80331" }.Persist();

            Category category = new Category { MetaModelUniqueName = "CPV" };
            // The only item is flagged IsMain, so Category.GetMainCategory returns it.
            category.Items.Add(new CategoryItem { CategoryRefDataCode = "45000000-7", IsMain = true });
            new BuyerDossier
            {
                UniqueIdentifier = DossierUniqueIdentifier,
                PPI = PPI,
                ManagingAuthority = new CompanyReference { CompanyCode = "BUYER-1" },
                SameAddressOfOperation = true,
                Operation = new Operation { LocationUniqueIdentifier = "LOC-1" },
                ContractScope = ContractScopeEnum.National,
                Category = category,
                LegalFrameworkCode = "VOB",
                ProcedureCountryCode = "DE"
            }.Persist();

            // Starts in State "Draft" with the matching BaseState, the state from which the
            // profile's publish transitions lead. The due date for replies lies one day before the
            // opening of replies.
            new ProcedureRequest
            {
                UniqueIdentifier = RequestUniqueIdentifier,
                Data = new ProcedureRequestData { Id = 1 },
                PPI = PPI,
                ProfileDocUniqueName = "ProcedureRequest",
                State = "Draft",
                BaseState = ProcedureRequestStateEnum.Draft,
                BuyerDossierUniqueIdentifier = DossierUniqueIdentifier,
                Name = "Sanierung Grundschule Nord",
                Description = "Dach- und Fassadensanierung der Grundschule Nord",
                RequestOnlinePublishingDate = new DateTime(2026, 12, 1),
                OpeningRepliesDate = new DateTime(2027, 1, 15),
                DueDateForReceivingReplies = new DateTime(2027, 1, 14),
                AcceptedBidsFormat = AcceptedBidsFormatEnum.Electronical
            }.Persist();

            // The notice is tied to the request only by RequestUniqueIdentifier, and the map
            // command passes the notice's identifier to the mapper.
            new ContractNotice { UniqueIdentifier = ContractNoticeUniqueIdentifier, PPI = PPI, RequestUniqueIdentifier = RequestUniqueIdentifier }.Persist();
            // Persisted before the contract, which refers to it as "FD-1".
            new FinancialDossier { UniqueIdentifier = "FD-1" }.Persist();

            new ProcurementContract
            {
                UniqueIdentifier = ContractUniqueIdentifier,
                PPI = PPI,
                ProfileDocUniqueName = "ProcurementContract",
                State = "Draft",
                BaseState = ProcurementContractStateEnum.Draft,
                SupplierCompanyCode = "SUPPLIER-1",
                FinancialDossierUniqueIdentifier = "FD-1"
            }.Persist();
        }

        /// <summary>
        /// Builds one transition. The document name must equal the document's ProfileDocUniqueName
        /// for the helper to match it.
        /// </summary>
        private static ProcedureProfileTransition Transition(string documentName, ActionNameEnum action, string targetState, string targetBaseState)
        {
            return new ProcedureProfileTransition { DocumentName = documentName, Action = action, TargetState = targetState, TargetBaseState = targetBaseState };
        }
    }
}

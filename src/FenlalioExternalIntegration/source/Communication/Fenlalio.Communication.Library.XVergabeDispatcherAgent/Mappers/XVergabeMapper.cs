/*
 * Builds an XVergabe contract notice (ContractType) from a buyer dossier and a procedure request.
 * MapContract is the entry point: it resolves the procedure profile's catalog name once, then
 * fills a common section and a receiver-specific section, whose Map* helpers read the dossier and
 * call the common location service, the company and procedure-profile repositories, the
 * categorization cache and app settings. The Map* methods translate domain values into XVergabe
 * codes and hand construction to the Create* factories, which set required fields and copy
 * optional ones only when non-empty. MapCPVCodes and MapCategory assign an empty CPV
 * categorization to dossier.Category when it is null, so the caller's dossier is changed. Mapping
 * failures throw a plain Exception whose Data holds a string "Code": 100 to 103 for dossier data
 * that cannot be mapped, 404 for missing configuration.
 */
using System;
using NextWay.Entities.Marketplace.Tendering;
using Fenlalio.Communication.Library.MBD.Model;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Services.Community.Contracts.Common;
using Fenlalio.ReferenceData.Entities.Core;
using NextWay.ReferenceData.Entities.Client.Helpers;
using Fenlalio.CommonLibrary.SOA;
using System.Configuration;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Common;
using NextWay.CategorizationSystem.MetaModel;
using NextWay.CommonBusiness.Services.Implementation.Categories;
using NextWay.Entities.Marketplace.References;
using NextWay.Entities.Marketplace.Operations;
using NextWay.Entities.Marketplace.Common;
using System.Text.RegularExpressions;
using Fenlalio.CommonLibrary.Entities.Common;

namespace Fenlalio.Communication.Library.XVergabeDispatcherAgent
{
    /// <summary>
    /// Stateless static mapper; every public method can be called on its own, but MapContract shows
    /// the intended combination and order.
    /// </summary>
    public static class XVergabeMapper
    {
        /// <summary>
        /// contractNoticeUID is only used to build the deep-link URL in the detail publication. Any
        /// mapping exception propagates unchanged, so a caller gets either a complete ContractType
        /// or an exception.
        /// </summary>
        public static ContractType MapContract(BuyerDossier dossier, ProcedureRequest request, string contractNoticeUID)
        {
            // The catalog name comes from a repository lookup, so it is fetched once here and
            // passed down instead of being looked up per section.
            string catalogName = GetCatalogName(dossier);

            // Object initializers run in written order, so CONTRACT_COMMON is built first; its
            // MapCPVCodes call is the first place that may fill dossier.Category, which
            // MapCategory then reuses when RECEIVER_SPECIFIC is built.
            return new ContractType
            {
                CONTRACT_COMMON = XVergabeMapper.MapContractCommon(catalogName, dossier, request, contractNoticeUID),
                RECEIVER_SPECIFIC = XVergabeMapper.MapReceiverSpecific(catalogName, dossier, request)
            };
        }

        /// <summary>
        /// Fills the receiver-neutral section. The catalog name only decides TYPE_OF_PROCEDURE; the
        /// dossier supplies scope, CPV, contracting type and place of delivery; the request
        /// supplies titles and dates.
        /// </summary>
        public static ContractCommonType MapContractCommon(string catalogName, BuyerDossier dossier, ProcedureRequest request, string contractNoticeUID)
        {
            var ret = new ContractCommonType();

            ret.SUBJECT_CONTRACT = request.Name;
            ret.SUBJECT_DESCRIPTION = request.Description;
            ret.TYPE_OF_PROCEDURE = XVergabeMapper.MapProcedureType(catalogName);
            ret.SCOPE_OF_PROCEDURE = XVergabeMapper.MapProcedureScope(dossier);
            // The XML serializer writes SCOPE_OF_PROCEDURE only when this flag is true, and
            // MapProcedureScope always returns a value, so the flag is fixed.
            ret.SCOPE_OF_PROCEDURESpecified = true;
            // MapCPVCodes runs before any category lookup in this tree, so when the dossier has no
            // categorization it is created here.
            ret.CPV = XVergabeMapper.MapCPVCodes(dossier);
            // MapReceiverBundDe calls MapContractingType again, so an unknown legal framework
            // makes this line throw code 103 before the receiver section is reached.
            ret.CONTRACTING_TYPE = XVergabeMapper.MapContractingType(dossier);
            // The flag follows the nullable date, so a request with no publishing date leaves the
            // element out of the XML instead of writing DateTime's default value.
            ret.DATE_OF_PUBLICATIONSpecified = request.RequestOnlinePublishingDate.HasValue;
            if (request.RequestOnlinePublishingDate != null)
            {
                ret.DATE_OF_PUBLICATION = request.RequestOnlinePublishingDate.Value;
            }
            
            // Same pattern as the publication date: without an opening date for replies,
            // DATE_OF_EXPIRATION is omitted rather than set to a default.
            ret.DATE_OF_EXPIRATIONSpecified = request.OpeningRepliesDate.HasValue;
            if (request.OpeningRepliesDate != null)
            {
                ret.DATE_OF_EXPIRATION = request.OpeningRepliesDate.Value;
            }
            
            // Throws code 404 when either XVergabe app setting is missing, so configuration errors
            // appear while the common section is being built.
            ret.DETAIL_PUBLICATION = XVergabeMapper.MapDetailPublication(dossier, request, contractNoticeUID);

            // The category is left out of the common section on purpose; the category letter goes
            // only into the RECEIVER_BUND_DE section.
            ret.CATEGORYSpecified = false;
            // Calls the remote location service; MapReceiverBundDe calls it again, so one
            // MapContract makes two identical lookups.
            var placeOfDelivery = XVergabeMapper.MapPlaceOfDelivery(dossier);
            if (placeOfDelivery != null)
            {
                ret.PLACE_OF_DELIVERY = new AddressType1[] { placeOfDelivery };
            }
            else
            {
                // When the location lookup returns nothing, an empty array is assigned instead of
                // null, so the element is present but has no address entries.
                ret.PLACE_OF_DELIVERY = new AddressType1[] { };
            }

            return ret;
        }

        /// <summary>
        /// Wraps the single supported receiver section. catalogName is passed through to
        /// MapReceiverBundDe unchanged.
        /// </summary>
        public static ReceiverSpecificType MapReceiverSpecific(string catalogName, BuyerDossier dossier, ProcedureRequest request)
        {
            return new ReceiverSpecificType
            {
                RECEIVER_BUND_DE = XVergabeMapper.MapReceiverBundDe(catalogName, dossier, request)
            };
        }

        /// <summary>
        /// Fills the receiver-specific section: category letter, authority name, tender due date,
        /// contracting type and place of delivery.
        /// </summary>
        public static ReceiverBundDeType MapReceiverBundDe(string catalogName, BuyerDossier dossier, ProcedureRequest request)
        {
            var ret = new ReceiverBundDeType();

            // Repeats the CPV main-category lookup done in MapCPVCodes; throws code 102 when the
            // dossier has no main category.
            ret.CATEGORY = XVergabeMapper.MapCategory(dossier);


            // The company repository is queried by the managing authority's company code; its
            // CommercialName becomes the authority name.
            ret.CONTRACTING_AUTHORITY_NAME = XVergabeMapper.GetContractingAuthorityName(dossier);
            // Precondition: DueDateForReceivingReplies must have a value, or Nullable.Value throws
            // InvalidOperationException. Unlike the common-section dates, there is no Specified
            // flag here to skip it.
            ret.TENDER_DUE_DATE = request.DueDateForReceivingReplies.Value;
            ret.CONTRACTING_TYPE = XVergabeMapper.MapContractingType(dossier);

            // Same lookup and same empty-array fallback as in MapContractCommon, so both sections
            // carry the same place of delivery.
            var placeOfDelivery = XVergabeMapper.MapPlaceOfDelivery(dossier);
            if (placeOfDelivery != null)
            {
                ret.PLACE_OF_DELIVERY = new AddressType1[] { placeOfDelivery };
            }
            else
            {
                ret.PLACE_OF_DELIVERY = new AddressType1[] { };
            }

            return ret;
        }

        /// <summary>
        /// Resolves the contract's location through the common service and cached location
        /// reference data, and turns it into an address. It returns null when the service gives no
        /// result, and throws code 100 when no city can be found in the location hierarchy.
        /// </summary>
        public static AddressType1 MapPlaceOfDelivery(BuyerDossier dossier)
        {
            AddressType1 placeOfDelivery = null;

            string contractLocationUniqueIdentifier = string.Empty;

            // Comparing the nullable flag with true makes both null and false use the dossier's
            // own contract location; only an explicit true takes the operation's location.
            if (dossier.SameAddressOfOperation == true)
            {
                contractLocationUniqueIdentifier = dossier.Operation.LocationUniqueIdentifier;
            }
            else
            {
                contractLocationUniqueIdentifier = dossier.ContractLocationUniqueIdentifier;
            }

            // The service client is created per call and disposed by the using block once the
            // lookup and address building are done.
            using (var commonClient = new CommonServiceClient())
            {
                //setting locationcode
                var searchLocationRequest = new LocationGetByUniqueIdentifierRequestMessage(new RequestMessageInfo()
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    CompanyCode = dossier.ManagingAuthority.CompanyCode,
                    UserCode = CommonSettings.SystemUserCode
                })
                {
                    UniqueIdentifier = contractLocationUniqueIdentifier
                };

                // The returned QueryResult supplies the selected location code plus the street and
                // zip code used in the address.
                var searchLocationResponse = commonClient.LocationGetByUniqueIdentifier(searchLocationRequest);
                if (searchLocationResponse != null && searchLocationResponse.QueryResult != null)
                {
                    // The location code is turned into a cached reference-data node that links to
                    // its parent, which the loop below walks up.
                    var location = NextWay.ReferenceData.Entities.Client.Helpers.LocationRefDataCache.Instance.Get(searchLocationResponse.QueryResult.SelectedLocationCode);

                    string code = string.Empty;
                    string city = string.Empty;

                    // Walks up the hierarchy to level 1, choosing the city on the way. A level-3
                    // name always wins; a level-2 name is used only if no level 3 came before it.
                    // Example: starting at level 4, the level-3 parent sets city, level 2 is
                    // skipped because city is set, and the loop stops at level 1. Levels above 3
                    // never supply the city.
                    while (location.Level > 1)
                    {
                        if (location.Level == 3)
                        {
                            city = location.Description.Value;
                        }

                        if (location.Level == 2 && string.IsNullOrEmpty(city))
                        {
                            city = location.Description.Value;
                        }

                        // Each step needs a non-null parent until a level of 1 or lower is
                        // reached; the loop has no other exit.
                        location = location.ParentLocation;
                    }

                    // The level-1 node's code becomes the country code. If the walk ended below
                    // level 1, code stays empty and the country carries an empty code.
                    if (location.Level == 1)
                    {
                        code = location.Code;
                    }

                    // A location already at level 1, or a chain with no level-2 or level-3 node,
                    // leaves city empty. CITY is the one address field that is always set, so this
                    // is treated as a hard failure.
                    if (string.IsNullOrEmpty(city))
                    {
                        var ex = new Exception(string.Format("Place of Delivery mapping failed. The city mandatory field is not present for buyer dossier {0}", dossier.UniqueIdentifier));
                        // Callers read Data["Code"] to tell mapping failures apart; 100 marks a
                        // missing city.
                        ex.Data.Add("Code", "100");

                        throw ex;
                    }

                    // CreateAddress1 copies street and zip code only when non-empty, so blank
                    // service fields are left out of the address.
                    placeOfDelivery = XVergabeMapper.CreateAddress1(
                        city: city,
                        street: searchLocationResponse.QueryResult.StreetAddress,
                        postalCode: searchLocationResponse.QueryResult.ZipCode,
                        country: XVergabeMapper.CreateCountry(code: code));
                }
            }

            return placeOfDelivery;
        }

        /// <summary>
        /// Maps the procedure-profile catalog name to an XVergabe procedure type code. Each code is
        /// reached from exactly two catalog names, and matching is exact and case-sensitive, so any
        /// other spelling throws code 101.
        /// </summary>
        public static ProcedureTypeType MapProcedureType(string catalogName)
        {
            ProcedureTypeType type = null;

            switch (catalogName)
            {
                case "DE-01-Nationale_Offentliche_Ausschreibung":
                case "DE-08-Offentliche_Ausschreibung":
                    type = XVergabeMapper.CreateProcedureType("PUBLIC_TENDER");
                    break;
                case "DE-03-Beschrankte_Ausschreibung_Mit_Offentlichem_Teilnahmewettbewerb":
                case "DE-10-Beschrankte_Ausschreibung_Nach_offentlichem_Teilnahmewettbewerb":
                    type = XVergabeMapper.CreateProcedureType("RESTRICTED_TENDER_WITH_PARTICIPATION_CONTEST");
                    break;
                case "DE-05-Freihandige_Vergabe_Mit_Offentlichem_Teilhnamewettbewerb":
                case "DE-12-Freihandige_Vergabe_Mit_Offentlichem_Teilnahmewettbewerb":
                    type = XVergabeMapper.CreateProcedureType("SINGLE_TENDER_AUCTION_WITH_PARTICIPATION_CONTEST");
                    break;
                case "DE-06-Offenes_Verfahren":
                case "DE-13-Offenes_Verfahren":
                    type = XVergabeMapper.CreateProcedureType("OPEN_PROCEDURE");
                    break;
                case "DE-07-Nicht_Offenes_Verfahren":
                case "DE-14-Nicht_Offenes_Verfahren":
                    type = XVergabeMapper.CreateProcedureType("RESTRICTED_PROCEDURE");
                    break;
                default:
                    var ex = new Exception(string.Format("ProcedureType mapping failed. The procedure {0} was not found.", catalogName));
                    ex.Data.Add("Code", "101");

                    throw ex;
            }

            return type;
        }

        /// <summary>
        /// Returns payment terms whose three required fields are empty strings; the optional bank,
        /// BIC, IBAN and purpose fields stay unset.
        /// </summary>
        public static TermsOfPaymentType MapTermsOfPayment()
        {
            return XVergabeMapper.CreateTermsOfPayment(
                accountHolder: string.Empty,
                accountNumber: string.Empty,
                bankCode: string.Empty);
        }

        /// <summary>
        /// Builds the editorial-office contact from a domain contact. The display name is passed
        /// separately because the Contact fields used here are only address and communication data.
        /// </summary>
        public static QueryFromTheEditorialOfficeType MapQueryFromTheEditorialOffice(string name, NextWay.Entities.Marketplace.Common.Contact contact)
        {
            // The contact's country code is copied as is; CreateCountry does not check it.
            var country = XVergabeMapper.CreateCountry(code: contact.CountryCode);
            var address = XVergabeMapper.CreateAddress(
                city: contact.City,
                street: contact.StreetAddress,
                postalCode: contact.ZipCode,
                state: contact.State,
                country: country);

            var queryFromTheEditorialOffice = XVergabeMapper.CreateQueryFromTheEditorialOffice(
                name: name,
                email: contact.EmailAddress,
                phone: contact.PhoneNumber,
                fax: contact.FaxNumber,
                address: address);

            return queryFromTheEditorialOffice;
        }

        /// <summary>
        /// Precondition: AcceptedBidsFormat must have a value, or .Value throws. Each of the three
        /// enum values sets the electronic and postal flags; any other value falls through and the
        /// method returns null.
        /// </summary>
        public static FormOfBiddingDocumentsType MapFormOfBiddingDocuments(ProcedureRequest request)
        {
            FormOfBiddingDocumentsType formOfBiddingDocuments = null;

            switch (request.AcceptedBidsFormat.Value)
            {
                case AcceptedBidsFormatEnum.Electronical:
                    formOfBiddingDocuments = XVergabeMapper.CreateFormOfBiddingDocuments(
                        electronically: true,
                        postal: false);
                    break;
                case AcceptedBidsFormatEnum.Physical:
                    formOfBiddingDocuments = XVergabeMapper.CreateFormOfBiddingDocuments(
                        electronically: false,
                        postal: true);
                    break;
                case AcceptedBidsFormatEnum.ElectronicalAndPhysical:
                    formOfBiddingDocuments = XVergabeMapper.CreateFormOfBiddingDocuments(
                        electronically: true,
                        postal: true);
                    break;
            }

            return formOfBiddingDocuments;
        }

        /// <summary>
        /// Fixed transport mode: documents are marked as electronic only, never postal.
        /// </summary>
        public static DocumentTransportationType MapDocumentTransportation()
        {
            return XVergabeMapper.CreateDocumentTransportation(
                electronically: true,
                postal: false);
        }

        /// <summary>
        /// Returns an execution-information element with duration, from and until all unset,
        /// because no values are passed to the factory.
        /// </summary>
        public static ExecutionInformationType MapExecutionInformation()
        {
            return XVergabeMapper.CreateExecutionInformation();
        }

        /// <summary>
        /// Both app settings are format strings. XVergabeProviderID gets the abbreviated authority
        /// name as {0}, and XVergabeContractNoticeURL gets contractNoticeUID as {0}. Example: a
        /// provider setting "P-{0}" with the name "ExampleCity" gives "P-ExampleCity".
        /// </summary>
        public static DetailPublicationType MapDetailPublication(BuyerDossier dossier, ProcedureRequest request, string contractNoticeUID)
        {
            // The two checks run before any formatting, so a missing key shows up as code 404 with
            // the config file path rather than as a null-argument error from string.Format.
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["XVergabeProviderID"]))
            {
                var ex = new Exception(string.Format("Configuration Key \"{0}\" was not found in configuration \"{1}\"", "XVergabeProviderID", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
                ex.Data.Add("Code", "404");

                throw ex;
            }
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["XVergabeContractNoticeURL"]))
            {
                var ex = new Exception(string.Format("Configuration Key \"{0}\" was not found in configuration \"{1}\"", "XVergabeContractNoticeURL", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
                ex.Data.Add("Code", "404");

                throw ex;
            }

            // A setting that refers to placeholders above {0} makes string.Format throw
            // FormatException, because only one argument is supplied.
            return XVergabeMapper.CreateDetailPublication(
                providerID: string.Format(ConfigurationManager.AppSettings["XVergabeProviderID"], GetContractingAuthorityAbreviatedName(dossier)),
                procedureID: request.UniqueIdentifier,
                deeplinkURI: string.Format(ConfigurationManager.AppSettings["XVergabeContractNoticeURL"], contractNoticeUID));
        }

        /// <summary>
        /// Precondition: ContractScope must have a value. EU maps to INTERNATIONAL; National and
        /// any other enum value leave the NATIONAL default.
        /// </summary>
        public static procedureScopeType MapProcedureScope(BuyerDossier dossier)
        {
            procedureScopeType type = procedureScopeType.NATIONAL;

            switch (dossier.ContractScope.Value)
            {
                case ContractScopeEnum.EU:
                    type = procedureScopeType.INTERNATIONAL;
                    break;
                case ContractScopeEnum.National:
                    type = procedureScopeType.NATIONAL;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Returns the category letter for the dossier's main CPV category. If the dossier has no
        /// categorization yet, an empty CPV one is created and stored on the dossier first. A main
        /// code that matches none of the lists below keeps the default letter A, and a missing main
        /// category throws code 102.
        /// </summary>
        public static categoryType MapCategory(BuyerDossier dossier)
        {
            categoryType type = categoryType.A;

            if (dossier.Category == null)
            {
                // adding CPV categorization

                var metamodel = CategorizationSystemConfigCacheManager.
                    Instance.
                    Get("CPV");

                // This writes to the caller's dossier, so later calls, and MapCPVCodes, see this
                // categorization instead of creating another.
                dossier.Category = CategoriesServiceAdapter.Transform(metamodel.CreateInstance());
                dossier.Category.MetaModelUniqueName = "CPV";
            }

            // The chain of checks below tests only the first two digits of the main code (see
            // TestStringValues), so every code in the same two-digit division gets the same
            // letter.
            var mainCategory = dossier.Category.GetMainCategory();

            if (mainCategory != null)
            {
                // Classificatin 98000000 = Category A

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "98000000-3" }))
                {
                    type = categoryType.A;
                }
                else
                // Classificatin 45000000 = Category B

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "45000000-7" }))
                {
                    type = categoryType.B;
                }
                else
                // Classificatin 18000000 = Category C

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "18000000-9", "37000000-8", "39000000-2", "22000000-0" }))
                {
                    type = categoryType.C;
                }
                else
                // Classificatin 50000000 = Category D

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "50000000-5", "64000000-6", "66000000-0", "70000000-1", "71000000-8", "75000000-6", "76000000-3", "77000000-0", "79000000-4", "80000000-4", "85000000-9", "90000000-7", "92000000-1" }))
                {
                    type = categoryType.D;
                }
                else
                // Classificatin 09000000 = Category E

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "09000000-3" }))
                {
                    type = categoryType.E;
                }
                else
                // Classificatin 63000000 = Category F

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "63000000-9" }))
                {
                    type = categoryType.F;
                }
                else
                // Classificatin 73000000 = Category G

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "73000000-2" }))
                {
                    type = categoryType.G;
                }
                else
                // Classificatin 48000000 = Category H
                // Classificatin 72000000 = Category H

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "48000000-8", "72000000-5" }))
                {
                    type = categoryType.H;
                }
                else
                // Classificatin 32000000 = Category I
                // Classificatin 51000000 = Category I

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "32000000-3", "51000000-9" }))
                {
                    type = categoryType.I;
                }
                else
                // Classificatin 34000000 = Category J

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "34000000-7" }))
                {
                    type = categoryType.J;
                }
                else
                // Classificatin 15000000 = Category K

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "15000000-8" }))
                {
                    type = categoryType.K;
                }
                else
                // Classificatin 55000000 = Category L
                // Classificatin 60000000 = Category L

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "55000000-0" , "60000000-8"}))
                {
                    type = categoryType.L;
                }
                else
                // Classificatin 16000000 = Category M
                // Classificatin 42000000 = Category M
                // Classificatin 31000000 = Category M
                // Classificatin 43000000 = Category M

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "16000000-5", "42000000-6", "31000000-6", "43000000-3" }))
                {
                    type = categoryType.M;
                }
                else
                // Classificatin 38000000 = Category N

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "38000000-5" }))
                {
                    type = categoryType.N;
                }
                else
                // Classificatin 24000000 = Category O

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "24000000-4" }))
                {
                    type = categoryType.O;
                }
                else
                // Classificatin 03000000 = Category P

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "03000000-1" }))
                {
                    type = categoryType.P;
                }
                else
                // Classificatin 41000000 = Category Q

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "41000000-9" }))
                {
                    type = categoryType.Q;
                }
                else
                // Classificatin 33000000 = Category R

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "33000000-0" }))
                {
                    type = categoryType.R;
                }
                else
                // Classificatin 14000000 = Category S

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "14000000-1" }))
                {
                    type = categoryType.S;
                }
                else
                // Classificatin 44000000 = Category T

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "44000000-0" }))
                {
                    type = categoryType.T;
                }
                else
                // Classificatin 35000000 = Category U

                if (mainCategory.CategoryRefDataCode.TestStringValues(new string[] { "35000000-4" }))
                {
                    type = categoryType.U;
                }

            }
            else
            {
                // Reached when the categorization exists but GetMainCategory gives null, including
                // the case where it was just created empty above.
                var ex = new Exception(string.Format("Category mapping failed. The dossier {0} has no main category.", dossier.UniqueIdentifier));
                ex.Data.Add("Code", "102");

                throw ex;
            }

            return type;
        }

        /// <summary>
        /// Returns a one-element CPV array built from the dossier's main category. It shares the
        /// lazy CPV creation with MapCategory and is the first of the two to run inside
        /// MapContract.
        /// </summary>
        public static cpv_codes[] MapCPVCodes(BuyerDossier dossier)
        {
            // If there is no main category, this entry is still returned with CODE at its enum
            // default, rather than an empty array or an exception.
            var cpv = new cpv_codes();

            if (dossier.Category == null)
            {
                // adding CPV categorization

                var metamodel = CategorizationSystemConfigCacheManager.
                    Instance.
                    Get("CPV");

                dossier.Category = CategoriesServiceAdapter.Transform(metamodel.CreateInstance());
                dossier.Category.MetaModelUniqueName = "CPV";
            }

            var mainCategory = dossier.Category.GetMainCategory();

            if (mainCategory != null)
            {
                // The enum member name is "Item" plus the part of the code before the dash; for
                // example "45210000-2" gives "Item45210000". A code without a dash makes Substring
                // throw ArgumentOutOfRangeException, and a name with no matching member makes
                // Enum.Parse throw ArgumentException.
                cpv.CODE = (t_cpv_code_list)Enum.Parse(typeof(t_cpv_code_list), "Item" + mainCategory.CategoryRefDataCode.Substring(0, mainCategory.CategoryRefDataCode.IndexOf("-")));
            }

            var cpvs = new cpv_codes[] { cpv };

            return cpvs;
        }

        /// <summary>
        /// Maps the legal framework code: VOL gives SUPPLIES, VOB gives WORKS. Matching is exact
        /// and case-sensitive; anything else, including null, throws code 103.
        /// </summary>
        public static ContractingTypesType MapContractingType(BuyerDossier dossier)
        {
            string contractingCode = string.Empty;

            switch (dossier.LegalFrameworkCode)
            {
                case "VOL":
                    contractingCode = "SUPPLIES";
                    break;
                case "VOB":
                    contractingCode = "WORKS";
                    break;
                default:
                    var ex = new Exception(string.Format("ContractingType mapping failed. The LegalFramework {0} was not found.", dossier.LegalFrameworkCode));
                    ex.Data.Add("Code", "103");

                    throw ex;
            }

            return XVergabeMapper.CreateContractingType(contractingCode);
        }

        /// <summary>
        /// Same shape as MapQueryFromTheEditorialOffice but builds a ContactType. State is passed
        /// as a plain string, which CreateAddress stores in FEDERAL_STATE.
        /// </summary>
        public static ContactType MapContact(string name, Contact contact)
        {
            var country = XVergabeMapper.CreateCountry(code: contact.CountryCode);
            var address = XVergabeMapper.CreateAddress(
                city: contact.City,
                street: contact.StreetAddress,
                postalCode: contact.ZipCode,
                state: contact.State,
                country: country);

            var xContact = XVergabeMapper.CreateContact(
                name: name,
                email: contact.EmailAddress,
                phone: contact.PhoneNumber,
                fax: contact.FaxNumber,
                address: address);

            return xContact;
        }
        #region CreateInstanceMethods

        /// <summary>
        /// Code-list factory: code is always set, while name, listURI and listVersionID are set
        /// only when non-empty. CreateContractingType, CreateState and CreateCountry follow the
        /// same pattern.
        /// </summary>
        public static ProcedureTypeType CreateProcedureType(string code, string name = null, string listURI = null, string listVersionID = null)
        {
            var procedureType = new ProcedureTypeType()
            {
                code = code
            };

            if (!string.IsNullOrEmpty(name))
            {
                procedureType.name = name;
            }

            if (!string.IsNullOrEmpty(listURI))
            {
                procedureType.listURI = listURI;
            }

            if (!string.IsNullOrEmpty(listVersionID))
            {
                procedureType.listVersionID = listVersionID;
            }

            return procedureType;
        }

        /// <summary>
        /// The account holder, number and bank code are copied even when empty. The optional fields
        /// are set only when non-empty, and the purpose array only when it has at least one entry.
        /// </summary>
        public static TermsOfPaymentType CreateTermsOfPayment(string accountHolder, string accountNumber, string bankCode, string bankName = null, string BICCode = null, string iban = null, string[] purpose = null)
        {
            var termsOfPayment = new TermsOfPaymentType();

            termsOfPayment.ACCOUNT_HOLDER = accountHolder;
            termsOfPayment.ACCOUNT_NUMBER = accountNumber;
            termsOfPayment.BANK_CODE = bankCode;

            if (!string.IsNullOrEmpty(bankName))
            {
                termsOfPayment.BANK_NAME = bankName;
            }

            if (!string.IsNullOrEmpty(BICCode))
            {
                termsOfPayment.BIC_CODE = BICCode;
            }

            if (!string.IsNullOrEmpty(iban))
            {
                termsOfPayment.IBAN = iban;
            }

            if (purpose != null && purpose.Length > 0)
            {
                termsOfPayment.PURPOSE = purpose;
            }

            return termsOfPayment;
        }

        /// <summary>
        /// Only NAME is always assigned. Each optional string is set only when non-empty, and the
        /// address only when non-null, so blank inputs leave those elements unset.
        /// </summary>
        public static QueryFromTheEditorialOfficeType CreateQueryFromTheEditorialOffice(
            string name,
            string email = null,
            string phone = null,
            string fax = null,
            string organisation = null,
            string responsibility = null,
            AddressType address = null)
        {
            var query = new QueryFromTheEditorialOfficeType();

            query.NAME = name;

            if (!string.IsNullOrEmpty(email))
            {
                query.EMAIL = email;
            }

            if (!string.IsNullOrEmpty(phone))
            {
                query.PHONE = phone;
            }

            if (!string.IsNullOrEmpty(fax))
            {
                query.FAX = fax;
            }

            if (!string.IsNullOrEmpty(organisation))
            {
                query.ORGANISATION_NAME = organisation;
            }

            if (!string.IsNullOrEmpty(responsibility))
            {
                query.RESPONSIBILITY = responsibility;
            }

            if (address != null)
            {
                query.ADDRESS = address;
            }

            return query;
        }

        /// <summary>
        /// All three values are copied as given, with no empty checks; MapDetailPublication has
        /// already checked the configuration they were formatted from.
        /// </summary>
        public static DetailPublicationType CreateDetailPublication(string providerID, string procedureID, string deeplinkURI)
        {
            return new DetailPublicationType
            {
                PROVIDER_ID = providerID,
                PROCEDURE_ID = procedureID,
                DEEPLINK_URI = deeplinkURI
            };
        }

        /// <summary>
        /// All three fields are optional and set only when non-empty. The durantion parameter fills
        /// DURATION.
        /// </summary>
        public static ExecutionInformationType CreateExecutionInformation(string durantion = null, string from = null, string until = null)
        {
            var executionInformation = new ExecutionInformationType();

            if (!string.IsNullOrEmpty(durantion))
            {
                executionInformation.DURATION = durantion;
            }

            if (!string.IsNullOrEmpty(from))
            {
                executionInformation.FROM = from;
            }

            if (!string.IsNullOrEmpty(until))
            {
                executionInformation.UNTIL = until;
            }

            return executionInformation;
        }

        /// <summary>
        /// The two flags are always written. The electronic-tendering conditions and the number of
        /// postal copies are set only when non-empty.
        /// </summary>
        public static FormOfBiddingDocumentsType CreateFormOfBiddingDocuments(bool electronically, bool postal, string conditionsForElectronicTendering = null, string numberOfPostalCopies = null)
        {
            var formOfBiddingDocuments = new FormOfBiddingDocumentsType();

            formOfBiddingDocuments.electronically = electronically;
            formOfBiddingDocuments.postal = postal;

            if (!string.IsNullOrEmpty(conditionsForElectronicTendering))
            {
                formOfBiddingDocuments.FURTHER_CONDITIONS_FOR_ELECTRONICAL_TENDERING = conditionsForElectronicTendering;
            }

            if (!string.IsNullOrEmpty(numberOfPostalCopies))
            {
                formOfBiddingDocuments.NUMBER_OF_POSTAL_COPIES = numberOfPostalCopies;
            }

            return formOfBiddingDocuments;
        }

        public static DocumentTransportationType CreateDocumentTransportation(bool electronically, bool postal)
        {
            return new DocumentTransportationType
            {
                electronically = electronically,
                postal = postal
            };
        }

        /// <summary>
        /// Same optional-field rule as CreateProcedureType; MapContractingType passes only the
        /// code.
        /// </summary>
        public static ContractingTypesType CreateContractingType(string code, string name = null, string listURI = null, string listVersionID = null)
        {
            var contractingType = new ContractingTypesType()
            {
                code = code
            };

            if (!string.IsNullOrEmpty(name))
            {
                contractingType.name = name;
            }

            if (!string.IsNullOrEmpty(listURI))
            {
                contractingType.listURI = listURI;
            }

            if (!string.IsNullOrEmpty(listVersionID))
            {
                contractingType.listVersionID = listVersionID;
            }

            return contractingType;
        }

        /// <summary>
        /// Same rule as the editorial-office factory but without organisation and responsibility
        /// fields.
        /// </summary>
        public static ContactType CreateContact(string name, string email = null, string phone = null, string fax = null, AddressType address = null)
        {
            var contact = new ContactType();

            contact.NAME = name;

            if (!string.IsNullOrEmpty(email))
            {
                contact.EMAIL = email;
            }

            if (!string.IsNullOrEmpty(phone))
            {
                contact.PHONE = phone;
            }

            if (!string.IsNullOrEmpty(fax))
            {
                contact.FAX = fax;
            }

            if (address != null)
            {
                contact.ADDRESS = address;
            }

            return contact;
        }

        /// <summary>
        /// City is always written, even when null or empty; MapPlaceOfDelivery guards against an
        /// empty city before it calls the AddressType1 variant. The other fields are set only when
        /// they have content.
        /// </summary>
        public static AddressType CreateAddress(string city, string street = null, string streetnumber = null, string postalCode = null, string postOfficeBox = null, string postalCodePOB = null, string state = null, CountryType country = null)
        {
            var address = new AddressType();

            address.CITY = city;

            if (!string.IsNullOrEmpty(street))
            {
                address.STREET = street;
            }

            if (!string.IsNullOrEmpty(streetnumber))
            {
                address.STREET_NUMBER = streetnumber;
            }

            if (!string.IsNullOrEmpty(postalCode))
            {
                address.POSTAL_CODE = postalCode;
            }

            if (!string.IsNullOrEmpty(postalCodePOB))
            {
                address.POSTAL_CODE_POB = postalCodePOB;
            }

            if (!string.IsNullOrEmpty(postOfficeBox))
            {
                address.POST_OFFICE_BOX = postOfficeBox;
            }

            if (!string.IsNullOrEmpty(state))
            {
                address.FEDERAL_STATE = state;
            }

            if (country != null)
            {
                address.COUNTRY = country;
            }

            return address;
        }

        /// <summary>
        /// Same as CreateAddress but builds AddressType1, the type used for PLACE_OF_DELIVERY, and
        /// takes the federal state as a StatesType object, set only when non-null.
        /// </summary>
        public static AddressType1 CreateAddress1(string city, string street = null, string streetnumber = null, string postalCode = null, string postOfficeBox = null, string postalCodePOB = null, StatesType state = null, CountryType country = null)
        {
            var address = new AddressType1();

            address.CITY = city;

            if (!string.IsNullOrEmpty(street))
            {
                address.STREET = street;
            }

            if (!string.IsNullOrEmpty(streetnumber))
            {
                address.STREET_NUMBER = streetnumber;
            }

            if (!string.IsNullOrEmpty(postalCode))
            {
                address.POSTAL_CODE = postalCode;
            }

            if (!string.IsNullOrEmpty(postalCodePOB))
            {
                address.POSTAL_CODE_POB = postalCodePOB;
            }

            if (!string.IsNullOrEmpty(postOfficeBox))
            {
                address.POST_OFFICE_BOX = postOfficeBox;
            }

            if (country != null)
            {
                address.COUNTRY = country;
            }

            if (state != null)
            {
                address.FEDERAL_STATE = state;
            }

            return address;
        }

        /// <summary>
        /// Builds a StatesType code-list entry for CreateAddress1's state parameter, using the same
        /// optional-field rule as the other code-list factories.
        /// </summary>
        public static StatesType CreateState(string code, string name = null, string listURI = null, string listVersionID = null)
        {
            var state = new StatesType()
            {
                code = code
            };

            if (!string.IsNullOrEmpty(name))
            {
                state.name = name;
            }

            if (!string.IsNullOrEmpty(listURI))
            {
                state.listURI = listURI;
            }

            if (!string.IsNullOrEmpty(listVersionID))
            {
                state.listVersionID = listVersionID;
            }

            return state;
        }

        /// <summary>
        /// MapPlaceOfDelivery may pass an empty code here when the location walk found no level-1
        /// node; it is stored as given.
        /// </summary>
        public static CountryType CreateCountry(string code, string name = null, string listURI = null, string listVersionID = null)
        {
            var country = new CountryType()
            {
                code = code
            };

            if (!string.IsNullOrEmpty(name))
            {
                country.name = name;
            }

            if (!string.IsNullOrEmpty(listURI))
            {
                country.listURI = listURI;
            }

            if (!string.IsNullOrEmpty(listVersionID))
            {
                country.listVersionID = listVersionID;
            }

            return country;
        }

        #endregion
        #region SomeAuxs

        /// <summary>
        /// Each call queries the company repository again. The result is the commercial name
        /// exactly as stored.
        /// </summary>
        public static string GetContractingAuthorityName(BuyerDossier dossier)
        {
            string result = string.Empty;

            result = (CompanyRef.Repository.GetCompanyRefByCode(dossier.ManagingAuthority.CompanyCode)).CommercialName;

            return result;
        }

        /// <summary>
        /// Same company lookup, then strips characters so the name can be put into the provider ID
        /// setting by MapDetailPublication.
        /// </summary>
        public static string GetContractingAuthorityAbreviatedName(BuyerDossier dossier)
        {
            string result = string.Empty;

            result = (CompanyRef.Repository.GetCompanyRefByCode(dossier.ManagingAuthority.CompanyCode)).CommercialName;

            // [^\w]* removes runs of non-word characters and [_]* removes underscores, which \w
            // would otherwise keep. Example: "Example City_North-2" becomes "ExampleCityNorth2".
            // Letters and digits are kept, including non-ASCII letters that \w matches.
            Regex replace = new Regex("[^\\w]*[_]*");
            result = replace.Replace(result, string.Empty);

            return result;
        }

        /// <summary>
        /// Loads the procedure profile instance named by dossier.PPI; its CatalogName is the only
        /// thing that decides the procedure type in MapProcedureType.
        /// </summary>
        public static string GetCatalogName(BuyerDossier dossier)
        {
            var result = string.Empty;

            var ppi = ProcedureProfileInstance.Repository.GetProcedureProfileInstanceByUniqueIdentifier(dossier.PPI);

            result = ppi.CatalogName;

            return result;
        }

        /// <summary>
        /// Extension method that compares only the two-digit CPV division. Example: "45210000-2"
        /// becomes "45000000", which matches "45000000-7" because only the first 8 characters of
        /// each value are compared. Precondition: target has at least 2 characters and every value
        /// at least 8, or Substring throws.
        /// </summary>
        public static bool TestStringValues(this string target, string[] values)
        {
            bool result = false;

            var testString = target.Substring(0, 2) + "000000";

            for (int i = 0; i < values.Length; i++)
            {
                // An ordinal-style equality check on the 8-digit prefix; the first match ends the
                // loop, and an empty values array returns false.
                if (testString.CompareTo(values[i].Substring(0, 8)) == 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        #endregion
    }
}

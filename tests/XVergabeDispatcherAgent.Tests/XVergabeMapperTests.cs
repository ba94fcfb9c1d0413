/*
 * Checks how XVergabeMapper turns the sample buyer dossier and procedure request into the XVergabe
 * contract model. It also covers the smaller builders for category, contact, bidding format and
 * payment terms. Each test gets a freshly loaded sample tender and copies of its dossier and
 * request. Changes to those copies take effect because they are passed straight to the mapper,
 * while changes to data the mapper is expected to look up itself, such as the procedure profile
 * instance or a location, are persisted first.
 */
using System;
using Fenlalio.Communication.Library.MBD.Model;
using NextWay.Entities.Marketplace.Common;
using NextWay.Entities.Marketplace.ProcedureProfile;
using NextWay.Entities.Marketplace.Tendering;
using NextWay.Services.Community.Contracts.Common;
using Xunit;
using XVergabeDispatcherHost;

namespace Fenlalio.Communication.Library.XVergabeDispatcherAgent.Tests
{
    public class XVergabeMapperTests
    {
        private readonly BuyerDossier _dossier;
        private readonly ProcedureRequest _request;

        /// <summary>
        /// Runs before every test, as xUnit makes a new instance for each.
        /// </summary>
        public XVergabeMapperTests()
        {
            SampleTender.Load();
            _dossier = BuyerDossier.Repository.GetByUniqueIdentifier(SampleTender.DossierUniqueIdentifier);
            _request = ProcedureRequest.Repository.GetByUniqueIdentifier(SampleTender.RequestUniqueIdentifier);
        }

        [Fact]
        public void MapContractMapsTheTender()
        {
            // CN-1 is the contract notice identifier, expected at the end of the deeplink.
            ContractType contract = XVergabeMapper.MapContract(_dossier, _request, "CN-1");

            ContractCommonType common = contract.CONTRACT_COMMON;
            Assert.Equal("Sanierung Grundschule Nord", common.SUBJECT_CONTRACT);
            Assert.Equal("Dach- und Fassadensanierung der Grundschule Nord", common.SUBJECT_DESCRIPTION);
            Assert.Equal("OPEN_PROCEDURE", common.TYPE_OF_PROCEDURE.code);
            Assert.Equal(procedureScopeType.NATIONAL, common.SCOPE_OF_PROCEDURE);
            Assert.Equal(t_cpv_code_list.Item45000000, Assert.Single(common.CPV).CODE);
            Assert.Equal("WORKS", common.CONTRACTING_TYPE.code);
            Assert.True(common.DATE_OF_PUBLICATIONSpecified);
            Assert.Equal(new DateTime(2026, 12, 1), common.DATE_OF_PUBLICATION);
            Assert.True(common.DATE_OF_EXPIRATIONSpecified);
            Assert.Equal(new DateTime(2027, 1, 15), common.DATE_OF_EXPIRATION);
            Assert.Equal("fenlalio-StadtMusterstadtVergabestelle", common.DETAIL_PUBLICATION.PROVIDER_ID);
            Assert.Equal("REQ-1", common.DETAIL_PUBLICATION.PROCEDURE_ID);
            Assert.Equal("http://localhost/tendering/contractnotice/CN-1", common.DETAIL_PUBLICATION.DEEPLINK_URI);
            // The place of delivery is expected as a single address carrying city, street, postal
            // code and country code.
            AddressType1 place = Assert.Single(common.PLACE_OF_DELIVERY);
            Assert.Equal(new[] { "Muenchen", "Marienplatz 8", "80331", "DE" }, new[] { place.CITY, place.STREET, place.POSTAL_CODE, place.COUNTRY.code });

            ReceiverBundDeType receiver = contract.RECEIVER_SPECIFIC.RECEIVER_BUND_DE;
            Assert.Equal(categoryType.B, receiver.CATEGORY);
            Assert.Equal("Stadt Musterstadt (Vergabestelle)", receiver.CONTRACTING_AUTHORITY_NAME);
            // The tender due date is expected one day before the expiration date.
            Assert.Equal(new DateTime(2027, 1, 14), receiver.TENDER_DUE_DATE);
        }

        [Fact]
        public void MapContractLeavesMissingDatesUnspecified()
        {
            // Clearing both dates on the request is expected to leave both Specified flags false.
            _request.RequestOnlinePublishingDate = null;
            _request.OpeningRepliesDate = null;

            ContractCommonType common = XVergabeMapper.MapContract(_dossier, _request, "CN-1").CONTRACT_COMMON;

            Assert.False(common.DATE_OF_PUBLICATIONSpecified);
            Assert.False(common.DATE_OF_EXPIRATIONSpecified);
        }

        [Theory]
        [InlineData("100")]
        [InlineData("101")]
        [InlineData("102")]
        [InlineData("103")]
        public void MapContractFailuresCarryTheirCode(string code)
        {
            // Each row breaks one input and expects the exception's Data["Code"] to be that row's
            // code: 100 a location that is only a country, 101 the catalog name DE-99-Unbekannt,
            // 102 a dossier without a category, and 103 the legal framework code VOF.
            switch (code)
            {
                case "100":
                    // the place of delivery is a country, with no city below it
                    new LocationDataContract { UniqueIdentifier = "LOC-1", SelectedLocationCode = "DE" }.Persist();
                    break;
                case "101":
                    // The instance is persisted because the mapper is expected to read it from the
                    // store. The dossier changes in the next cases reach the mapper directly, with
                    // no persisting.
                    ProcedureProfileInstance ppi = ProcedureProfileInstance.Repository.GetProcedureProfileInstanceByUniqueIdentifier(SampleTender.PPI);
                    ppi.CatalogName = "DE-99-Unbekannt";
                    ppi.Persist();
                    break;
                case "102":
                    _dossier.Category = null;
                    break;
                case "103":
                    _dossier.LegalFrameworkCode = "VOF";
                    break;
            }

            Exception ex = Assert.ThrowsAny<Exception>(() => XVergabeMapper.MapContract(_dossier, _request, "CN-1"));

            Assert.Equal(code, ex.Data["Code"]);
        }

        [Theory]
        [InlineData("98000000-3", categoryType.A)]
        [InlineData("50000000-5", categoryType.D)]
        [InlineData("45210000-2", categoryType.B)]
        [InlineData("35000000-4", categoryType.U)]
        [InlineData("19000000-6", categoryType.A)]
        public void MapCategoryFollowsTheCpvDivision(string cpvCode, categoryType expected)
        {
            // A fresh Category named CPV replaces the sample's, so the row's code is its only
            // item, marked as main.
            _dossier.Category = new Category { MetaModelUniqueName = "CPV" };
            _dossier.Category.Items.Add(new CategoryItem { CategoryRefDataCode = cpvCode, IsMain = true });

            // The rows expect A for codes starting 98 and 19, D for 50, B for 45 and U for 35.
            Assert.Equal(expected, XVergabeMapper.MapCategory(_dossier));
        }

        [Fact]
        public void TestStringValuesComparesTheDivision()
        {
            // 45210000-2 shares its leading 45 with the second listed code and matches. 46000000-7
            // differs from 45000000-7 only in its second digit and does not match.
            Assert.True("45210000-2".TestStringValues(new[] { "18000000-9", "45000000-7" }));
            Assert.False("46000000-7".TestStringValues(new[] { "45000000-7" }));
        }

        [Fact]
        public void ContactBuildersCarryTheContactsAddress()
        {
            // The contact has no phone or fax, so those are expected null. NAME comes from the
            // first argument and not from the contact.
            Contact contact = new Contact { CountryCode = "DE", City = "Muenchen", StreetAddress = "Marienplatz 8", ZipCode = "80331", State = "BY", EmailAddress = "vergabe@example.org" };

            ContactType xContact = XVergabeMapper.MapContact("Vergabestelle", contact);
            QueryFromTheEditorialOfficeType query = XVergabeMapper.MapQueryFromTheEditorialOffice("Redaktion", contact);

            Assert.Equal(new[] { "Vergabestelle", "vergabe@example.org", null }, new[] { xContact.NAME, xContact.EMAIL, xContact.PHONE });
            Assert.Equal(new[] { "Redaktion", "vergabe@example.org", null }, new[] { query.NAME, query.EMAIL, query.FAX });
            foreach (AddressType address in new[] { xContact.ADDRESS, query.ADDRESS })
            {
                // Both builders are expected to fill the same address fields, including the
                // federal state from the contact's State.
                Assert.Equal(new[] { "Muenchen", "Marienplatz 8", "80331", "BY", "DE" }, new[] { address.CITY, address.STREET, address.POSTAL_CODE, address.FEDERAL_STATE, address.COUNTRY.code });
            }
        }

        [Theory]
        [InlineData(AcceptedBidsFormatEnum.Electronical, true, false)]
        [InlineData(AcceptedBidsFormatEnum.Physical, false, true)]
        [InlineData(AcceptedBidsFormatEnum.ElectronicalAndPhysical, true, true)]
        public void MapFormOfBiddingDocumentsFollowsTheAcceptedFormat(AcceptedBidsFormatEnum format, bool electronically, bool postal)
        {
            // Electronical is expected to set electronically, Physical to set postal, and
            // ElectronicalAndPhysical to set both.
            _request.AcceptedBidsFormat = format;

            FormOfBiddingDocumentsType form = XVergabeMapper.MapFormOfBiddingDocuments(_request);

            Assert.Equal(electronically, form.electronically);
            Assert.Equal(postal, form.postal);
        }

        [Fact]
        public void MapTermsOfPaymentGivesEmptyAccount()
        {
            // MapTermsOfPayment takes no input. Holder, account number and bank code are expected
            // as empty strings, while bank name, IBAN and purpose stay null.
            TermsOfPaymentType terms = XVergabeMapper.MapTermsOfPayment();

            Assert.Equal(new[] { "", "", "", null, null }, new[] { terms.ACCOUNT_HOLDER, terms.ACCOUNT_NUMBER, terms.BANK_CODE, terms.BANK_NAME, terms.IBAN });
            Assert.Null(terms.PURPOSE);
        }
    }
}

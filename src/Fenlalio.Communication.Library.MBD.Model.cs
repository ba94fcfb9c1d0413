/*
 * These classes are shaped for XmlSerializer to write and read XVergabe contract notices. Property
 * names are the element names, and the CodeListValueType members become attributes. Array
 * properties marked XmlElement are written as repeated elements without a wrapper. Each bool
 * property ending in "Specified" and marked XmlIgnore follows the serializer's convention: the
 * matching value element is written only while the flag is true. Both the common part and the
 * receiver-specific part carry CONTRACTING_TYPE and PLACE_OF_DELIVERY. The two address types
 * differ only in FEDERAL_STATE, which is text in AddressType and a code list value in
 * AddressType1.
 */
using System;
using System.Xml.Serialization;

namespace Fenlalio.Communication.Library.MBD.Model
{
    /// <summary>
    /// A contract notice in the XVergabe schema: the part common to all receivers and the part for each receiver.
    /// </summary>
    public class ContractType
    {
        /// <summary>
        /// The serializer leaves out a null reference property, so an unset part yields no element.
        /// </summary>
        public ContractCommonType CONTRACT_COMMON { get; set; }
        public ReceiverSpecificType RECEIVER_SPECIFIC { get; set; }
    }

    public class ContractCommonType
    {
        public string SUBJECT_CONTRACT { get; set; }
        public string SUBJECT_DESCRIPTION { get; set; }
        public ProcedureTypeType TYPE_OF_PROCEDURE { get; set; }
        /// <summary>
        /// Written as NATIONAL or INTERNATIONAL, and only while SCOPE_OF_PROCEDURESpecified is
        /// true. Setting INTERNATIONAL alone, with the flag left false, still writes no element.
        /// </summary>
        public procedureScopeType SCOPE_OF_PROCEDURE { get; set; }
        [XmlIgnore]
        public bool SCOPE_OF_PROCEDURESpecified { get; set; }
        /// <summary>
        /// Each array entry becomes its own CPV element holding a CODE. For example, a single entry
        /// with Item45000000 is written as one CPV element whose CODE is 45000000.
        /// </summary>
        [XmlElement("CPV")]
        public cpv_codes[] CPV { get; set; }
        public ContractingTypesType CONTRACTING_TYPE { get; set; }
        /// <summary>
        /// DateTime cannot be null, so DATE_OF_PUBLICATIONSpecified alone decides whether the date
        /// is written. The same holds for DATE_OF_EXPIRATION.
        /// </summary>
        public DateTime DATE_OF_PUBLICATION { get; set; }
        [XmlIgnore]
        public bool DATE_OF_PUBLICATIONSpecified { get; set; }
        public DateTime DATE_OF_EXPIRATION { get; set; }
        [XmlIgnore]
        public bool DATE_OF_EXPIRATIONSpecified { get; set; }
        public DetailPublicationType DETAIL_PUBLICATION { get; set; }
        [XmlIgnore]
        public bool CATEGORYSpecified { get; set; }
        [XmlElement("PLACE_OF_DELIVERY")]
        public AddressType1[] PLACE_OF_DELIVERY { get; set; }
    }

    public class ReceiverSpecificType
    {
        public ReceiverBundDeType RECEIVER_BUND_DE { get; set; }
    }

    public class ReceiverBundDeType
    {
        /// <summary>
        /// This enum has no Specified flag, so it is always written. If it is never set, it holds
        /// A, the first member.
        /// </summary>
        public categoryType CATEGORY { get; set; }
        public string CONTRACTING_AUTHORITY_NAME { get; set; }
        /// <summary>
        /// Also always written. If unset, it holds DateTime.MinValue.
        /// </summary>
        public DateTime TENDER_DUE_DATE { get; set; }
        public ContractingTypesType CONTRACTING_TYPE { get; set; }
        [XmlElement("PLACE_OF_DELIVERY")]
        public AddressType1[] PLACE_OF_DELIVERY { get; set; }
    }

    /// <summary>
    /// Used for the contact and editorial office addresses. FEDERAL_STATE here is free text.
    /// </summary>
    public class AddressType
    {
        public string STREET { get; set; }
        public string STREET_NUMBER { get; set; }
        public string POSTAL_CODE { get; set; }
        public string CITY { get; set; }
        public string POST_OFFICE_BOX { get; set; }
        public string POSTAL_CODE_POB { get; set; }
        public string FEDERAL_STATE { get; set; }
        public CountryType COUNTRY { get; set; }
    }

    public class AddressType1
    {
        public string STREET { get; set; }
        public string STREET_NUMBER { get; set; }
        public string POSTAL_CODE { get; set; }
        public string CITY { get; set; }
        public string POST_OFFICE_BOX { get; set; }
        public string POSTAL_CODE_POB { get; set; }
        /// <summary>
        /// Unlike AddressType, the federal state here is a code list value with attributes.
        /// </summary>
        public StatesType FEDERAL_STATE { get; set; }
        public CountryType COUNTRY { get; set; }
    }

    /// <summary>
    /// A value of a code list: its code and, where given, its name and the list it comes from.
    /// </summary>
    public abstract class CodeListValueType
    {
        /// <summary>
        /// The serializer writes each of these as an attribute, and omits an attribute whose value
        /// is null.
        /// </summary>
        [XmlAttribute] public string code { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string listURI { get; set; }
        [XmlAttribute] public string listVersionID { get; set; }
    }

    public class CountryType : CodeListValueType
    {
    }

    public class StatesType : CodeListValueType
    {
    }

    public class ProcedureTypeType : CodeListValueType
    {
    }

    public class ContractingTypesType : CodeListValueType
    {
    }

    public class DetailPublicationType
    {
        public string PROVIDER_ID { get; set; }
        public string PROCEDURE_ID { get; set; }
        public string DEEPLINK_URI { get; set; }
    }

    public class TermsOfPaymentType
    {
        public string ACCOUNT_HOLDER { get; set; }
        public string ACCOUNT_NUMBER { get; set; }
        public string BANK_CODE { get; set; }
        public string BANK_NAME { get; set; }
        public string BIC_CODE { get; set; }
        public string IBAN { get; set; }
        /// <summary>
        /// Each purpose line becomes its own PURPOSE element, with no wrapper element around them.
        /// </summary>
        [XmlElement("PURPOSE")]
        public string[] PURPOSE { get; set; }
    }

    public class QueryFromTheEditorialOfficeType
    {
        public string NAME { get; set; }
        public string ORGANISATION_NAME { get; set; }
        public string RESPONSIBILITY { get; set; }
        public string EMAIL { get; set; }
        public string PHONE { get; set; }
        public string FAX { get; set; }
        public AddressType ADDRESS { get; set; }
    }

    public class ContactType
    {
        public string NAME { get; set; }
        public string EMAIL { get; set; }
        public string PHONE { get; set; }
        public string FAX { get; set; }
        public AddressType ADDRESS { get; set; }
    }

    public class FormOfBiddingDocumentsType
    {
        public string FURTHER_CONDITIONS_FOR_ELECTRONICAL_TENDERING { get; set; }
        public string NUMBER_OF_POSTAL_COPIES { get; set; }
        /// <summary>
        /// Bool attributes have no Specified flag, so both are always written as "true" or "false".
        /// </summary>
        [XmlAttribute] public bool electronically { get; set; }
        [XmlAttribute] public bool postal { get; set; }
    }

    public class DocumentTransportationType
    {
        [XmlAttribute] public bool electronically { get; set; }
        [XmlAttribute] public bool postal { get; set; }
    }

    public class ExecutionInformationType
    {
        public string DURATION { get; set; }
        public string FROM { get; set; }
        public string UNTIL { get; set; }
    }

    public class cpv_codes
    {
        /// <summary>
        /// Always written. If never set, it holds the first member, whose XmlEnum text is 03000000.
        /// </summary>
        public t_cpv_code_list CODE { get; set; }
    }

    public enum procedureScopeType
    {
        /// <summary>
        /// Member names are written unchanged as the element text.
        /// </summary>
        NATIONAL,
        INTERNATIONAL
    }

    public enum categoryType
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U
    }

    /// <summary>
    /// The CPV divisions.
    /// </summary>
    public enum t_cpv_code_list
    {
        /// <summary>
        /// Identifiers cannot begin with a digit, so each member name starts with "Item" and
        /// XmlEnum gives the text written. Reading a CODE that matches no listed value makes
        /// deserialization fail with InvalidOperationException.
        /// </summary>
        [XmlEnum("03000000")] Item03000000,
        [XmlEnum("09000000")] Item09000000,
        [XmlEnum("14000000")] Item14000000,
        [XmlEnum("15000000")] Item15000000,
        [XmlEnum("16000000")] Item16000000,
        [XmlEnum("18000000")] Item18000000,
        [XmlEnum("19000000")] Item19000000,
        [XmlEnum("22000000")] Item22000000,
        [XmlEnum("24000000")] Item24000000,
        [XmlEnum("30000000")] Item30000000,
        [XmlEnum("31000000")] Item31000000,
        [XmlEnum("32000000")] Item32000000,
        [XmlEnum("33000000")] Item33000000,
        [XmlEnum("34000000")] Item34000000,
        [XmlEnum("35000000")] Item35000000,
        [XmlEnum("37000000")] Item37000000,
        [XmlEnum("38000000")] Item38000000,
        [XmlEnum("39000000")] Item39000000,
        [XmlEnum("41000000")] Item41000000,
        [XmlEnum("42000000")] Item42000000,
        [XmlEnum("43000000")] Item43000000,
        [XmlEnum("44000000")] Item44000000,
        [XmlEnum("45000000")] Item45000000,
        [XmlEnum("48000000")] Item48000000,
        [XmlEnum("50000000")] Item50000000,
        [XmlEnum("51000000")] Item51000000,
        [XmlEnum("55000000")] Item55000000,
        [XmlEnum("60000000")] Item60000000,
        [XmlEnum("63000000")] Item63000000,
        [XmlEnum("64000000")] Item64000000,
        [XmlEnum("65000000")] Item65000000,
        [XmlEnum("66000000")] Item66000000,
        [XmlEnum("70000000")] Item70000000,
        [XmlEnum("71000000")] Item71000000,
        [XmlEnum("72000000")] Item72000000,
        [XmlEnum("73000000")] Item73000000,
        [XmlEnum("75000000")] Item75000000,
        [XmlEnum("76000000")] Item76000000,
        [XmlEnum("77000000")] Item77000000,
        [XmlEnum("79000000")] Item79000000,
        [XmlEnum("80000000")] Item80000000,
        [XmlEnum("85000000")] Item85000000,
        [XmlEnum("90000000")] Item90000000,
        [XmlEnum("92000000")] Item92000000,
        [XmlEnum("98000000")] Item98000000
    }
}

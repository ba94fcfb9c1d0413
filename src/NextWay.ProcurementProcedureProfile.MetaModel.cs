/*
 * Names the publish and push outcomes, each either succeeding or failing on invalid data.
 */
namespace NextWay.ProcurementProcedureProfile.MetaModel
{
    public enum ActionNameEnum
    {
        procedurerequest_published,
        procedurerequest_publishDataInvalid,
        contract_pushedToXvergabe,
        contract_pushToXVergabDataInvalid
    }
}

using NextWay.Entities.Marketplace.ProcedureProfile;

namespace NextWay.ProcurementProcedureProfile.Engine.Entities
{
    /// <summary>
    /// The step that a business transaction executes: the action taken in a procedure profile instance.
    /// </summary>
    public class StepMetaData
    {
        public ProcedureProfileInstance ProcedureProfile { get; set; }
        public string ExecutedActionName { get; set; }
    }
}

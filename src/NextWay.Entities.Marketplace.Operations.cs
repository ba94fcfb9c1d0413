namespace NextWay.Entities.Marketplace.Operations
{
    /// <summary>
    /// The operation that a buyer dossier belongs to.
    /// </summary>
    public class Operation
    {
        public string LocationUniqueIdentifier { get; set; }
    }
}

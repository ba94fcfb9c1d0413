namespace Fenlalio.CommonLibrary.Entities.Common
{
    /// <summary>
    /// Reference to a company of the platform, such as a dossier's managing authority.
    /// </summary>
    public class CompanyReference
    {
        public string CompanyCode { get; set; }
    }
}

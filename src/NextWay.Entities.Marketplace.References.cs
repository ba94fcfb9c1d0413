/*
 * Defines a company reference entity and its repository, reachable through one static instance,
 * which finds a company by its code.
 */
using System.Linq;
using Fenlalio.CommonLibrary.Entities;

namespace NextWay.Entities.Marketplace.References
{
    public class CompanyRef : EntityBase
    {
        public static readonly CompanyRefRepository Repository = new CompanyRefRepository();

        public string CompanyCode { get; set; }
        public string CommercialName { get; set; }
    }

    public class CompanyRefRepository : EntityRepository<CompanyRef>
    {
        public CompanyRef GetCompanyRefByCode(string companyCode)
        {
            // == on strings compares ordinally and case-sensitively; FirstOrDefault returns null
            // when nothing matches, and on duplicate codes returns the first in GetAll order.
            return this.GetAll().FirstOrDefault(company => company.CompanyCode == companyCode);
        }
    }
}

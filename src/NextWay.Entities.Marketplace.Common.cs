/*
 * Contact is a plain holder for address and contact fields. A Category holds the items of one
 * categorization system, and GetMainCategory picks the main item among them.
 */
using System.Collections.Generic;
using System.Linq;

namespace NextWay.Entities.Marketplace.Common
{
    public class Contact
    {
        public string CountryCode { get; set; }
        public string City { get; set; }
        public string StreetAddress { get; set; }
        public string ZipCode { get; set; }
        public string State { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
    }

    /// <summary>
    /// A dossier's categorization: its categories in one categorization system, one of them the main category.
    /// </summary>
    public class Category
    {
        public string MetaModelUniqueName { get; set; }
        public List<CategoryItem> Items { get; set; } = new List<CategoryItem>();

        public CategoryItem GetMainCategory()
        {
            // Returns the first item flagged IsMain. It returns null when no item is flagged,
            // including when Items is empty, and it ignores any later flagged items.
            return this.Items.FirstOrDefault(item => item.IsMain);
        }
    }

    public class CategoryItem
    {
        public string CategoryRefDataCode { get; set; }
        public bool IsMain { get; set; }
    }
}

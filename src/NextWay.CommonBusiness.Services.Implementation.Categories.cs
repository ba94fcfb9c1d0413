/*
 * Turns a categorization instance into a Category with the same system name, and makes only the
 * first selected code the main item. For example, codes A and B give A as the main item and B as a
 * plain item. No codes give an empty Items list, for which GetMainCategory returns null.
 */
using System.Linq;
using NextWay.CategorizationSystem.MetaModel;
using NextWay.Entities.Marketplace.Common;

namespace NextWay.CommonBusiness.Services.Implementation.Categories
{
    public static class CategoriesServiceAdapter
    {
        public static Category Transform(CategorizationInstance instance)
        {
            return new Category
            {
                MetaModelUniqueName = instance.MetaModelUniqueName,
                Items = instance.SelectedCodes.Select((code, index) => new CategoryItem { CategoryRefDataCode = code, IsMain = index == 0 }).ToList()
            };
        }
    }
}

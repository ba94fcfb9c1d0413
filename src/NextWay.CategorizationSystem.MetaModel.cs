using System.Collections.Generic;
using Fenlalio.CommonLibrary.Caching;

namespace NextWay.CategorizationSystem.MetaModel
{
    /// <summary>
    /// The categorization systems' configurations by name, each made on first use.
    /// </summary>
    public class CategorizationSystemConfigCacheManager : KeyedCache<CategorizationSystemConfig>
    {
        public static readonly CategorizationSystemConfigCacheManager Instance = new CategorizationSystemConfigCacheManager();

        private CategorizationSystemConfigCacheManager() : base(name => new CategorizationSystemConfig { Name = name })
        {
        }
    }

    public class CategorizationSystemConfig
    {
        public string Name { get; set; }

        public CategorizationInstance CreateInstance()
        {
            return new CategorizationInstance { MetaModelUniqueName = this.Name };
        }
    }

    /// <summary>
    /// A categorization in a system: the selected codes, the first of them the main one.
    /// </summary>
    public class CategorizationInstance
    {
        public string MetaModelUniqueName { get; set; }
        public List<string> SelectedCodes { get; set; } = new List<string>();
    }
}

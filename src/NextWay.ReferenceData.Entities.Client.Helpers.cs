using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Entities.Core;

namespace NextWay.ReferenceData.Entities.Client.Helpers
{
    /// <summary>
    /// The location reference data by code, filled by whoever loads the reference data.
    /// </summary>
    public class LocationRefDataCache : KeyedCache<LocationRefData>
    {
        public static readonly LocationRefDataCache Instance = new LocationRefDataCache();

        private LocationRefDataCache() : base(null)
        {
        }
    }
}

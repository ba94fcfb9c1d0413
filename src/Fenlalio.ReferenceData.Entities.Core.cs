namespace Fenlalio.ReferenceData.Entities.Core
{
    /// <summary>
    /// A location of the reference data: level 1 a country, 2 a region, 3 a city, each below its parent.
    /// </summary>
    public class LocationRefData
    {
        public string Code { get; set; }
        public int Level { get; set; }
        public LocalizedText Description { get; set; }
        public LocationRefData ParentLocation { get; set; }
    }

    public class LocalizedText
    {
        public string Value { get; set; }
    }
}

using System;

namespace Fenlalio.CommonLibrary.Entities
{
    /// <summary>
    /// Base of the platform's entities: identified by their unique identifier, stored by Persist.
    /// </summary>
    public abstract class EntityBase
    {
        public string UniqueIdentifier { get; set; }

        public string ClassName
        {
            get { return this.GetType().Name; }
        }

        public void Persist()
        {
            if (string.IsNullOrEmpty(this.UniqueIdentifier))
            {
                this.UniqueIdentifier = Guid.NewGuid().ToString();
            }

            PlatformDatabase.Save(this);
        }

        internal EntityBase Copy()
        {
            return (EntityBase)this.MemberwiseClone();
        }
    }
}

// Stand-in for the community common service (WCF in the platform): locations are answered in memory from those
// that were persisted, and each external integration identifier created is kept in a list, with no service behind it.
using System;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.SOA;

namespace NextWay.Services.Community.Contracts.Common
{
    public class LocationDataContract : EntityBase
    {
        public string SelectedLocationCode { get; set; }
        public string StreetAddress { get; set; }
        public string ZipCode { get; set; }
    }

    public class LocationGetByUniqueIdentifierRequestMessage
    {
        public LocationGetByUniqueIdentifierRequestMessage(RequestMessageInfo info)
        {
            this.Info = info;
        }

        public RequestMessageInfo Info { get; private set; }
        public string UniqueIdentifier { get; set; }
    }

    public class LocationGetByUniqueIdentifierResponseMessage
    {
        public LocationDataContract QueryResult { get; set; }
    }

    public class ExternalIntegrationIdentifierCreateDataContract
    {
        public string InternalUniqueIdentifier { get; set; }
        public string ExternalUniqueIdentifier { get; set; }
        public string IntegrationType { get; set; }
        public string OperationType { get; set; }
        public string InternalIdentifierType { get; set; }
        public string MarketplaceName { get; set; }
    }

    public class CUDExternalIntegrationIdentifierRequestMessage
    {
        public CUDExternalIntegrationIdentifierRequestMessage(RequestMessageInfo info)
        {
            this.Info = info;
        }

        public RequestMessageInfo Info { get; private set; }
        public CustomListDataContract<ExternalIntegrationIdentifierCreateDataContract> EntitiesToCreate { get; set; }
    }

    public class CommonServiceClient : IDisposable
    {
        public static readonly List<ExternalIntegrationIdentifierCreateDataContract> ExternalIntegrationIdentifiers = new List<ExternalIntegrationIdentifierCreateDataContract>();

        public LocationGetByUniqueIdentifierResponseMessage LocationGetByUniqueIdentifier(LocationGetByUniqueIdentifierRequestMessage request)
        {
            return new LocationGetByUniqueIdentifierResponseMessage
            {
                QueryResult = new EntityRepository<LocationDataContract>().GetByUniqueIdentifier(request.UniqueIdentifier)
            };
        }

        public void CUDExternalIntegrationIdentifier(CUDExternalIntegrationIdentifierRequestMessage request)
        {
            lock (ExternalIntegrationIdentifiers)
            {
                ExternalIntegrationIdentifiers.AddRange(request.EntitiesToCreate);
            }
        }

        public void Dispose()
        {
        }
    }
}

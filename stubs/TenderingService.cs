// Stand-in for the community tendering service (WCF in the platform): answers in memory from the contract notices
// that were persisted, with no service behind it.
using System;
using System.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.SOA;

namespace NextWay.Services.Community.Contracts.Tendering
{
    public class ContractNotice : EntityBase
    {
        public string PPI { get; set; }
        public string RequestUniqueIdentifier { get; set; }
    }

    public class GetContractNoticeByPPIContractNoticeRequestMessage
    {
        public GetContractNoticeByPPIContractNoticeRequestMessage(RequestMessageInfo info)
        {
            this.Info = info;
        }

        public RequestMessageInfo Info { get; private set; }
        public string PPI { get; set; }
    }

    public class GetContractNoticeByPPIContractNoticeResponseMessage
    {
        public ContractNotice Notice { get; set; }
    }

    public class TenderingServiceClient : IDisposable
    {
        public GetContractNoticeByPPIContractNoticeResponseMessage GetContractNoticeByPPIContractNotice(GetContractNoticeByPPIContractNoticeRequestMessage request)
        {
            return new GetContractNoticeByPPIContractNoticeResponseMessage
            {
                Notice = new EntityRepository<ContractNotice>().GetAll().FirstOrDefault(notice => notice.PPI == request.PPI)
            };
        }

        public void Dispose()
        {
        }
    }
}

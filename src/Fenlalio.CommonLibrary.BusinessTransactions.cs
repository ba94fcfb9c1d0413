/*
 * Holds the context that the platform's business transactions run in. BusinessTransaction takes
 * its exchange name and three info objects in the constructor and exposes them with private
 * setters, so the context cannot be replaced from outside once it is built. The application,
 * session and process info classes are plain settable holders.
 */
using System;
using Fenlalio.CommonLibrary.Common;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public DateTime ClientApplicationDateTime { get; set; }
        public ApplicationNamesEnum ClientApplicationName { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo
    {
        public string ProcessCode { get; set; }
        public string ProcessCodeBuyerSide { get; set; }
        public string DocumentIdentifier { get; set; }
        public string DocumentType { get; set; }
    }

    /// <summary>
    /// A business transaction of the platform: the exchange, and the application, session and process that it runs in.
    /// </summary>
    public class BusinessTransaction
    {
        /// <summary>
        /// Stores the given references as they are, without checking them for null.
        /// </summary>
        public BusinessTransaction(string exchangeName, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
        {
            this.ExchangeName = exchangeName;
            this.ApplicationInfo = applicationInfo;
            this.SessionInfo = sessionInfo;
            this.ProcessInfo = processInfo;
        }

        public string ExchangeName { get; private set; }
        public ApplicationInfo ApplicationInfo { get; private set; }
        public SessionInfo SessionInfo { get; private set; }
        public ProcessInfo ProcessInfo { get; private set; }
    }
}

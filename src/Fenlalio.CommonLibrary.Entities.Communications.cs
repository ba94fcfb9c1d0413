/*
 * Holds the types that the communication dispatcher and its agents exchange. An outbox item
 * carries its content, retry counter, event type and internal and external ids, and is stored
 * through a process-wide repository. A recipient address is a list of named fields, and the
 * XVergabe operation is the only field name defined here. A delivery report pairs a recipient with
 * Sent or Failed and an error message.
 */
using System.Collections.Generic;
using Fenlalio.CommonLibrary.Entities;

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum PETEventTypeEnum
    {
        XVergabe,
        FinishPublishRequest
    }

    public enum AddressFieldNameEnum
    {
        XVergabeOperation
    }

    public enum AcknowledgeTypeEnum
    {
        Sent,
        Failed
    }

    /// <summary>
    /// An item of the communication outbox, handed to a dispatcher agent.
    /// </summary>
    public class OutboxItem : EntityBase
    {
        /// <summary>
        /// A single static repository, shared by everything in the process that reads or queues
        /// outbox items.
        /// </summary>
        public static readonly EntityRepository<OutboxItem> Repository = new EntityRepository<OutboxItem>();

        public PETEventTypeEnum EventType { get; set; }
        public string ContentData { get; set; }
        public int RetryCounter { get; set; }
        public string InternalId { get; set; }
        public string ExternalId { get; set; }
    }

    public class CommunicationAddress
    {
        /// <summary>
        /// Initialized with an empty list, so fields can be added without assigning the list first.
        /// </summary>
        public List<CommunicationAddressField> Fields { get; set; } = new List<CommunicationAddressField>();
    }

    public class CommunicationAddressField
    {
        public AddressFieldNameEnum Name { get; set; }
        public string Value { get; set; }
    }

    public class DeliveryReport
    {
        public CommunicationAddress Recipient { get; set; }
        public AcknowledgeTypeEnum AcknowledgeType { get; set; }
        public string ErrorMessage { get; set; }
    }

    public static class CommunicationsHelper
    {
        public enum XVergabeOperationEnum
        {
            /// <summary>
            /// none is the first member, so it is the value an unset operation of this type holds.
            /// </summary>
            none,
            contractfinish,
            contractAwardFinish
        }
    }
}

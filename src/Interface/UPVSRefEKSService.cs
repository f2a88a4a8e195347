/*
 * Describes the UPVS eDesk mailbox service as a WCF contract with its data contracts. Each of the
 * seven operations declares EDeskFault, which a WCF client receives as FaultException<EDeskFault>.
 * Folder and message lists come back as an Items array paired with TotalCount.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telvovio.Psr.Interface.UPVSRefEKSService
{
    /// <summary>The eDesk mailbox service of UPVS.</summary>
    [ServiceContract(Namespace = "http://schemas.gov.sk/edesk/eksservice/1")]
    public interface IEKSService
    {
        [OperationContract, FaultContract(typeof(EDeskFault))]
        ArrayResultOfFolder3PnOaN_Pm GetFolders();

        [OperationContract, FaultContract(typeof(EDeskFault))]
        Message GetMessage(long idMessage);

        [OperationContract, FaultContract(typeof(EDeskFault))]
        Message GetMessageByMessageId(Guid messageId);

        /// <summary>
        /// count and startIndex select one page, while TotalCount in the result gives the size of
        /// the whole list.
        /// </summary>
        [OperationContract, FaultContract(typeof(EDeskFault))]
        ArrayResultOfMessage3PnOaN_Pm GetMessages(long idFolder, int count, int startIndex);

        [OperationContract, FaultContract(typeof(EDeskFault))]
        ArrayResultOfMessage3PnOaN_Pm GetMessagesByFilter(Filter filter, int count, int startIndex);

        /// <summary>
        /// This operation is void, so IGPsrEks.MoveMessage answers object.
        /// </summary>
        [OperationContract, FaultContract(typeof(EDeskFault))]
        void MoveMessage(long idMessage, long idTargetFolder);

        [OperationContract, FaultContract(typeof(EDeskFault))]
        bool DeleteMessage(long idMessage);
    }

    [DataContract]
    public class EDeskFault
    {
        [DataMember] public int Code { get; set; }
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class Folder
    {
        [DataMember] public long IdFolder { get; set; }
        [DataMember] public long? IdParentFolder { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class Message
    {
        [DataMember] public long IdMessage { get; set; }
        [DataMember] public Guid MessageId { get; set; }
        [DataMember] public long IdFolder { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public DateTime DateDelivery { get; set; }
        /// <summary>
        /// Here the SKTalk message is a plain string, unlike the SKTalkMessage class of the G2G
        /// contract.
        /// </summary>
        [DataMember] public string SKTalkMessage { get; set; }
    }

    [DataContract]
    public class Filter
    {
        /// <summary>
        /// Every filter member is nullable or a string, so an unset member is sent as absent or
        /// null.
        /// </summary>
        [DataMember] public long? IdFolder { get; set; }
        [DataMember] public DateTime? DateFrom { get; set; }
        [DataMember] public DateTime? DateTo { get; set; }
        [DataMember] public string Title { get; set; }
    }

    /// <summary>
    /// Naming the contract explicitly keeps its wire name fixed even if the class is renamed.
    /// </summary>
    [DataContract(Name = "ArrayResultOfFolder3PnOaN_Pm")]
    public class ArrayResultOfFolder3PnOaN_Pm
    {
        [DataMember] public Folder[] Items { get; set; }
        [DataMember] public int TotalCount { get; set; }
    }

    [DataContract(Name = "ArrayResultOfMessage3PnOaN_Pm")]
    public class ArrayResultOfMessage3PnOaN_Pm
    {
        [DataMember] public Message[] Items { get; set; }
        [DataMember] public int TotalCount { get; set; }
    }
}

/*
 * Describes the UPVS eForm bus as WCF contracts. A single CallService operation receives a
 * ServiceClassEnum value and an untyped request, and it answers an untyped response. The Req and
 * Res data contracts named alike, such as GetFormTemplateReq and GetFormTemplateRes, are the
 * concrete objects that travel in those untyped slots. The ServiceKnownType attributes let the
 * serializer carry them.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telvovio.Psr.Interface.UPVSRefEFormService
{
    /// <summary>The eForm service bus of UPVS: one operation that runs the named service class.</summary>
    [ServiceContract(Namespace = "http://schemas.gov.sk/eform/servicebus/1")]
    [ServiceKnownType(typeof(GetFormTemplateReq)), ServiceKnownType(typeof(GetFormTemplateRes))]
    [ServiceKnownType(typeof(GetEFormPackageReq)), ServiceKnownType(typeof(GetEFormPackageRes))]
    [ServiceKnownType(typeof(TransformRelatedDocumentByTypeReq)), ServiceKnownType(typeof(TransformRelatedDocumentByTypeRes))]
    public interface IServiceBus
    {
        /// <summary>
        /// The DataContractSerializer can only send a runtime type that is listed in
        /// ServiceKnownType on the contract. A new request or response class therefore has to be
        /// added there before it can pass through this object parameter.
        /// </summary>
        [OperationContract]
        object CallService(ServiceClassEnum serviceClass, object request);
    }

    public enum ServiceClassEnum { GetFormTemplate, GetEFormPackage, TransformRelatedDocumentByType }

    /// <summary>
    /// metaToPrint is the only value, and as 0 it is also the default of
    /// GetEFormPackageReq.PackageType.
    /// </summary>
    public enum EFormPackageType { metaToPrint }

    [DataContract]
    public class EFormVersion
    {
        [DataMember] public int Major { get; set; }
        [DataMember] public int Minor { get; set; }
    }

    [DataContract]
    public class FormTemplateID
    {
        [DataMember] public string Identifier { get; set; }
        [DataMember] public EFormVersion Version { get; set; }
    }

    [DataContract]
    public class MetaData
    {
        [DataMember] public string Identifier { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract]
    public class RelatedDocument
    {
        [DataMember] public MetaData MetaData { get; set; }
        /// <summary>
        /// The DataContractSerializer writes a byte array as base64 text in the message.
        /// </summary>
        [DataMember] public byte[] Data { get; set; }
    }

    [DataContract]
    public class EFormTemplate
    {
        [DataMember] public MetaData MetaData { get; set; }
        /// <summary>
        /// An array missing from the message stays null, not empty.
        /// </summary>
        [DataMember] public RelatedDocument[] RelatedDocuments { get; set; }
    }

    /// <summary>A file the bus returns whole.</summary>
    [DataContract]
    public class BinaryDocument
    {
        [DataMember] public byte[] Data { get; set; }
    }

    [DataContract]
    public class GetFormTemplateReq
    {
        [DataMember] public FormTemplateID FormTemplate { get; set; }
    }

    [DataContract]
    public class GetFormTemplateRes
    {
        [DataMember] public EFormTemplate EFormTemplate { get; set; }
    }

    [DataContract]
    public class GetEFormPackageReq
    {
        [DataMember] public FormTemplateID FormTemplate { get; set; }
        [DataMember] public EFormPackageType PackageType { get; set; }
    }

    [DataContract]
    public class GetEFormPackageRes
    {
        [DataMember] public BinaryDocument FormPackage { get; set; }
    }

    [DataContract]
    public class TransformRelatedDocumentByTypeReq
    {
        [DataMember] public FormTemplateID FormTemplate { get; set; }
        [DataMember] public bool FOTransform { get; set; }
        [DataMember] public string RelatedDocumentXMLLanguage { get; set; }
        [DataMember] public string RelatedDocumentXMLType { get; set; }
        [DataMember] public string RelatedDocumentXSLTLanguage { get; set; }
        [DataMember] public string RelatedDocumentXSLTType { get; set; }
    }

    [DataContract]
    public class TransformRelatedDocumentByTypeRes
    {
        [DataMember] public BinaryDocument EDoc { get; set; }
    }
}

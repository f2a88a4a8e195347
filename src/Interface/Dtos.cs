/*
 * Holds the data objects that the module's services take and return. GPsrRequestDto<T> wraps a
 * payload together with the PsrConfiguration that the base class carries, and GPsrResponseDto<T>
 * wraps the answer. The payload classes hold the parameters of one eDesk, eForm, CEP, form or
 * transform call. The classes that implement IGDto mirror database rows and use the framework's
 * GString, GInt16 and GDateTime values. Json.NET serializes all of these, so PsrHost can build
 * them from JSON and print them.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using Newtonsoft.Json;
using Telvovio.General;

namespace Telvovio.Psr.Interface
{
    /// <summary>Connection settings of one UPVS call, prepared by GPsrConfigurationFactory.</summary>
    public class PsrConfiguration
    {
        public bool IsInitializedByPSRLogic { get; set; }
        /// <summary>
        /// Json.NET writes this enum as a number by default. Because the aliases in GPsrWsTypEnum
        /// share values, Podani and EKS both travel as 1.
        /// </summary>
        public GPsrWsTypEnum WS_Typ { get; set; }
        public string WS_Url { get; set; }
        public string WS_Sts_Url { get; set; }
        /// <summary>
        /// JsonIgnore works in both directions, so a configuration read from or written to JSON
        /// never carries the token. It must be set in process.
        /// </summary>
        [JsonIgnore]
        public SecurityToken WS_Sts_Token { get; set; }
        public string WS_CertHash { get; set; }
        public string Ws_User { get; set; }
        public string Ws_Mailbox { get; set; }
        public string TempDir { get; set; }
        public string HTTP_ProxyUrl { get; set; }
        public GProxyType HTTP_ProxyAuthType { get; set; }
        public string HTTP_ProxyLogin { get; set; }
        public string HTTP_ProxyPassword { get; set; }
    }

    /// <summary>
    /// Services whose call needs no payload, such as GetFolders and GetSecurityToken, take this
    /// base directly.
    /// </summary>
    public class GPsrRequestBaseDto
    {
        public PsrConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// For example, GPsrRequestDto&lt;GPsrEksGetMessageDto&gt; is what IGPsrEks.GetMessage expects
    /// inside its action request.
    /// </summary>
    public class GPsrRequestDto<T> : GPsrRequestBaseDto
    {
        public T UPsrRequest { get; set; }
    }

    public class GPsrResponseDto<T>
    {
        public T UPsrResponse { get; set; }
    }

    public class GPsrG2GResponseDto
    {
        public int G2GResponse { get; set; }
    }

    /// <summary>
    /// EFormRequest is typed object to match the object parameter of the eForm bus. The concrete
    /// class must be one that the bus's ServiceKnownType attributes list.
    /// </summary>
    public class GPsrEFormCallServiceDto
    {
        public UPVSRefEFormService.ServiceClassEnum ServiceClass { get; set; }
        public object EFormRequest { get; set; }
    }

    public class GPsrCepCallServiceDto
    {
        public UPVSRefECEP.ServiceClassEnum ServiceClass { get; set; }
        public object CepRequest { get; set; }
    }

    public class GPsrEksGetMessageDto
    {
        public long IdMessage { get; set; }
    }

    public class GPsrEksGetMessageByMessageIdDto
    {
        public Guid MessageId { get; set; }
    }

    public class GPsrEksGetMessagesDto
    {
        public long IdFolder { get; set; }
        /// <summary>
        /// Count and StartIndex page the result and pass on to the count and startIndex parameters
        /// of the eDesk operation.
        /// </summary>
        public int Count { get; set; }
        public int StartIndex { get; set; }
    }

    public class GPsrEksGetMessagesByFilterDto
    {
        public UPVSRefEKSService.Filter Filter { get; set; }
        public int Count { get; set; }
        public int StartIndex { get; set; }
    }

    public class GPsrEksMoveMessageDto
    {
        public long IdMessage { get; set; }
        public long CiloveIdFolder { get; set; }
    }

    public class GPsrEksDeleteMessageDto
    {
        public long IdMessage { get; set; }
    }

    /// <summary>
    /// This is the payload of IGPsrEFormProvaider.GetFormRow inside a GServiceReadRequest. PsrHost
    /// builds it from JSON and then wraps it in the request.
    /// </summary>
    public class GetFormRowRequestDto
    {
        public GString ixs_fsk { get; set; }
        public GString Xmlns { get; set; }
        public GString PospID { get; set; }
        public GString PospVersion { get; set; }
        public bool StahovatPokudNeni { get; set; }
        public bool KontrolaZdaJsouStazeneVsechnySoubory { get; set; }
    }

    public class PsrEFoemTransformRequest
    {
        /// <summary>
        /// A new request starts with cet_HtmlToDisplay, the enum's zero value, unless another kind
        /// is set.
        /// </summary>
        public CreateEfromEnumType TypeOfEform { get; set; }
        public GString PospID { get; set; }
        public GString PospVersion { get; set; }
        public GString Ixs_fsk { get; set; }
        public GString XmlDataBase64 { get; set; }
    }

    public class PsrEFoemTransformResponse
    {
        public string HtmlString { get; set; }
        public string Base64Data { get; set; }
    }

    public class SkEFormMetadaConf
    {
        public bool HasMetadataConf { get; set; }
        /// <summary>
        /// An unset Mapping is sc_Undefined, the enum's zero value.
        /// </summary>
        public SkEFormMetadaConf_Mapping Mapping { get; set; }
    }

    /// <summary>
    /// Both IGSKDatasetyUpvsESluzby operations return this shape.
    /// </summary>
    public class GSKDatasetyUpvsESluzbyResponse
    {
        public List<GSKDatasetyUpvsESluzbyZoznamFormularovDto> ListSvysledky { get; set; }
        public bool ResultKontrolyZdaPodpurujeDanyTypFormulare { get; set; }
    }

    /// <summary>One record of the open-data dataset of UPVS e-services.</summary>
    public class GSKDatasetyUpvsESluzbyZoznamFormularovDto
    {
        public int _id { get; set; }
        public int IdServiceInstance { get; set; }
        public string ExternalCode { get; set; }
        public string MetaISCode { get; set; }
        public string ServiceName { get; set; }
        public string ExtId { get; set; }
        public string InstitutionName { get; set; }
        /// <summary>
        /// These are non-nullable DateTime values, so a date missing from the JSON leaves
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public string ServiceUrl { get; set; }
        public string ServiceInfoURL { get; set; }
        public string FormURL { get; set; }
    }

    /// <summary>A mailbox of vas.ginsmbx with the thumbprint of its certificate from vas.wflscer.</summary>
    public class GMailboxGinsmbxDto : IGDto
    {
        public GString mailbox { get; set; }
        public GString ixs_su { get; set; }
        public GString ixs_cer { get; set; }
        public GInt16 priz_main { get; set; }
        public GString otisk { get; set; }
    }

    /// <summary>A filing-office unit of vas.ginspod with its superior.</summary>
    public class GPsrGinspodDto : IGDto
    {
        public GString ixs_su { get; set; }
        public GString ixs_nad { get; set; }
    }

    /// <summary>A cached security token of vas.ginssts.</summary>
    public class GGinsstsDto : IGDto
    {
        public GString mailbox { get; set; }
        public GString upvs_user { get; set; }
        public GString upvs_service { get; set; }
        public GString upvs_service_url { get; set; }
        public GString otisk_cert { get; set; }
        public GDateTime valid_from { get; set; }
        public GDateTime valid_to { get; set; }
    }

    /// <summary>The signed document taken out of a signature container.</summary>
    public class OriginalSignedData
    {
        /// <summary>
        /// Json.NET writes this byte array as a base64 string.
        /// </summary>
        public byte[] Data { get; set; }
    }
}

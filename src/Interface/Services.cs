/*
 * Defines the contracts through which the application server calls this module. Most operations
 * take a GServiceActionRequest around a GPsrRequestDto<T>, so each call carries its own
 * PsrConfiguration next to the payload, and they answer with a GServiceActionResponse around a
 * GPsrResponseDto<T>. The form provider and transform use GServiceReadRequest and
 * GServiceReadResponse instead. Each eDesk, identity, G2G, eForm and CEP method mirrors one UPVS
 * operation, with the payload holding that operation's parameters.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface.UPVSRefEKSService;
using Telvovio.Psr.Interface.UPVSRefIdentityService;

namespace Telvovio.Psr.Interface
{
    // The services of this module as the application server calls them.

    public interface IGPsrUtils
    {
        bool IsSendByEDeskAllowed();
    }

    public interface IGPsrConfigurationFactory
    {
        string GetTempPsrDir();
        /// <summary>
        /// The method takes the base DTO, so any GPsrRequestDto&lt;T&gt; can be passed. It returns
        /// nothing, so its result reaches the caller only through the request it is given or
        /// through the factory's own state.
        /// </summary>
        void SetOrPrepareConfig(GPsrRequestBaseDto request);
        /// <summary>
        /// The generated wrappers in GPsrConfigurationFactory call Trans_ methods between
        /// ReinitServerContext and CondDbDisconnect when newTransaction is true. This interface
        /// exposes the Trans_ form, which has no such flag.
        /// </summary>
        IList<GMailboxGinsmbxDto> Trans_ReadMailboxGinsmbxPodleOtisku(GString otisk);
        IList<GMailboxGinsmbxDto> Trans_ReadMailboxGinsmbxPodleIco(GString ico);
    }

    public interface IGPsrSts
    {
        /// <summary>
        /// The token is the same SecurityToken type as PsrConfiguration.WS_Sts_Token, which is kept
        /// out of JSON.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<SecurityToken>> GetSecurityToken(GServiceActionRequest<GPsrRequestBaseDto> rq);
    }

    public interface IGPsrEks
    {
        /// <summary>
        /// IEKSService.GetFolders has no parameters, so only the configuration is sent.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<ArrayResultOfFolder3PnOaN_Pm>> GetFolders(GServiceActionRequest<GPsrRequestBaseDto> rq);
        GServiceActionResponse<GPsrResponseDto<UPVSRefEKSService.Message>> GetMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessageDto>> rq);
        GServiceActionResponse<GPsrResponseDto<UPVSRefEKSService.Message>> GetMessageByMessageId(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessageByMessageIdDto>> rq);
        GServiceActionResponse<GPsrResponseDto<ArrayResultOfMessage3PnOaN_Pm>> GetMessages(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessagesDto>> rq);
        GServiceActionResponse<GPsrResponseDto<ArrayResultOfMessage3PnOaN_Pm>> GetMessagesByFilter(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessagesByFilterDto>> rq);
        /// <summary>
        /// MoveMessage answers object because the eDesk MoveMessage operation is void.
        /// DeleteMessage passes on the operation's bool.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<object>> MoveMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksMoveMessageDto>> rq);
        GServiceActionResponse<GPsrResponseDto<bool>> DeleteMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksDeleteMessageDto>> rq);
    }

    public interface IGPsrIdentity
    {
        /// <summary>
        /// The identity payloads are the WCF request classes themselves, rather than separate DTOs.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<GetCurrentDelegationResponse>> GetCurrentDelegation(GServiceActionRequest<GPsrRequestDto<GetCurrentDelegationRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetDelegationDetailResponse>> GetDelegationDetail(GServiceActionRequest<GPsrRequestDto<GetDelegationDetailRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetDelegationsResponse>> GetDelegations(GServiceActionRequest<GPsrRequestDto<GetDelegationsRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetEdeskHistoryResponse>> GetEdeskHistory(GServiceActionRequest<GPsrRequestDto<GetEdeskHistoryRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetEdeskInfoResponse>> GetEdeskInfo(GServiceActionRequest<GPsrRequestDto<GetEdeskInfoRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetEdeskInfo2Response>> GetEdeskInfo2(GServiceActionRequest<GPsrRequestDto<GetEdeskInfo2Request>> rq);
        GServiceActionResponse<GPsrResponseDto<GetIdentityResponse>> GetIdentity(GServiceActionRequest<GPsrRequestDto<GetIdentityRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<GetRolesForIdentityResponse>> GetRolesForIdentity(GServiceActionRequest<GPsrRequestDto<GetRolesForIdentityRequest>> rq);
        GServiceActionResponse<GPsrResponseDto<IsIdentityInRoleResponse>> IsIdentityInRole(GServiceActionRequest<GPsrRequestDto<IsIdentityInRoleRequest>> rq);
    }

    public interface IGPsrG2G
    {
        /// <summary>
        /// The int that the G2G Receive operation returns comes back inside GPsrG2GResponseDto.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<GPsrG2GResponseDto>> Receive(GServiceActionRequest<GPsrRequestDto<UPVSRefG2GService.SKTalkMessage>> rq);
    }

    public interface IGPsrEForm
    {
        /// <summary>
        /// Both this method and CallService on IGPsrCep carry the service class and an untyped
        /// request, and they answer an untyped object.
        /// </summary>
        GServiceActionResponse<GPsrResponseDto<object>> CallService(GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>> rq);
    }

    public interface IGPsrCep
    {
        GServiceActionResponse<GPsrResponseDto<object>> CallService(GServiceActionRequest<GPsrRequestDto<GPsrCepCallServiceDto>> rq);
    }

    public interface IGPsrEFormProvaider
    {
        /// <summary>
        /// This is a read pair rather than an action pair, and it returns a GWflsfskDto row.
        /// </summary>
        GServiceReadResponse<GWflsfskDto> GetFormRow(GServiceReadRequest<GetFormRowRequestDto> islReq);
        GWflsfskDto CheckAndDownloadFilesForFormFromUPVS(GWflsfskDto form);
        UPVSRefEFormService.GetFormTemplateRes GetFormTemplateFromUpvs(GString pospID, GString pospVersion);
        UPVSRefEFormService.GetEFormPackageRes GetFormPackageFromUpvs(GString pospID, GString pospVersion, UPVSRefEFormService.EFormPackageType eFormPackageType);
        byte[] GetEformFileFromEle(GWflsfskDto formRow, GEformTemplaFileteUPVSEnum enumFile);
        bool IsEformFileInDto(GWflsfskDto formRow, GEformTemplaFileteUPVSEnum enumFile);
    }

    public interface IGPsrEFormTransform
    {
        GServiceReadResponse<PsrEFoemTransformResponse> CreateEForm(GServiceReadRequest<PsrEFoemTransformRequest> islReq);
    }

    public interface IGPsrVyvojTest
    {
        void SpustitTest();
    }

    public interface IGPsrVyvojTestClient
    {
        /// <summary>
        /// These methods return the raw WCF contracts, without the request and response wrappers
        /// the other interfaces use.
        /// </summary>
        IEKSService GetEksClient();
        UPVSRefEFormService.IServiceBus GetEFormClient();
        UPVSRefCepService.IServiceBus GetCepClient();
        IdentityServices GetGetIdentityClient();
    }

    public interface IGSKDatasetyUpvsESluzby
    {
        /// <summary>
        /// These take a plain GString uri, not a wrapped request.
        /// </summary>
        GServiceActionResponse<GSKDatasetyUpvsESluzbyResponse> ListPodleUri(GString uri);
        GServiceActionResponse<GSKDatasetyUpvsESluzbyResponse> ZkontrolujZdaOVMPodporujeTentoFormular(GString uri, GString idFormu, GString verzeFormu);
    }
}

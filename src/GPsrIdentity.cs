/*
 * Exposes nine identity and delegation operations of IGPsrIdentity. Each one forwards the whole
 * request object in rq.Data.UPsrRequest to the IdentityServices method of the same name. Every
 * method calls Loguj, runs SetOrPrepareConfig on rq.Data, then calls StartMakeCall from
 * GPsrIdentityWsAppLogic, whose result type follows the proxy method's return type. The IPsrWsTyp
 * attribute tags the class with GPsrWsTypEnum.Identity.
 */
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefIdentityService;
using Telvovio.Psr.Server;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telvovio.General;

namespace Telvovio.Psr.Server
{
    [IPsrWsTyp(GPsrWsTypEnum.Identity)]
    public class GPsrIdentity : GPsrIdentityWsAppLogic, IGPsrIdentity
    {
        public GServiceActionResponse<GPsrResponseDto<GetCurrentDelegationResponse>> GetCurrentDelegation(GServiceActionRequest<GPsrRequestDto<GetCurrentDelegationRequest>> rq)
        {
            // The log text is built with nameof, so renaming the class or method keeps the entry
            // in step with it.
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetCurrentDelegation)} - Start");
            // Config runs on the outer DTO rq.Data, while the proxy receives only its UPsrRequest
            // payload.
            SetOrPrepareConfig(rq.Data);

            // The lambda captures rq and reads UPsrRequest only when StartMakeCall invokes it.
            return StartMakeCall(rq, prxy => prxy.GetCurrentDelegation(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetDelegationDetailResponse>> GetDelegationDetail(GServiceActionRequest<GPsrRequestDto<GetDelegationDetailRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetDelegationDetail)} - Start");
            SetOrPrepareConfig(rq.Data);

            // Same pattern as GetCurrentDelegation; only the request and response types differ.
            return StartMakeCall(rq, prxy => prxy.GetDelegationDetail(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetDelegationsResponse>> GetDelegations(GServiceActionRequest<GPsrRequestDto<GetDelegationsRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetDelegations)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetDelegations(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetEdeskHistoryResponse>> GetEdeskHistory(GServiceActionRequest<GPsrRequestDto<GetEdeskHistoryRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetEdeskHistory)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetEdeskHistory(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetEdeskInfoResponse>> GetEdeskInfo(GServiceActionRequest<GPsrRequestDto<GetEdeskInfoRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetEdeskInfo)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetEdeskInfo(rq.Data.UPsrRequest));
        }

        /// <summary>
        /// GetEdeskInfo2 is a separate proxy operation with its own request and response types, not
        /// an overload of GetEdeskInfo.
        /// </summary>
        public GServiceActionResponse<GPsrResponseDto<GetEdeskInfo2Response>> GetEdeskInfo2(GServiceActionRequest<GPsrRequestDto<GetEdeskInfo2Request>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetEdeskInfo2)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetEdeskInfo2(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetIdentityResponse>> GetIdentity(GServiceActionRequest<GPsrRequestDto<GetIdentityRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetIdentity)} - Start");
            SetOrPrepareConfig(rq.Data);

            // The GetIdentityRequest is passed untouched; no field is checked or defaulted here.
            return StartMakeCall(rq, prxy => prxy.GetIdentity(rq.Data.UPsrRequest));
        }

        public GServiceActionResponse<GPsrResponseDto<GetRolesForIdentityResponse>> GetRolesForIdentity(GServiceActionRequest<GPsrRequestDto<GetRolesForIdentityRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.GetRolesForIdentity)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetRolesForIdentity(rq.Data.UPsrRequest));
        }

        /// <summary>
        /// The role check comes back as an IsIdentityInRoleResponse object, not a bare bool as in
        /// the EKS DeleteMessage wrapper.
        /// </summary>
        public GServiceActionResponse<GPsrResponseDto<IsIdentityInRoleResponse>> IsIdentityInRole(GServiceActionRequest<GPsrRequestDto<IsIdentityInRoleRequest>> rq)
        {
            Loguj($" {nameof(GPsrIdentity)} -  {nameof(GPsrIdentity.IsIdentityInRole)} - Start");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.IsIdentityInRole(rq.Data.UPsrRequest));
        }
    }
}

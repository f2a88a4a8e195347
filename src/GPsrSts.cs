/*
 * Exposes the STS operation: GetSecurityToken logs, applies the request's settings through
 * SetOrPrepareConfig, obtains a SAML token with the inherited GetNewStsToken, and wraps it with
 * CreateServiceResponse.
 */
using Telvovio.General;
using Telvovio.Psr.Interface;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

namespace Telvovio.Psr.Server
{
    [IPsrWsTyp(GPsrWsTypEnum.V1)]
    public class GPsrSts : GPsrStsWsAppLogic, IGPsrSts
    {
        public General.ApplicationInterface.GServiceActionResponse<GPsrResponseDto<SecurityToken>> GetSecurityToken(General.ApplicationInterface.GServiceActionRequest<Interface.GPsrRequestBaseDto> rq)
        {
            Loguj("GetSecurityToken - start");
            SetOrPrepareConfig(rq.Data);
            SecurityToken token = GetNewStsToken();
            return CreateServiceResponse(token);
        }
    }
}

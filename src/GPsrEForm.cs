/*
 * Service endpoint for e-form calls. CallService logs its start and runs SetOrPrepareConfig on the
 * request data. It then passes the request to StartMakeCall with a callback that calls CallService
 * on the proxy, using the service class and e-form request taken from UPsrRequest.
 */
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using System;
using System.ServiceModel;

namespace Telvovio.Psr.Server
{
    [IPsrWsTypAttribute(GPsrWsTypEnum.PsrWsCli)]
    public class GPsrEForm : GPsrEFormWsAppLogic, IGPsrEForm
    {
        public GServiceActionResponse<GPsrResponseDto<object>> CallService(GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>> rq)
        {
            Loguj(" GPsrEForm -  CallService - Start");
            SetOrPrepareConfig(rq.Data);
            return StartMakeCall<GPsrRequestDto<GPsrEFormCallServiceDto>, Object>(rq, (prxy) =>
               prxy.CallService(rq.Data.UPsrRequest.ServiceClass, rq.Data.UPsrRequest.EFormRequest));
        }
    }
}

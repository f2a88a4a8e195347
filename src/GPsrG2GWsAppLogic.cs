/*
 * Runs a G2G service call through the inherited MakeCall and repackages the result instead of
 * returning it directly. The int the delegate returns is copied into a new GPsrG2GResponseDto,
 * which CreateServiceResponse then wraps for the caller.
 */
using System;
using System.ServiceModel;
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;

namespace Telvovio.Psr.Server
{
    public class GPsrG2GWsAppLogic : GPsrWsAppLogic
    {
        public GPsrG2GWsAppLogic()
        {

        }

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);
        }

        protected GServiceActionResponse<GPsrResponseDto<GPsrG2GResponseDto>> StartMakeCall<TRequest>(GServiceActionRequest<TRequest> rq,
            Func<Interface.UPVSRefG2GService.IService, int> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            Loguj($"StartMakeCall -  start ");
            // Only Result.Data.UPsrResponse is read from MakeCall's response; nothing else in it
            // is carried into the new response.
            var readyValue = MakeCall(rq, function);

            var result = new GPsrG2GResponseDto();
            result.G2GResponse = readyValue.Result.Data.UPsrResponse;

            return CreateServiceResponse(result);
        }
    }
}

/*
 * Binds the generic MakeCall to the IdentityServices proxy so GPsrIdentity can pass lambdas typed
 * against it, calling Loguj first. The SetOrPrepareConfig override only forwards to the base.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;

namespace Telvovio.Psr.Server
{
    public class GPsrIdentityWsAppLogic : GPsrWsAppLogic
    {
        public GPsrIdentityWsAppLogic()
        {

        }

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);
        }

        /// <summary>
        /// Both type arguments are inferred at each call site: TRequest from rq and TMethodResult
        /// from the lambda's return.
        /// </summary>
        protected GServiceActionResponse<GPsrResponseDto<TMethodResult>> StartMakeCall<TRequest, TMethodResult>(GServiceActionRequest<TRequest> rq, Func<Interface.UPVSRefIdentityService.IdentityServices, TMethodResult> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            Loguj($" {nameof(GPsrIdentityWsAppLogic)} -  {nameof(StartMakeCall)} ");

            return MakeCall(rq, function);
        }
    }
}

/*
 * Routes a typed request to the inherited MakeCall with a delegate that runs against an
 * IServiceBus proxy, calling Loguj first. The SetOrPrepareConfig override only forwards to
 * GPsrWsAppLogic, so configuration behaves exactly as in the base.
 */
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface.UPVSRefEFormService;
using Telvovio.Psr.Interface;
using System;
using Telvovio.General.ApplicationInterface;
using System.ServiceModel;

namespace Telvovio.Psr.Server
{
    public class GPsrEFormWsAppLogic : GPsrWsAppLogic
    {
        public GPsrEFormWsAppLogic()
        {

        }

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);
        }

        /// <summary>
        /// TMethodResult is inferred from the delegate's return type, so callers usually need no
        /// explicit type arguments.
        /// </summary>
        protected GServiceActionResponse<GPsrResponseDto<TMethodResult>> StartMakeCall<TRequest, TMethodResult>(GServiceActionRequest<TRequest> rq,
            Func<IServiceBus, TMethodResult> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            Loguj($" {nameof(GPsrEFormWsAppLogic)} -  {nameof(StartMakeCall)} - Start");
            return MakeCall(rq, function);
        }
    }
}

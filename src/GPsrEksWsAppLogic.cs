/*
 * Binds the generic MakeCall to IEKSService so GPsrEks can pass lambdas typed against that proxy.
 * The SetOrPrepareConfig override adds nothing beyond the base call.
 */
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface.UPVSRefEKSService;
using GPsrRequestBaseDto = Telvovio.Psr.Interface.GPsrRequestBaseDto;
using System;
using System.ServiceModel;
using Telvovio.Psr.Interface;
using Telvovio.General.ApplicationInterface;


namespace Telvovio.Psr.Server
{
    public class GPsrEksWsAppLogic : GPsrWsAppLogic
    {
        public GPsrEksWsAppLogic()
        {

        }

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);
        }

        /// <summary>
        /// TRequest must derive from GPsrRequestBaseDto and have a parameterless constructor; the
        /// result type is taken from the lambda.
        /// </summary>
        protected GServiceActionResponse<GPsrResponseDto<TMethodResult>> StartMakeCall<TRequest, TMethodResult>(GServiceActionRequest<TRequest> rq,
            Func<IEKSService, TMethodResult> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            Loguj("StartMakeCall -  start ");

            return MakeCall(rq, function);
        }
    }
}

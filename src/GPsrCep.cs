/*
 * Exposes the CEP service call: CallService prepares the configuration from the request data, then
 * hands a lambda to the shared call pipeline, which obtains a token, opens a channel, runs
 * CallService on it with the request's service class and CEP request, and wraps the result.
 */
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefCepService;
using System;

namespace Telvovio.Psr.Server
{
    [IPsrWsTyp(GPsrWsTypEnum.eCep)]
    public class GPsrCep : GPsrECepWsAppLogic, IGPsrCep
    {
        /// <summary>
        /// Volání služby UPVS.
        /// </summary>
        /// <param name="rq">Request na volání služby.</param>
        /// <returns>Response ze služby.</returns>
        /// <remarks>V rámci volání služby se neřeší ukládání dat do IS OVM.</remarks>
        public GServiceActionResponse<GPsrResponseDto<object>> CallService(GServiceActionRequest<GPsrRequestDto<GPsrCepCallServiceDto>> rq)
        {            
            SetOrPrepareConfig(rq.Data);
            // The lambda's parameter fixes the channel type as IServiceBus, and the result is
            // passed on untyped as object.
            return this.StartMakeCall<GPsrRequestDto<GPsrCepCallServiceDto>,object>(rq, (prxy) => prxy.CallService(rq.Data.UPsrRequest.ServiceClass, rq.Data.UPsrRequest.CepRequest));
        }
    }

    public class GPsrECepWsAppLogic : GPsrWsAppLogic
    {
        public GPsrECepWsAppLogic()
        {
        }

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);            
        }

        protected GServiceActionResponse<GPsrResponseDto<TMethodResult>> StartMakeCall<TRequest, TMethodResult>(GServiceActionRequest<TRequest> rq, Func<IServiceBus, TMethodResult> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            // MakeCall infers its channel type from the function, so no extra type argument is
            // needed here.
            return base.MakeCall(rq, function);
        }
    }
}

/*
 * Exposes the single G2G Receive operation. It calls Loguj, runs SetOrPrepareConfig on rq.Data,
 * then passes the whole SKTalkMessage to the service's Receive through StartMakeCall, which wraps
 * the int reply in a GPsrG2GResponseDto.
 */
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface.UPVSRefG2GService;
using Telvovio.Psr.Server;
using System.ServiceModel;
using Telvovio.Psr.Interface;
using Telvovio.General;

namespace Telvovio.Psr.Server
{
    [IPsrWsTyp(GPsrWsTypEnum.G2G)]
    public class GPsrG2G : GPsrG2GWsAppLogic, IGPsrG2G
    {
        public GServiceActionResponse<GPsrResponseDto<GPsrG2GResponseDto>> Receive(GServiceActionRequest<GPsrRequestDto<SKTalkMessage>> rq)
        {
            Loguj($"Receive -  start ");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.Receive(rq.Data.UPsrRequest));
        }
    }
}

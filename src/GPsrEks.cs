/*
 * Exposes the EKS operations of IGPsrEks, each built from the same three steps: Loguj a start
 * entry, run SetOrPrepareConfig on rq.Data, then pass a lambda to StartMakeCall from
 * GPsrEksWsAppLogic, which hands it to MakeCall with an IEKSService proxy. The lambdas read their
 * arguments from rq.Data.UPsrRequest when invoked, not when created. The IPsrWsTyp attribute tags
 * the class with GPsrWsTypEnum.EKS.
 */
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefEKSService;
using Telvovio.Psr.Server;
using GPsrRequestBaseDto = Telvovio.Psr.Interface.GPsrRequestBaseDto;
using Telvovio.General;
using System;
using System.ServiceModel;

namespace Telvovio.Psr.Server
{
    [IPsrWsTyp(GPsrWsTypEnum.EKS)]
    public class GPsrEks : GPsrEksWsAppLogic, IGPsrEks
    {
        public GServiceActionResponse<GPsrResponseDto<ArrayResultOfFolder3PnOaN_Pm>> GetFolders(GServiceActionRequest<GPsrRequestBaseDto> rq)
        {
            Loguj($"GetFolders -  start ");
            // The config step runs before StartMakeCall, so it has already seen the request by the
            // time the proxy call is made.
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetFolders());

        }

        public GServiceActionResponse<GPsrResponseDto<Interface.UPVSRefEKSService.Message>> GetMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessageDto>> rq)
        {
            Loguj($"GetMessage -  start ");
            SetOrPrepareConfig(rq.Data);

            // The proxy gets IdMessage alone; GetMessageByMessageId below passes MessageId
            // instead.
            return StartMakeCall(rq, prxy => prxy.GetMessage(rq.Data.UPsrRequest.IdMessage));
        }

        public GServiceActionResponse<GPsrResponseDto<Interface.UPVSRefEKSService.Message>> GetMessageByMessageId(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessageByMessageIdDto>> rq)
        {
            Loguj($"GetMessageByMessageId -  start ");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy => prxy.GetMessageByMessageId(rq.Data.UPsrRequest.MessageId));
        }

        public GServiceActionResponse<GPsrResponseDto<ArrayResultOfMessage3PnOaN_Pm>> GetMessages(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessagesDto>> rq)
        {
            Loguj($"GetMessages -  start ");
            SetOrPrepareConfig(rq.Data);

            // IdFolder, Count and StartIndex are passed through in that order and unchanged, with
            // no range check here.
            return StartMakeCall(rq, prxy => 
            prxy.GetMessages(rq.Data.UPsrRequest.IdFolder, rq.Data.UPsrRequest.Count, rq.Data.UPsrRequest.StartIndex));
        }

        public GServiceActionResponse<GPsrResponseDto<ArrayResultOfMessage3PnOaN_Pm>> GetMessagesByFilter(GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessagesByFilterDto>> rq)
        {
            Loguj($"GetMessagesByFilter -  start ");
            SetOrPrepareConfig(rq.Data);

            return StartMakeCall(rq, prxy =>
            prxy.GetMessagesByFilter(rq.Data.UPsrRequest.Filter, rq.Data.UPsrRequest.Count, rq.Data.UPsrRequest.StartIndex));
        }

        public GServiceActionResponse<GPsrResponseDto<object>> MoveMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksMoveMessageDto>> rq)
        {
            Loguj($"MoveMessage -  start ");
            SetOrPrepareConfig(rq.Data);

            // The type arguments are spelled out because a block lambda whose only return is null
            // gives the compiler no result type to infer; object is used, and the response carries
            // null.
            return StartMakeCall<GPsrRequestDto<GPsrEksMoveMessageDto>, object>(rq, prxy =>
            {
                prxy.MoveMessage(rq.Data.UPsrRequest.IdMessage, rq.Data.UPsrRequest.CiloveIdFolder);
                return null;
            });
        }

        public GServiceActionResponse<GPsrResponseDto<bool>> DeleteMessage(GServiceActionRequest<GPsrRequestDto<GPsrEksDeleteMessageDto>> rq)
        {
            Loguj($"DeleteMessage -  start ");
            SetOrPrepareConfig(rq.Data);

            // The bool returned by the proxy's DeleteMessage becomes the response's result type.
            return StartMakeCall(rq, prxy => prxy.DeleteMessage(rq.Data.UPsrRequest.IdMessage));
        }
    }
}

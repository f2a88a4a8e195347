using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telvovio.Psr.Interface.UPVSRefG2GService
{
    /// <summary>The G2G service of UPVS: receives an SKTalk message and answers a result code.</summary>
    [ServiceContract(Namespace = "http://schemas.gov.sk/g2g/service/1")]
    public interface IService
    {
        [OperationContract]
        int Receive(SKTalkMessage message);
    }

    [DataContract]
    public class SKTalkMessage
    {
        [DataMember] public string EnvelopeVersion { get; set; }
        [DataMember] public string Header { get; set; }
        [DataMember] public string Body { get; set; }
    }
}

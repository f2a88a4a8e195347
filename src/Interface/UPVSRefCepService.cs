using System.ServiceModel;

namespace Telvovio.Psr.Interface.UPVSRefCepService
{
    /// <summary>The CEP service bus of UPVS: one operation that runs the named CEP service class.</summary>
    [ServiceContract(Namespace = "http://schemas.gov.sk/cep/servicebus/1")]
    public interface IServiceBus
    {
        [OperationContract]
        object CallService(UPVSRefECEP.ServiceClassEnum serviceClass, object request);
    }
}

namespace Telvovio.Psr.Interface.UPVSRefECEP
{
    /// <summary>The service classes of the CEP bus.</summary>
    public enum ServiceClassEnum { VerifyDocument, SignDocument }
}

/*
 * Builds WCF client channels to development gateway services that accept an STS-issued SAML 2.0
 * bearer token. Each Get*Client method passes a fixed service address to GetClient. GetClient
 * first requests a token for that address from the STS, using the machine certificate found by
 * GetCertificate. It then creates a channel whose issued-token binding carries that token.
 * GetCertificateBinding supplies the certificate-over-HTTPS binding used both for the token
 * request and as the issuer binding. InspectorBehavior attaches MyMessageInspector to both the STS
 * factory and the service factory, so each outgoing request is replaced by a buffered copy.
 */
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefEKSService;
using Telvovio.Psr.Interface.UPVSRefIdentityService;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.IdentityModel.Selectors;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using System.Text;

namespace Telvovio.Psr.Server
{
    public class GPsrVyvojTestClient : GAppLogic, IGPsrVyvojTestClient
    {
        public IEKSService GetEksClient()
        {
            string Adress = "https://mailbox.dev.gateway.example/EKSService.svc";

            // The same address serves as the token's AppliesTo scope and as the endpoint the
            // channel connects to.
            return GetClient<IEKSService>(Adress);
        }
        public Interface.UPVSRefEFormService.IServiceBus GetEFormClient()
        {
            string Adress = "https://bus.dev.gateway.example/ServiceBus/ServiceBusToken.svc";

            return GetClient<Interface.UPVSRefEFormService.IServiceBus>(Adress);
        }

        /// <summary>
        /// Shares its address with GetEFormClient; only the contract type of the returned channel
        /// differs.
        /// </summary>
        public Interface.UPVSRefCepService.IServiceBus GetCepClient()
        {
            string Adress = "https://bus.dev.gateway.example/ServiceBus/ServiceBusToken.svc";

            return GetClient<Interface.UPVSRefCepService.IServiceBus>(Adress);
        }
        public IdentityServices GetGetIdentityClient()
        {
            string Adress = "https://identity.dev.gateway.example/iamws17/GetIdentityService";

            return GetClient<IdentityServices>(Adress);
        }

        /// <summary>
        /// Every catch clause rethrows the exception object it caught, so callers receive the error
        /// from the STS request or channel setup as the exception they handle.
        /// </summary>
        public T GetClient<T>(string Adress)
        {
            try
            {
                SecurityToken returnedToken = null;

                CustomBinding binding = GetCertificateBinding();

                // The token request goes to the fixed STS endpoint over the certificate binding,
                // using the machine certificate from GetCertificate; if no certificate matches,
                // the credential is left null.
                EndpointAddress endPoint = new EndpointAddress("https://identity.dev.gateway.example/sts/wss11x509");
                WSTrustChannelFactory factory = new WSTrustChannelFactory(binding, endPoint)
                {
                    Credentials = { ClientCertificate = { Certificate = GetCertificate() } }
                };

                // Same request shape as GetNewStsToken, but AppliesTo is the target Adress, so the
                // token is scoped to the service the returned channel will call.
                RequestSecurityToken rst = new RequestSecurityToken()
                {
                    RequestType = "http://schemas.microsoft.com/idfx/requesttype/issue",
                    AppliesTo = new System.IdentityModel.Protocols.WSTrust.EndpointReference(Adress),

                    // use this for short lived bearer token
                    KeyType = "http://schemas.microsoft.com/idfx/keytype/bearer",

                    // use this for SAML2.0
                    TokenType = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0",
                };

                factory.Endpoint.Behaviors.Add(new InspectorBehavior());

                IWSTrustChannelContract channel = factory.CreateChannel();
                returnedToken = channel.Issue(rst);

                // These parameters describe the token the service binding expects: a SAML 2.0
                // bearer token with no proof key, issued by the same STS.
                var issuedSecurityTokenParameters = new IssuedSecurityTokenParameters();
                issuedSecurityTokenParameters.KeyType = System.IdentityModel.Tokens.SecurityKeyType.BearerKey;
                issuedSecurityTokenParameters.TokenType = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0";

                // SecondaryParameters in the WS-Trust 1.3 namespace go along with token requests
                // made by the binding, stating the bearer key type, exclusive canonicalization and
                // AES-256-CBC encryption.
                XNamespace xnmp = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
                var parameters = new XElement(xnmp + "SecondaryParameters",
                    new XElement(xnmp + "KeyType") { Value = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer" },
                        new XElement(xnmp + "CanonicalizationAlgorithm") { Value = "http://www.w3.org/2001/10/xml-exc-c14n#" },
                        new XElement(xnmp + "EncryptionAlgorithm") { Value = "http://www.w3.org/2001/04/xmlenc#aes256-cbc" });

                // AdditionalRequestParameters holds XmlElement objects, so the LINQ to XML element
                // is first read into an XmlDocument node.
                var xmlDoc = new XmlDocument().ReadNode(parameters.CreateReader()) as XmlElement;
                issuedSecurityTokenParameters.AdditionalRequestParameters.Add(xmlDoc);
                var issuerBinding = GetCertificateBinding();
                issuedSecurityTokenParameters.IssuerBinding = issuerBinding;
                issuedSecurityTokenParameters.IssuerAddress = new EndpointAddress("https://identity.dev.gateway.example/sts/wss11x509");
                issuedSecurityTokenParameters.IssuerMetadataAddress = new EndpointAddress("https://identity.dev.gateway.example/sts/wss11x509?wsdl");
               
                // The service binding secures messages with the issued token over HTTPS transport,
                // using the same WS-Security 1.1 and WS-Trust 1.3 versions as
                // GetCertificateBinding.
                TransportSecurityBindingElement securityBindingElement = SecurityBindingElement.CreateIssuedTokenOverTransportBindingElement(issuedSecurityTokenParameters);
                securityBindingElement.SetKeyDerivation(true);
                securityBindingElement.DefaultAlgorithmSuite = SecurityAlgorithmSuite.Default;
                securityBindingElement.IncludeTimestamp = true;
                securityBindingElement.MessageSecurityVersion = MessageSecurityVersion.WSSecurity11WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10;
                // Replay detection is off on both sides, and responses without a security header
                // are accepted.
                securityBindingElement.LocalClientSettings.DetectReplays = false;
                securityBindingElement.LocalServiceSettings.DetectReplays = false;
                securityBindingElement.EnableUnsecuredResponse = true;
                CustomBinding customBinding = new CustomBinding();


                customBinding.Name = "IssuedTokenBinding";
                customBinding.Elements.Add(securityBindingElement);
                // Unlike GetCertificateBinding, this uses plain SOAP 1.2 without WS-Addressing;
                // the transport element is added last, as a CustomBinding requires.
                customBinding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8));
                customBinding.Elements.Add(new HttpsTransportBindingElement());
                EndpointAddress endpointAddress = new System.ServiceModel.EndpointAddress(Adress);
                // CreateChannelWithIssuedToken attaches the token fetched above to the new
                // channel, so calls made through it present that token.
                return new ChannelFactory<T>(customBinding, endpointAddress)
                {
                    Endpoint = { Behaviors = { new InspectorBehavior() } }
                }.CreateChannelWithIssuedToken(returnedToken);

            }
            catch (FaultException<Interface.UPVSRefEKSService.EDeskFault> ex)
            {
                throw ex;
            }
            catch (FaultException ex)
            {
                throw ex;
            }
            catch (SecurityNegotiationException exx)
            {
                throw exx;
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Security, encoding and transport elements are added in that order, because WCF expects
        /// the transport element last. MessageVersion.Default is SOAP 1.2 with WS-Addressing 1.0.
        /// </summary>
        public CustomBinding GetCertificateBinding()
        {
            GPsrSts sts = new GPsrSts();
            CustomBinding binding = new CustomBinding() { Name = "CertificateBinding" };
            SecurityBindingElement bindingElement = SecurityBindingElement.CreateCertificateOverTransportBindingElement(MessageSecurityVersion.WSSecurity11WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10);
            binding.Elements.Add(bindingElement);
            binding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Default, Encoding.UTF8));
            binding.Elements.Add(new HttpsTransportBindingElement());
            return binding;
        }
        /// <summary>
        /// Looks up the certificate in the local machine's personal store by the thumbprint from
        /// GetCertificateThumbPrint. validOnly is false, so expired or untrusted certificates also
        /// match. Returns the first match, or null when none is found.
        /// </summary>
        public X509Certificate2 GetCertificate()
        {
            X509Certificate2 retval = null;
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadOnly);

            var thumbprint = GetCertificateThumbPrint();

            X509Certificate2Collection certCollection = certStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (certCollection.Count > 0)
            {
                retval = certCollection[0];
            }
            certStore.Close();
            return retval;
        }
        public string GetCertificateThumbPrint()
        {
            return "CERTIFICATE_THUMBPRINT";
        }
    }
    /// <summary>
    /// BeforeSendRequest swaps each outgoing message for a copy read from a buffer of up to
    /// int.MaxValue bytes; the original is consumed by the buffering. It returns null, so
    /// AfterReceiveReply receives a null correlation state and does nothing.
    /// </summary>
    public class MyMessageInspector : IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {

        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            int maxBufferSize = int.MaxValue;
            MessageBuffer messageBuffer = request.CreateBufferedCopy(maxBufferSize);
            request = messageBuffer.CreateMessage();
            return null;
        }
    }
    /// <summary>
    /// Endpoint behavior whose only effect is to add a MyMessageInspector to the client runtime;
    /// validation, binding parameters and dispatch are left empty.
    /// </summary>
    public class InspectorBehavior : IEndpointBehavior
    {
        public void Validate(ServiceEndpoint endpoint)
        { }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {

            clientRuntime.MessageInspectors.Add(new MyMessageInspector());
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }


    }
}

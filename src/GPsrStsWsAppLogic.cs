/*
 * Requests a SAML 2.0 bearer token from the configured security token service over WS-Trust,
 * authenticating with a client certificate. GetNewStsToken reads the STS address, the certificate
 * hash and the target service URL from PsrConfig, so GPsrSts calls SetOrPrepareConfig before it;
 * the override here only passes the request on to the base. The request goes through a
 * WSTrustChannelFactory whose binding, proxy setup, certificate lookup and message inspection come
 * from inherited helpers. Every failure is logged through Loguj and rethrown.
 */
using Telvovio.Psr.Interface;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IdentityModel.Tokens;
using System;
using Telvovio.Psr.Interface.UPVSRefIdentityService;
using System.Security.Cryptography;
using System.ServiceModel.Security;
using System.IdentityModel.Protocols.WSTrust;
using Telvovio.General;

namespace Telvovio.Psr.Server
{
    public class GPsrStsWsAppLogic : GPsrWsAppLogic
    {
        public GPsrStsWsAppLogic() { }
        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            base.SetOrPrepareConfig(request);
        }
        /// <summary>
        /// Returns the token exactly as the STS issues it. The factory is declared outside the try
        /// so that finally can abort it whichever step fails.
        /// </summary>
        protected SecurityToken GetNewStsToken()
        {
            WSTrustChannelFactory factory = null;
            try
            {
                Loguj("GetNewStsToken - start");
                CustomBinding binding = GetCertificateBinding();
                if (PsrConfig.WS_Sts_Url != null)
                {
                    Loguj("GetNewStsToken -  WS_Sts_Url :  " + PsrConfig.WS_Sts_Url);
                }
                EndpointAddress endPoint = new EndpointAddress(PsrConfig.WS_Sts_Url);
                factory = new WSTrustChannelFactory(binding, endPoint);
                SetProxyChannelFactory<IWSTrustChannelContract>(factory);

                if (PsrConfig.WS_CertHash != null)
                {
                    Loguj("GetNewStsToken -  WS_CertHash :  " + PsrConfig.WS_CertHash);
                }

                // The certificate is chosen by WS_CertHash through the inherited GetCertificate.
                factory.Credentials.ClientCertificate.Certificate = GetCertificate(PsrConfig.WS_CertHash);

                if (PsrConfig.WS_Url != null)
                {
                    Loguj("GetNewStsToken - pro jake URL bude STS token vydan WS_Url :  " + PsrConfig.WS_Url);
                }
                
                // Asks the STS to issue a SAML 2.0 bearer token whose AppliesTo names WS_Url, the
                // service the token will be presented to, not the STS itself.
                RequestSecurityToken rst = new RequestSecurityToken()
                {
                    RequestType = "http://schemas.microsoft.com/idfx/requesttype/issue",
                    AppliesTo = new System.IdentityModel.Protocols.WSTrust.EndpointReference(PsrConfig.WS_Url),

                    // use this for short lived bearer token
                    KeyType = "http://schemas.microsoft.com/idfx/keytype/bearer",

                    // use this for SAML2.0
                    TokenType = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0",

                };

                AddInspectBehavior(factory, null, "sts");

                // CreateChannel opens the factory, so the credentials and behaviors set above must
                // come before this call.
                IWSTrustChannelContract channel = factory.CreateChannel();

                Loguj("GetNewStsToken - send Request");
                SecurityToken returnedToken = channel.Issue(rst);
                // Closing the factory closes its channel as well.
                factory.Close();
                Loguj("GetNewStsToken - return token");
                return returnedToken;
            }
            catch (FaultException<IamFault> faultException)
            {
                // Prints the first code and the first message from the IamFault detail before
                // logging and rethrowing.
                Console.WriteLine(faultException.Detail.faultCode[0]);
                Console.WriteLine(faultException.Detail.faultMessage[0]);
                Loguj("GetNewStsToken - FaultException :  " + faultException.Message);
                throw faultException;

            }
            catch (System.ServiceModel.Security.SecurityNegotiationException faultException)
            {
                // Security negotiation failures with the STS are logged and rethrown.
                Loguj("GetNewStsToken - SecurityNegotiationException :  " + faultException.Message);
                throw faultException;
            }
            catch (CryptographicException ex)
            {
                Loguj("GetNewStsToken - Exception :  " + ex.Message);
                throw ex;
            }
            catch (Exception e)
            {
                Loguj("GetNewStsToken - Exception :  " + e.Message);
                throw e;
            }
            finally
            {
                // After a failure the factory and its channel are aborted; after Close this does nothing.
                if (factory != null)
                {
                    factory.Abort();
                }
            }
        }
    }
}

/*
 * Calls remote web services over WCF channels that authenticate with an issued security token, and
 * caches that token in the vas.ginssts table. MakeCall first runs GetSecurityToken. It tries the
 * cached token, which is read, unzipped, parsed and checked for expiry, and if none is usable it
 * requests a new one from GPsrSts and stores it. The token is left in PsrConfig.WS_Sts_Token,
 * which CreateWsChannel then reads to build the channel. Execute runs the caller's function on the
 * channel, closes the channel and turns every failure into a GException, and CreateServiceResponse
 * wraps the result. A cache row is keyed by mailbox, user and service endpoint, and these keys are
 * filled the same way on read and on write.
 */
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.General.GeneratedBy;
using Telvovio.General.SecurityService;
using Telvovio.Psr.Interface;
using Telvovio.Support.Database;
using System;
using System.CodeDom.Compiler;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Xml;
using System.Xml.XPath;

namespace Telvovio.Psr.Server
{
    public class GPsrWsAppLogic : GPsrConfigurationFactory, GALServerGenerator482
    {
        protected GString defUser = "default";
        protected GString defmailbox = "default";
        public GPsrWsAppLogic()
        {}

        public override void SetOrPrepareConfig(GPsrRequestBaseDto request)
        {
            Loguj("SetOrPrepareConfig - start");
            base.SetOrPrepareConfig(request);
        }

        /// <summary>
        /// The channel type comes from the function's parameter, so a caller passing
        /// Func&lt;IServiceBus, R&gt; gets an IServiceBus channel.
        /// </summary>
        protected GServiceActionResponse<GPsrResponseDto<TMethodResult>> MakeCall<TWSInterface, TRequest, TMethodResult>(GServiceActionRequest<TRequest> rq, Func<TWSInterface, TMethodResult> function)
            where TRequest : GPsrRequestBaseDto, new()
        {
            Loguj("MakeCall - start");
            // The token must be in place before the channel is created, because CreateWsChannel
            // builds the channel from PsrConfig.WS_Sts_Token.
            TWSInterface ws = CreateWsChannelWithToken<TWSInterface>();
            TMethodResult wres = this.Execute<TWSInterface, TMethodResult>(wsChannel: ws, function: function);
            GServiceActionResponse<GPsrResponseDto<TMethodResult>> rsp = CreateServiceResponse(wres);
            Loguj("MakeCall - end");
            return rsp;
        }

        protected void GetSecurityToken()
        {
            SecurityToken sToken = null;
            Loguj("GetSecurityToken - start");
            // Passing true runs the lookup in a freshly initialised server context whose database
            // connection is disconnected afterwards.
            sToken = ZkusNacistToken(true);

            // Null covers four cases: no row, an empty blob, a token without a Conditions element,
            // or a token past its computed end.
            if (sToken == null)
            {
                Loguj("GetSecurityToken - žádám o nová token");
                GPsrSts sts = new GPsrSts();
                GServiceActionRequest<GPsrRequestBaseDto> rq = new GServiceActionRequest<GPsrRequestBaseDto>(new GPsrRequestBaseDto() { Configuration = PsrConfig });
                Loguj("GetSecurityToken - volání o token");                
                GServiceActionResponse<GPsrResponseDto<SecurityToken>> rsp = sts.GetSecurityToken(rq);
                Loguj("GetSecurityToken - návrat z volání o token");
                // If the STS answers without a token, nothing is stored and WS_Sts_Token keeps
                // whatever value it held before.
                if (rsp.Result != null && rsp.Result.Data != null && rsp.Result.Data.UPsrResponse!=null)
                {
                    sToken = rsp.Result.Data.UPsrResponse;
                    PsrConfig.WS_Sts_Token = sToken;
                    Loguj("GetSecurityToken - ukládání tokenu");
                    // The token is saved in its own transaction, so the row is committed before
                    // the service call runs.
                    UlozNovyToken(sToken, true);
                }
            }
            else
            {
                Loguj("GetSecurityToken - token již existuje");
                PsrConfig.WS_Sts_Token = sToken;                
            }
        }
        protected SecurityToken Trans_ZkusNacistToken()
        {
            Loguj("Trans_ZkusNacistToken - start");
            SecurityToken sToken = null;

            GGinsstsDto sDto = new GGinsstsDto();
            Loguj("Trans_ZkusNacistToken - FillDefaultStSDto");
            // This fills the same three key columns that Trans_Commit_UlozNovyToken writes, so a
            // token stored for this mailbox, user and endpoint is found again.
            FillDefaultStSDto(sDto);
            GString stsTokenStr = NactiToken(sDto);
            // SelectAndUnzip returns GString.Null when no blob is found, and an empty string is
            // handled the same way.
            if (stsTokenStr != GString.Null && !stsTokenStr.IsNullOrEmpty)
            {
                sToken = DeserializeToken(stsTokenStr);
                if (sToken != null)
                {
                    GDateTime ex;
                    GDateTime now = new GDateTime(DateTime.Now);
                    // nastavuje se minut po vytvoreni tokenu
                    var validMinutes = ServerContext.GetConfiguration().GetParameter("STS-token-valid-minute", 0);
                    if(validMinutes!=0)
                    {
                        // Example: ValidFrom 10:00 with 30 minutes gives 10:30, whatever the
                        // token's own ValidTo is.
                        ex = new GDateTime(sToken.ValidFrom.AddMinutes(validMinutes));
                    }
                    else
                    {
                        // Example: ValidTo 11:00 gives 10:55, so a token is dropped five minutes
                        // before its own end.
                        ex = new GDateTime(sToken.ValidTo.AddMinutes(-5));    // Token máme o 5 minut kratší Ice
                    }

                    // The comparison is strict, so a token whose computed end equals the current
                    // time is still accepted.
                    if (ex < now)
                    {
                        Loguj("Trans_ZkusNacistToken - Token už propadnul");
                        sToken = null;
                    }
                }
            }

            return sToken;
        }
        protected GString NactiToken(GGinsstsDto stsDto)
        {
            Loguj("NactiToken - start");
            // The three columns form the cache key, the same ones UlozStringToken writes as keys;
            // they must match for a stored token to be found again.
            string sql = "select sts_xml from vas.ginssts where mailbox = ? AND upvs_user = ? AND upvs_service= ?";
            // The three values bind to the placeholders in order: mailbox, user, service.
            return SelectAndUnzip(Database, sql, stsDto.mailbox, stsDto.upvs_user, stsDto.upvs_service);
        }

        /// <summary>
        /// The service key comes from GetEndpointUrl for the configured WS_Typ. Only non-empty
        /// values are logged.
        /// </summary>
        private void FillDefaultStSDto(GGinsstsDto stsdto)
        {
            Loguj("FillDefaultStSDto - start");
            stsdto.mailbox = this.PsrConfig.Ws_Mailbox;
            stsdto.upvs_user = this.PsrConfig.Ws_User;

            GString serviceEndPoint;
            GetEndpointUrl(this.PsrConfig.WS_Typ, out serviceEndPoint);
            stsdto.upvs_service = serviceEndPoint;
            if (stsdto.mailbox != null && !stsdto.mailbox.IsNullOrEmpty)
                Loguj("FillDefaultStSDto - stsdto.mailbox : " + stsdto.mailbox);
            if (stsdto.upvs_user != null && !stsdto.upvs_user.IsNullOrEmpty)
                Loguj("FillDefaultStSDto - stsdto.upvs_user : " + stsdto.upvs_user);
            if (stsdto.upvs_service != null && !stsdto.upvs_service.IsNullOrEmpty)
                Loguj("FillDefaultStSDto - stsdto.upvs_service : " + stsdto.upvs_service);
        }

        /// <summary>
        /// Besides the three key columns, this stores the service URL, the certificate hash and the
        /// validity window in the row. The token XML itself is written separately as a blob.
        /// </summary>
        private void Trans_Commit_UlozNovyToken(System.IdentityModel.Tokens.SecurityToken Token)
        {
            Loguj("Trans_Commit_UlozNovyToken - start");
                GGinsstsDto stsDto = new GGinsstsDto();
                stsDto.mailbox = this.PsrConfig.Ws_Mailbox;
                stsDto.upvs_user = this.PsrConfig.Ws_User;

            GString serviceEndPoint;
                GetEndpointUrl(this.PsrConfig.WS_Typ, out serviceEndPoint);
                stsDto.upvs_service = serviceEndPoint;

                stsDto.upvs_service_url = this.PsrConfig.WS_Url;
                stsDto.valid_from = new GDateTime(Token.ValidFrom);
                stsDto.valid_to = new GDateTime(Token.ValidTo);
                stsDto.otisk_cert = this.PsrConfig.WS_CertHash;
                // Only GenericXmlSecurityToken can be stored; another token type fails the cast in
                // SerializeToken.
                string sTokenStr = SerializeToken(Token);
                // Passing true makes UlozStringToken commit its own statements and disconnect
                // afterwards.
                UlozStringToken(sTokenStr, stsDto, true);
        }
        
        private void UlozStringToken(GString Sts_xml, GGinsstsDto stsDto, bool newTransaction)
        {
            try
            {
                Loguj("UlozStringToken - start");
                // The metadata row is written first so that the blob update below, which filters
                // on the same three keys, has a row to change.
                GInsertUpdateBuilder insert = new GInsertUpdateBuilder();
                insert.AddKey("mailbox", stsDto.mailbox);
                insert.AddKey("upvs_user", stsDto.upvs_user);
                insert.AddKey("upvs_service", stsDto.upvs_service);

                insert.Add("upvs_service_url", stsDto.upvs_service_url);
                insert.Add("otisk_cert", stsDto.otisk_cert);
                insert.Add("valid_from", stsDto.valid_from);
                insert.Add("valid_to", stsDto.valid_to);
                insert.RunInsertOrUpdate(Database, "vas.ginssts", true);

                // The first placeholder takes the zipped token stream and the other three take the
                // key values, matching the parameter order in ZipAndUpdate.
                string update = "update vas.ginssts set sts_xml = ? where mailbox = ? AND upvs_user = ? AND upvs_service = ?";
                GPsrWsAppLogic.ZipAndUpdate(Database, update, Sts_xml, stsDto.mailbox, stsDto.upvs_user, stsDto.upvs_service);
                // Only a caller that asked for its own transaction commits here. With false,
                // committing is left to the caller.
                if (newTransaction)
                {
                    Database.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any failure rolls back the open transaction and is rethrown as a GException,
                // with the original as the inner exception.
                Database.Rollback();
                throw new GException(31955024, 31954017, ex);
            }
            finally
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se zavira a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    CondDbDisconnect();
            }
        }
                
        protected string SerializeToken(System.IdentityModel.Tokens.SecurityToken token)
        {
            // The cast accepts only GenericXmlSecurityToken. The stored form is the outer XML of
            // its token element, which DeserializeToken reads back.
            GenericXmlSecurityToken xmlToken = (GenericXmlSecurityToken)token;
            return xmlToken.TokenXml.OuterXml;
        }

        protected SecurityToken DeserializeToken(string strToken)
        {
            Loguj("DeserializeToken - start");
            XmlDocument doc = new XmlDocument();
            // The whole document element becomes the token XML, mirroring SerializeToken.
            doc.LoadXml(strToken);
            XmlElement assertionElement = doc.DocumentElement;

            // local-name() ignores namespace prefixes, so an Assertion root and its Conditions
            // child match whatever namespace they use. A root with any other name yields no match.
            var conditions = doc.SelectSingleNode("/*[local-name()='Assertion']/*[local-name()='Conditions']");
            if (conditions != null)
            {
                // NotBefore and NotOnOrAfter become the token's ValidFrom and ValidTo, which
                // Trans_ZkusNacistToken uses to decide expiry.
                string validFrom = conditions.Attributes["NotBefore"].Value;
                string validTo = conditions.Attributes["NotOnOrAfter"].Value;
                DateTime parseValidFrom = DateTime.Parse(validFrom);
                DateTime parseValidTo = DateTime.Parse(validTo);

                // Only the XML and the validity window are restored; the other constructor
                // arguments are null.
                return new GenericXmlSecurityToken(assertionElement, null, parseValidFrom, parseValidTo, null, null, null);
            }

            // Without Conditions there is no validity window, so the cached string counts as no
            // token and a new one is requested.
            return null;
        }

        protected T CreateWsChannelWithToken<T>()
        {
            Loguj("CreateWsChannelWithToken - start");
            // This fills PsrConfig.WS_Sts_Token, which CreateWsChannel reads. Calling
            // CreateWsChannel without this step uses whatever token the configuration already
            // holds.
            GetSecurityToken();
            return CreateWsChannel<T>();
        }

        protected T CreateWsChannel<T>()
        {
            Loguj("CreateWsChannel - start");
            EndpointAddress endPoint = new EndpointAddress(PsrConfig.WS_Url);

            // A new factory is built on every call from the configured binding and
            // PsrConfig.WS_Url.
            ChannelFactory<T> prxy = new ChannelFactory<T>(GetWsBinding(), endPoint);
            
            this.SetProxyChannelFactory(prxy);
            
            // A null path selects the directory from GetTempPsrDir. With the base name "call",
            // each call writes callRequest.xml and callResponse.xml there.
            AddInspectBehavior(prxy, null, "call");

            // The channel presents the already issued token from the configuration.
            return prxy.CreateChannelWithIssuedToken(PsrConfig.WS_Sts_Token);
        }

        protected void AddInspectBehavior(ChannelFactory factory, string FilePath, string FileName)
        {
            Loguj("AddInspectBehavior - start");
            // Only a null path falls back to the temp directory. An empty path, or an empty
            // fallback, skips the file logging.
            if(FilePath == null)
                FilePath = GetTempPsrDir();
            if (FilePath != null && !string.IsNullOrEmpty(FilePath))
            {
                Loguj("AddInspectBehavior - FilePath:" + FilePath);
                Loguj("AddInspectBehavior - FileName:" + FileName);
                // The behavior installs GPsrMessageInspector on the client runtime, which writes
                // each request and reply to files.
                factory.Endpoint.Behaviors.Add(new GPsrInspectorBehavior(FilePath, FileName));
            }
            else
            {
                Loguj("AddInspectBehavior - FilePath: bez logovani");
            }
        }

        public TResult Execute<T, TResult>(T wsChannel, Func<T, TResult> function)
        {
            try
            {
                Loguj("Execute - start");
                // The channel is closed only after the function returns normally. If the function
                // or Close throws, a catch below converts the exception to a GException.
                TResult result = function(wsChannel);
                ((ICommunicationObject)wsChannel).Close();
                Loguj("Execute - end");
                return result;
            }
            catch (FaultException<Psr.Interface.UPVSRefEKSService.EDeskFault> fault)
            {
                // The typed fault catches must stay before the plain FaultException catch, which
                // would otherwise take them. The fault code name, or "Není" when it is absent,
                // goes into the message.
                throw new GException(31955012, 31954035, fault, (fault.Code != null && fault.Code.Name != null) ? fault.Code.Name : "Není");
            }
            catch (FaultException<Psr.Interface.UPVSRefIdentityService.IamFault> fault)
            {
                string cod = "";
                if (fault.Code != null && fault.Code.Name != null)
                    cod = fault.Code.Name;
                else
                    cod = "Není";
                // Only the first elements of the detail's faultCode and faultMessage arrays are
                // appended, each after a " | FaultCode:" separator.
                if (fault.Detail != null && fault.Detail.faultCode != null && fault.Detail.faultCode.Length > 0)
                    cod += " | FaultCode:" + fault.Detail.faultCode[0];
                if (fault.Detail != null && fault.Detail.faultMessage != null && fault.Detail.faultMessage.Length > 0)
                    cod += " | FaultCode:" + fault.Detail.faultMessage[0];
                throw new GException(31955017, 31954036, fault, cod);
            }
            catch (FaultException fault)
            {
                throw new GException(31955014, 31954011, fault, (fault.Code != null && fault.Code.Name != null) ? fault.Code.Name : "Není");
            }
            catch (System.ServiceModel.Security.SecurityNegotiationException secEx)
            {
                // SecurityNegotiationException is kept apart from the general case so it gets its
                // own error codes.
                throw new GException(31955015, 31954038, secEx);
            }
            catch (Exception ex)
            {
                // Anything else ends up here, including a failure in Close.
                throw new GException(31955016, 31954039, ex);
            }
        }

        protected GServiceActionResponse<GPsrResponseDto<T>> CreateServiceResponse<T>(T wsResponse)
        {
            Loguj("CreateServiceResponse - start");
            // The result is wrapped as it is, even when it is null.
            return new GServiceActionResponse<GPsrResponseDto<T>>(new GPsrResponseDto<T>() { UPsrResponse = wsResponse });
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("GALServerGenerator482", "524.20.0.0")]
        public SecurityToken ZkusNacistToken(bool newTransaction = false)
        {
            try
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se reinitializuje a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    ReinitServerContext();
                // With newTransaction false, the lookup runs inside the caller's existing context
                // and connection.
                return Trans_ZkusNacistToken();
            }
            catch (GException)
            {
                // GException passes through unchanged; only other exceptions are wrapped by
                // GetUnexpectedException.
                throw;
            }
            catch (Exception ex)
            {
                throw GetUnexpectedException(ex);
            }
            finally
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se zavira a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    CondDbDisconnect();
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("GALServerGenerator482", "524.20.0.0")]
        public void UlozNovyToken(SecurityToken Token, bool newTransaction = false)
        {
            try
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se reinitializuje a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    ReinitServerContext();
                Trans_Commit_UlozNovyToken(Token);
                // Commit only when this method initialised the context; otherwise the caller
                // commits.
                if (newTransaction)
                    Commit();
            }
            catch (GException)
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se reinitializuje a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    Rollback();
                throw;
            }
            catch(Exception ex)
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se reinitializuje a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    Rollback();
                throw GetUnexpectedException(ex);
            }
            finally
            {
                // Pokud je TRUE, tak je to novy request, tedy vse se zavira a nechava jej na GAL resp. inner klasach
                if (newTransaction)
                    CondDbDisconnect();
            }
        }

        internal static void ZipAndUpdate(GDatabase database, string sql, GString StsTokenStr, GString mailbox, GString upvs_user, GString upvs_service)
        {
            try {
                // The token string is compressed with GPsrZip before it is stored, and
                // SelectAndUnzip reverses this on read.
                byte[] data = GPsrZip.Zip(StsTokenStr);
                Stream stream = new MemoryStream(data);
                // The stream binds to the first placeholder of sql and the three key values bind
                // to the rest.
                database.SQL.UpdateBlob(sql, stream, mailbox, upvs_user, upvs_service);
            }
            catch (Exception ex) {
                // Any failure in zipping or updating is reported under one pair of error codes.
                throw new GException(31955023, 31954016, ex);
            }
        }
        internal GString SelectAndUnzip(GDatabase database, string sql, GString mailbox, GString upvs_user, GString upvs_service)
        {
            Loguj("SelectAndUnzip - start");
            GString result = GString.Null;
            // Null data means no matching blob. The result then stays GString.Null, which
            // Trans_ZkusNacistToken treats as no cached token.
            byte[] data = database.SQL.SelectBlob(sql, mailbox, upvs_user, upvs_service);
            if (data != null)
            {
                result = GPsrZip.Unzip(data);
            }
            return result;
        }
    }
}

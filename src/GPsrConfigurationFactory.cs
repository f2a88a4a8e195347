/*
 * Builds and holds the PsrConfiguration used to call the UPVS web services. SetOrPrepareConfig
 * either adopts the caller's configuration or creates one. On first preparation it resolves the
 * STS and service endpoint URLs from database parameters and the service type from an attribute on
 * the runtime class. It then finds the mailbox and certificate thumbprint through GINSMBX queries,
 * if needed by walking the GINSPOD hierarchy upward, and adds proxy settings. GetWsBinding and
 * GetCertificateBinding build the WCF custom bindings from that state, and GetCertificate loads
 * the certificate by thumbprint. Loguj writes debug output only when a context with a log existed
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel.Channels;
using System.ServiceModel.Security.Tokens;
using System.IdentityModel.Tokens;
using System.Xml.Linq;
using System.Xml;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using Telvovio.General.ApplicationServer;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;

namespace Telvovio.Psr.Server
{
  public partial class GPsrConfigurationFactory : GPsrAppLogic, IGPsrConfigurationFactory
  {
    #region deklarace promných
    private GServerContext _ServerContext;
    #endregion

    #region kontruktor objektu
    /// <summary>
    /// Inicializace Contextu
    /// </summary>
    public GPsrConfigurationFactory()
    {
      // _ServerContext is only assigned when a context and its log are available at construction.
      // Loguj uses it as the switch for all logging, so a context attached later never enables
      // logging.
      if (this.ServerContext != null && this.ServerContext.Log != null)
        this._ServerContext = this.ServerContext;
    }
    #endregion

    #region properties
    /// <summary>
    /// Atributy našeho konfiguračního objektu do UPSR
    /// </summary>
    protected PsrConfiguration PsrConfig
    {
      // This is null until SetOrPrepareConfig runs. The other methods here dereference it without
      // checking.
      get;
      set;
    }
    #endregion

    #region Metody
    /// <summary>
    /// Metoda vrátí dočasný nebo zadaný adresář pro logování do souborů z knihovny UPSR.
    /// Pokud není zadaný parametr 'SK-temp-path-log-file', vytvoří podadresář PSR v dočasném adresáři.
    /// Pokud je parametr 'SK-temp-path-log-file' zadán a je 'off', adresář nenastaví,
    /// jinak vytvoří zadaný adresář pro logování pro UPSR
    /// </summary>
    /// <returns>Název adresáře pro logování</returns>
    public string GetTempPsrDir()
    {
      // The directory is resolved only once. After that the cached TempDir is returned, except
      // when logging is switched off, which leaves it null, so the parameter is read again on each
      // call.
      if (this.PsrConfig.TempDir == null)
      {
        string compoundFilePath = null;
        GTempFiles.GetTempDirectory();
        string parameter = this.ServerContext.GetConfiguration().GetParameter("SK-temp-path-log-file", (string)null);
        if (parameter != null && !string.IsNullOrEmpty(parameter))
        {
          // The value is trimmed and compared case-sensitively, so " off " disables logging but
          // "OFF" is treated as a directory path. In that case TempDir is still null, and null is
          // returned.
          if (parameter.Trim() == "off")
            return this.PsrConfig.TempDir;
          compoundFilePath = parameter;
          this.PsrConfig.TempDir = GTempFiles.CreateTempDirectory(compoundFilePath);
        }
        else
        {
          // "PSR" is appended directly to the string returned for the temporary directory.
          compoundFilePath = GTempFiles.GetTempDirectory();
          this.PsrConfig.TempDir = GTempFiles.CreateTempDirectory(compoundFilePath + "PSR");
        }
      }
      return this.PsrConfig.TempDir;
    }

    /// <summary>
    /// Metoda , která připraví nebo převezme PsrConfiguration pro volání z jiných částí
    /// </summary>
    /// <param name="request"></param>
    public virtual void SetOrPrepareConfig(GPsrRequestBaseDto request)
    {
      this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - příprava configu");
      // When the caller supplies a configuration, that same object is used and changed, so the
      // lookups below become visible to the caller.
      if (request.Configuration != null)
        this.PsrConfig = request.Configuration;
      else
        this.PsrConfig = new PsrConfiguration();
      this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - PsrConfig.IsInitializedByPSRLogic = " + this.PsrConfig.IsInitializedByPSRLogic.ToString());
      // A configuration already marked as initialized skips every lookup. Only the thumbprint
      // check at the end still applies to it.
      if (!this.PsrConfig.IsInitializedByPSRLogic)
      {
        this.PsrConfig.WS_Sts_Url = this.GetEndpointUrl(GPsrWsTypEnum.STS);
        this.PsrConfig.WS_Typ = this.GetPsrWsTypAttribute();
        this.PsrConfig.WS_Url = this.GetEndpointUrl(this.PsrConfig.WS_Typ);
        this.PsrConfig.Ws_User = Environment.MachineName;
        if (this.PsrConfig.WS_Sts_Url != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - PsrConfig.WS_Sts_Url = " + this.PsrConfig.WS_Sts_Url);
        this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - PsrConfig.WS_Typ = " + this.PsrConfig.WS_Typ.ToString());
        if (this.PsrConfig.WS_Url != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - PsrConfig.WS_Url = " + this.PsrConfig.WS_Url);
        if (this.PsrConfig.Ws_User != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - PsrConfig.Ws_User = " + this.PsrConfig.Ws_User);
        if (this.PsrConfig.Ws_Mailbox != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - Před PsrConfig.Ws_Mailbox = " + this.PsrConfig.Ws_Mailbox);
        if (this.PsrConfig.WS_CertHash != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - Před PsrConfig.WS_CertHash = " + this.PsrConfig.WS_CertHash);
        // There are three cases. With a mailbox but no thumbprint, the thumbprint is looked up by
        // mailbox. With neither, both come from the hierarchy walk starting at the session's SU.
        // With a thumbprint already present, both values are kept as they are.
        if (this.PsrConfig.Ws_Mailbox != null && this.PsrConfig.WS_CertHash == null)
        {
          GMailboxGinsmbxDto ginsmbxPodleMailBoxu = this.ReadMailboxGinsmbxPodleMailBoxu(false);
          if (ginsmbxPodleMailBoxu != null)
            this.PsrConfig.WS_CertHash = ginsmbxPodleMailBoxu.otisk;
        }
        else if (this.PsrConfig.Ws_Mailbox == null && this.PsrConfig.WS_CertHash == null)
        {
          GMailboxGinsmbxDto ginsmbxPodlePodStromu = this.ReadMailboxGinsmbxPodlePodStromu(this.ServerContext.GetSessionInfo().IxsSu, false);
          if (ginsmbxPodlePodStromu != null)
          {
            this.PsrConfig.Ws_Mailbox = ginsmbxPodlePodStromu.mailbox;
            this.PsrConfig.WS_CertHash = ginsmbxPodlePodStromu.otisk;
          }
        }
        if (this.PsrConfig.Ws_Mailbox != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - Po PsrConfig.Ws_Mailbox = " + this.PsrConfig.Ws_Mailbox);
        if (this.PsrConfig.WS_CertHash != null)
          this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - Po PsrConfig.WS_CertHash = " + this.PsrConfig.WS_CertHash);
        // Proxy settings are filled only during the first preparation, after the endpoints are
        // known.
        this.FillConfigWithProxy();
      }
      // The flag is set before validating the thumbprint, so a configuration rejected here is
      // still marked initialized. A later call with the same object skips the lookups and fails
      // the same way.
      this.PsrConfig.IsInitializedByPSRLogic = true;
      if (this.PsrConfig.WS_CertHash == null || this.PsrConfig.WS_CertHash == "")
      {
        this.Loguj("GPsrConfigurationFactory | SetOrPrepareConfig - Pro přistup k UPVS nebyl dohledán otisk certifikátu.");
        throw new GException(31955026, 31954019);
      }
    }
    #endregion

    #region Nastavení a manipulace s WS služeb

    /// <summary>
    /// Metoda, která čte z tabulky GINSMBX mailbox podle zadaného mailboxu v konfiguraci (PsrConfig.Ws_Mailbox)
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, otisk</returns>
    GMailboxGinsmbxDto Trans_ReadMailboxGinsmbxPodleMailBoxu()
    {
      GMailboxGinsmbxDto ginsmbxPodleMailBoxu = null;
      // The query matches the mailbox exactly and pulls the thumbprint from WFLSCER through
      // ixs_cer. It applies no type or aktivita filter.
      IList<GMailboxGinsmbxDto> ginsmbxDtoList = new GSelectBuilder<GMailboxGinsmbxDto>().Add("mailbox", null, null, false, null).Add("ixs_cer", null, null, false, null).From("vas.ginsmbx ginsmbx", null, null).AddSubselect("otisk", "vas.wflscer wflscer", "ginsmbx.ixs_cer = wflscer.ixs_cer", null, null, false).Where(new GWhere("mailbox", OperatorEnum.eq, new GString(this.PsrConfig.Ws_Mailbox))).Execute<GMailboxGinsmbxDto>(this.Database);
      // Zero rows or duplicate rows both yield null rather than an error.
      if (ginsmbxDtoList.Count == 1)
        ginsmbxPodleMailBoxu = ginsmbxDtoList[0];
      return ginsmbxPodleMailBoxu;
    }

    /// <summary>
    /// Metoda, která čte z tabulky GINSMBX platné mailboxy typu 50; je-li jich více, vybere ten se zadanou SU (ixs_su)
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, otisk</returns>
    GMailboxGinsmbxDto Trans_ReadMailboxGinsmbxPodlePrizMain(GString ixs_su)
    {
      GMailboxGinsmbxDto ginsmbxPodlePrizMain = null;
      // Despite the method's name, priz_main is selected but never used to choose a row. Only the
      // SU decides.
      IList<GMailboxGinsmbxDto> ginsmbxDtoList = new GSelectBuilder<GMailboxGinsmbxDto>().Add("mailbox", null, null, false, null).Add("ixs_su", null, null, false, null).Add("ixs_cer", null, null, false, null).Add("priz_main", null, null, false, null).From("vas.ginsmbx ginsmbx", null, null).AddSubselect("otisk", "vas.wflscer wflscer", "ginsmbx.ixs_cer = wflscer.ixs_cer", null, null, false).Where(new GWhere("typ_mbx", OperatorEnum.eq, new GInt16(50))).Where(new GWhere("aktivita", OperatorEnum.eq, new GInt16(100))).Execute<GMailboxGinsmbxDto>(this.Database);
      // One active type-50 mailbox is returned regardless of SU. With several, the first one whose
      // ixs_su equals the argument wins, and no match throws. With none, a different error is
      // thrown.
      if (ginsmbxDtoList.Count == 1)
        ginsmbxPodlePrizMain = ginsmbxDtoList[0];
      else if (ginsmbxDtoList.Count > 1)
      {
        foreach (GMailboxGinsmbxDto ginsmbxDto in ginsmbxDtoList)
        {
          if (ginsmbxDto.ixs_su == ixs_su)
          {
            ginsmbxPodlePrizMain = ginsmbxDto;
            return ginsmbxPodlePrizMain;
          }
        }
        throw new GException(31955056, 31954045);
      }
      else
        throw new GException(31955055, 31954040);
      return ginsmbxPodlePrizMain;
    }

    /// <summary>
    /// Metoda, která prochází podací strom od zadané SU k nadřízeným a vrátí první platný mailbox typu 50
    /// (při více mailboxech jedné SU hlavní, jinak první)
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, otisk</returns>
    GMailboxGinsmbxDto Trans_ReadMailboxGinsmbxPodlePodStromu(GString ixs_su)
    {
      GMailboxGinsmbxDto podstromu = null;
      GString currentIxsSu = ixs_su;
      int level = 0;
      // The walk stops when the SU is null or empty or equals the fixed literal here, which ends
      // the climb without a mailbox.
      while (!currentIxsSu.IsNullOrEmpty && currentIxsSu.ToString() != "0000SS00000O")
      {
        Log.Debug((GLogString)"PSR NadrizeneGinsmbxList:NadrizeneGinsmbxList -  l_oCurrentIxsSu: {0}", currentIxsSu);
        IList<GMailboxGinsmbxDto> ginsmbxPodleIxsSu = this.ReadMailboxGinsmbxPodleIxsSU(currentIxsSu, false);
        // A single mailbox for this SU is returned at once. With several, the one with priz_main 1
        // is preferred, otherwise the first. For example, if SU A has none and its parent B has
        // two, the second of which is flagged 1, B's second mailbox is returned.
        if (ginsmbxPodleIxsSu != null && ginsmbxPodleIxsSu.Count == 1)
        {
          podstromu = ginsmbxPodleIxsSu[0];
          return podstromu;
        }
        if (ginsmbxPodleIxsSu != null && ginsmbxPodleIxsSu.Count > 1)
        {
          foreach (GMailboxGinsmbxDto ginsmbxDto in ginsmbxPodleIxsSu)
          {
            if (ginsmbxDto.priz_main == 1)
            {
              podstromu = ginsmbxDto;
              return podstromu;
            }
          }
          podstromu = ginsmbxPodleIxsSu[0];
          return podstromu;
        }
        // Only when this SU has no mailbox is its parent read. ReadGinspod fails unless exactly
        // one active GINSPOD row exists.
        GPsrGinspodDto ginspod = this.ReadGinspod(currentIxsSu, false);
        // A row that names itself as its own parent would loop forever, so it is rejected
        // immediately.
        if (currentIxsSu == ginspod.ixs_nad)
        {
          Log.Debug((GLogString)"PSR NadrizeneGinsmbxList:NadrizeneGinsmbxList  - CHYBA administrace podacího stromu - nadrizen sam sobe! SU:{0}", currentIxsSu);
          throw new GNonFatalException(31955061, 31954048, new object[] { currentIxsSu });
        }
        // Longer cycles such as A→B→A are caught by the level counter, which aborts after 10000
        // steps.
        ++level;
        if (level > 10000)
        {
          Log.Debug((GLogString)"PSR NadrizeneGinsmbxList:NadrizeneGinsmbxList  - CHYBA podivná administrace podacího stromu - nadrizen sam sobe! SU:{0}", currentIxsSu);
          throw new GNonFatalException(31955062, 31954047, new object[] { currentIxsSu });
        }
        currentIxsSu = ginspod.ixs_nad;
        Log.Debug((GLogString)"NadrizeneGinsmbxList:NadrizeneGinsmbxList - 23900003 l_oCurrentIxsSu: {0}", currentIxsSu);
      }
      // The loop only exits without returning when no mailbox was found, so podstromu is always
      // null here and the exception is thrown.
      if (podstromu == null)
        throw new GException(31955063, 31954040);
      return podstromu;
    }

    /// <summary>
    /// Metoda, která čte z tabulky GINSPOD nadřízenou SU podle su (ixs_su)
    /// </summary>
    /// <returns>Vrací GinspodDto - ixs_nad, ixs_su</returns>
    GPsrGinspodDto Trans_ReadGinspod(GString ixs_su)
    {
      this.Loguj(string.Format("ReadGinspod ixs_su:{0}", ixs_su));
      GPsrGinspodDto ginspod = null;
      // The GINSPOD lookup is restricted to rows with aktivita 100. Zero or several matches throw,
      // so callers never receive null.
      IList<GPsrGinspodDto> ginspodDtoList = new GSelectBuilder<GPsrGinspodDto>().Add("ixs_su", null, null, false, null).Add("ixs_nad", null, null, false, null).From("vas.ginspod ginspod", null, null).Where(new GWhere("ixs_su", OperatorEnum.eq, ixs_su)).Where(new GWhere("aktivita", OperatorEnum.eq, new GInt16(100))).Execute<GPsrGinspodDto>(this.Database);
      if (ginspodDtoList.Count == 1)
        ginspod = ginspodDtoList[0];
      else
        throw new GException(31955064, 31954046);
      return ginspod;
    }

    /// <summary>
    /// Metoda, která čte z tabulky GINSMBX - vyčte seznam platných MBX podle su (ixs_su)
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, otisk</returns>
    IList<GMailboxGinsmbxDto> Trans_ReadMailboxGinsmbxPodleIxsSU(GString ixs_su)
    {
      // This returns every matching active type-50 mailbox of one SU, possibly an empty list,
      // leaving the choice between several to the caller.
      return new GSelectBuilder<GMailboxGinsmbxDto>().Add("mailbox", null, null, false, null).Add("ixs_su", null, null, false, null).Add("ixs_cer", null, null, false, null).Add("priz_main", null, null, false, null).From("vas.ginsmbx ginsmbx", null, null).AddSubselect("otisk", "vas.wflscer wflscer", "ginsmbx.ixs_cer = wflscer.ixs_cer", null, null, false).Where(new GWhere("typ_mbx", OperatorEnum.eq, new GInt16(50))).Where(new GWhere("aktivita", OperatorEnum.eq, new GInt16(100))).Where(new GWhere("ixs_su", OperatorEnum.eq, ixs_su)).Execute<GMailboxGinsmbxDto>(this.Database);
    }

    /// <summary>
    /// Metoda, která čte z tabulky GINSMBX - vyčte seznam MBX podle otisku certifikátu PODPISU
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, ixs_su, ixs_cer, priz_main</returns>
    public IList<GMailboxGinsmbxDto> Trans_ReadMailboxGinsmbxPodleOtisku(GString otisk)
    {
      // The inner join keeps only mailboxes whose certificate row has this thumbprint. No type or
      // aktivita filter is applied.
      return new GSelectBuilder<GMailboxGinsmbxDto>().Add("ginsmbx.mailbox", null, null, false, null).Add("ginsmbx.ixs_su", null, null, false, null).Add("ginsmbx.ixs_cer", null, null, false, null).Add("ginsmbx.priz_main", null, null, false, null).From("vas.ginsmbx ginsmbx", null, null).Join("vas.wflscer wflscer", "ginsmbx.ixs_cer = wflscer.ixs_cer", null, null, null).Where(new GWhere("wflscer.otisk", OperatorEnum.eq, otisk)).Execute<GMailboxGinsmbxDto>(this.Database);
    }

    /// <summary>
    /// Metoda, která čte z tabulky GINSMBX - vyčte seznam MBX podle LIKE (*IČO*)
    /// </summary>
    /// <returns>Vrací GinsmbxDto - mailbox, ixs_su, ixs_cer, priz_main</returns>
    public IList<GMailboxGinsmbxDto> Trans_ReadMailboxGinsmbxPodleIco(GString ico)
    {
      // The value is wrapped in % on both sides, so it matches the number anywhere inside the
      // mailbox name, not just as a prefix.
      return new GSelectBuilder<GMailboxGinsmbxDto>().Add("ginsmbx.mailbox", null, null, false, null).Add("ginsmbx.ixs_su", null, null, false, null).Add("ginsmbx.ixs_cer", null, null, false, null).Add("ginsmbx.priz_main", null, null, false, null).From("vas.ginsmbx ginsmbx", null, null).Where(new GWhere("ginsmbx.mailbox", OperatorEnum.like, "%" + ico + "%")).Execute<GMailboxGinsmbxDto>(this.Database);
    }

    /// <summary>
    /// Metoda, která dodá binding objekt s certifikátem
    /// </summary>
    /// <returns>Vrací CustomBindnig</returns>
    protected CustomBinding GetCertificateBinding()
    {
      this.Loguj("GetCertificateBinding - stat");
      CustomBinding customBinding = new CustomBinding()
      {
        Name = "CertificateBinding"
      };
      // The issuer binding authenticates with a client certificate inside an HTTPS channel. It is
      // used as the STS binding in GetWsBinding.
      SecurityBindingElement element = SecurityBindingElement.CreateCertificateOverTransportBindingElement(MessageSecurityVersion.WSSecurity11WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10);
      customBinding.Elements.Add(element);
      // This binding uses SOAP 1.2 with WS-Addressing 1.0. The service binding in GetWsBinding
      // uses plain SOAP 1.2.
      customBinding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, System.Text.Encoding.UTF8));
      HttpsTransportBindingElement transportElement = new HttpsTransportBindingElement();
      // The transport element must be the last element in a CustomBinding, so it is configured
      // with the proxy and added after the security and encoding elements.
      this.SetProxyToHttpsTransportBindingElement(transportElement);
      customBinding.Elements.Add(transportElement);
      return customBinding;
    }

    /// <summary>
    /// Provede přípravu a nastavení BINDINGU s tokenem vydaným STS
    /// </summary>
    /// <returns>Vrací CustomBinding</returns>
    protected CustomBinding GetWsBinding()
    {
      this.Loguj("GetWsBinding - Start");
      IssuedSecurityTokenParameters securityTokenParameters = new IssuedSecurityTokenParameters();
      // A bearer SAML 2.0 token is requested, so the service call carries no proof key of its own.
      securityTokenParameters.KeyType = SecurityKeyType.BearerKey;
      securityTokenParameters.TokenType = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0";
      XNamespace xnamespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
      // The secondary parameters are built as a LINQ to XML tree in the WS-Trust 1.3 namespace and
      // converted to an XmlElement, because AdditionalRequestParameters takes XmlElement.
      XmlElement node = new XmlDocument().ReadNode(new XElement(xnamespace + "SecondaryParameters", new XElement(xnamespace + "KeyType", "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer"), new XElement(xnamespace + "CanonicalizationAlgorithm", "http://www.w3.org/2001/10/xml-exc-c14n#"), new XElement(xnamespace + "EncryptionAlgorithm", "http://www.w3.org/2001/04/xmlenc#aes256-cbc")).CreateReader()) as XmlElement;
      securityTokenParameters.AdditionalRequestParameters.Add(node);
      CustomBinding issuerBinding = this.GetCertificateBinding();
      securityTokenParameters.IssuerBinding = issuerBinding;
      securityTokenParameters.IssuerAddress = new EndpointAddress(this.PsrConfig.WS_Sts_Url);
      // The STS metadata address is derived by appending "?wsdl" to the STS URL.
      securityTokenParameters.IssuerMetadataAddress = new EndpointAddress(this.PsrConfig.WS_Sts_Url + "?wsdl");
      TransportSecurityBindingElement securityBindingElement = SecurityBindingElement.CreateIssuedTokenOverTransportBindingElement(securityTokenParameters);
      securityBindingElement.MessageSecurityVersion = MessageSecurityVersion.WSSecurity11WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10;
      // Responses that lack a security header are accepted instead of being rejected by WCF.
      securityBindingElement.EnableUnsecuredResponse = true;
      CustomBinding customBinding = new CustomBinding()
      {
        Name = "IssuedTokenBinding",
        Elements = {
          securityBindingElement,
          new TextMessageEncodingBindingElement(MessageVersion.Soap12, System.Text.Encoding.UTF8)
        },
        SendTimeout = new TimeSpan(0, 20, 0)
      };
      HttpsTransportBindingElement transportElement = new HttpsTransportBindingElement();
      // The received message size is raised to the largest int value so that large responses are
      // not cut off by the WCF default limit.
      transportElement.MaxReceivedMessageSize = int.MaxValue;
      this.SetProxyToHttpsTransportBindingElement(transportElement);
      customBinding.Elements.Add(transportElement);
      this.Loguj("GetWsBinding  -  End");
      return customBinding;
    }

    /// <summary>
    /// Metoda vrátí certifikát z úložiště podle otisku
    /// </summary>
    /// <param name="otiskCertifikatu">Otisk certifikátu</param>
    /// <returns>Vrací certifikát nebo null</returns>
    protected X509Certificate2 GetCertificate(string otiskCertifikatu)
    {
      X509Certificate2 x509Certificate2 = null;
      try
      {
        this.Loguj("Získávám certifikát z úložiště");
        this.Loguj("Prohledávám úložiště certifikátů LocalComputer");
        // The LocalMachine personal store is searched first, then the CurrentUser one. The first
        // match wins.
        X509Store x509Store1 = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        x509Store1.Open(OpenFlags.ReadOnly);
        // With validOnly set to false, expired or untrusted certificates with a matching
        // thumbprint are also returned.
        X509Certificate2Collection certificates1 = x509Store1.Certificates.Find(X509FindType.FindByThumbprint, otiskCertifikatu, false);
        if (certificates1.Count > 0)
        {
          x509Certificate2 = certificates1[0];
          this.Loguj("Certifikát s HASH '" + otiskCertifikatu.ToUpper() + "' byl nalezen");
        }
        if (x509Certificate2 == null)
        {
          this.Loguj("Prohledávám úložiště certifikátů CurentUser");
          X509Store x509Store2 = new X509Store(StoreName.My, StoreLocation.CurrentUser);
          x509Store2.Open(OpenFlags.ReadOnly);
          X509Certificate2Collection certificates2 = x509Store2.Certificates.Find(X509FindType.FindByThumbprint, otiskCertifikatu, false);
          if (certificates2.Count > 0)
          {
            x509Certificate2 = certificates2[0];
            this.Loguj("Certifikát s HASH '" + otiskCertifikatu.ToUpper() + "' byl nalezen");
          }
        }
        // No match in either store is not an error: null is returned after logging.
        if (x509Certificate2 == null)
          this.Loguj("Získávám certifikát z úložiště - HOTOVO (certifikát NEnalezen)");
        x509Store1.Close();
      }
      catch (Exception ex)
      {
        // Any store or lookup failure is rethrown with the thumbprint, or the text "null", as
        // context.
        throw new GException(31955009, 31954004, ex, otiskCertifikatu == null ? "null" : otiskCertifikatu);
      }
      return x509Certificate2;
    }

    /// <summary>
    /// Zapíše ladicí zprávu do logu
    /// </summary>
    /// <param name="msg">Zpráva</param>
    protected void Loguj(string msg)
    {
      // Without a context captured at construction, messages are silently dropped.
      if (this._ServerContext == null || this._ServerContext.Log == null)
        return;
      this.Log.Debug((GLogString)"UPsr-Konektor:{0}", msg);
    }

    /// <summary>
    /// Metoda, která z databázových parametrů dohledá URL adresu koncového serveru k UPVS
    /// </summary>
    /// <param name="wsTyp">Typ služby</param>
    /// <returns>URL adresa serveru</returns>
    internal GString GetEndpointUrl(GPsrWsTypEnum wsTyp)
    {
      GString serviceZkr;
      return this.GetEndpointUrl(wsTyp, out serviceZkr);
    }

    /// <summary>
    /// Metoda, která z databázových parametrů dohledá URL adresu koncového serveru k UPVS
    /// </summary>
    /// <param name="wsTyp">Typ služby</param>
    /// <param name="serviceZkr">Zkratka služby</param>
    /// <returns>URL adresa serveru</returns>
    internal GString GetEndpointUrl(GPsrWsTypEnum wsTyp, out GString serviceZkr)
    {
      GString databaseParameter = GString.Null;
      serviceZkr = GString.Null;
      this.Loguj("GetEndpointUrl - GetWsBinding End");
      // FO_SW_INSTANCES and FO_CEP read the same parameter and differ only in the abbreviation
      // returned. Unknown or unlisted types leave the URL null and end in the exception below.
      switch (wsTyp)
      {
        case GPsrWsTypEnum.Podani:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_eksur", (string)null);
          serviceZkr = "EKS";
          break;
        case GPsrWsTypEnum.STS:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_stsur", (string)null);
          serviceZkr = "STS";
          break;
        case GPsrWsTypEnum.FO_SW_INSTANCES:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_eform", (string)null);
          serviceZkr = "EForm";
          break;
        case GPsrWsTypEnum.FO_CEP:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_eform", (string)null);
          serviceZkr = "Cep";
          break;
        case GPsrWsTypEnum.SERVICES:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_ident", (string)null);
          serviceZkr = "Identity";
          break;
        case GPsrWsTypEnum.G2G:
          databaseParameter = this.ServerContext.GetConfiguration().GetDatabaseParameter("gin_upsr_g2gur", (string)null);
          serviceZkr = "G2G";
          break;
      }
      this.Loguj("GetEndpointUrl - serviceZkr : " + serviceZkr + " | url : " + databaseParameter);
      // A missing parameter therefore throws rather than returning null, so SetOrPrepareConfig
      // always receives a URL.
      if (databaseParameter.IsNull)
        throw new GException(31955010, 31954009);
      return databaseParameter;
    }

    /// <summary>
    /// Metoda, která zjišťuje Atribut typu zpracování dat pro UPVS
    /// </summary>
    /// <returns>GPsrWsTypEnum</returns>
    internal GPsrWsTypEnum GetPsrWsTypAttribute()
    {
      this.Loguj("GetPsrWsTypAttribute - start");
      GPsrWsTypEnum psrWsTypAttribute = GPsrWsTypEnum.Unknown;
      IPsrWsTypAttribute wsTypAttribute = this.FindPsrWsTypAttribute();
      if (wsTypAttribute != null)
        psrWsTypAttribute = wsTypAttribute.PsrWsTyp;
      // A missing attribute and an attribute carrying Unknown are rejected the same way.
      if (psrWsTypAttribute == GPsrWsTypEnum.Unknown)
        throw new GException(31955011, 31954010);
      return psrWsTypAttribute;
    }

    /// <summary>
    /// Metoda, která vyhledá Atribut typu zpracování dat pro UPVS na třídě
    /// </summary>
    /// <returns>IPsrWsTypAttribute nebo null</returns>
    internal IPsrWsTypAttribute FindPsrWsTypAttribute()
    {
      this.Loguj("FindPsrWsTypAttribute - start");
      // GetType() gives the runtime type, so the attribute is looked up on the concrete subclass,
      // including inherited attributes. The first attribute implementing the interface is used.
      foreach (object customAttribute in this.GetType().GetCustomAttributes(true))
      {
        if (customAttribute is IPsrWsTypAttribute)
          return (IPsrWsTypAttribute)customAttribute;
      }
      return null;
    }
    #endregion
  }
}

/*
 * Applies the HTTP proxy stored in PsrConfig to WCF objects, and fills those proxy fields from
 * database parameters and a password vault. FillConfigWithProxy gets an IWebProxy through
 * GetWebProxy, then overwrites the proxy URL, auth type, login and password in PsrConfig.
 * SetProxyToHttpsTransportBindingElement reads those fields to set the proxy address and scheme on
 * an HTTPS transport element, and SetProxyChannelFactory reads them to set credentials on a
 * channel factory. Each method dereferences PsrConfig, so it must be assigned before any of them
 * is called.
 */
using System;
using System.ServiceModel;
using System.Net;
using Telvovio.General;
using Telvovio.General.ApplicationServer;

namespace Telvovio.Psr.Server
{
  /// <summary>
  /// Část třídy s nastavením proxy pro komunikaci s UPVS
  /// </summary> 
  public partial class GPsrConfigurationFactory: GPsrAppLogic, Telvovio.Psr.Interface.IGPsrConfigurationFactory
  {  
    /// <summary>
    /// Pokud je v konfiguraci nastavena proxy, nastaví ji na transportní element
    /// </summary>
    /// <param name="transportElement"></param>
    public void SetProxyToHttpsTransportBindingElement(System.ServiceModel.Channels.HttpsTransportBindingElement transportElement)
    {
      Loguj("SetProxyToHttpsTransportBindingElement - start");
      // A null or empty URL means no explicit proxy, so the element is left unchanged.
      if (this.PsrConfig.HTTP_ProxyUrl != null && this.PsrConfig.HTTP_ProxyUrl != string.Empty)
      {
        Loguj("SetProxyToHttpsTransportBindingElement - PsrConfig.HTTP_ProxyUrl " + this.PsrConfig.HTTP_ProxyUrl);
        // None and Anonymous both map to anonymous proxy authentication. Any other enum value
        // leaves the element's current scheme in place.
        switch (this.PsrConfig.HTTP_ProxyAuthType)
        {
          case GProxyType.None:
            transportElement.ProxyAuthenticationScheme = AuthenticationSchemes.Anonymous;
            break;
          case GProxyType.Anonymous:
            transportElement.ProxyAuthenticationScheme = AuthenticationSchemes.Anonymous;
            break;
          case GProxyType.Basic:
            transportElement.ProxyAuthenticationScheme = AuthenticationSchemes.Basic;
            break;
          case GProxyType.Ntlm:
            transportElement.ProxyAuthenticationScheme = AuthenticationSchemes.Ntlm;
            break;
        }
        // The default system proxy is switched off so that the explicit ProxyAddress set next is
        // used. The Uri constructor throws if the stored URL is not a valid absolute URI.
        transportElement.UseDefaultWebProxy = false;
        transportElement.ProxyAddress = new Uri(this.PsrConfig.HTTP_ProxyUrl);
      }
    }

    /// <summary>
    /// Pokud je v konfiguraci nastavena proxy, nastaví přihlašovací údaje pro spojení s UPVS
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="factory"></param>
    public void SetProxyChannelFactory<T>(ChannelFactory<T> factory)
    {
      Loguj("SetProxyChannelFactory - start");
      if (this.PsrConfig.HTTP_ProxyUrl != null && this.PsrConfig.HTTP_ProxyUrl != string.Empty)
      {
        Loguj("SetProxyChannelFactory - PsrConfig.HTTP_ProxyUrl " + this.PsrConfig.HTTP_ProxyUrl);
        // Only Basic and Ntlm set credentials: Basic fills the user-name credential and Ntlm fills
        // the Windows client credential. None and Anonymous set nothing.
        switch (this.PsrConfig.HTTP_ProxyAuthType)
        {
          case GProxyType.Basic:
            factory.Credentials.UserName.UserName = this.PsrConfig.HTTP_ProxyLogin;
            factory.Credentials.UserName.Password = this.PsrConfig.HTTP_ProxyPassword;
            break;
          case GProxyType.Ntlm:
            factory.Credentials.Windows.ClientCredential.UserName = this.PsrConfig.HTTP_ProxyLogin;
            factory.Credentials.Windows.ClientCredential.Password = this.PsrConfig.HTTP_ProxyPassword;
            break;
        }
      }
    }

    /// <summary>
    /// Metoda, která naplní konfiguraci parametry proxy z databázových parametrů a trezoru hesel
    /// </summary>
    private void FillConfigWithProxy()
    {
      IWebProxy pomWebProxy = this.GetWebProxy();
      Loguj("FillConfigWithProxy - start");
      // When no proxy is resolved, every proxy field in PsrConfig keeps its current value.
      if (pomWebProxy != null)
      {
        WebProxy webProxy = pomWebProxy as WebProxy;
        Telvovio.General.ApplicationInterface.IGConfiguration configuration = this.ServerContext.GetConfiguration();

        // The auth type is always read from the database parameter, defaulting to None, even when
        // the proxy was built from values already in PsrConfig.
        this.PsrConfig.HTTP_ProxyAuthType = (GProxyType)configuration.GetDatabaseParameter("gin_upsr_prsxt", (int)GProxyType.None);
        this.PsrConfig.HTTP_ProxyUrl = webProxy.Address.ToString();
        string gin_upsr_prsxu = configuration.GetDatabaseParameter("gin_upsr_prsxu");
        // The login is overwritten only when the parameter is non-empty, and the password below
        // likewise, so earlier values survive an empty parameter or a missing secret.
        if (gin_upsr_prsxu != null && gin_upsr_prsxu != string.Empty)
          this.PsrConfig.HTTP_ProxyLogin = gin_upsr_prsxu;

        IPasswordSecret secret = GServiceCatalog.Mediate<IGSecuredVault>().GetPasswordSecret("gin_upsr_prsxp");
        if (secret.Exists)
        {
          string gin_upsr_prsxp = secret.Secret;
          if (gin_upsr_prsxp != null && gin_upsr_prsxp != string.Empty)
            this.PsrConfig.HTTP_ProxyPassword = gin_upsr_prsxp;
        }
      }
    }

    /// <summary>
    /// Metoda, která dodá WebProxy
    /// </summary>
    /// <returns>Vrací webProxy podle databázových parametrů nebo podle konfigurace</returns>
    private IWebProxy GetWebProxy()
    {
      Loguj("GetWebProxy - start");
      try
      {
        // With no URL in the config, the helper receives parameter names to look up. Otherwise it
        // receives the config's own values. Any failure is rethrown as a GException that wraps the
        // cause.
        if (this.PsrConfig.HTTP_ProxyUrl == null)
          return new GWebServiceServerLogic().GetWsProxy("gin_upsr_prsxt", "gin_upsr_prsxs", "gin_upsr_prsxu", "gin_upsr_prsxp", ':');
        else
          return new GWebServiceServerLogic().GetWsProxy((int)this.PsrConfig.HTTP_ProxyAuthType, this.PsrConfig.HTTP_ProxyUrl, this.PsrConfig.HTTP_ProxyLogin, this.PsrConfig.HTTP_ProxyPassword, ':');
      }
      catch (Exception ex)
      {
        throw new GException(31955038, 31954024, ex);
      }
    }
  }
}

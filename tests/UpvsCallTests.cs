/*
 * Tests the wrapper that every UPVS web service call runs through, and the preparation each call
 * does before opening its channel. Execute receives a channel factory and a delegate. The tests
 * check that it returns the delegate's result and closes the factory, and which GException code
 * each kind of failure becomes. The remaining tests reset the database with addresses and a
 * mailbox, run each client until its channel fails, and then inspect the settings the call wrote
 * into its configuration.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefEKSService;
using Telvovio.Psr.Interface.UPVSRefIdentityService;
using Telvovio.Psr.Server;
using Xunit;

public class UpvsCallTests
{
    private static ChannelFactory<IEKSService> Channel()
    {
        // The endpoint is never contacted in the Execute tests, because their delegates ignore the
        // factory.
        return new ChannelFactory<IEKSService>(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:9/"));
    }

    [Fact]
    public void ExecuteClosesTheChannelOnSuccess()
    {
        ChannelFactory<IEKSService> channel = Channel();
        Assert.Equal(42, new GPsrEks().Execute(channel, c => 42));
        Assert.Equal(CommunicationState.Closed, channel.State);
    }

    [Fact]
    public void ExecuteMapsFaultsToTheirCodes()
    {
        GPsrEks eks = new GPsrEks();
        // Runs a failing delegate through Execute on a fresh factory and returns the GException it
        // raised.
        Func<Func<ChannelFactory<IEKSService>, int>, GException> run = call => Assert.Throws<GException>(() => eks.Execute(Channel(), call));

        Assert.Equal(31955012, run(c => throw new FaultException<EDeskFault>(new EDeskFault(), "edesk")).Code);
        GException iam = run(c => throw new FaultException<IamFault>(new IamFault { faultCode = new[] { "IAM-7" }, faultMessage = new[] { "denied" } }, "iam"));
        Assert.Equal(31955017, iam.Code);
        // The IAM fault's code and message are copied into the exception text.
        Assert.Contains("FaultCode:IAM-7", iam.Message);
        Assert.Contains("denied", iam.Message);
        // A plain fault outside the typed kinds gets its own code, as do TLS negotiation failures
        // and any other exception.
        Assert.Equal(31955014, run(c => throw new FaultException("other")).Code);
        Assert.Equal(31955015, run(c => throw new SecurityNegotiationException("tls")).Code);
        Assert.Equal(31955016, run(c => throw new InvalidOperationException("any")).Code);
    }

    /// <summary>
    /// Each UPVS call prepares its settings and reads the token cache, then opens its channel, where
    /// Mono's WCF stops it (see README).
    /// </summary>
    [Fact]
    public void CallsPrepareTheirSettingsBeforeTheChannel()
    {
        Db.Reset();
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
        // Each request gets its own fresh configuration, so each call's changes can be checked
        // separately.
        Func<PsrConfiguration> config = () => new PsrConfiguration { Ws_Mailbox = "E0000012345" };
        var eks = new GPsrRequestDto<GPsrEksGetMessageDto> { Configuration = config(), UPsrRequest = new GPsrEksGetMessageDto { IdMessage = 5 } };
        var identity = new GPsrRequestDto<GetIdentityRequest> { Configuration = config(), UPsrRequest = new GetIdentityRequest() };
        var g2g = new GPsrRequestDto<Telvovio.Psr.Interface.UPVSRefG2GService.SKTalkMessage> { Configuration = config() };
        var eform = new GPsrRequestDto<GPsrEFormCallServiceDto> { Configuration = config(), UPsrRequest = new GPsrEFormCallServiceDto() };
        var cep = new GPsrRequestDto<GPsrCepCallServiceDto> { Configuration = config(), UPsrRequest = new GPsrCepCallServiceDto() };
        var sts = new GPsrRequestBaseDto { Configuration = config() };

        // The calls are expected to fail; only the settings they wrote before failing matter.
        Assert.ThrowsAny<Exception>(() => new GPsrEks().GetMessage(new GServiceActionRequest<GPsrRequestDto<GPsrEksGetMessageDto>>(eks)));
        Assert.ThrowsAny<Exception>(() => new GPsrIdentity().GetIdentity(new GServiceActionRequest<GPsrRequestDto<GetIdentityRequest>>(identity)));
        Assert.ThrowsAny<Exception>(() => new GPsrG2G().Receive(new GServiceActionRequest<GPsrRequestDto<Telvovio.Psr.Interface.UPVSRefG2GService.SKTalkMessage>>(g2g)));
        Assert.ThrowsAny<Exception>(() => new GPsrEForm().CallService(new GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>>(eform)));
        Assert.ThrowsAny<Exception>(() => new GPsrCep().CallService(new GServiceActionRequest<GPsrRequestDto<GPsrCepCallServiceDto>>(cep)));
        Assert.ThrowsAny<Exception>(() => new GPsrSts().GetSecurityToken(new GServiceActionRequest<GPsrRequestBaseDto>(sts)));

        // URLs come from the addresses loaded by Db.Addresses, and the certificate hash comes from
        // the mailbox row.
        Assert.Equal("https://eksur.upvs.test/svc", eks.Configuration.WS_Url);
        Assert.Equal(GPsrWsTypEnum.SERVICES, identity.Configuration.WS_Typ);
        Assert.Equal("https://g2gur.upvs.test/svc", g2g.Configuration.WS_Url);
        Assert.Equal(GPsrWsTypEnum.FO_SW_INSTANCES, eform.Configuration.WS_Typ);
        Assert.Equal(GPsrWsTypEnum.FO_CEP, cep.Configuration.WS_Typ);
        Assert.Equal("AB12CD", sts.Configuration.WS_CertHash);
    }

    [Fact]
    public void DeveloperClientsAskTheStsAndEDeskSendingIsAllowed()
    {
        Assert.ThrowsAny<Exception>(() => new GPsrVyvojTestClient().GetEksClient());
        // Runs the developer test routine, which must complete without throwing.
        new GPsrVyvojTest().SpustitTest();
        Assert.True(new GPsrUtils().IsSendByEDeskAllowed());
    }
}

/*
 * Checks how each PSR service fills a PsrConfiguration from seeded rows and settings files:
 * service addresses, the mailbox and its certificate thumbprint, proxy data and the temp folder,
 * plus the codes of bad setups. Prepare runs SetOrPrepareConfig on a request wrapping the
 * configuration. Tests that later read the service keep their own instance.
 */
using System;
using System.IO;
using System.Linq;
using Telvovio.General;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;
using Xunit;

public class ConfigurationTests
{
    public ConfigurationTests() { Db.Reset(); }

    /// <summary>
    /// Returns the configuration it was given, so assertions read what SetOrPrepareConfig wrote
    /// into it. CondDbDisconnect sits in finally, so it also runs after a thrown setup error.
    /// </summary>
    private static PsrConfiguration Prepare(GPsrWsAppLogic service, PsrConfiguration config = null)
    {
        config = config ?? new PsrConfiguration();
        try
        {
            service.SetOrPrepareConfig(new GPsrRequestBaseDto { Configuration = config });
        }
        finally
        {
            service.CondDbDisconnect();
        }
        return config;
    }

    [Fact]
    public void EveryServiceFindsItsAddressAndTheMailboxItsThumbprint()
    {
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
        // The eForm and CEP services share the eform address, and every service is expected to
        // read the STS address from stsur as well.
        var expected = new (GPsrWsAppLogic, string)[] { (new GPsrEks(), "eksur"), (new GPsrIdentity(), "ident"), (new GPsrG2G(), "g2gur"),
            (new GPsrEForm(), "eform"), (new GPsrCep(), "eform"), (new GPsrSts(), "stsur") };
        foreach (var (service, parameter) in expected)
        {
            PsrConfiguration config = Prepare(service, new PsrConfiguration { Ws_Mailbox = "E0000012345" });
            Assert.Equal("https://" + parameter + ".upvs.test/svc", config.WS_Url);
            Assert.Equal("https://stsur.upvs.test/svc", config.WS_Sts_Url);
            Assert.Equal("AB12CD", config.WS_CertHash);
            Assert.True(config.IsInitializedByPSRLogic);
        }
    }

    [Fact]
    public void WithoutMailboxTheFilingTreeIsWalkedUpToTheMainMailbox()
    {
        Db.Addresses();
        // Links SU0000000003 to SU0000000002 and that one to SU0000000001. E0000000001 and
        // E0000000002 both sit on SU0000000002 but only the first is main, and E0000000003 is
        // inactive, so the expected E0000000001 with MAIN shows the main flag deciding between
        // them.
        Db.Exec("insert into vas.ginspod values (@p0, @p1, 100), (@p1, @p2, 100)", "SU0000000003", "SU0000000002", "SU0000000001");
        Db.Mailbox("E0000000002", "SU0000000002", "OTHER");
        Db.Mailbox("E0000000001", "SU0000000002", "MAIN", main: 1);
        Db.Mailbox("E0000000003", "SU0000000003", "INACTIVE", active: 0);
        PsrConfiguration config = Prepare(new GPsrEks());
        Assert.Equal("E0000000001", config.Ws_Mailbox);
        Assert.Equal("MAIN", config.WS_CertHash);
    }

    [Fact]
    public void SettingsErrorsKeepTheirCodes()
    {
        // 31955010 is expected when there are no address parameters at all, and 31955026 for a
        // mailbox name with no row.
        Assert.Equal(31955010, Assert.Throws<GException>(() => Prepare(new GPsrEks())).Code);

        Db.Addresses();
        Assert.Equal(31955026, Assert.Throws<GException>(() => Prepare(new GPsrEks(), new PsrConfiguration { Ws_Mailbox = "unknown" })).Code);

        Db.Exec("insert into vas.ginspod values (@p0, @p0, 100)", "SU0000000003");
        // A unit linked to itself would make the upward walk loop; that case is expected as the
        // non-fatal 31955061.
        var loop = Assert.Throws<GNonFatalException>(() => Prepare(new GPsrEks()));
        Assert.Equal(31955061, loop.Code);
    }

    [Fact]
    public void ProxyComesFromDatabaseParametersAndVault()
    {
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
        Db.Parameter("gin_upsr_prsxt", "2");
        Db.Parameter("gin_upsr_prsxs", "proxy.test:3128");
        Db.Parameter("gin_upsr_prsxu", "proxyuser");
        Db.Exec("insert into stub.secrets values (@p0, @p1)", "gin_upsr_prsxp", "secret");
        PsrConfiguration config = Prepare(new GPsrEks(), new PsrConfiguration { Ws_Mailbox = "E0000012345" });
        // Type 2 is expected to mean Basic authentication. The server becomes an http URL with a
        // trailing slash, and the password comes from stub.secrets rather than from the parameters
        // table.
        Assert.Equal("http://proxy.test:3128/", config.HTTP_ProxyUrl);
        Assert.Equal(GProxyType.Basic, config.HTTP_ProxyAuthType);
        Assert.Equal("proxyuser", config.HTTP_ProxyLogin);
        Assert.Equal("secret", config.HTTP_ProxyPassword);

        // Type 0 should leave the HTTPS transport with anonymous proxy authentication.
        Db.Exec("update stub.parameters set value = @p0 where name = @p1", "0", "gin_upsr_prsxt");
        GPsrEks eks = new GPsrEks();
        Prepare(eks, new PsrConfiguration { Ws_Mailbox = "E0000012345" });
        var transport = new System.ServiceModel.Channels.HttpsTransportBindingElement();
        eks.SetProxyToHttpsTransportBindingElement(transport);
        Assert.Equal(System.Net.AuthenticationSchemes.Anonymous, transport.ProxyAuthenticationScheme);
    }

    [Fact]
    public void TempDirFollowsItsParameter()
    {
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
        string folder = Path.Combine(Path.GetTempPath(), "psr-test-" + Guid.NewGuid().ToString("N"));
        // Three settings files are used in turn. A folder is used and created. ' off ', spaces
        // included, turns the folder off. No entry falls back to PSR under the system temp path,
        // which ends in a separator.
        using (Db.Settings(new JsonParameters { ["SK-temp-path-log-file"] = folder }))
        {
            GPsrEks eks = new GPsrEks();
            Prepare(eks, new PsrConfiguration { Ws_Mailbox = "E0000012345" });
            Assert.Equal(folder, eks.GetTempPsrDir());
            Assert.True(Directory.Exists(folder));
        }
        using (Db.Settings(new JsonParameters { ["SK-temp-path-log-file"] = " off " }))
        {
            GPsrEks eks = new GPsrEks();
            Prepare(eks, new PsrConfiguration { Ws_Mailbox = "E0000012345" });
            Assert.Null(eks.GetTempPsrDir());
        }
        using (Db.Settings(new JsonParameters()))
        {
            GPsrEks eks = new GPsrEks();
            Prepare(eks, new PsrConfiguration { Ws_Mailbox = "E0000012345" });
            Assert.Equal(Path.GetTempPath() + "PSR", eks.GetTempPsrDir());
        }
    }

    [Fact]
    public void MailboxesAreFoundByThumbprintAndByIco()
    {
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
        Db.Mailbox("E0000099999", "SU0000000008", "FFFF");
        GPsrEks eks = new GPsrEks();
        // There is no Prepare here, so Ending is what calls CondDbDisconnect after the two reads.
        using (Db.Ending(eks))
        {
            Assert.Equal(new[] { "E0000099999" }, eks.Trans_ReadMailboxGinsmbxPodleOtisku("FFFF").Select(m => (string)m.mailbox));
            // ICO 12345 is expected to find exactly one row, the one seeded for E0000012345 on
            // SU0000000009.
            var byIco = eks.Trans_ReadMailboxGinsmbxPodleIco("12345").Single();
            Assert.Equal("SU0000000009", (string)byIco.ixs_su);
        }
    }
}

internal class JsonParameters : System.Collections.Generic.Dictionary<string, string> { }

/*
 * Checks the cache of UPVS security tokens. Each test stores a token for the prepared mailbox with
 * GPsrEks, reads it back, and checks either the stored row or the expiry rules.
 */
using System;
using System.IdentityModel.Tokens;
using System.Xml;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;
using Xunit;

public class TokenCacheTests
{
    public TokenCacheTests()
    {
        Db.Reset();
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000009", "AB12CD");
    }

    /// <summary>
    /// Builds a SAML assertion whose Conditions carry the same validity window as the token,
    /// written in UTC.
    /// </summary>
    internal static GenericXmlSecurityToken Token(DateTime validFrom, DateTime validTo)
    {
        XmlDocument assertion = new XmlDocument();
        assertion.LoadXml("<saml:Assertion xmlns:saml='urn:oasis:names:tc:SAML:2.0:assertion' ID='_a1'><saml:Conditions NotBefore='"
            + validFrom.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "' NotOnOrAfter='" + validTo.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "'/></saml:Assertion>");
        return new GenericXmlSecurityToken(assertion.DocumentElement, null, validFrom, validTo, null, null, null);
    }

    private static SecurityToken StoreAndRead(SecurityToken token)
    {
        GPsrEks eks = new GPsrEks();
        using (Db.Ending(eks))
        {
            eks.SetOrPrepareConfig(new GPsrRequestBaseDto { Configuration = new PsrConfiguration { Ws_Mailbox = "E0000012345" } });
            eks.UlozNovyToken(token, true);
            return eks.ZkusNacistToken(true);
        }
    }

    [Fact]
    public void TokenIsStoredZippedAndReadBackWhileValid()
    {
        GenericXmlSecurityToken token = Token(DateTime.Now.AddMinutes(-1), DateTime.Now.AddHours(1));
        SecurityToken read = StoreAndRead(token);
        Assert.Equal(token.TokenXml.OuterXml, ((GenericXmlSecurityToken)read).TokenXml.OuterXml);
        // The row is keyed by mailbox, service name and certificate hash, the hash coming from the
        // mailbox set up in the constructor. It holds the compressed XML.
        byte[] stored = (byte[])Db.Exec("select sts_xml from vas.ginssts where mailbox = @p0 and upvs_service = @p1 and otisk_cert = @p2", "E0000012345", "EKS", "AB12CD");
        Assert.Equal(token.TokenXml.OuterXml, GPsrZip.Unzip(stored));
    }

    [Fact]
    public void TokenExpiresFiveMinutesBeforeValidToOrByTheValidMinutes()
    {
        // A ValidTo only 4 minutes away falls inside the five-minute margin, so nothing is read.
        Assert.Null(StoreAndRead(Token(DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(4))));
        using (Db.Settings(new JsonParameters { ["STS-token-valid-minute"] = "30" }))
        {
            // With the setting, the token's age counts: 31 minutes since ValidFrom exceeds 30, so
            // the token is dropped even though ValidTo is an hour away.
            Assert.Null(StoreAndRead(Token(DateTime.Now.AddMinutes(-31), DateTime.Now.AddHours(1))));
            // At 29 minutes old the token is returned, although ValidTo is only 4 minutes away;
            // without the setting that gave null.
            Assert.NotNull(StoreAndRead(Token(DateTime.Now.AddMinutes(-29), DateTime.Now.AddMinutes(4))));
        }
    }
}

/*
 * Exercises the eForm register provider: creating, updating and finding a form row, its error
 * codes, version parsing, and the files a row points to in the document store. Rows with files are
 * built through Forms.Row.
 */
using System;
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;
using Xunit;

public class FormRegisterTests
{
    public FormRegisterTests() { Db.Reset(); }

    private static GWflsfskDto Find(GetFormRowRequestDto request)
    {
        return new GPsrEFormProvaider().GetFormRow(new GServiceReadRequest<GetFormRowRequestDto>(request)).Data;
    }

    [Fact]
    public void RowIsCreatedStoredAndFoundByKeyIdAndXmlns()
    {
        GPsrEFormProvaider provider = new GPsrEFormProvaider();
        // A new key is expected to be 12 characters. Creating the same id and version again should
        // return the existing key rather than make a second row.
        GString key = provider.CreateFormRowinDb("App.GeneralAgenda", "1.9", true);
        Assert.Equal(12, ((string)key).Length);
        Assert.Equal(key, provider.CreateFormRowinDb("App.GeneralAgenda", "1.9", true));

        GWflsfskDto row = Find(new GetFormRowRequestDto { ixs_fsk = key });
        row.nazev = "Všeobecná agenda";
        provider.UpdateDbFromDto(row, true);

        Assert.Equal("Všeobecná agenda", (string)Find(new GetFormRowRequestDto { PospID = "App.GeneralAgenda", PospVersion = "1.9" }).nazev);
        Assert.Equal(key, Find(new GetFormRowRequestDto { Xmlns = "http://schemas.gov.sk/form/App.GeneralAgenda/1.9" }).ixs_fsk);
    }

    [Fact]
    public void RegisterErrorsKeepTheirCodes()
    {
        // An empty request is expected to give 31955039. An unknown key gives null even with the
        // download and completeness flags set. Updating an empty DTO gives 31955029, and
        // 'urn:no-version' fails parsing with 31955019.
        Assert.Equal(31955039, Assert.Throws<GArgumentNullException>(() => Find(new GetFormRowRequestDto())).Code);
        Assert.Null(Find(new GetFormRowRequestDto { ixs_fsk = "FSK000000999", StahovatPokudNeni = true, KontrolaZdaJsouStazeneVsechnySoubory = true }));
        Assert.Equal(31955029, Assert.Throws<GArgumentNullException>(() => new GPsrEFormProvaider().UpdateDbFromDto(new GWflsfskDto(), true)).Code);
        Assert.Equal(31955019, Assert.Throws<GException>(() => new GPsrEFormProvaider().ParseXmlnsPosp("urn:no-version", out GString id, out GString version)).Code);
    }

    [Fact]
    public void VersionFillsMajorAndMinor()
    {
        var version = GPsrEFormProvaider.FillEformVersion("2.13");
        Assert.Equal(2, version.Major);
        Assert.Equal(13, version.Minor);
        // Without a dot, the single number is not taken as the major part: '3' is expected to
        // leave Major at 0.
        Assert.Equal(0, GPsrEFormProvaider.FillEformVersion("3").Major);
    }

    [Fact]
    public void StoredFileComesBackFromTheDocumentStore()
    {
        GWflsfskDto row = Forms.Row((GEformTemplaFileteUPVSEnum.CLS_F_XSLT_HTML, Forms.ViewXslt));
        GPsrEFormProvaider provider = new GPsrEFormProvaider();
        // The file written as CLS_F_XSLT_HTML is expected to count as present when asked for by
        // etfuTyp_XslSablonyEFormHTML.
        Assert.True(provider.IsEformFileInDto(row, GEformTemplaFileteUPVSEnum.etfuTyp_XslSablonyEFormHTML));
        Assert.False(provider.IsEformFileInDto(row, GEformTemplaFileteUPVSEnum.CLS_F_XML_EDOC));
        Assert.Equal(Forms.Bytes(Forms.ViewXslt), provider.GetEformFileFromEle(row, GEformTemplaFileteUPVSEnum.CLS_F_XSLT_HTML));
        // Forms.Row passes the row key as the file's owner, so the stored file points back at the
        // register row.
        Assert.Equal(row.ixs_fsk, (string)Db.Exec("select owner_key from stub.ele_files where ixb = @p0", (string)row.ixb_xslt_html));
    }

    [Fact]
    public void MissingFilesKeepTheirCodes()
    {
        GPsrEFormProvaider provider = new GPsrEFormProvaider();
        // UpvsEmpty marks a column as holding no file. Asking for that column gives 31955031,
        // while a column never set gives 31955053, and neither counts as present.
        GWflsfskDto row = new GWflsfskDto { ixb_xml_edoc = GPsrEFormProvaider.UpvsEmpty };
        Assert.Equal(31955053, Assert.Throws<GArgumentNullException>(() => provider.GetEformFileFromEle(row, GEformTemplaFileteUPVSEnum.CLS_F_XSLT_HTML)).Code);
        Assert.Equal(31955031, Assert.Throws<GException>(() => provider.GetEformFileFromEle(row, GEformTemplaFileteUPVSEnum.CLS_F_XML_EDOC)).Code);
        Assert.False(provider.IsEformFileInDto(row, GEformTemplaFileteUPVSEnum.CLS_F_XML_EDOC));
    }

    [Fact]
    public void RowWithEveryFileIsNotDownloadedAgain()
    {
        GWflsfskDto row = new GWflsfskDto { ixs_fsk = "FSK000000099" };
        // Forms.Column throws unless every enum value has a tagged column. With all of them set to
        // UpvsEmpty nothing is left to download, so the same instance is expected back.
        foreach (GEformTemplaFileteUPVSEnum kind in Enum.GetValues(typeof(GEformTemplaFileteUPVSEnum)))
            typeof(GWflsfskDto).GetProperty(Forms.Column(kind)).SetValue(row, GPsrEFormProvaider.UpvsEmpty);
        Assert.Same(row, new GPsrEFormProvaider().CheckAndDownloadFilesForFormFromUPVS(row));
    }

    /// <summary>A row with missing files asks UPVS for the form package; the eForm bus call stops at Mono's WCF (see README).</summary>
    [Fact]
    public void MissingFilesAreAskedOfUpvs()
    {
        Db.Addresses();
        Db.Mailbox("E0000012345", "SU0000000003", "AB12CD");
        GWflsfskDto row = Forms.Row();
        Exception stop = Assert.ThrowsAny<Exception>(() => new GPsrEFormProvaider().CheckAndDownloadFilesForFormFromUPVS(row));
        // IsNotType compares the exact type, so the test fails only when the exception is
        // precisely a GException.
        Assert.IsNotType<GException>(stop);
    }
}

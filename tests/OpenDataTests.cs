/*
 * Tests the open-data lookup of electronic services. Each test starts from a reset database
 * holding three service rows. It then queries GSKDatasetyUpvsESluzby by authority URI, checks
 * whether a form id and version is supported, or checks the error code for each missing argument.
 * The rows give one authority a current form and an expired form, and a second authority one
 * current form, so the tests can tell authority, form and validity apart.
 */
using System;
using System.Linq;
using Telvovio.General;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;
using Xunit;

public class OpenDataTests
{
    private const string Authority = "ico://sk/00151742";

    /// <summary>
    /// Db.Reset runs first so that rows left by earlier tests cannot change the counts asserted
    /// below.
    /// </summary>
    public OpenDataTests()
    {
        Db.Reset();
        // The institution name has an apostrophe and diacritics, and it must come back unchanged.
        Service(Authority, "http://schemas.gov.sk/form/App.GeneralAgenda/1.9", DateTime.Now.AddYears(-1), DateTime.Now.AddYears(1), "Úrad O'Neill");
        // Validity ended yesterday, so this row is listed for the authority but must not count as
        // a supported form.
        Service(Authority, "http://schemas.gov.sk/form/Old.Form/1.0", DateTime.Now.AddYears(-2), DateTime.Now.AddDays(-1), "Úrad O'Neill");
        // This row belongs to another authority, so it must appear neither in the authority's list
        // nor in its support check.
        Service("ico://sk/99999999", "http://schemas.gov.sk/form/Other.Form/2.0", DateTime.Now.AddYears(-1), DateTime.Now.AddYears(1), "Iný úrad");
    }

    /// <summary>
    /// Every row gets the same IdServiceInstance 101 and the same codes and URLs; only the
    /// authority, form URL, validity and institution vary.
    /// </summary>
    private static void Service(string extId, string formUrl, DateTime validFrom, DateTime validTo, string institution)
    {
        Db.Exec("insert into " + Db.OpenData + " (\"IdServiceInstance\", \"ExternalCode\", \"MetaISCode\", \"ServiceName\", \"ExtId\", \"InstitutionName\", \"ValidFrom\", \"ValidTo\", \"ServiceUrl\", \"ServiceInfoURL\", \"FormURL\")"
            + " values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
            101, "EXT-1", "isvs_5836", "Všeobecná agenda", extId, institution, validFrom, validTo, "https://slovensko.sk/sluzba", "https://slovensko.sk/info", formUrl);
    }

    [Fact]
    public void ListGivesTheRecordsOfTheAuthority()
    {
        var records = new GSKDatasetyUpvsESluzby().ListPodleUri(Authority).Result.Data.ListSvysledky;
        Assert.Equal(2, records.Count);
        var first = records.Single(r => r.FormURL.Contains("GeneralAgenda"));
        Assert.True(first._id > 0);
        Assert.Equal(101, first.IdServiceInstance);
        Assert.Equal("EXT-1", first.ExternalCode);
        Assert.Equal("isvs_5836", first.MetaISCode);
        Assert.Equal("Všeobecná agenda", first.ServiceName);
        Assert.Equal(Authority, first.ExtId);
        Assert.Equal("Úrad O'Neill", first.InstitutionName);
        Assert.True(first.ValidFrom < DateTime.Now && DateTime.Now < first.ValidTo);
        Assert.Equal("https://slovensko.sk/sluzba", first.ServiceUrl);
        Assert.Equal("https://slovensko.sk/info", first.ServiceInfoURL);

        // An authority containing an apostrophe matches nothing and yields an empty list rather
        // than an error.
        Assert.Empty(new GSKDatasetyUpvsESluzby().ListPodleUri("ico://sk/0'0").Result.Data.ListSvysledky);
    }

    [Fact]
    public void AuthoritySupportsOnlyItsValidForms()
    {
        var service = new GSKDatasetyUpvsESluzby();
        var supported = service.ZkontrolujZdaOVMPodporujeTentoFormular(Authority, "App.GeneralAgenda", "1.9").Result.Data;
        Assert.True(supported.ResultKontrolyZdaPodpurujeDanyTypFormulare);
        // The list returned with the check holds both records of the authority, the expired one
        // included, while the flag reflects only the requested form.
        Assert.Equal(2, supported.ListSvysledky.Count);
        Assert.False(service.ZkontrolujZdaOVMPodporujeTentoFormular(Authority, "Old.Form", "1.0").Result.Data.ResultKontrolyZdaPodpurujeDanyTypFormulare);
        Assert.False(service.ZkontrolujZdaOVMPodporujeTentoFormular(Authority, "Other.Form", "2.0").Result.Data.ResultKontrolyZdaPodpurujeDanyTypFormulare);
    }

    [Fact]
    public void MissingArgumentsKeepTheirCodes()
    {
        var service = new GSKDatasetyUpvsESluzby();
        // An empty form id counts as missing just like a null one, and each argument reports its
        // own code.
        Assert.Equal(31955049, Assert.Throws<GArgumentNullException>(() => service.ZkontrolujZdaOVMPodporujeTentoFormular(GString.Null, "A", "1.0")).Code);
        Assert.Equal(31955050, Assert.Throws<GArgumentNullException>(() => service.ZkontrolujZdaOVMPodporujeTentoFormular(Authority, "", "1.0")).Code);
        Assert.Equal(31955057, Assert.Throws<GArgumentNullException>(() => service.ZkontrolujZdaOVMPodporujeTentoFormular(Authority, "A", null)).Code);
    }
}

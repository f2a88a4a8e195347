/*
 * Renders stored form definitions through Forms and opens each page in headless Chromium to check
 * what the page's scripts return: the XML an editable page saves, and the text a read-only page
 * shows. Run wraps the page so that a script error or the value returned by a test snippet ends up
 * in the dumped DOM.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Telvovio.Adm.Interface;
using Telvovio.Psr.Interface;
using Xunit;
using Kind = Telvovio.Adm.Interface.GEformTemplaFileteUPVSEnum;

/// <summary>Rendered pages opened in headless Chromium: their scripts load and work.</summary>
public class BrowserTests
{
    public BrowserTests() { Db.Reset(); }

    /// <summary>Opens the page with the given script run after it and gives what the script wrote, or the first script error.</summary>
    private static string Run(string html, string script)
    {
        string page = Path.Combine(Path.GetTempPath(), "psr-page-" + System.Guid.NewGuid().ToString("N") + ".html");
        // The handler put into head turns any uncaught error into the title 'error: message'. The
        // appended script runs the snippet as a function body and writes its return value into
        // pre#out. A page lacking the literal <head> or </body> gets neither, and Run then returns
        // an empty string.
        File.WriteAllText(page, html.Replace("<head>", "<head><script>window.onerror = function (m) { document.title = 'error: ' + m; };</script>")
            .Replace("</body>", "<pre id='out'></pre><script>document.getElementById('out').textContent = (function () { " + script + " })();</script></body>"), System.Text.Encoding.UTF8);
        ProcessStartInfo start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking"
            + " --disable-component-update --disable-sync --user-data-dir=" + Path.GetTempPath() + "psr-chromium --dump-dom file://" + page)
        { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        using (Process chromium = Process.Start(start))
        {
            string dom = chromium.StandardOutput.ReadToEnd();
            chromium.WaitForExit();
            File.Delete(page);
            Match error = Regex.Match(dom, "<title>(error: .*?)</title>");
            // An error title wins. Otherwise the pre text is HTML-decoded, since the dump escapes
            // < as &lt;, and Singleline lets the match span line breaks.
            return error.Success ? error.Groups[1].Value : WebUtility.HtmlDecode(Regex.Match(dom, "<pre id=\"out\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value);
        }
    }

    [Fact]
    public void EditablePageGivesItsFieldsBackAsXml()
    {
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_DEFAULT, Forms.EditXslt), (Kind.CLS_F_XML_EDOC, Forms.Template), (Kind.CLS_F_XSLT_RO, Forms.ReadOnlyXslt));
        string editable = Forms.Render(row, CreateEfromEnumType.cet_EditableEform);
        Assert.Equal("<Form><Name>Template</Name><City>Košice</City></Form>",
            Run(editable, "document.querySelector('[name=\"/Form/City\"]').value = 'Košice'; return SaveXmlAsReturn();"));
        // The loaded XML replaces the template: Name comes from it and City from the edited field.
        // Note has no field on the page but is expected back untouched, along with the namespace.
        Assert.Equal("<Form xmlns=\"" + Forms.Xmlns + "\"><Name>Eva</Name><City>Košice</City><Note>kept</Note></Form>",
            Run(editable, "LoadXmlAsReturnNew('<Form xmlns=\"" + Forms.Xmlns + "\"><Name>Eva</Name><City>Nitra</City><Note>kept</Note></Form>');"
                + " document.querySelector('[name=\"/Form/City\"]').value = 'Košice'; return SaveXmlAsReturn();"));

        string readOnly = Forms.Render(row, CreateEfromEnumType.cet_NoEditableFormForDisplayPrint);
        Assert.Equal("Eva", Run(readOnly, "LoadXmlAsReturnNew('<Form><Name>Eva</Name></Form>'); return document.querySelector('span').textContent;"));
    }

    [Fact]
    public void DictionaryPageTranslatesThroughTheMapping()
    {
        // The metadata picks the Dictionary translator, which maps Form/Name to meno and Form/City
        // to mesto. LoadXmlFromInput(null) is therefore expected to turn the native N and M into
        // the saved Name and City.
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_DEFAULT, Forms.EditXslt), (Kind.CLS_F_XML_EDOC, Forms.Template), (Kind.CLS_F_XML_MTD, Forms.Metadata),
            (Kind.CLS_F_XML_DCT, Forms.Dictionary), (Kind.CLS_F_XML_NAT, Forms.Native));
        string html = Forms.Render(row, CreateEfromEnumType.cet_EditableEform);
        Assert.Equal("<Form xmlns=\"" + Forms.Xmlns + "\"><Name>N</Name><City>M</City></Form>", Run(html, "LoadXmlFromInput(null); return SaveXmlAsReturn();"));
    }
}

/*
 * Drives form rendering end to end. Each test builds a stored form definition row from (kind,
 * content) pairs and renders it as one of the CreateEfromEnumType kinds, with or without Base64
 * data. It then checks the resulting HTML or the error code. The requested kind picks among the
 * stored HTML view, editable, read-only and XSL-FO transforms. Optional dictionary, metadata and
 * native rows add extra script to the output.
 */
using System;
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;
using Xunit;
using Kind = Telvovio.Adm.Interface.GEformTemplaFileteUPVSEnum;

public class RenderTests
{
    public RenderTests() { Db.Reset(); }

    /// <summary>
    /// Render takes its data as Base64 of the text's bytes, encoded with Forms.Bytes.
    /// </summary>
    private static string Base64(string text) { return Convert.ToBase64String(Forms.Bytes(text)); }

    [Fact]
    public void SimpleHtmlShowsTheTemplateOrTheGivenDataAlsoInsideAsic()
    {
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_HTML, Forms.ViewXslt), (Kind.CLS_F_XML_EDOC, Forms.Template));
        // With no data, the stored template document is transformed, so its Name value appears.
        Assert.Contains("<p id=\"name\">Template</p>", Forms.Render(row, CreateEfromEnumType.cet_HtmlToDisplay));

        string data = "<Form xmlns='" + Forms.Xmlns + "'><Name>Ján</Name></Form>";
        string html = Forms.Render(row, CreateEfromEnumType.cet_HtmlToDisplay, Base64(data));
        Assert.Contains("<p id=\"name\">Ján</p>", html);
        // Escaped markup in the data stays escaped in the HTML and is not turned into tags.
        string markup = Forms.Render(row, CreateEfromEnumType.cet_HtmlToDisplay, Base64("<Form xmlns='" + Forms.Xmlns + "'><Name>&lt;b&gt;Ján&lt;/b&gt;</Name></Form>"));
        Assert.Contains("<p id=\"name\">&lt;b&gt;Ján&lt;/b&gt;</p>", markup);
        // Wrapping the same data in an XMLDataContainer inside an ASiC package must give exactly
        // the same HTML, so the container is unwrapped first.
        string container = "<XMLDataContainer xmlns='http://data.gov.sk/def/container/xmldatacontainer+xml/1.1'><XMLData>" + data + "</XMLData></XMLDataContainer>";
        Assert.Equal(html, Forms.Render(row, CreateEfromEnumType.cet_HtmlToDisplay, Convert.ToBase64String(Forms.Asic(container))));
    }

    [Fact]
    public void EditableFormGetsItsScriptsBeforeTheHead()
    {
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_DEFAULT, Forms.EditXslt), (Kind.CLS_F_XML_EDOC, Forms.Template));
        string html = Forms.Render(row, CreateEfromEnumType.cet_EditableEform);
        Assert.Matches("value=\"Template\"", html);
        int scripts = html.IndexOf("<script type=\"text/javascript\">");
        // The inline script must land inside the head, after some markup and before the closing
        // tag.
        Assert.True(scripts > 0 && scripts < html.IndexOf("</head>"));
        Assert.Contains("function SaveXmlAsReturn()", html);
        Assert.Contains("function LoadXmlAsReturnNew(xml)", html);
        // Without a dictionary row, the input-loading function is left out.
        Assert.DoesNotContain("function LoadXmlFromInput", html);
    }

    [Fact]
    public void DictionaryFormTranslatesTheDataIntoTheNativeXml()
    {
        // Adding dictionary and native rows makes the output carry the mapping lines built from
        // the dictionary, the native-XML loader and the template fill call.
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_DEFAULT, Forms.EditXslt), (Kind.CLS_F_XML_EDOC, Forms.Template), (Kind.CLS_F_XML_MTD, Forms.Metadata),
            (Kind.CLS_F_XML_DCT, Forms.Dictionary), (Kind.CLS_F_XML_NAT, Forms.Native));
        string html = Forms.Render(row, CreateEfromEnumType.cet_EditableEform, Base64("<Form xmlns='" + Forms.Xmlns + "'><Name>Eva</Name><City>Žilina</City></Form>"));
        Assert.Contains("value=\"Eva\"", html);
        Assert.Contains("value=\"Žilina\"", html);
        Assert.Contains("mapping['meno'] = '/Form/Name';", html);
        Assert.Contains("function LoadXmlFromInput(input)", html);
        Assert.Contains("LoadNativeXmlToFields('<Native><meno>N</meno><mesto>M</mesto></Native>')", html);
        Assert.Contains("FillXmlFromFields('<Form xmlns=\"" + Forms.Xmlns + "\"><Name>Template</Name><City>Nitra</City></Form>', true)", html);
    }

    [Fact]
    public void NonEditableFormLoadsItsDataAfterTheMarkerOrFallsBackToSimpleHtml()
    {
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSLT_RO, Forms.ReadOnlyXslt), (Kind.CLS_F_XML_EDOC, Forms.Template), (Kind.CLS_F_XSLT_HTML, Forms.ViewXslt));
        string html = Forms.Render(row, CreateEfromEnumType.cet_NoEditableFormForDisplayPrint);
        // The read-only transform's output contains the marker comment followed by the
        // data-loading script.
        Assert.Contains("/*  */\n\n// The XML last loaded", html);

        // Render reads the stored row, so clearing the read-only transform in the table makes it
        // fall back to the HTML view transform.
        Db.Exec("update vas.wflsfsk set ixb_xslt_ro = null");
        Assert.Contains("<p id=\"name\">Template</p>", Forms.Render(row, CreateEfromEnumType.cet_NoEditableFormForDisplayPrint));
    }

    [Fact]
    public void RenderingErrorsKeepTheirCodes()
    {
        // The row's only transform is the view stylesheet stripped of its head, stored as the
        // default kind, and there is no HTML view transform.
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XML_EDOC, Forms.Template), (Kind.CLS_F_XSLT_DEFAULT, Forms.ViewXslt.Replace("<head><title>View</title></head>", "")));
        GException missing = Assert.Throws<GException>(() => Forms.Render(row, CreateEfromEnumType.cet_HtmlToDisplay));
        // The outer code is shared with the unknown-form case below, while the inner exception
        // carries the specific cause.
        Assert.Equal(31955060, missing.Code);
        Assert.Equal(31955053, ((GException)missing.InnerException).Code);
        // The editable kind fails on this same row with a non-fatal exception instead of a wrapped
        // one.
        Assert.Equal(31955058, Assert.Throws<GNonFatalException>(() => Forms.Render(row, CreateEfromEnumType.cet_EditableEform)).Code);

        // A form id with no stored definition fails through the public transform entry point.
        var nope = new PsrEFoemTransformRequest { TypeOfEform = CreateEfromEnumType.cet_HtmlToDisplay, PospID = "Nope.Form", PospVersion = "1.0" };
        GException absent = Assert.Throws<GException>(() => new GPsrEFormTransform().CreateEForm(new GServiceReadRequest<PsrEFoemTransformRequest>(nope)));
        Assert.Equal(31955060, absent.Code);
        Assert.Equal(31955030, ((GException)absent.InnerException).Code);
    }

    /// <summary>The PDF kind transforms to XSL-FO and hands it to Apache FOP, which needs ASP.NET's request (see README).</summary>
    [Fact]
    public void PdfKindReachesFop()
    {
        string fo = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:fo='http://www.w3.org/1999/XSL/Format'>"
            + "<xsl:template match='/'><fo:root><fo:block><xsl:value-of select='.'/></fo:block></fo:root></xsl:template></xsl:stylesheet>";
        GWflsfskDto row = Forms.Row((Kind.CLS_F_XSL_FO, fo), (Kind.CLS_F_XML_EDOC, Forms.Template));
        GException stop = Assert.Throws<GException>(() => Forms.Render(row, CreateEfromEnumType.cet_EditableAndPdf));
        Assert.Equal(31955059, stop.Code);
        // The inner stack trace shows the failure came from running the external command, so the
        // request got as far as handing the FO to FOP.
        Assert.Contains("GPsrApacheFopXslFoJava.ExecuteCommand", stop.InnerException.StackTrace);
    }

    [Fact]
    public void FoHelperParsesTheXml()
    {
        // A valid FO document gives null, while non-XML input throws an XmlException, so the bytes
        // are parsed as XML first.
        Assert.Null(new GPsrApacheFopXslFo().ConvertPDF(Forms.Bytes("<fo:root xmlns:fo='http://www.w3.org/1999/XSL/Format'/>")));
        Assert.ThrowsAny<System.Xml.XmlException>(() => new GPsrApacheFopXslFo().ConvertPDF(Forms.Bytes("no xml")));
    }
}

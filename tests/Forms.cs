/*
 * Builds eForm fixtures: a register row for Test.Form 1.0 whose chosen files go into the document
 * store, HTML renders of that row, and an ASiC zip around a document. The XML and XSLT constants
 * are the file contents. The edit stylesheet reads either the form's element names or the native
 * ones, so one render serves both the template and the dictionary data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Server;

/// <summary>A form definition stored the way the module stores it: files in the document store, ids in the register row.</summary>
internal static class Forms
{
    public const string Xmlns = "http://schemas.gov.sk/form/Test.Form/1.0";
    public const string Template = "<Form xmlns='" + Xmlns + "'><Name>Template</Name><City>Nitra</City></Form>";

    public const string ViewXslt = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'><html><head><title>View</title></head><body><p id='name'><xsl:value-of select=""//*[local-name()='Name']""/></p></body></html></xsl:template>
</xsl:stylesheet>";

    /// <summary>
    /// local-name() ignores namespaces, so the fields fill from the namespaced template as well as
    /// from the unqualified meno and mesto elements.
    /// </summary>
    public const string EditXslt = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'><html><head><title>Edit</title></head><body>
<input name='/Form/Name' value=""{//*[local-name()='Name' or local-name()='meno']}""/>
<input name='/Form/City' value=""{//*[local-name()='City' or local-name()='mesto']}""/>
</body></html></xsl:template>
</xsl:stylesheet>";

    public const string ReadOnlyXslt = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'><html><head><title>Read</title><script>/*  */</script></head><body><span name='/Form/Name'/></body></html></xsl:template>
</xsl:stylesheet>";

    public const string Metadata = "<Metadata><Mapping TranslatorType='Dictionary'/></Metadata>";
    public const string Dictionary = "<Root><MessageDictionary><Item key='Form/Name'>meno</Item><Item key='Form/City'>mesto</Item></MessageDictionary></Root>";
    public const string Native = "<Native><meno>N</meno><mesto>M</mesto></Native>";

    public static byte[] Bytes(string text) { return Encoding.UTF8.GetBytes(text); }

    /// <summary>Creates the register row of Test.Form 1.0 and stores the given files into it.</summary>
    public static GWflsfskDto Row(params (GEformTemplaFileteUPVSEnum kind, string content)[] files)
    {
        GPsrEFormProvaider provider = new GPsrEFormProvaider();
        GString key = provider.CreateFormRowinDb("Test.Form", "1.0", true);
        GWflsfskDto row = provider.GetFormRow(new GServiceReadRequest<GetFormRowRequestDto>(new GetFormRowRequestDto { ixs_fsk = key })).Data;
        foreach (var (kind, content) in files)
        {
            // Each file is stored with the row key as owner and a name taken from its kind, e.g.
            // CLS_F_XML_EDOC.xml. Its store id goes into the column tagged with that kind, and
            // UpdateDbFromDto then saves all the columns at once.
            GString ixb = provider.CallELE(Bytes(content), kind + ".xml", "test file", true, key, true);
            typeof(GWflsfskDto).GetProperty(Column(kind)).SetValue(row, ixb);
        }
        provider.UpdateDbFromDto(row, true);
        return row;
    }

    public static string Column(GEformTemplaFileteUPVSEnum kind)
    {
        // Returns the property whose file-type attribute names the kind. A kind with no tagged
        // property throws ArgumentException carrying the kind's name.
        foreach (var property in typeof(GWflsfskDto).GetProperties())
            foreach (IGEformFileTypeAttribute tag in property.GetCustomAttributes(typeof(IGEformFileTypeAttribute), false))
                if (tag.EformTemplaFile == kind)
                    return property.Name;
        throw new ArgumentException(kind.ToString());
    }

    public static string Render(GWflsfskDto row, CreateEfromEnumType kind, string data = null)
    {
        var request = new PsrEFoemTransformRequest { TypeOfEform = kind, Ixs_fsk = row.ixs_fsk, XmlDataBase64 = data };
        return new GPsrEFormTransform().CreateEForm(new GServiceReadRequest<PsrEFoemTransformRequest>(request)).Data.HtmlString;
    }

    /// <summary>An ASiC container whose signed document is the given one.</summary>
    public static byte[] Asic(string document)
    {
        MemoryStream bytes = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing writes
        // the zip's central directory, so ToArray must come after the using block.
        using (ZipArchive zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
        {
            // The mimetype entry comes first and carries the ASiC-E media type.
            Write(zip, "mimetype", "application/vnd.etsi.asic-e+zip");
            Write(zip, "form.xml", document);
            Write(zip, "META-INF/signatures.xml", "<signatures/>");
        }
        return bytes.ToArray();
    }

    private static void Write(ZipArchive zip, string name, string content)
    {
        using (Stream stream = zip.CreateEntry(name).Open())
            stream.Write(Bytes(content), 0, Bytes(content).Length);
    }
}

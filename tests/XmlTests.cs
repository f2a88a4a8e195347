/*
 * Tests the XML helpers. They generate leaf XPaths from XSD and XML, read the form id and version
 * from a namespace, detect form XML, prefix XPath steps, and turn a dictionary into script mapping
 * lines. Each test feeds small inline documents and compares the exact output.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Telvovio.General;
using Telvovio.Psr.Server;
using Xunit;

public class XmlTests
{
    private static byte[] Bytes(string text) { return Encoding.UTF8.GetBytes(text); }

    [Fact]
    public void XsdGivesTheLeafPathsOfItsFirstElement()
    {
        string xsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:element name='Form'><xs:complexType><xs:sequence>
    <xs:element name='Name' type='xs:string'/>
    <xs:element name='Address'><xs:complexType><xs:sequence>
      <xs:element name='Street' type='xs:string'/><xs:element name='City' type='xs:string'/>
    </xs:sequence></xs:complexType></xs:element>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>";
        var paths = GPSRXpathGenerate.VygenerujXPathZXSD(Bytes(xsd)).Select(p => (string)p);
        // Only leaves appear, in document order; Address itself is skipped because it has child
        // elements.
        Assert.Equal(new[] { "/Form/Name", "/Form/Address/Street", "/Form/Address/City" }, paths);
    }

    [Fact]
    public void XmlGivesIndexedLeafPathsWithValues()
    {
        string xml = "<r><a>1</a><x/><a>2</a></r>";
        var byName = GPSRXpathGenerate.VygenerujXPathZXML(Bytes(xml));
        // Indexes count same-named siblings, so the second a is a[2], and the empty x still counts
        // as a leaf.
        Assert.Equal(new[] { "/r[1]/a[1]", "/r[1]/x[1]", "/r[1]/a[2]" }, byName.Select(d => (string)d.Xpath));
        Assert.Equal("2", (string)byName[2].Value);
        // A leading UTF-8 byte order mark is accepted, and the value decodes to Ján.
        Assert.Equal("Ján", (string)GPSRXpathGenerate.VygenerujXPathZXML(Encoding.UTF8.GetPreamble().Concat(Bytes("<r><a>Ján</a></r>")).ToArray())[0].Value);

        var byPosition = GPSRXpathGenerate.VygenerujXPathZXMLNove(Bytes(xml + ""));
        // This variant drops the leading slash and indexes by position among all siblings, so a,
        // x, a become 1, 2, 3.
        Assert.Equal(new[] { "r[1]/a[1]", "r[1]/x[2]", "r[1]/a[3]" }, byPosition.Select(d => (string)d.Xpath));
    }

    [Fact]
    public void FormIdAndVersionComeFromTheNamespace()
    {
        XElement form = XElement.Parse("<GeneralAgenda xmlns='http://schemas.gov.sk/form/App.GeneralAgenda/1.9'/>");
        GPsrEFormXmlUtils.FindPospIdAndPospVersionFromXmlnsNode(form, out GString id, out GString version);
        Assert.Equal("App.GeneralAgenda", (string)id);
        Assert.Equal("1.9", (string)version);

        // A prefixed form namespace is found as well as a default one.
        XElement other = XElement.Parse("<f:Doc xmlns:f='http://schemas.gov.sk/form/Doc.Fiction/1.4'/>");
        GPsrEFormXmlUtils.FindPospIdAndPospVersionFromXmlnsNode(other, out id, out version);
        Assert.Equal("Doc.Fiction", (string)id);

        XElement none = XElement.Parse("<Doc xmlns='urn:other'/>");
        var error = Assert.Throws<GException>(() => GPsrEFormXmlUtils.FindPospIdAndPospVersionFromXmlnsNode(none, out id, out version));
        Assert.Equal(XlfConstants.PSR31955065, error.Code);
    }

    [Fact]
    public void IsXmlSkFormLooksAtTheRootNamespaces()
    {
        Assert.True(GPsrEFormXmlUtils.IsXmlSkForm("<A xmlns='http://schemas.gov.sk/form/X/1.0'/>"));
        Assert.True(GPsrEFormXmlUtils.IsXmlSkForm("<p:A xmlns:p='http://schemas.gov.sk/form/X/1.0'/>"));
        Assert.False(GPsrEFormXmlUtils.IsXmlSkForm("<A xmlns='urn:x'/>"));
        Assert.Equal(XlfConstants.PSR31955043, Assert.Throws<GException>(() => GPsrEFormXmlUtils.IsXmlSkForm("not xml")).Code);
    }

    [Fact]
    public void UpdateNamespacesPrefixesUnqualifiedSteps()
    {
        // Only unprefixed element steps get df:. The b:c step, the attribute and the predicate are
        // kept as they are, and names containing - or . count as one step.
        Assert.Equal("/df:a/b:c//df:d[1]", GPsrEFormXmlUtils.UpdateNamespaces("/a/b:c//d[1]"));
        Assert.Equal("/df:First-Name/df:a.b/@id", GPsrEFormXmlUtils.UpdateNamespaces("/First-Name/a.b/@id"));
    }

    [Fact]
    public void DictionaryBecomesMappingLines()
    {
        string dictionary = "<Root><MessageDictionary><Item key='Form/Name'>meno</Item><Item key='Form/City'>mesto</Item></MessageDictionary></Root>";
        // Each Item becomes one line mapping its text to its key, with a leading slash added. A
        // root without items gives an empty string.
        Assert.Equal("mapping['meno'] = '/Form/Name';\nmapping['mesto'] = '/Form/City';\n", JsCodeToFormUtils.CreateMapStrArray(Bytes(dictionary)));
        Assert.Equal("", JsCodeToFormUtils.CreateMapStrArray(Bytes("<Root/>")));
    }
}

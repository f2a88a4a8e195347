/*
 * Turns schemas and XML instances into lists of XPath strings, and offers helpers for XML e-form
 * documents. VygenerujXPathZXSD walks an XSD from its first global element down through nested
 * sequences, while VygenerujXPathZXML and VygenerujXPathZXMLNove list the leaf elements of an
 * instance with positional indexes. GPsrEFormXmlUtils finds elements by local name, reads
 * attributes, extracts the form identifier and version from namespace attributes, and tells
 * whether a document belongs to the government form namespace. UpdateNamespaces and
 * PripravNamespaceMenager share the DefaultNamespace prefix, so a path rewritten by the first
 * resolves against the manager built by the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Text;
using Telvovio.General.ApplicationServer;
using Telvovio.General;
using System.Xml.Linq;
using Telvovio.Psr.Interface;
using System.Web;
using System.IO;

namespace Telvovio.Psr.Server
{
    /// <summary>
    /// GPSRXpathGenerate.
    /// </summary>
    public class GPSRXpathGenerate : GAppLogic
    {
        /// <summary>
        /// The first global element of the first schema becomes the root, and only paths ending at
        /// elements whose type is not complex are returned. Example: a root Order whose sequence
        /// holds Id (string) and Item (complex, containing Name) gives /Order/Id and
        /// /Order/Item/Name. Parse errors are thrown through ValidationCallback, and a schema with
        /// no global element makes First throw InvalidOperationException.
        /// </summary>
        public static List<GString> VygenerujXPathZXSD(byte[] xsdFileBytes)
        {
            List<GString> listXpath = new List<GString>();

            XmlSchemaSet schemaSet = new XmlSchemaSet();

            // Deserialize the uploaded file to an XmlSchema object
            using (MemoryStream xsdStream = new MemoryStream(xsdFileBytes))
            {
                // Schema errors reported through the callback are thrown; warnings are ignored.
                schemaSet.Add(XmlSchema.Read(xsdStream, ValidationCallback));
            }

            // Compile the schema
            schemaSet.Compile();

            // Get the root element of the schema
            XmlSchema schema = schemaSet.Schemas().Cast<XmlSchema>().FirstOrDefault();
            XmlQualifiedName rootElementName = schema.Elements.Values.Cast<XmlSchemaElement>().First().QualifiedName;
            XmlSchemaElement rootElement = schema.Elements.Values.Cast<XmlSchemaElement>()
                .FirstOrDefault(e => e.QualifiedName == rootElementName);

            // Paths start with a single slash and use local names only, with no prefixes and no
            // positional indexes.
            GenerateXPathExpressions(rootElement, "/" + rootElement.QualifiedName.Name, listXpath);

            return listXpath;
        }

        /// <summary>
        /// Recurses depth first, appending each child name to path. A complex element adds nothing
        /// itself; only its descendants do. So a complex type whose content is a choice, an all
        /// group or simple content contributes no path at all.
        /// </summary>
        static void GenerateXPathExpressions(XmlSchemaElement element, string path, List<GString> XpathList)
        {
            XmlSchemaComplexType complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null)
            {
                // ContentTypeParticle holds the post-compilation content that Compile fills in;
                // the declared Particle is used only when it is null.
                XmlSchemaSequence sequence = (complexType.ContentTypeParticle ?? complexType.Particle) as XmlSchemaSequence;

                if (sequence != null)
                {
                    // Only elements that sit directly in the sequence are followed; nested
                    // sequences, choices and groups inside it are not entered.
                    foreach (XmlSchemaElement childElement in sequence.Items.OfType<XmlSchemaElement>())
                    {
                        string childPath = path + "/" + childElement.Name;
                        GenerateXPathExpressions(childElement, childPath, XpathList);
                    }
                }
            }
            else
            {
                // Elements with a simple or built-in type are the leaves that end a path.
                XpathList.Add(path);
            }
        }
        /// <summary>
        /// Errors reach the caller of XmlSchema.Read as exceptions, and warnings pass silently.
        /// Compile is given no handler, so its errors throw XmlSchemaException on their own.
        /// </summary>
        private static void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Error)
                throw args.Exception;
        }



        /// <summary>
        /// VygenerujXPathZXML.  
        /// </summary>
        /// <param name="xmlFileBytes"></param>
        /// <returns></returns>
        public static List<VygenerujXPathZXMLDto> VygenerujXPathZXML(byte[] xmlFileBytes)
        {
            // Each leaf element, meaning one with no child elements, becomes one entry in document
            // order. The entry holds its indexed path from GetXPath and its InnerText, which is
            // empty for empty elements. Example: <a><b>1</b><b>2</b></a> yields /a[1]/b[1] with 1
            // and /a[1]/b[2] with 2.
            List<VygenerujXPathZXMLDto> vystup = new List<VygenerujXPathZXMLDto>();
            XmlDocument xmlDoc = new XmlDocument();
            // Malformed input throws XmlException from Load.
            xmlDoc.Load(new MemoryStream(xmlFileBytes));

            // Výběr všech listových uzlů
            XmlNodeList leafNodes = xmlDoc.SelectNodes("//*[not(*)]");
            foreach (XmlNode node in leafNodes)
            {
                VygenerujXPathZXMLDto itemToList = new VygenerujXPathZXMLDto();
                itemToList.Xpath = GetXPath(node);
                itemToList.Value = node.InnerText;
                vystup.Add(itemToList);
            }
            return vystup;
        }

        static string GetXPath(XmlNode node)
        {
            if (node.NodeType == XmlNodeType.Attribute)
            {
                return string.Format("{0}/@{1}", GetXPath(((XmlAttribute)node).OwnerElement), node.Name);
            }

            if (node.ParentNode == null)
            {
                return "";
            }

            int index = 1;
            for (XmlNode prevSibling = node.PreviousSibling; prevSibling != null; prevSibling = prevSibling.PreviousSibling)
            {
                // Name includes any prefix, so p:b and b are counted separately.
                if (prevSibling.Name == node.Name)
                {
                    index++;
                }
            }

            return string.Format("{0}/{1}[{2}]", GetXPath(node.ParentNode), node.Name, index);
        }

        static string GetXpathBezIndexace(XmlNode node)
        {
            if (node.Name == "#document")
                return string.Empty;
            else
                return GetXpathBezIndexace(node.SelectSingleNode("..")) + "/" + (node.NodeType == XmlNodeType.Attribute ? "@" : string.Empty) + node.Name;
        }


        /// <summary>
        /// LINQ to XML variant that returns paths only, without values. Steps use local names, so
        /// prefixes and namespaces are lost, and the leading slash is cut off. The index counts all
        /// earlier sibling elements whatever their name, so &lt;a&gt;&lt;x/&gt;&lt;b/&gt;&lt;/a&gt;
        /// gives a[1]/b[2] where GetXPath gives /a[1]/b[1].
        /// </summary>
        public static List<VygenerujXPathZXMLDto> VygenerujXPathZXMLNove(byte[] xmlFileBytes)
        {
            List<VygenerujXPathZXMLDto> vystup = new List<VygenerujXPathZXMLDto>();
            XDocument document = XDocument.Load(new MemoryStream(xmlFileBytes));

            var nodePaths = document.Descendants()
                                    .Where(e => !e.Elements().Any()) // Pouze listové uzly
                                    .Select(e => e.AncestorsAndSelf()
                                                    .Reverse()
                                                    .Aggregate("", (acc, el) => acc + "/" + el.Name.LocalName + "[" + (el.ElementsBeforeSelf().Count() + 1) + "]")
                                    )
                                    .Select(p => p.Substring(1)) // Odebrat počáteční lomítko z cesty
                                    .Distinct();

            foreach (var path in nodePaths)
            {
                VygenerujXPathZXMLDto itemToList = new VygenerujXPathZXMLDto();
                itemToList.Xpath = path;
                vystup.Add(itemToList);
            }
            return vystup;
        }

    }
    /// <summary>
    /// VygenerujXPathZXML.
    /// </summary>
    public class VygenerujXPathZXMLDto : IGDto
    {
        /// <summary>
        /// Xpath.
        /// </summary>
        public GString Xpath { get; set; }
        /// <summary>
        /// Vzorova.
        /// </summary>
        public GString Value { get; set; }
    }

    /// <summary>
    /// Stateless helpers over XML strings, documents and elements. Element matching compares only
    /// the local name, so namespaces and prefixes are ignored.
    /// </summary>
    public static class GPsrEFormXmlUtils
    {
        private static readonly IGLogger Log = GLogManager.CurrentClassLogger();
        /// <summary>
        /// Returns the Value of the first matching element, which joins all its descendant text, or
        /// GString.Null when nothing matches. The XDocument and XElement overloads below behave the
        /// same way on input that is already parsed.
        /// </summary>
        public static GString FindValueInXML(GString xml, GString nodeName)
        {
            GString retVal = GString.Null;
            XElement node = FindNodeInXML(xml, nodeName);
            if (node != null)
                retVal = node.Value;
            return retVal;
        }

        /// <summary>
        /// Parses the whole string on every call; malformed XML throws XmlException.
        /// </summary>
        public static XElement FindNodeInXML(GString xml, GString nodeName)
        {
            XElement retVal = null;
            using (TextReader tr = new StringReader(xml))
            {
                retVal = FindNodeInXML(XDocument.Load(tr), nodeName);
            }
            return retVal;
        }
        public static GString FindValueInXML(XDocument xmlDoc, GString nodeName)
        {
            GString retVal = GString.Null;
            XElement node = FindNodeInXML(xmlDoc, nodeName);
            if (node != null)
                retVal = node.Value;
            return retVal;
        }

        /// <summary>
        /// Descendants of a document include the root, so the root itself can match.
        /// </summary>
        public static XElement FindNodeInXML(XDocument xmlDoc, GString nodeName)
        {
            return xmlDoc.Descendants().FirstOrDefault(p => (GString)p.Name.LocalName == nodeName);
        }

        public static GString FindValueInXML(XElement xmlEle, GString nodeName)
        {
            GString retVal = GString.Null;
            XElement node = FindNodeInXML(xmlEle, nodeName);
            if (node != null)
                retVal = node.Value;
            return retVal;
        }

        /// <summary>
        /// Descendants of an element exclude the element itself, so xmlEle never matches its own
        /// name.
        /// </summary>
        public static XElement FindNodeInXML(XElement xmlEle, GString nodeName)
        {
            return xmlEle.Descendants().FirstOrDefault(p => (GString)p.Name.LocalName == nodeName);
        }

        public static GString FindSingleValueInXML(XDocument xmlDoc, GString nodeName)
        {
            GString retVal = GString.Null;
            XElement node = FindSingleNodeInXML(xmlDoc, nodeName);
            if (node != null)
                retVal = node.Value;
            return retVal;
        }

        /// <summary>
        /// Unlike FindNodeInXML, two or more elements with the name make SingleOrDefault throw
        /// InvalidOperationException; no match gives null.
        /// </summary>
        public static XElement FindSingleNodeInXML(XDocument xmlDoc, GString nodeName)
        {
            return xmlDoc.Descendants().SingleOrDefault(p => (GString)p.Name.LocalName == nodeName);
        }

        /// <summary>
        /// A null node yields GString.Null for both outputs without throwing. Otherwise the default
        /// namespace declaration is parsed first; if that succeeds the method returns at once, and
        /// a parse failure there is swallowed. Next, attributes are scanned, and the first whose
        /// value contains the form namespace is parsed, with any failure propagating. If either
        /// output is still null or empty after that, GException PSR31955065 is thrown.
        /// </summary>
        public static void FindPospIdAndPospVersionFromXmlnsNode(XElement node, out GString pospID, out GString pospVersion)
        {
            pospID = GString.Null;
            pospVersion = GString.Null;
            if (node != null)
            {
                GString pospIDLocal = GString.Null;
                GString pospVersionLocal = GString.Null;
                GPsrEFormProvaider fromProvaider = new GPsrEFormProvaider();

                // In LINQ to XML the default namespace declaration is an attribute named xmlns
                // with no namespace. Prefixed declarations such as xmlns:p are not found here, but
                // the attribute scan below covers them.
                XAttribute attr = node.Attribute(@"xmlns");
                if (attr != null)
                {

                    try
                    {
                        string pomocAttr = attr.Value;
                        fromProvaider.ParseXmlnsPosp(pomocAttr, out pospIDLocal, out pospVersionLocal);
                        pospID = pospIDLocal;
                        pospVersion = pospVersionLocal;
                        return;
                    }
                    catch
                    {
                    }

                }

                Log.Debug(@"FindPospIdAndPospVersionFromXmlnsNode Node neobsahuje xmlns attribut");
                foreach (XAttribute atr in node.Attributes())
                {
                    if (atr.Value.Contains(@"http://schemas.gov.sk/form/"))
                    {
                        Log.Debug($"FindPospIdAndPospVersionFromXmlnsNode Node dohledáno v {atr.Name}");
                        string pomocAttr = atr.Value;
                        fromProvaider.ParseXmlnsPosp(pomocAttr, out pospIDLocal, out pospVersionLocal);
                        pospID = pospIDLocal;
                        pospVersion = pospVersionLocal;
                        break;
                    }
                }
                Log.Debug($"FindPospIdAndPospVersionFromXmlnsNode Node nedohledáno ani v ostatních attriburech {node.ToString()}");


                if (pospID == null || pospID.IsNullOrEmpty || pospVersion == null || pospVersion.IsNullOrEmpty)
                {
                    throw new GException(XlfConstants.PSR31955065);
                }

            }
            return;
        }


        /// <summary>
        /// True only when the IsSigned attribute equals the string true; a null node or a missing
        /// attribute gives false.
        /// </summary>
        public static bool IsSigned(XElement node)
        {
            bool retVal = false;
            GString strVal = GetAttributeValue(node, @"IsSigned");
            if (!strVal.IsNullOrEmpty)
                if (strVal == (GString)@"true")
                    retVal = true;
            return retVal;
        }

        /// <summary>
        /// The name is looked up with no namespace, so a prefixed attribute is not found. A null
        /// node or a missing attribute returns GString.Null.
        /// </summary>
        public static GString GetAttributeValue(XElement node, GString AtrName)
        {
            GString retVal = GString.Null;
            if (node != null)
            {
                XAttribute attr = node.Attribute(AtrName.ToString());
                if (attr != null)
                {
                    string pomocAttr = attr.Value;
                    if (pomocAttr != null)
                        retVal = pomocAttr;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Prozene obsah Stringu v paměti.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static GString ProzeneStringXDocumentem(GString xml)
        {
            GString ret = null;
            using (TextReader tr = new StringReader(xml))
            {
                ret = XDocument.Load(tr).Root.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Převedení NODE z XMLNode na XElement
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static XElement ConvertXmlNodeToXmlElement(XmlNode node)
        {
            // Builds a new XElement from the node's subtree, read through an XPath navigator;
            // changes to the result do not affect the source XmlDocument.
            return XElement.Load(node.CreateNavigator().ReadSubtree());
        }

        /// <summary>
        /// Pokud je v nlode jako namespace definován string 'http://schemas.gov.sk/form' pak je dokument
        /// ze skupiny formulářů z Ústredného portálu verejnej správy a vracý TRUE.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static bool IsXmlSkForm(GString xml)
        {
            bool retval = false;
            try
            {
                string jmenneDomeny = @"schemas.gov.sk/form";
                using (TextReader tr = new StringReader(xml))
                {
                    XDocument xdoc = XDocument.Load(tr);
                    if (xdoc.Root.Attribute("xmlns") != null)
                    {
                        if (xdoc.Root.Attribute("xmlns").Value.Contains(jmenneDomeny))
                        { retval = true; }
                    }
                    else
                    {
                        Log.Debug(@"IsXmlSkForm Node neobsahuje xmlns attribut");
                        foreach (XAttribute atr in xdoc.Root.Attributes())
                        {
                            if (atr.Value.Contains(jmenneDomeny))
                            {
                                retval = true;
                            }
                        }
                    }
                }
                return retval;
            }
            catch (GException)
            {
                throw;
            }
            catch (Exception ee)
            {
                throw new GException(XlfConstants.PSR31955043, ee);
            }
        }


        /// <summary>
        /// Prefix that stands for the root's default namespace. It is a settable static field, so
        /// assigning it changes every later result of UpdateNamespaces and PripravNamespaceMenager.
        /// </summary>
        public static string DefaultNamespace = "df";
        /// <summary>
        /// Prefixes unqualified steps, e.g. "/a/b:c" becomes "/df:a/b:c"; attribute steps stay
        /// unprefixed. Note that [A-z] also matches "[\]^_`". Predicates containing other
        /// characters are dropped.
        /// </summary>
        public static string UpdateNamespaces(string xPath)
        {
            // Each match is one step: optional slashes, then an optional prefix or @, then a name
            // that may carry a bracketed index. Example: //a[1]/@id becomes //df:a[1]/@id, and a
            // GetXPath result such as /a[1]/b[2] becomes /df:a[1]/df:b[2].
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(?<selector>[//]+)?(?<namespace>@|[A-z0-9_.\-]+:)?(?<element>[A-z0-9_.\-\[\]]+)");
            var matches = regex.Matches(xPath);
            var sb = new System.Text.StringBuilder();
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (string.IsNullOrEmpty(match.Groups["namespace"].Value))
                    sb.AppendFormat("{0}{1}:{2}", match.Groups["selector"].Value, DefaultNamespace, match.Groups["element"].Value);
                else
                    sb.Append(match.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Registers every namespace in scope at the root, then maps DefaultNamespace to the root's
        /// default namespace, since XPath 1.0 cannot select default-namespace elements without a
        /// prefix. Namespaces declared only on descendants are not registered.
        /// </summary>
        public static System.Xml.XmlNamespaceManager PripravNamespaceMenager(XDocument xdoc)
        {
            var navigator = xdoc.Root.CreateNavigator();
            IDictionary<string, string> namespaces = navigator.GetNamespacesInScope(System.Xml.XmlNamespaceScope.All);


            var namespaceManager = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());

            // Zkontrolovat, zda je namespaces null
            if (namespaces != null)
            {
                foreach (var ns in namespaces)
                {
                    namespaceManager.AddNamespace(ns.Key, ns.Value);
                }
            }

            // Přidat výchozí namespace
            var defaultNamespace = xdoc.Root.GetDefaultNamespace();
            namespaceManager.AddNamespace(DefaultNamespace, defaultNamespace.NamespaceName);

            return namespaceManager;
        }

    }
}

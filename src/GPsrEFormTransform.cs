/*
 * Renders a stored electronic form as HTML, editable HTML or PDF. CreateEForm picks the route from
 * TypeOfEform. Each route loads the form row by PospID, PospVersion and Ixs_fsk, then passes it
 * with any request XML to CreateEform, which runs the stored XSLT and post-processes the text.
 * Request data comes as Base64 and is unwrapped by GetFormFromAsic when that succeeds; without it,
 * stored sample data of the chosen type is rendered. Editable forms also get a metadata config,
 * which may remap agenda XML through a dictionary, and a JavaScript block. The PDF route sends the
 * output through an XSL-FO converter and returns Base64.
 */
using Telvovio.Adm.Interface;
using Telvovio.General;
using Telvovio.Psr.Interface;
using Telvovio.Psr.Interface.UPVSRefEFormService;
using Telvovio.Security.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
namespace Telvovio.Psr.Server
{
    /// <summary>
    /// Služba která transformuje formulář.
    /// </summary>
    public class GPsrEFormTransform : General.ApplicationServer.GAppLogic, IGPsrEFormTransform
    {
        /// <summary>
        /// Writes every trace at debug level, prefixed with the class name, so the entries of one
        /// request can be told apart in a shared log.
        /// </summary>
        protected void Loguj(string msg)
        {
            this.Log.Debug("GPsrEFormTransform:" + msg);
        }

        /// <summary>
        /// Obsluha požadavku na transformace (ke stažní formuláře)
        /// </summary>
        /// <param name="islReq"></param>
        /// <returns></returns>
        public General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse> CreateEForm(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            Loguj("CreateEForm - start");
            try
            {
                // The default branch renders simple HTML, so an unrecognised TypeOfEform value
                // still returns a form instead of failing.
                switch (islReq.Data.TypeOfEform)
                {
                    // html 
                    case CreateEfromEnumType.cet_HtmlToDisplay:
                        return CreateSimpleHtmlEform(islReq);
                    // editovatelný editační formulář
                    case CreateEfromEnumType.cet_EditableEform:
                        return CreateEditableEform(islReq);
                    // non - editovatelný (statický výpis) – pro  prohlížení nebo tisk v prohlížeči
                    case CreateEfromEnumType.cet_NoEditableFormForDisplayPrint:
                        return CreateNoNEditableEform(islReq);
                    // pdf
                    case CreateEfromEnumType.cet_EditableAndPdf:
                        return CreatePdfEform(islReq);
                    default:
                        return CreateSimpleHtmlEform(islReq);
                }


            }
            catch (GNonFatalException ex)
            {
                // Non-fatal exceptions pass through unwrapped, for example the one
                // AddScriptToEditableEform raises when there is no </head>. The two catches below
                // wrap everything else, with different first codes and the same second code.
                throw ex;
            }
            catch (GException ex)
            {
                throw new GException(31955060, 31954044, ex);
            }
            catch (Exception ex)
            {
                throw new GException(31955059, 31954044, ex);
            }
        }

        #region Editovatelný editační formulář
        /// <summary>
        /// Vytvoří editovatelný editační formulář
        /// </summary>
        /// <param name="islReq"></param>
        /// <returns></returns>
        public General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse> CreateEditableEform(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            // Steps: log the identifiers, decode the request data, load the form row, build the
            // metadata config, choose the data type, transform, then inject scripts before
            // </head>.
            Loguj("CreateEditableEform - start");



            PsrEFoemTransformRequest items = islReq.Data;
            // Identifiers are only logged, never checked here; the same logging block recurs in
            // every entry point and in GetFormRowDto.
            if (items.PospID != null && !items.PospID.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  pospID " + items.PospID);
            }
            if (items.PospVersion != null && !items.PospVersion.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  PospVersion " + items.PospVersion);
            }
            if (items.Ixs_fsk != null && !items.Ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + items.Ixs_fsk);
            }

            // nacteme data pokud je to ziskano
            byte[] data = GetXmlDataFromReq(islReq);

            // GetFormRowDto asks the provider for the row with
            // KontrolaZdaJsouStazeneVsechnySoubory set, so later GetEformFileFromEle calls can
            // read the stored template files.
            GWflsfskDto eFormRow = GetFormRowDto(items.PospID, items.PospVersion, items.Ixs_fsk);
            // Passing null makes CreateConfig start from a new SkEFormMetadaConf; Mapping changes
            // only when the row has a stored metadata file.
            SkEFormMetadaConf config = CreateConfig(eFormRow,null);
            GEformTemplaFileteUPVSEnum typDat = GEformTemplaFileteUPVSEnum.etfuTyp_AgendovyXml;
            // With native agenda XML stored, request data counts as agenda XML, and CreateEform
            // may remap it onto the native template. Without request data, the stored native XML
            // is rendered. Otherwise the D_F template data is both type and fallback.
            if (!GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_nat))
            {
                typDat = GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormD_F;
            }
            // The editable HTML stylesheet is the target; the config is passed so that dictionary
            // remapping can take place.
            byte[] result = CreateEform(eFormRow, data, GEformTemplaFileteUPVSEnum.etfuTyp_EditacnaSablonyEFormHTML, typDat, config);

            // Throws GNonFatalException when the transformed HTML has no </head> after its first
            // character.
            result = AddScriptToEditableEform(eFormRow, result, config);

            // MakeRes decodes the bytes as UTF-8 into HtmlString.
            return new General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse>(MakeRes(result));
        }
        #endregion

        #region Non - editovatelný (statický výpis)
        /// <summary>
        /// Vytvoří noneditovatelného formulář
        /// </summary>
        /// <param name="islReq"></param>
        /// <returns></returns>
        public General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse> CreateNoNEditableEform(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            // Uses the multiple-format stylesheet when the row has one; otherwise it produces
            // exactly what CreateSimpleHtmlEform does.
            Loguj("CreateNoNEditableEform - start");

            PsrEFoemTransformRequest items = islReq.Data;
            if (items.PospID != null && !items.PospID.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  pospID " + items.PospID);
            }
            if (items.PospVersion != null && !items.PospVersion.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  PospVersion " + items.PospVersion);
            }
            if (items.Ixs_fsk != null && !items.Ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + items.Ixs_fsk);
            }
            // nacteme data pokud je to ziskano
            byte[] data = GetXmlDataFromReq(islReq);

            GWflsfskDto eFormRow = GetFormRowDto(items.PospID, items.PospVersion, items.Ixs_fsk);

            GPsrEFormProvaider provider = new GPsrEFormProvaider();
            // pokud existuje xsltMultiple danéoho formluláře
            if (provider.IsEformFileInDto(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormMultipleFormat_F))
            {
                // The config and data-type choice mirror CreateEditableEform, but here they only
                // run when the multiple-format file exists.
                SkEFormMetadaConf config = CreateConfig(eFormRow, null);
                GEformTemplaFileteUPVSEnum typDat = GEformTemplaFileteUPVSEnum.etfuTyp_AgendovyXml;
                if (!GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_nat))
                {
                    typDat = GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormD_F;
                }

                byte[] result = CreateEform(eFormRow, data, GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormMultipleFormat_F, typDat, config);

                // Adds the data-loading script after the marker comment. A form without the marker
                // is returned unchanged rather than rejected.
                result = AddScriptToNonEditableEform(eFormRow, result, config);
                return new General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse>(MakeRes(result));
            }
            // jinak použijeme standartní html xsl transformaci
            else
            {
                // No multiple-format stylesheet: the request is rendered by the plain HTML
                // stylesheet instead.
                return CreateSimpleHtmlEform(islReq);
            }
        }
        #endregion

        #region Export Datové zprávy elektronických formulářů

        /// <summary>
        /// Vytvoří formulář ve formátu jednoduchého HTML
        /// </summary>
        /// <param name="islReq"></param>
        /// <returns></returns>
        public General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse> CreateSimpleHtmlEform(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            // Renders with the HTML stylesheet and no config, so request data is used exactly as
            // sent. Without request data, the stored D_F template data is shown.
            Loguj("CreateSimpleHtmlEform - start");

            PsrEFoemTransformRequest items = islReq.Data;
            if (items.PospID != null && !items.PospID.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  pospID " + items.PospID);
            }
            if (items.PospVersion != null && !items.PospVersion.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  PospVersion " + items.PospVersion);
            }
            if (items.Ixs_fsk != null && !items.Ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + items.Ixs_fsk);
            }
            // nacteme data pokud je to ziskano
            byte[] data = GetXmlDataFromReq(islReq);

            GWflsfskDto eFormRow = GetFormRowDto(items.PospID, items.PospVersion, items.Ixs_fsk);

            // mtdConf is omitted, so UpravXmlDataNaNative is never reached on this route.
            byte[] result = CreateEform(eFormRow, data, GEformTemplaFileteUPVSEnum.etfuTyp_XslSablonyEFormHTML, GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormD_F);

            return new General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse>(MakeRes(result));
        }


        /// <summary>
        /// Vytvoří formulář ve formátu PDF
        /// </summary>
        /// <param name="islReq"></param>
        /// <returns></returns>
        public General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse> CreatePdfEform(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            // The FO stylesheet produces XSL-FO, which GPsrApacheFopXslFoJava turns into PDF
            // bytes.
            Loguj("CreatePdfEform - start");

            PsrEFoemTransformRequest items = islReq.Data;
            if (items.PospID != null && !items.PospID.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  pospID " + items.PospID);
            }
            if (items.PospVersion != null && !items.PospVersion.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  PospVersion " + items.PospVersion);
            }
            if (items.Ixs_fsk != null && !items.Ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + items.Ixs_fsk);
            }
            // nacteme data pokud je to ziskano
            byte[] data = GetXmlDataFromReq(islReq);

            GWflsfskDto eFormRow = GetFormRowDto(items.PospID, items.PospVersion, items.Ixs_fsk);

            // CreateEform leaves entities undecoded for the FO target, so the converter receives
            // the text exactly as the writer produced it.
            byte[] result = CreateEform(eFormRow, data, GEformTemplaFileteUPVSEnum.etfuTyp_XslSablonyEFormFO, GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormD_F);

            GPsrApacheFopXslFoJava foProvaider = new GPsrApacheFopXslFoJava();
            byte[] pdfData = foProvaider.ConvertPDF(result);

            // The PDF is binary, so it goes back in Base64Data instead of HtmlString.
            return new General.ApplicationInterface.GServiceReadResponse<PsrEFoemTransformResponse>(MakeResBase64(pdfData));
        }

        /// <summary>
        /// Vytvoření formuláře pouze samotné transformace, nic dalšího se zde neděje
        /// </summary>
        /// <returns></returns>
        private byte[] CreateEform(GWflsfskDto eFormRow, byte[] xmlData , GEformTemplaFileteUPVSEnum cilovyFormat, GEformTemplaFileteUPVSEnum TypDatovehoXML, SkEFormMetadaConf mtdConf = null)
        {
            // Only the transform and text clean-up happen here. A null row, or one with an empty
            // ixs_fsk, raises GException before any file is read.
            Loguj("CreateEform - start");

            byte[] result = null;

            GPsrEFormProvaider startProv = new GPsrEFormProvaider();

            // This check and the one below test the same condition; the first only logs the key.
            if (eFormRow != null && eFormRow.ixs_fsk != null && !eFormRow.ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + eFormRow.ixs_fsk);
            }
            if (eFormRow != null && eFormRow.ixs_fsk != null && !eFormRow.ixs_fsk.IsNullOrEmpty)
            {
                // získámé transforamční soubor xsl/Fo --> cílovýformat
                byte[] xsltData = startProv.GetEformFileFromEle(eFormRow, cilovyFormat);

                // nacetli jsme si data kterými se má transformovat
                if (xmlData == null)
                {
                    Loguj("CreateEform - xmlData jsoun null");
                    // No request data: the stored file of TypDatovehoXML is rendered, for example
                    // the D_F template data, which gives a form filled with its sample content.
                    xmlData = startProv.GetEformFileFromEle(eFormRow, TypDatovehoXML);
                }
                else
                {
                    Loguj("CreateEform - xmlData jsoun naplněná");
                    // Remapping needs both a config and the agenda data type;
                    // CreateSimpleHtmlEform and CreatePdfEform supply neither.
                    if (mtdConf != null && TypDatovehoXML == GEformTemplaFileteUPVSEnum.etfuTyp_AgendovyXml)
                    {
                        Loguj("CreateEform - převádím na Native");
                        xmlData = UpravXmlDataNaNative(eFormRow, xmlData, mtdConf);
                    }
                }

                // MyXmlTextWriter is built on Encoding.UTF8 and writes its preamble. GetString
                // keeps it as U+FEFF, and GetBytes below writes it back as the first three bytes
                // before RemoveFirstBadCharFromBytes runs.
                result = XmlToHtml(xsltData, xmlData);
                string data = Encoding.UTF8.GetString(result);
                string dec = null;
                // Example: "&#225;" decodes to "á" and is replaced; "&lt;" decodes to "<" and is
                // kept. Because \w also matches "x41", hexadecimal references such as "&#x41;" are
                // handled the same way.
                if (cilovyFormat != GEformTemplaFileteUPVSEnum.etfuTyp_XslSablonyEFormFO) {
                    // Entities that would turn escaped text into markup stay as they are.
                    dec = System.Text.RegularExpressions.Regex.Replace(data, "&#?\\w+;", m =>
                        WebUtility.HtmlDecode(m.Value).IndexOfAny("<>&\"'".ToCharArray()) < 0 ? WebUtility.HtmlDecode(m.Value) : m.Value);
                }
                else {
                    // The FO route skips decoding, so the XSL-FO text is returned exactly as the
                    // writer produced it.
                    dec = data;
                }
                if ((eFormRow.eform_id == "Doc.GeneralAgendaFiction" && eFormRow.eformversion == "1.4") || (eFormRow.eform_id == "G2G.InformationMessage" && eFormRow.eformversion == "1.3")) {
                    // A plain text substitution of one path segment, applied only to these two
                    // exact form id and version pairs; all other forms are left untouched.
                    dec = dec.Replace("Designer/2.0.1.13/", "Designer/2.0.1.15/");
                }
                result = Encoding.UTF8.GetBytes(dec);
                // All text edits must happen on dec before this point, because from here on only
                // bytes are handled.
                result =  Telvovio.Psr.Interface.GPsrUtilsStatic.RemoveFirstBadCharFromBytes(result);

                Loguj("CreateEform - end");
            }
            else
            {
                // Also reached when GetFormRowDto returned null, since the guard above checks the
                // row first.
                throw new GException(31955030, 31954022);
            }



            return result;
        }

        #endregion

        #region  pomocneMetody
        /// <summary>
        /// Copies values from incoming agenda XML into the stored native XML. Each dictionary entry
        /// pairs an XPath into the incoming data with a node reference in the native document.
        /// Native nodes without a match keep their stored content. If Mapping is not dictionary or
        /// the map is empty, the data is returned unchanged.
        /// </summary>
        private byte[] UpravXmlDataNaNative(GWflsfskDto eFormRow, byte[] data, SkEFormMetadaConf mtdConf)
        {
            Loguj("UpravXmlDataNaNative - start");

            GPsrEFormProvaider provider = new GPsrEFormProvaider();

            if (mtdConf.Mapping == SkEFormMetadaConf_Mapping.sc_DictionaryXml)
            {
                // The dictionary file is parsed into key/value pairs; an empty result skips all
                // work below.
                var mapArray = JsCodeToFormUtils.CreateMapArray(provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_XmlDictionaryTemplate));
                // pokud nemám mapovací tabulku ani neprovádím žádné transformace.
                if (mapArray.Count > 0)
                {

                    byte[] natEdocBytes = provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_AgendovyXml);
                    string natEdocStr = Encoding.UTF8.GetString(natEdocBytes);
                    string dataToString = Encoding.UTF8.GetString(data);
                    using (TextReader trNatEdoc = new StringReader(natEdocStr))
                    {
                        using (TextReader trDataAgendaDoc = new StringReader(dataToString))
                        {
                            XDocument xNatEdocStr = XDocument.Load(trNatEdoc);
                            XDocument xDataAgendaDoc = XDocument.Load(trDataAgendaDoc);
                            // Namespaces are stripped from the incoming document and its root is
                            // replaced, so unprefixed dictionary paths can match elements that
                            // arrived in a namespace.
                            XElement result = RemoveAllNamespaces(xDataAgendaDoc.Root);
                            xDataAgendaDoc.Root.ReplaceWith(result);
                            var ns = GPsrEFormXmlUtils.PripravNamespaceMenager(xDataAgendaDoc);
                            foreach (var item in mapArray)
                            {
                                // Keys are made absolute by prefixing "/", for example "a/b"
                                // becomes "/a/b", and then pass through UpdateNamespaces before
                                // the lookup.
                                string key = GPsrEFormXmlUtils.UpdateNamespaces("/" + item.Key);

                                var jsVal =  xDataAgendaDoc.Root.XPathSelectElement(key, ns);
                                if (jsVal != null) {
                                    var xValue = GPsrEFormXmlUtils.FindNodeInXML(xNatEdocStr, item.Value);
                                    if (xValue != null) {
                                        // Setting XElement.Value replaces all child nodes with
                                        // text, so mapping onto a native element that has children
                                        // flattens it.
                                        xValue.Value = jsVal.Value;
                                    }
                                }

                            }
                            // XDocument.ToString() writes indented XML without the XML
                            // declaration, so the returned bytes lack any encoding declaration.
                            string stringNew = xNatEdocStr.ToString();
                            data = Encoding.UTF8.GetBytes(stringNew);
                        }
                    }

                }
            }
            return data;
             
        }
        /// <summary>
        /// Rebuilds the tree with local names only. Example: &lt;p:a
        /// xmlns:p="u"&gt;&lt;p:b&gt;1&lt;/p:b&gt;&lt;/p:a&gt; becomes
        /// &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;/a&gt;. Other attributes are copied with their own
        /// names.
        /// </summary>
        private static XElement RemoveAllNamespaces(XElement element)
        {
            var name = XName.Get(element.Name.LocalName);
            // Elements with child elements keep only those children, so their text, comments and
            // processing instructions are dropped; leaf elements keep only their string value.
            object content = element.HasElements ? (object)(from el in element.Elements() select RemoveAllNamespaces(el)) : (object)element.Value;
            XElement xElement = new XElement(name, content);
            xElement.Add(from attr in element.Attributes() where !attr.IsNamespaceDeclaration select attr);
            return xElement;
        }
        /// <summary>
        /// Metoda pro získání XML z XSLT a Data
        /// </summary>
        /// <param name="xsltBytes">XSLT soubor</param>
        /// <param name="xmlBytes">Xml data</param>
        /// <returns></returns>
        private byte[] XmlToHtml(byte[] xsltBytes, byte[] xmlBytes)
        {
            // Wraps both byte arrays in streams and copies the output out with ToArray.
            Loguj("XmlToHtml - start");

            byte[] result;
            using (MemoryStream xsltStream = new MemoryStream(xsltBytes))
            using (MemoryStream xmlStream = new MemoryStream(xmlBytes))
            using (MemoryStream resultStream = XmlToHtml(xsltStream, xmlStream))
            {
                // ToArray also works after the writer has closed resultStream, which the stream
                // overload does.
                result = resultStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Metoda pro získání XML z XSLT a Data
        /// </summary>
        /// <param name="xsltStream">XSLT soubor</param>
        /// <param name="xmlStream">Xml data</param>
        /// <returns></returns>
        private MemoryStream XmlToHtml(Stream xsltStream, Stream xmlStream)
        {
            // The data is decoded as UTF-8 text and loaded into an XmlDocument. The stylesheet is
            // read with DTD parsing on and no resolver, so internal DTD entities expand but
            // nothing external is fetched.
            Loguj("XmlToHtml - start");

            // Xml data načteme jako řetězec
            byte[] data = GIOSupport.StreamToBytes(xmlStream);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Encoding.UTF8.GetString(data));


            MemoryStream result = new MemoryStream();

            // převedene stream na přateslnou reprezentaci
            XslCompiledTransform xslt = new XslCompiledTransform();

            // nastavíme settings, kdůsledku chyby jako je DTD prohibited atd
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.DtdProcessing = System.Xml.DtdProcessing.Parse;
            // Without a resolver, xsl:include, xsl:import and external entities in the stylesheet
            // cannot be resolved.
            settings.XmlResolver = null;

            // Xslt transformace
            using (MyXmlTextWriter writerStream = new MyXmlTextWriter(result))
            {
                xslt.Load(XmlReader.Create(xsltStream, settings));
                // Because output goes to a writer created here, xsl:output settings are not
                // applied. MyXmlTextWriter writes empty elements with full end tags, such as
                // <div></div>.
                xslt.Transform(xmlDoc, null, writerStream);
            }

            // Disposing the writer closed result as well; the caller can only call ToArray on it,
            // not read or seek.
            return result;
        }
        /// <summary>
        /// Metoda pro získání XML z XSLT a Data. Nikdy industriálně nepoužito 
        /// </summary>
        /// <param name="xsltStream">XSLT soubor</param>
        /// <param name="xmlStream">Xml data</param>
        private MemoryStream XmlToPdf(Stream xsltStream, Stream xmlStream)
        {
            // převedene stream na přateslnou reprezentaci
            XslCompiledTransform xslt = new XslCompiledTransform();
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.DtdProcessing = System.Xml.DtdProcessing.Parse;
            settings.XmlResolver = null;

            // Unlike XmlToHtml, the output writer uses the stylesheet's xsl:output settings, and
            // the data is read through the same DTD-parsing reader.
            xslt.Load(XmlReader.Create(xsltStream, settings));

            MemoryStream msStream = new MemoryStream();

            using (XmlWriter writer = XmlWriter.Create(msStream, xslt.OutputSettings))
            {
                xslt.Transform(XmlReader.Create(xmlStream, settings), null, writer);
            }

            // The writer leaves msStream open but positioned at its end, so a reader must rewind
            // it first.
            return msStream;

        }

        #endregion

        /// <summary>
        /// Returns null when XmlDataBase64 is empty, which makes CreateEform fall back to stored
        /// data. Invalid Base64 throws FormatException, which CreateEForm wraps in GException.
        /// </summary>
        private byte[] GetXmlDataFromReq(General.ApplicationInterface.GServiceReadRequest<PsrEFoemTransformRequest> islReq)
        {
            Loguj("GetXmlDataFromReq - start");

            PsrEFoemTransformRequest items = islReq.Data;
            byte[] data = null;
            if (items.XmlDataBase64 != null && !items.XmlDataBase64.IsNullOrEmpty)
            {
                data = Convert.FromBase64String(items.XmlDataBase64);
                data = OTestujZdaJdeOAsicAVratData(data);
            }
            return data;
        }

        /// <summary>
        /// otestuje jde o ASIC a vrati samotne data z asiče.
        /// </summary>
        public byte[] OTestujZdaJdeOAsicAVratData(byte[] bytes)
        {
            // Any exception while unpacking is swallowed, so plain XML or unreadable input comes
            // back as it was passed in.
            try
            {
                OriginalSignedData originalData = GPsrUtilsStatic.GetFormFromAsic(bytes);
                if (originalData != null)
                {
                    // The bytes are replaced only when both the container and its inner data yield
                    // non-null results.
                    byte[] retBytes = GPsrUtilsStatic.GetDataFromOriginalSignedData(originalData.Data);
                    if (retBytes != null)
                    {
                        bytes = retBytes;
                    }
                }

            }
            catch
            {
            }
            return bytes;

        }

        /// <summary>
        /// Null or empty bytes give a response with HtmlString left unset rather than an empty
        /// string.
        /// </summary>
        private PsrEFoemTransformResponse MakeRes(byte[] bytes)
        {
            Loguj("MakeRes - start");

            PsrEFoemTransformResponse result = new PsrEFoemTransformResponse();
            if (bytes != null && bytes.Length > 0)
            {
                result.HtmlString = Encoding.UTF8.GetString(bytes);
            }
            return result;
        }
        /// <summary>
        /// Same rule as MakeRes, but it fills Base64Data for binary output such as PDF.
        /// </summary>
        private PsrEFoemTransformResponse MakeResBase64(byte[] bytes)
        {
            Loguj("MakeResBase64 - start");

            PsrEFoemTransformResponse result = new PsrEFoemTransformResponse();
            if (bytes != null && bytes.Length > 0)
            {
                result.Base64Data = Convert.ToBase64String(bytes);
            }
            return result;
        }

        /// <summary>
        /// Logs the identifiers, then asks GPsrEFormProvaider.GetFormRow for the row and returns
        /// its Data unchanged, which may be null.
        /// </summary>
        private GWflsfskDto GetFormRowDto(GString pospID, GString pospVersion, GString ixs_fsk)
        {
            Loguj("GetFormRowDto - start");

            if (pospID != null && !pospID.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  pospID " + pospID);
            }
            if (pospVersion != null && !pospVersion.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  PospVersion " + pospVersion);
            }
            if (ixs_fsk != null && !ixs_fsk.IsNullOrEmpty)
            {
                Loguj("GetFormTemplateFromUpvs -  Ixs_fsk " + ixs_fsk);
            }

            GPsrEFormProvaider startProv = new GPsrEFormProvaider();
            var request = new General.ApplicationInterface.GServiceReadRequest<GetFormRowRequestDto>(new GetFormRowRequestDto() { ixs_fsk = ixs_fsk, PospID = pospID, PospVersion = pospVersion, KontrolaZdaJsouStazeneVsechnySoubory = true });
            return startProv.GetFormRow(request).Data;
        }

        /// <summary>
        /// Vytvoření konfigurace pro následné zpracování
        /// </summary>
        /// <param name="eFormRow"></param>
        /// <param name="mtdConf"></param>
        /// <returns></returns>
        private SkEFormMetadaConf CreateConfig(GWflsfskDto eFormRow, SkEFormMetadaConf mtdConf)
        {
            // A passed config is filled in place, while null starts a new one. Without a stored
            // metadata file, the config keeps its constructed defaults.
            Loguj("CreateConfig -  start ");
            if (mtdConf == null)
            {
                mtdConf = new SkEFormMetadaConf();
            }
            GPsrEFormProvaider provider = new GPsrEFormProvaider();
            // máme metadata?
            if (GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_mtd))
            {
                byte[] bytesMta = provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_PopisVstupuVystupu);
                GetMetadataInfo(bytesMta, mtdConf);
            }


            return mtdConf;
        }

        /// <summary>
        /// Přidání skriptu do editovatelného formuláře.
        /// </summary>
        /// <param name="eFormRow"></param>
        /// <param name="bytes"></param>
        /// <param name="mtdConf"></param>
        /// <returns></returns>
        private byte[] AddScriptToEditableEform(GWflsfskDto eFormRow, byte[] bytes, SkEFormMetadaConf mtdConf)
        {
            // Builds one script in a fixed order: button handlers, helper functions, then save and
            // load functions chosen by Mapping. It is wrapped in a script tag and inserted before
            // </head>.
            Loguj("AddScriptToEditableEform -  start ");
            GPsrEFormProvaider provider = new GPsrEFormProvaider();
            JsCodeToFormUtils jsCompiler = new JsCodeToFormUtils();
            string js = "";
                byte[] bytesMTA = null;
                byte[] bytesNatEdoc = null;
            byte[] bytesMap = null;
            string strMapKey = "";
                // přidáme na formulář skriptové funkce ovládající tlačítka
            string buttons = jsCompiler.ButtonsZakladniObsluha();
            js += buttons + "\n";

            // přidáme na formulář pomocné skriptové funkce
            string helperFunctions = jsCompiler.PomocneGinisFunkce();
            js += helperFunctions + "\n";
            // mapuje se přes slovník?
            if (mtdConf.Mapping == SkEFormMetadaConf_Mapping.sc_DictionaryXml)
            {
                // In dictionary mode each file is loaded only when stored; a missing one stays
                // null and is passed on as null.
                if (GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_nat))
                {
                    bytesNatEdoc = provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_AgendovyXml);
                }
                if (GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_edoc))
                {
                    bytesMTA = provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_XmlSablonyEFormD_F);
                }



                // máme také XML slovníček
                if (GPsrEFormProvaider.JeSouborVGinisDB(eFormRow.ixb_xml_dct))
                {
                    bytesMap = provider.GetEformFileFromEle(eFormRow, GEformTemplaFileteUPVSEnum.etfuTyp_XmlDictionaryTemplate);
                    if (bytesMap != null)
                    {
                        // strMapKey stays "" when no dictionary is stored, and the generated
                        // functions then get an empty map.
                        strMapKey = JsCodeToFormUtils.CreateMapStrArray(bytesMap);
                    }
                }
                // přidáme funkci která vytrvoří XML a vrátí nám ho tak jak má udělat native
                string saveXmlMapAsFile = jsCompiler.FunctionSaveXmlAsFile(bytesMTA, strMapKey);
                js += saveXmlMapAsFile + "\n";

                if (bytesNatEdoc != null)
                {
                    // přidáme funkci která nahraje data do formuláře
                    string funloadXmlFromInput = jsCompiler.FunctionLoadXmlFromInput(bytesNatEdoc, strMapKey);
                    js += funloadXmlFromInput + "\n";
                }




                //přidáme funkci která umožnuje nahrát data z XML při "prvotní inicializaci formuláře
                string loadExtDataSourceEPO = jsCompiler.LoadXmlAsReturnNew();
                js += loadExtDataSourceEPO + "\n";

                string saveExtDataSourceEPO = jsCompiler.FunctionSaveXmlAsReturnWithDicitionary(bytesMTA, strMapKey);
                js += saveExtDataSourceEPO + "\n";
            }
            else
            {
                // bez mapovacího slovníku
                // přidáme funkci která vrátí XML formuláře
                string saveXmlAsReturn = jsCompiler.FunctionSaveXmlAsReturn();
                js += saveXmlAsReturn + "\n";

                //přidáme funkci která umožnuje nahrát data z XML při "prvotní inicializaci formuláře
                string loadExtDataSource = jsCompiler.LoadXmlAsReturnNew();
                js += loadExtDataSource + "\n";


            }




            string strToFind = "</head>";
            string html = Encoding.UTF8.GetString(bytes);
            // IndexOf is case-sensitive, so "</HEAD>" is not found. A match at index 0 is also
            // treated as missing.
            int idx = html.IndexOf(strToFind);

            string scriptTag = "<script type=\"text/javascript\">\n\n" + js + "</script>";
            if (idx > 0)
            {
                // The script goes immediately before </head>, so it precedes the body markup.
                html = html.Insert(idx, "\n\n" + scriptTag);
            }
            else
            {
                // This non-fatal exception passes through CreateEForm unwrapped.
                throw new GNonFatalException(31955058, 31954043);
            }

            return Encoding.UTF8.GetBytes(html);
        }

        /// <summary>
        /// Přidání skriptu do non editovatelného formuláře.
        /// </summary>
        /// <param name="eFormRow"></param>
        /// <param name="bytes"></param>
        /// <param name="mtdConf"></param>
        /// <returns></returns>
        private byte[] AddScriptToNonEditableEform(GWflsfskDto eFormRow, byte[] bytes, SkEFormMetadaConf mtdConf)
        {
            // Both mapping branches add the same LoadXmlAsReturnNew output; no button or save
            // functions are added for read-only forms.
            Loguj("AddScriptToEditableEform -  start ");
            GPsrEFormProvaider provider = new GPsrEFormProvaider();
            JsCodeToFormUtils jsCompiler = new JsCodeToFormUtils();
            string js = "";

            if (mtdConf.Mapping == SkEFormMetadaConf_Mapping.sc_DictionaryXml)
            {
                //přidáme funkci která umožnuje nahrát data z XML při "prvotní inicializaci formuláře
                string loadExtDataSourceDocMap = jsCompiler.LoadXmlAsReturnNew();
                js += loadExtDataSourceDocMap + "\n";
            }
            else
            {
                //přidáme funkci která umožnuje nahrát data z XML při "prvotní inicializaci formuláře
                string loadExtDataSourceDoc = jsCompiler.LoadXmlAsReturnNew();
                js += loadExtDataSourceDoc + "\n";
            }

            // The marker is a literal comment with two spaces. The loader is inserted right after
            // it; if the marker is missing or at index 0, the HTML is returned unchanged.
            string strToFind = "/*  */";
            string html = Encoding.UTF8.GetString(bytes);
            int idx = html.IndexOf(strToFind);
            if (idx > 0)
            {
                html = html.Insert(idx + strToFind.Length, "\n\n" + js);
            }
            return Encoding.UTF8.GetBytes(html);
        }



        /// <summary>
        /// Načtení konfigurace metadat z předaných dat.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="config"></param>
        private void GetMetadataInfo(byte[] data, SkEFormMetadaConf config)
        {
            // HasMetadataConf is set even when the file has no Mapping element. Mapping changes
            // only when TranslatorType is non-empty.
            Loguj("GetMetadataInfo -  start ");

            config.HasMetadataConf = true;
            using (TextReader stringReader = new StringReader(Encoding.UTF8.GetString(data)))
            {
                XDocument xDocument = XDocument.Load(stringReader);

                XElement xEl = GPsrEFormXmlUtils.FindNodeInXML(xDocument, "Mapping");
                if (xEl != null)
                {
                    GString type = GPsrEFormXmlUtils.GetAttributeValue(xEl, "TranslatorType");
                    if (!type.IsNullOrEmpty)
                    {
                        // "Dictionary" selects dictionary mapping; any other non-empty value
                        // resets Mapping to sc_Undefined, and an absent attribute leaves it as it
                        // was.
                        if (type == "Dictionary")
                        {
                            config.Mapping = SkEFormMetadaConf_Mapping.sc_DictionaryXml;
                        }
                        else
                        {
                            config.Mapping = SkEFormMetadaConf_Mapping.sc_Undefined;
                        }
                    }

                }
            }

        }

        private void TestTransformace(GString pospID, GString pospVersion, GEformTemplaFileteUPVSEnum typTrans)
        {
            // Asks the eform service to transform related documents for the given form, using the
            // enum member name as the XSLT type. The returned EDoc data is read but not returned.
            GPsrEForm eform = new GPsrEForm();

            // nacteme xml z UPVS
            TransformRelatedDocumentByTypeReq trans = new TransformRelatedDocumentByTypeReq();
            trans.FormTemplate = new FormTemplateID() { Identifier = pospID, Version = GPsrEFormProvaider.FillEformVersion(pospVersion) };
            trans.FOTransform = false;
            trans.RelatedDocumentXMLLanguage = "sk";
            trans.RelatedDocumentXMLType = "CLS_F_XML_NAT";
            trans.RelatedDocumentXSLTLanguage = "sk";
            // ToString("g") yields the member name, for example etfuTyp_XslSablonyEFormHTML, or
            // the number for an undefined value.
            trans.RelatedDocumentXSLTType = typTrans.ToString("g");

            var request = new General.ApplicationInterface.GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>>(new GPsrRequestDto<GPsrEFormCallServiceDto>() { UPsrRequest = new GPsrEFormCallServiceDto { ServiceClass = ServiceClassEnum.TransformRelatedDocumentByType, EFormRequest = trans } });
            var res = eform.CallService(request);
            TransformRelatedDocumentByTypeRes final = ((TransformRelatedDocumentByTypeRes)res.Result.Data.UPsrResponse);



            byte[] data3 = final.EDoc.Data;


        }


        private void TestoveStazeni(GString pospID, GString pospVersion)
        {
            // Downloads the form template, then deletes every file in a fixed temp folder; a
            // missing folder throws DirectoryNotFoundException.
            GPsrEFormProvaider startProv = new GPsrEFormProvaider();
            startProv.GetFormTemplateFromUpvs(pospID, pospVersion);

            DirectoryInfo source = new DirectoryInfo(@"C:\Windows\Temp\TestXML\celyForm\");
            foreach (FileInfo item in source.GetFiles())
            {
                item.Delete();
            }
        }

        public void TestovaKonverzeDoDf()
        {
            // Runs the HTML transform on two fixed files and discards the output; missing files
            // throw.
            byte[] data = File.ReadAllBytes(@"C:\Windows\Temp\TestXML\data.xml");
            byte[] xslt = File.ReadAllBytes(@"C:\Windows\Temp\TestXML\AuthorizationClause.sk.fo.xsl");
            XmlToHtml(xslt, data);
        }
    }

    /// <summary>
    /// An XmlTextWriter that never writes self-closing tags. The stream constructor uses UTF-8 with
    /// its preamble; the TextWriter one uses that writer's encoding.
    /// </summary>
    public class MyXmlTextWriter : XmlTextWriter
    {
        public MyXmlTextWriter(Stream stream) : base(stream, Encoding.UTF8)
        {
        }

        public MyXmlTextWriter(TextWriter stream) : base(stream)
        {
        }

        public override void WriteEndElement()
        {
            // Writes a full end tag even for empty elements, so <td/> becomes <td></td>, and <br>
            // likewise becomes <br></br>.
            base.WriteFullEndElement();
        }
    }
}

/*
 * Builds form JavaScript from scripts embedded in this assembly. LoadJsFileToForm reads a script
 * resource by name suffix, and the Function methods fill its placeholders with a one-line XML
 * template and mapping lines. CreateMapArray reads key/value pairs from a MessageDictionary
 * element in XML bytes, and CreateMapStrArray turns them into mapping assignments, giving a string
 * that can be passed as mapRows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Telvovio.General.ApplicationServer;

namespace Telvovio.Psr.Server
{
    public class JsCodeToFormUtils : GAppLogic
    {
        /// <summary>
        /// Loads FunctionSaveXmlAsReturn.js and decodes templateSkXml as UTF-8, flattening it with
        /// RemoveNewRowChar. It then replaces templateSkXmlToReplace with that XML and the mapping
        /// marker comment with mapRows.
        /// </summary>
        public string FunctionSaveXmlAsReturnBasic(byte[] templateSkXml , string mapRows)
        {
            string result = LoadJsFileToForm("FunctionSaveXmlAsReturn.js");

            if (result != null)
            {
                var sktemplateToJs = Encoding.UTF8.GetString(templateSkXml);
                sktemplateToJs = RemoveNewRowChar(sktemplateToJs);

                // string.Replace changes every occurrence, so a marker appearing twice in the
                // script is filled twice.
                result = result.Replace("templateSkXmlToReplace", sktemplateToJs);
                result = result.Replace("/* mapping řádky*/", mapRows);
            }

            return result;
        }

        /// <summary>
        /// Same steps as FunctionSaveXmlAsReturnBasic, applied to
        /// FunctionSaveXmlAsReturnWithDicitionary.js.
        /// </summary>
        public string FunctionSaveXmlAsReturnWithDicitionary(byte[] templateSkXml, string mapRows)
        {
            string result = LoadJsFileToForm("FunctionSaveXmlAsReturnWithDicitionary.js");

            if (result != null)
            {
                var sktemplateToJs = Encoding.UTF8.GetString(templateSkXml);
                sktemplateToJs = RemoveNewRowChar(sktemplateToJs);

                result = result.Replace("templateSkXmlToReplace", sktemplateToJs);
                result = result.Replace("/* mapping řádky*/", mapRows);
            }

            return result;
        }

        /// <summary>
        /// Returns the script unfilled, so its placeholders stay as written.
        /// </summary>
        public string FunctionSaveXmlAsReturn()
        {
            string result = LoadJsFileToForm("FunctionSaveXmlAsReturn.js");
            return result;
        }
        

        /// <summary>
        /// Uloží formulář ke dní xml. 
        /// </summary>
        public string FunctionSaveXmlAsFile(byte[] templateSkXml, string mapRows)
        {
            string result = LoadJsFileToForm("FunctionSaveXmlAsFile.js");

            if (result != null)
            {
                var sktemplateToJs = Encoding.UTF8.GetString(templateSkXml);
                sktemplateToJs = RemoveNewRowChar(sktemplateToJs);


                result = result.Replace("templateSkXmlToReplace", sktemplateToJs);
                result = result.Replace("/* mapping řádky*/", mapRows);
            }

            return result;
        }

        public string LoadXmlAsReturnNew()
        {
            string result = LoadJsFileToForm("LoadXmlAsReturnNew.js");
            return result;
        }

        /// <summary>
        /// Same fill pattern, but the marker is templateNativeXmlToReplace and the XML comes from
        /// templateNativeXml.
        /// </summary>
        public string FunctionLoadXmlFromInput(byte[] templateNativeXml, string mapRows)
        {
            string result = LoadJsFileToForm("FunctionLoadXmlFromInput.js");

            if (result != null)
            {
                var nativeXmlToJS = Encoding.UTF8.GetString(templateNativeXml);
                nativeXmlToJS = RemoveNewRowChar(nativeXmlToJS);

                result = result.Replace( "templateNativeXmlToReplace", nativeXmlToJS);
                result = result.Replace("/* mapping řádky*/", mapRows);
            }

            return result;
        }


        public string PomocneGinisFunkce()
        {
            string result = LoadJsFileToForm("PomocneGinisFunkce.js");
            return result;
        }

        public string ButtonsZakladniObsluha()
        {
            string result = LoadJsFileToForm("ButtonsZakladniObsluha.js");
            return result;
        }



        /// <summary>
        /// Single throws InvalidOperationException when no resource name ends with name or more
        /// than one does, so a missing script fails here instead of returning null.
        /// </summary>
        public string LoadJsFileToForm(string name)
        {
            var assembly = typeof(JsCodeToFormUtils).Assembly;

            string jsCode;
            // Matching is by suffix: "ButtonsZakladniObsluha.js" matches a resource whose full
            // name ends with it, whatever prefix comes before.
            var resource = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));

            using (Stream stream = assembly.GetManifestResourceStream(resource))
            using (StreamReader reader = new StreamReader(stream))
            {
                jsCode = reader.ReadToEnd();
            }

            return jsCode;
        }

        
        /// <summary>
        /// Parses the bytes as UTF-8 XML, finds MessageDictionary through
        /// GPsrEFormXmlUtils.FindNodeInXML, and maps each child's key attribute to its text. A
        /// missing or childless node gives an empty dictionary, and XDocument.Load throws on
        /// malformed XML.
        /// </summary>
        public static Dictionary<string, string> CreateMapArray(byte[] bytes)
        {
            var priloha = Encoding.UTF8.GetString(bytes);

            Dictionary<string, string> result = new Dictionary<string, string>();

            using (TextReader sr = new StringReader(priloha))
            {
                XDocument doc = XDocument.Load(sr);
                XElement elementRowsNode = GPsrEFormXmlUtils.FindNodeInXML(doc, "MessageDictionary");

                if (elementRowsNode != null && elementRowsNode.HasElements)
                {

                    foreach (XElement row in elementRowsNode.Elements())
                    {
                        string path = GPsrEFormXmlUtils.GetAttributeValue(row, "key");
                        // row.Value joins the text of all descendants of the child, not only its
                        // direct text.
                        string hodnota = row.Value;

                        // Add throws ArgumentException when two children share a key.
                        result.Add(path, hodnota);
                    }
                }
            }

            return result;



        }



        /// <summary>
        /// Turns each pair into one line. For key Osoba/Jmeno with value txtName, the template
        /// becomes mapping['txtName'] = '/Osoba/Jmeno'; so the value goes in the first quotes and
        /// the slash-prefixed key in the second.
        /// </summary>
        public static string CreateMapStrArray(byte[] bytes)
        {
            Dictionary<string, string> mapArray = CreateMapArray(bytes);

            string result = "";
            string stringToReplace = "mapping['value'] = 'key';";
            List<string> mapArrayNext = new List<string>();

            foreach (var pair in mapArray)
            {
                string key = pair.Key;
                string val = pair.Value;

                string newString = string.Copy(stringToReplace);
                // Replace swaps every occurrence of "value", and the template has exactly one,
                // inside the first quotes.
                newString = newString.Replace("value", val);
                // Only the placeholder is replaced, not "key" inside the value filled in before it.
                int keyAt = newString.LastIndexOf("key");
                newString = newString.Remove(keyAt, "key".Length).Insert(keyAt, "/" + key);

                mapArrayNext.Add(newString);
            }


            // Each line ends with "\n", the last one included; an empty dictionary returns an
            // empty string.
            if (mapArrayNext.Count > 0)
            {

                foreach (string item in mapArrayNext)
                {
                    result = result + item + "\n";
                }

            }

            return result;
        }

        //odstraní z xml znak konce řádky
        private static string RemoveNewRowChar(string str)
        {
            using (TextReader sr = new StringReader(str))
            {
                // Reparsing drops whitespace-only text between elements, and DisableFormatting
                // writes no indentation or line breaks, so the XML fits on one script line. The
                // XML declaration is also left out, while line breaks inside text content are
                // kept.
                str = XDocument.Load(sr).ToString(SaveOptions.DisableFormatting);
            }

            return str;
        }
    }
}

/*
 * Prepares configuration for Apache FOP and holds a conversion entry point. PrepareConfig loads
 * the fop.xconf template through JsCodeToFormUtils, replaces its FopReplaceCachePath placeholder
 * with a font-cache URI built by PrepareTempFont, and writes the result into the temp directory.
 * ConvertPDF decodes the bytes as UTF-8, parses them as XML and returns null.
 */
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.General.ApplicationServerRest;
using System;
using System.IO;
using System.Text;
using System.Web;

namespace Telvovio.Psr.Server
{
    public class GPsrApacheFopXslFo : GAppLogic
    {
        public byte[] ConvertPDF(byte[] bytes)
        {
            string targetXML = System.Text.Encoding.UTF8.GetString(bytes);
            System.Web.HttpUtility.HtmlDecode(targetXML);
            GPsrEFormXmlUtils.ProzeneStringXDocumentem(targetXML);

            return null;
        }
        private GString PrepareConfig()
        {
            GString FopTempConfig = @"fop.xconf";
            JsCodeToFormUtils repo = new JsCodeToFormUtils();
            GString configText = repo.LoadJsFileToForm(@"fop.xconf");
            GString tempFont = PrepareTempFont();
            configText = configText.Value.Replace("FopReplaceCachePath", tempFont);
            byte[] arrConfig = Encoding.UTF8.GetBytes(configText);

            GString confFile = GTempFiles.GetTempDirectory() + FopTempConfig;
            System.IO.File.WriteAllBytes(confFile, arrConfig);
            return confFile;
        }
        private GString PrepareTempFont()
        {
            GString FopTemFontCache = "fop-fonts.cache";
            string tmpDir = GTempFiles.GetTempDirectory();
            tmpDir = tmpDir.Replace(@"\", @"/");
            // For a temp directory of C:\Tmp\ this yields file:/C:/Tmp/fop-fonts.cache;
            // backslashes become slashes so the value works as a file URI.
            return "file:/" + tmpDir + FopTemFontCache;
        }
    }
}

using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Telvovio.General;

namespace Telvovio.Psr.Interface
{
    public static class GPsrUtilsStatic
    {
        /// <summary>Drops what comes before the XML's first '&lt;', such as a UTF-8 byte order mark.</summary>
        public static byte[] RemoveFirstBadCharFromBytes(byte[] bytes)
        {
            int start = bytes == null ? -1 : System.Array.IndexOf(bytes, (byte)'<');
            return start <= 0 ? bytes : bytes.Skip(start).ToArray();
        }

        /// <summary>
        /// The signed document of an ASiC container: its entry that is neither the mimetype nor under
        /// META-INF/. Null when there is none; data that is not a zip throws.
        /// </summary>
        public static OriginalSignedData GetFormFromAsic(byte[] bytes)
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.FullName != "mimetype" && !e.FullName.StartsWith("META-INF/") && e.Name.Length > 0);
                if (entry == null)
                    return null;
                using (Stream stream = entry.Open())
                {
                    MemoryStream data = new MemoryStream();
                    stream.CopyTo(data);
                    return new OriginalSignedData { Data = data.ToArray() };
                }
            }
        }

        /// <summary>
        /// The form XML of a signed document: the content of the XMLData element of an XML data
        /// container, else the document itself.
        /// </summary>
        public static byte[] GetDataFromOriginalSignedData(byte[] data)
        {
            try
            {
                XDocument document = XDocument.Parse(Encoding.UTF8.GetString(RemoveFirstBadCharFromBytes(data)));
                XElement form = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "XMLData")?.Elements().FirstOrDefault();
                return form == null ? data : Encoding.UTF8.GetBytes(form.ToString(SaveOptions.DisableFormatting));
            }
            catch (XmlException)
            {
                return data;
            }
        }

        /// <summary>The form's namespace URL, e.g. http://schemas.gov.sk/form/App.GeneralAgenda/1.9.</summary>
        public static GString GetFormUrlFromIDAndVersion(GString id, GString version)
        {
            return "http://schemas.gov.sk/form/" + id + "/" + version;
        }
    }
}

/*
 * Gzip helpers that round-trip strings through UTF-8: Zip compresses and Unzip decompresses. Any
 * failure, such as a null argument or bytes that are not gzip data, is wrapped in a GException
 * with fixed codes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Telvovio.General;

namespace Telvovio.Psr.Server
{
    public static class GPsrZip
    {
        public static byte[] Zip(string str)
        {
            try
            {
                using (var msi = new MemoryStream(Encoding.UTF8.GetBytes(str)))
                using (var mso = new MemoryStream())
                {
                    // The GZipStream is disposed before ToArray so that its final block and footer
                    // reach mso; ToArray still works on the closed MemoryStream.
                    using (var gs = new GZipStream(mso, CompressionMode.Compress))
                    {
                        msi.CopyTo(gs);
                    }

                    return mso.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new GException(31955021, 31954014, ex);
            }
        }

        public static string Unzip(byte[] bytes)
        {
            try
            {
                using (var msi = new MemoryStream(bytes))
                using (var mso = new MemoryStream())
                {
                    using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                    {
                        gs.CopyTo(mso);
                    }

                    // Decoded as UTF-8 to match the encoding used by Zip.
                    return Encoding.UTF8.GetString(mso.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new GException(31955022, 31954015, ex);
            }
        }
    }
}

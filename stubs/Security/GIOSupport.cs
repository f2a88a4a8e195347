// Stand-in for the neighbouring security module (Telvovio.Security.Service): its stream helper.
using System.IO;

namespace Telvovio.Security.Service
{
    public static class GIOSupport
    {
        public static byte[] StreamToBytes(Stream stream)
        {
            MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}

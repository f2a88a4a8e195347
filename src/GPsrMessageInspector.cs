/*
 * Writes each outgoing SOAP request and each incoming reply of a client channel to XML files in
 * the given directory. The files are named from the base name plus Request.xml or Response.xml, so
 * every new call overwrites the previous pair.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.IO;
using System.ServiceModel.Channels;
using Telvovio.General;

namespace Telvovio.Psr.Server
{
    public class GPsrMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Adresar kde budou uloženy logy
        /// </summary>
        private string FilePath { get; set; }
        /// <summary>
        /// Jmeno logu
        /// </summary>
        private string FileName { get; set; }
        public GPsrMessageInspector(string filePath, string filename)
        {
            FilePath = filePath;
            FileName = filename;
        }
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            File.WriteAllText(FilePath + "\\" + FileName + "Response.xml", reply.ToString());
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            File.WriteAllText(FilePath + "\\" + FileName + "Request.xml", request.ToString());
            // No correlation state is needed, because the reply is logged on its own.
            return null;
        }
    }
}

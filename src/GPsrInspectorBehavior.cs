using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Telvovio.Psr.Server
{
    /// <summary>
    /// Trida pro zachytavani WS requestu a navratu
    /// </summary>
    public class GPsrInspectorBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Adresar kde budou uloženy logy
        /// </summary>
        private string FilePath { get; set; }
        /// <summary>
        /// Jmeno logu
        /// </summary>
        private string FileName { get; set; }

        #region [Konstruktor]        
        /// <summary>
        /// Both values are passed unchanged to every inspector this behavior creates; the path
        /// should be a directory without a trailing backslash.
        /// </summary>
        public GPsrInspectorBehavior(string filePath, string filename)
        {
            FilePath = filePath;
            FileName = filename;
        }
        #endregion [Konstruktor]

        #region [IEndpointBehavior Members]
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // No implement requred
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Only the client side gets an inspector, so only outgoing calls made through this
            // endpoint are written to files; the dispatch side is left untouched.
            clientRuntime.MessageInspectors.Add(new GPsrMessageInspector(FilePath, FileName));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // No implement requred
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            // No implement requred
        }
        #endregion[IEndpointBehavior Members]
    }
}

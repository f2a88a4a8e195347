using Telvovio.General.ApplicationServer;

namespace Telvovio.Psr.Server
{
    /// <summary>
    /// Application logic
    /// </summary>
    public class GPsrAppLogic : GAppLogic
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GPsrAppLogic()
        {
        }
    }
}

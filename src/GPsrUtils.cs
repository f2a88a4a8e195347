/*
 * Utility service whose only member, IsSendByEDeskAllowed, returns true on every call without any
 * check.
 */
namespace Telvovio.Psr.Server
{
    using Telvovio.General;
    using Telvovio.General.ApplicationServer;
    using Telvovio.Psr.Interface;

    public class GPsrUtils : GAppLogic, IGPsrUtils
    {
        public bool IsSendByEDeskAllowed() 
        { 
            return true;
        }
    }
}

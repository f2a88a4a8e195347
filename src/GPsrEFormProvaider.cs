/*
 * Writes diagnostic messages to the server log and defines the marker that a form's file column
 * holds when the file could not be found on UPVS. JeSouborVGinisDB treats only a non-null,
 * non-empty value other than that marker as a real stored file.
 */
using System.IO.Compression;
using System.Xml.XPath;

#region Usings
using System.ServiceModel;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Security.Service;
using Telvovio.Ele.Server;
using Telvovio.Adm.Interface;
using Telvovio.Psr.Interface;
using Newtonsoft.Json;
using Telvovio.Psr.Interface.UPVSRefEFormService;
using static Telvovio.Ele.Interface.GELEConst;
using Telvovio.Ele.Interface;
using Telvovio.General.ApplicationInterface;
#endregion

namespace Telvovio.Psr.Server
{
	/// <summary>
	/// Třída obsluhující komunikaci s UPVS elektronickými formuláři.
	/// </summary>
	public partial class GPsrEFormProvaider : GAppLogic, IGPsrEFormProvaider
	{
		protected void Loguj(string msg)
		{
			// Logging is skipped silently when there is no server context or log, so these
			// messages never make a call fail.
			if (this.ServerContext != null && this.ServerContext.Log != null)
			{
				ServerContext.Log.Write("GPsrEFormProvaider", msg);
			}
		}

		/// <summary>
		/// Stored in a file column instead of an ixb, this value stops that file from being looked
		/// for again; every check for a usable file must therefore exclude it as well as empty
		/// values.
		/// </summary>
		public static GString UpvsEmpty = "UPVSEmpty";

		/// <summary>
		/// metoda pro kontrolu zda hodonta EFormSablony, by eform_os, ... je validní
		/// </summary>
		/// <param name="ixb"></param>
		/// <returns></returns>
		public static bool JeSouborVGinisDB(GString ixb)
		{
			bool jeSoubor = false;
			if (ixb != null && !ixb.IsNullOrEmpty && ixb != UpvsEmpty)
			{
				jeSoubor = true;
			}
			return jeSoubor;
		}

		public GPsrEFormProvaider()
		{

		}
	}
}

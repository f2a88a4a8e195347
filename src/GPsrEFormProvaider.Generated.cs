using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.General.GeneratedBy;
using Telvovio.Adm.Interface;
using Telvovio.Ele.Server;

namespace Telvovio.Psr.Server
{
	public partial class GPsrEFormProvaider : GALServerGenerator482
	{
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955020, 31954013, typeof(GException))]
		public GWflsfskDto GetFormRowFromDb(GString pospID, GString pospVersion, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_GetFormRowFromDb(pospID, pospVersion);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new GException(31955020, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955042, 31954013, typeof(GException))]
		public GWflsfskDto GetFormRowFromDb(GString ixs_fsk, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_GetFormRowFromDb(ixs_fsk);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new GException(31955042, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955032, 31954013, typeof(GException))]
		public GString CreateFormRowinDb(GString pospID, GString pospVersion, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				GString _ret = Trans_Commit_CreateFormRowinDb(pospID, pospVersion);
				if (newTransaction)
				{
					Commit();
				}
				return _ret;
			}
			catch (GException)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw;
			}
			catch (System.Exception e)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw new GException(31955032, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955033, 31954013, typeof(GException))]
		public void UpdateDbFromDto(GWflsfskDto form, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				Trans_Commit_UpdateDbFromDto(form);
				if (newTransaction)
				{
					Commit();
				}
				return;
			}
			catch (GException)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw;
			}
			catch (System.Exception e)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw new GException(31955033, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955034, 31954013, typeof(GException))]
		public byte[] DownloadFromEle(GString ixb, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_DownloadFromEle(ixb);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new GException(31955034, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		[GTransactionException(31955035, 31954013, typeof(GException))]
		public GString CallELE(byte[] Data, GString FileName, GString popis, bool bDownloadTest, GString Ix, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				GString _ret = Trans_Commit_CallELE(Data, FileName, popis, bDownloadTest, Ix);
				if (newTransaction)
				{
					Commit();
				}
				return _ret;
			}
			catch (GException)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw;
			}
			catch (System.Exception e)
			{
				if (newTransaction)
				{
					Rollback();
				}
				throw new GException(31955035, 31954013, e);
			}
			finally
			{
				if (newTransaction)
				{
					CondDbDisconnect();
				}
			}
		}

	}
}

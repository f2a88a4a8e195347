using System.Collections.Generic;
using Telvovio.General;
using Telvovio.General.GeneratedBy;
using Telvovio.Psr.Interface;

namespace Telvovio.Psr.Server
{
	public partial class GPsrConfigurationFactory : GALServerGenerator482
	{
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("GALServerGenerator482", "524.20.0.0")]
		GMailboxGinsmbxDto ReadMailboxGinsmbxPodleMailBoxu(bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_ReadMailboxGinsmbxPodleMailBoxu();
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw GetUnexpectedException(e);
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
		GMailboxGinsmbxDto ReadMailboxGinsmbxPodlePodStromu(GString ixs_su, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_ReadMailboxGinsmbxPodlePodStromu(ixs_su);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw GetUnexpectedException(e);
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
		IList<GMailboxGinsmbxDto> ReadMailboxGinsmbxPodleIxsSU(GString ixs_su, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_ReadMailboxGinsmbxPodleIxsSU(ixs_su);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw GetUnexpectedException(e);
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
		GPsrGinspodDto ReadGinspod(GString ixs_su, bool newTransaction = false)
		{
			try
			{
				if (newTransaction)
				{
					ReinitServerContext();
				}
				return Trans_ReadGinspod(ixs_su);
			}
			catch (GException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw GetUnexpectedException(e);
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

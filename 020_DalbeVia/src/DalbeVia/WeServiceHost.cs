/*
 * Hosts BridaRoService in a WCF ServiceHost for the lifetime of a WeServiceHost object:
 * construction opens the host and Destroy closes it. The single endpoint uses
 * IxteTo.LoopbackTcpBinding at IxteTo.WCFConfiguration.ServiceAddress.
 */
using System;
using System.ServiceModel;
using System.Diagnostics;


namespace DalbeVia
{
	public class WeServiceHost
	{
		#region constructor / destructor logic

		public WeServiceHost()
		{
			StartServiceEx();
		}

		public void Destroy()
		{
			StopServiceEx();
		}

		#endregion

		#region Service Host implementation
		
		private Type TypeOfBridaRoService()
		{
			return typeof(BridaRoService);
		}

		private ServiceHost m_host;

		private void StartServiceEx()
		{
			try
			{
				Uri baseAddress = IxteTo.WCFConfiguration.ServiceAddress;
				m_host = new ServiceHost(TypeOfBridaRoService(), baseAddress);
				m_host.AddServiceEndpoint(typeof(IBridaRoService), new IxteTo.LoopbackTcpBinding(), "");
				m_host.Open();
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
				// Rethrows after the assert, so a failed start also fails the constructor.
				throw;
			}
		}

		private void StopServiceEx()
		{
			try
			{
				// Close errors are asserted but not rethrown.
				m_host.Close();
				m_host = null;
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		#endregion
	}
}

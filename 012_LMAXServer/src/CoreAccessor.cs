/*
 * Hands out server objects that share one underlying implementation per login. CoreAccessor caches
 * a Core for each LoginParams hash in a static map shared by every accessor, and each Server call
 * adds a reference that a matching Core.Dispose releases. When Release reports true, the Core
 * drops itself from the map, so the next Server call with that hash builds a new one.
 * DefaultServer instead returns a CoreSingleton, which attaches lazily to the process-wide
 * ServerCoreImplSingleton instance and releases it on Dispose.
 */
using LMAX.Common;
using static LMAX.Common.Utils;
using System;
using System.Collections.Generic;

namespace LMAX.Server
{
	public sealed class CoreAccessor : MarshalByRefObjectInfiniteLifeTime, ILMAXServerAccessor
	{
		private volatile bool disposed = false;
		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
		}
		private static readonly Dictionary<string, Core> s_Cores = new Dictionary<string, Core>();
		public ILMAXServer Server(LoginParams _params)
		{
			Core _core;
			lock (s_Cores)
			{
				if (s_Cores.ContainsKey(_params.Hash))
				{
					_core = s_Cores[_params.Hash];
				}
				else
				{
					_core = new Core(this, _params);
					s_Cores[_params.Hash] = _core;
				}
			}
			// Taken outside the lock; every call, including one that returns a cached Core, adds a
			// reference.
			_core.AddRef();
			return _core;
		}
		public ILMAXServer DefaultServer
		{
			// Each read creates a new CoreSingleton, which takes its own reference on first use.
			get { return new CoreSingleton(); }
		}
		internal void remove(Core core)
		{
			lock (s_Cores)
			{
				s_Cores.Remove(core.Key);
			}
		}
	}

	public sealed class Core : MarshalByRefObjectInfiniteLifeTime, ILMAXServer
	{
		private readonly CoreAccessor m_master;
		private readonly ServerCoreImplSingleton m_impl = new ServerCoreImplSingleton();
		public Core(CoreAccessor accessor, LoginParams _params)
		{
			m_master = accessor;
			m_impl.Params = _params;
		}
		public void AddRef()
		{
			m_impl.AddRef();
		}
		public IConnector Connection
		{ get { return Impl.Connection; } }
		public ITrading Trading
		{ get { return Impl.Trading; } }
		public ITradingData TradingData
		{ get { return Impl.TradingData; } }
		public ISymbology Symbology
		{ get { return Impl.Symbology; } }
		public ISymbolFinder SymbolFinder
		{ get { return Symbology; } }
		private ServerCoreImplSingleton.ServerCoreImpl Impl
		{ get { return m_impl.Impl; } }
		public string Key
		{
			get { return m_impl.Params.Hash; }
		}
		private volatile bool disposed = false;
		public void Dispose()
		{
			if (disposed) return;
			// disposed is set only once Release reports true, so until then each Dispose call
			// releases one more reference.
			if (m_impl.Release())
			{
				disposed = true;
				m_master.remove(this);
			}
		}
	}

	sealed internal class CoreSingleton : MarshalByRefObjectInfiniteLifeTime, ILMAXServer
	{
		private volatile ServerCoreImplSingleton.ServerCoreImpl m_impl;
		private void _delay_init()
		{
			ServerCoreImplSingleton _singleton;
			// The lock lets only one caller take the reference; m_impl is volatile, so later
			// readers see the assignment.
			lock (this)
			{
				if (!object.ReferenceEquals(null, m_impl))
				{
					return;
				}

				_singleton = ServerCoreImplSingleton.Instance; ;
				_singleton.AddRef();
				m_impl = _singleton.Impl;
			}
		}
		public IConnector Connection
		{ get { return Impl.Connection; } }
		public ITrading Trading
		{ get { return Impl.Trading; } }
		public ITradingData TradingData
		{ get { return Impl.TradingData; } }
		public ISymbology Symbology
		{ get { return Impl.Symbology; } }
		public ISymbolFinder SymbolFinder
		{ get { return Symbology; } }
		private ServerCoreImplSingleton.ServerCoreImpl Impl
		{
			get
			{
				_delay_init();
				return m_impl;
			}
		}
		public void Dispose()
		{
			// A CoreSingleton that was never used holds no reference and releases nothing; after
			// Dispose, any property access attaches and adds a reference again.
			if (object.ReferenceEquals(null, m_impl))
			{
				return;
			}
			m_impl = null;
			ServerCoreImplSingleton.Instance.Release();
			GC.SuppressFinalize(this);
		}
	}
}

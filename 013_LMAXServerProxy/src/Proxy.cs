/*
 * Gives clients, including COM clients, access to an ILMAXServer that is obtained from a core
 * accessor shared by the whole process. The Activator keeps a static reference count: going from
 * zero to one creates the core, and dropping back to zero terminates it. Each LMAXServerProxy owns
 * one Activator and fetches its server lazily through a forwarding wrapper that also caches symbol
 * lookups. The proxy can acquire the login while it is being built, and it logs out on dispose
 * only if that acquisition succeeded. LMAXCOMServerProxy exposes login operations over one such
 * proxy that is built without acquiring the login.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using LMAX.Common;

using LoginParams = LMAX.Common.LoginParams;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LMAX.Server.Proxy
{
	[ComVisible (false)]
	public sealed class LMAXServerProxy : IDisposable
	{
		public static void Activate() {}
		
		#region Construction
		/// <summary>
		/// Called for one time in client session
		/// </summary>
		static LMAXServerProxy()
		{
			// On the server side the client activation below is skipped entirely.
			if( ServerSide.Value )
				return;
			BugSlayerClientNET.BSClientNET.Activate();
			// This first triggers Activator's static constructor, which takes the count from 0 to
			// 1 and creates the core. The instance then adds and releases one reference (1→2→1),
			// so the core is built now and stays alive.
			using( Activator.Instance() ) {}
		}

		public LMAXServerProxy() : this( null ) {}
		public LMAXServerProxy( LoginParams _params ) : this( _params, true ) {}
		/// <summary>
		/// When _accure_login is true, the constructor calls AccureLogin on the connection before
		/// returning.
		/// </summary>
		public LMAXServerProxy( LoginParams _params, bool _accure_login )
			: this(
				Activator.Instance( _params )
				, _accure_login
				)
		{
		}
		
		private LMAXServerProxy( IActivator _activator, bool _accure_login )
		{
			Trace.TraceInformation( "instance {0} creating...", this.GetHashCode() );
			m_activator = _activator;
			m_proxy = new LMAXServerProxyImpl( m_activator );
			
			// If AccureLogin throws, m_login_accured stays false, so Dispose skips Logout and only
			// releases the impl and the activator. The exception is then rethrown, so the caller
			// never receives a half-built instance.
			if( _accure_login )
			{
				try
				{
					Service.Connection.AccureLogin();
					m_login_accured = true;
				}
				catch( Exception e )
				{
					Trace.TraceError( e.ToString() );
					Dispose();
					throw;
				}
			}
			
			Trace.TraceInformation( "instance {0} created...", this.GetHashCode() );
		}

	    private sealed class LMAXServerProxyImpl : ILMAXServer, IDisposable
		{
			public LMAXServerProxyImpl( IActivator _activator )
			{
				m_activator = _activator;
			}
			
			/// <summary>
			/// Every access goes through the activator, whose Server property creates the server on
			/// first use under a lock.
			/// </summary>
			private ILMAXServer Impl { get { return m_activator.Server; } }
			private readonly IActivator m_activator;
			
		    private volatile bool	disposed;
		    public void Dispose()
			{
				if( disposed ) return;
				disposed = true;
				
				if( null != m_sym_fndr_cache )
					m_sym_fndr_cache.Dispose();
			}
			
			#region ILMAXServer
			public IConnector	Connection	{ get { return Impl.Connection; } }
			public ITrading Trading		{ get { return Impl.Trading; } }
			public ITradingData TradingData	{ get { return Impl.TradingData; } }
			public ISymbology	Symbology	{ get { return Impl.Symbology; } }
		
			/// <summary>
			/// The cache is created on first access and reused until Dispose, which unsubscribes it
			/// from connection events.
			/// </summary>
			public ISymbolFinder SymbolFinder
			{
				get
				{
					return ( null == m_sym_fndr_cache )
						? ( m_sym_fndr_cache = new SymbolFinderCache( Impl ) )
						: m_sym_fndr_cache
						;
				}
			}
			private SymbolFinderCache m_sym_fndr_cache;
			#endregion
			
			/// <summary>
			/// Maps instrument names to Instrument values loaded from Symbology. A Disconnected
			/// state clears the map, so the next lookup after a reconnect reloads it.
			/// </summary>
			sealed class SymbolFinderCache : Utils.MarshalByRefObjectInfiniteLifeTime, ISymbolFinder, IDisposable
			{
				public SymbolFinderCache( ILMAXServer impl )
				{
					m_impl = impl;
					m_impl.Connection.ConnectionStateChanged += Connection_ConnectionStateChanged;
				}

				public void Connection_ConnectionStateChanged( ConnectionState _old_state, ConnectionState _new_state )
				{
					switch( _new_state )
					{
						case ConnectionState.Disconnected:
							lock( this )
								if( null != m_cache )
									m_cache.Clear();
							break;
					}
				}

				public Instrument GetByName( string _name )
				{
					if( disposed )
						throw new ObjectDisposedException( "SymbolFinderCache" );
					
					lock( this )
					{
						// The map is rebuilt whenever it is absent or empty. An empty Symbology
						// therefore reloads on every call, and duplicate names make ToDictionary
						// throw.
						if( null == m_cache || 0 == m_cache.Count )
							m_cache = m_impl.Symbology.Items.ToDictionary( _1 => _1.Name );
						Instrument symbol;
						// An unknown name yields Instrument.Empty rather than null.
						return m_cache.TryGetValue( _name, out symbol ) ? symbol : Instrument.Empty;
					}
				}

				private readonly ILMAXServer m_impl;
				private Dictionary<string, Instrument> m_cache;
				
				private volatile bool disposed;
				public void Dispose()
				{
					if( disposed )
						return;
					disposed = true;
					// Unsubscribing stops the connection from calling back into a disposed cache.
					m_impl.Connection.ConnectionStateChanged -= Connection_ConnectionStateChanged;
				}
			}
		}
		#endregion
		
		#region Methods
		public ILMAXServer	Service		{ get { return m_proxy; } }
		#endregion

		#region IDisposable
		/// <summary>
		/// Steps run in order: log out if the login was acquired, dispose the impl and its symbol
		/// cache, then dispose the activator. Disposing the activator disposes its server and
		/// releases one count. Repeated calls return early.
		/// </summary>
		public void Dispose()
		{
			if( disposed )
				return;
			disposed = true;
			
			Trace.TraceInformation( "instance {0} disposed.", GetHashCode() );
			if( !object.ReferenceEquals( null, m_proxy ) )
			{
				if( m_login_accured )
					m_proxy.Connection.Logout();
				
				m_proxy.Dispose();
			}
			m_proxy = null;
			
			if( !object.ReferenceEquals( null, m_activator ) )
				m_activator.Dispose();
			GC.SuppressFinalize( this );
		}
		#endregion

		#region Members
		private readonly IActivator m_activator;
		private LMAXServerProxyImpl m_proxy;
		private readonly bool m_login_accured;
		private volatile bool disposed;
		#endregion
	}

	interface IActivator : IDisposable
	{
		ILMAXServer	Server		{ get; }
	}
	
	internal partial class Activator : IActivator
	{
		private Activator( LoginParams _params )
		{
			m_params = _params;
			// Every Activator instance holds one count until it is disposed.
			AddRef();
		}
		
		#region IDisposable
		/// <summary>
		/// Disposes this instance's server, if one was ever fetched, and then gives back the count
		/// taken in the constructor.
		/// </summary>
		public void Dispose()
		{
			if( disposed )
				return;
			disposed = true;
			
			if( !object.ReferenceEquals( null, m_server ) )
				((IDisposable)m_server).Dispose();
			m_server = null;
			
			Release();
		}
		#endregion

		#region Methods
		public static Activator Instance()
		{
			return Instance( null );
		}
		/// <summary>
		/// Each call builds a new Activator with its own count; null params select the accessor's
		/// default server.
		/// </summary>
		public static Activator Instance( LoginParams _params )
		{
			return new Activator( _params );
		}
		#endregion
	}
	internal partial class Activator
		// Internal parts
	{
		/// <summary>
		/// The type itself holds one extra count. It is released on process exit or domain unload,
		/// and Trace.Assert expects that release to be the last one, which runs Terminate.
		/// </summary>
		static Activator()
		{
			// The trailing slash lets RootDir be joined directly with the core DLL file name in
			// CreateServer.
			s_root_dir = new FileInfo( Assembly.GetExecutingAssembly().Location ).DirectoryName + '/';
			AppDomain.CurrentDomain.ProcessExit += ( _1, _2 ) => { System.Diagnostics.Trace.Assert( Release() ); };
			
			AppDomain.CurrentDomain.DomainUnload += ( _1, _2 ) => { System.Diagnostics.Trace.Assert( Release() ); };
			
			AddRef();
		}
		private static object s_com_server;
	    private static string RootDir { get { return s_root_dir; } }
		private static readonly string s_root_dir;
		
		/// <summary>
		/// Reads the port name from the COM host and formats the resource template with two fresh
		/// GUIDs and that port. It writes the result to a client config file and applies it; if
		/// that fails, it deletes the file and rethrows.
		/// </summary>
		private static void configure_net_remoting()
		{
			var port = ((ILMAXServerHost)s_com_server).PortName;
			var server_config_file = Utils.CreateClientCfgFile(
				string.Format( Resource.LMAXServerProxy_dll, Guid.NewGuid(), Guid.NewGuid(), port ) );
			
			try
			{
				System.Runtime.Remoting.RemotingConfiguration.Configure( server_config_file.FullName, false );
			}
			catch( Exception e )
			{
				System.Diagnostics.Trace.Fail( e.ToString() );
				try { server_config_file.Delete(); } catch {}
				throw;
			}
		}
		
		[SuppressMessage( "Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_server" ),
		 SuppressMessage( "Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_accessor" )]
		private static void CreateServer()
		{
			Trace.TraceInformation( "Start creating server" );
			if( PlatformID.Win32NT == Environment.OSVersion.Platform ) // no COM host off Windows: the core runs in-process
			{
				s_com_server = System.Activator.CreateInstance( Type.GetTypeFromCLSID( new Guid( "fadc04c1-2644-4965-986c-743d6f127960" ) ) );
				configure_net_remoting();
			}
			// The core accessor is loaded from the DLL next to this assembly on every platform,
			// after the COM and remoting setup on Windows.
			m_accessor = (ILMAXServerAccessor)System.Activator.CreateInstanceFrom( RootDir + "LMAXServer.dll", "LMAX.Server.CoreAccessor" ).Unwrap();
			Trace.TraceInformation( "Finish creating server" );
		}
		
		/// <summary>
		/// Exceptions are only traced as warnings, so shutdown continues and both statics end up
		/// null.
		/// </summary>
		private static void Terminate()
		{
			Trace.TraceInformation( "Start terminating server" );
			
			try
			{
				if( !object.ReferenceEquals( null, m_accessor ) )
					((IDisposable)m_accessor).Dispose();
				m_accessor = null;
				if( !object.ReferenceEquals( null, s_com_server ) && Marshal.IsComObject( s_com_server ) )
					Marshal.ReleaseComObject( s_com_server );
				s_com_server = null;
			}
			catch( Exception e )
			{
				Trace.TraceWarning( e.Message );
			}
			Trace.TraceInformation( "Finish terminating server" );
		}

	    private static void AddRef()
		{
	        lock (typeof(Activator))
	        {
	            // The post-increment means only the 0→1 transition creates the server.
	            if (s_cnt++ == 0)
	                CreateServer();
	        }
		}

		/// <summary>
		/// Returns true only when this call took the count to zero and ran Terminate.
		/// </summary>
		static bool Release()
		{
			bool res;
			lock (typeof(Activator))
				if( 0 == --s_cnt )
				{
					Terminate();
					res = true;
				}
				else
					res = false;
			return res;
		}
		
		
		private ILMAXServer m_server;
		// it is internal server holding login state and connections
		// it is created on demand -> it is thread safe by activator
		public ILMAXServer Server	{ get { lock( this ) return null == m_server ? ( m_server = (null == m_params) ? m_accessor.DefaultServer : m_accessor.Server( m_params ) ) : m_server; } }
		private readonly LoginParams m_params;
		private static int s_cnt;

		// Internal accessor to Core dll
		private static ILMAXServerAccessor m_accessor;
		
		private volatile bool disposed;
	}
	
	
	/// <summary>
	/// This is the COM host's interface, read only for PortName when configuring remoting.
	/// </summary>
	[ComImport]
	[Guid( "1554656c-edae-4e03-9d79-146dd6cb11b1" )]
	interface ILMAXServerHost
	{
		[DispId( 1 )]
		string PortName		{ [MethodImpl( MethodImplOptions.InternalCall )] [return: MarshalAs( UnmanagedType.BStr )] get; }
	}

	/// <summary>
	/// These are the dispatch ids under which COM callers reach the login operations.
	/// </summary>
	[Guid( "1514BEE8-E1A7-4CFB-AECC-36DB01446DD6" )]
	interface ILMAXServerProxy
	{
		[DispId( 1 )]
		void Login( string _url, string _user_name, string _password, int _product_type );
		[DispId( 3 )]
		bool IsLoggedIn		{ get; }
		[DispId( 2 )]
		void Logout();
		[DispId( 4 )]
		void Destroy();
		[DispId( 5 )]
		void AccureLogin(); // accures login information like actual session ID
		[DispId( 6 )]
		string LoggedInUserName		{ get; }
	}

	/// <summary>
	/// See LMAXServerProxy( LMAX.Common.LoginParam, bool )
	/// </summary>
	// NOTE: creation guid by "Create GUID -> Registry Format"
	[Guid( "4783945E-F82E-429A-BBAC-B4949BF89E92" ),
	 ClassInterface( ClassInterfaceType.AutoDual ),
	 ProgId( "LMAX.ServerProxy.1" )]
	public sealed class LMAXCOMServerProxy : ILMAXServerProxy
	{
		public void Login( string _url, string _user_name, string _password, int _product_type )
		{ SProxy.Service.Connection.Login( new LMAX.Common.LoginParams( _url, _user_name, _password, (Com.Lmax.Api.ProductType)_product_type ) ); }
		
		public bool IsLoggedIn		{ get { return SProxy.Service.Connection.IsLoggedIn; } }
		public void Logout()
		{
			if( null != m_proxy )
				m_proxy.Service.Connection.Logout();
		}
		
		/// <summary>
		/// The proxy is built with null params, meaning the default server, and without acquiring
		/// the login, so callers must log in explicitly.
		/// </summary>
		private readonly LMAXServerProxy m_proxy = new LMAXServerProxy( null, false );
		
		private volatile bool disposed;
		public void Dispose()
		{
			if( disposed )
				return;
			disposed = true;
			if( null != m_proxy )
				m_proxy.Dispose();
		}

		/// <summary>
		/// Destroy is how COM callers reach Dispose, since the class does not declare IDisposable.
		/// </summary>
		public void Destroy()
		{
			Dispose();
		}

		public void AccureLogin()
		{
			SProxy.Service.Connection.AccureLogin();
		}

		public string LoggedInUserName
		{
			get { return SProxy.Service.Connection.LoggedInUserName; }
		}
		
		private LMAXServerProxy SProxy	{ get { return m_proxy; } }
	}
} // namespace LMAX.Server.Proxy

/*
 * Keeps the account balance collection in step with the session. Once connected, it subscribes to
 * account state updates and polls for them on a timer. Each update goes into the base collection
 * together with the account's currency. On disconnect it stops the timer, unsubscribes and clears
 * the items; Dispose stops and unsubscribes too. Polling replies arrive through the
 * AccountStateUpdated event, not through the request callbacks.
 */
using System;
using System.Diagnostics;

using Com.Lmax.Api;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Reject;

using LMAX.Common;
using static LMAX.Common.Utils;

using CollectionItems = LMAX.Common.BaseCollectionItems<LMAX.Common.AccountBalance>;

namespace LMAX.Server
{
	sealed internal class AccountBalances : CollectionItems, LMAX.Common.IAccountBalance
	{
		private readonly ICore m_ctx;
		public AccountBalances(ICore _ctx)
			: base(_ctx, true)
		{
			m_ctx = _ctx;
			m_ctx.ConnectionStateChanged += new TConnectionStateChanged(_ConnectionStateChanged);
		}
		void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
		{
			switch (_new_state)
			{
			case ConnectionState.Connected:
				_on_connect();
				break;
			case ConnectionState.Disconnected:
				_on_disconnect();
				break;
			default:
				break;
			}
		}
		void _on_disconnect()
		{
			_stop_req_timer();
			// Removing with a freshly built delegate works because delegates compare equal when
			// they target the same method on the same instance.
			m_ctx.Session.AccountStateUpdated -= new OnAccountStateEvent(_AccountStateUpdated);
			_removed_all();
		}
		System.Threading.Timer m_updater;
		void _stop_req_timer()
		{
			if (!object.ReferenceEquals(null, m_updater))
			{
				m_updater.Dispose(5000);
				m_updater = null;
			}
		}

		void _on_connect()
		{
			m_ctx.Session.AccountStateUpdated += new OnAccountStateEvent(_AccountStateUpdated);
			_start_req_timer();
		}
		void _start_req_timer()
		{
			// The first request fires after 10 seconds and then every 10 seconds on a thread-pool
			// thread, so exceptions are caught and traced instead of escaping the callback.
			m_updater = new System.Threading.Timer(_state =>
				{
					try
					{
						ISession _session = m_ctx.Session;
						if (!object.ReferenceEquals(null, _session))
						{
							_session.RequestAccountState(new AccountStateRequest(), delegate() { }, delegate(FailureResponse f) { });
						}
					}
					catch (Exception _e)
					{
						Trace.TraceError(_e.ToString());
					}
				}
				, null, 10000, 10000);
		}
		void _AccountStateUpdated(AccountStateEvent accountState)
		{
			// The currency comes from the account entry in TradingData.Accounts, so GetByID must
			// find this account id there.
			_added(new AccountBalance[] { new AccountBalance(accountState, m_ctx.TradingData.Accounts.GetByID(accountState.AccountId.ToString()).Currency) });
		}
		public override void Dispose()
		{
			if (disposed) return;
			disposed = true;
			m_ctx.ConnectionStateChanged -= new TConnectionStateChanged(_ConnectionStateChanged);
			_stop_req_timer();
			ISession _session = m_ctx.Session;
			if (!object.ReferenceEquals(null, _session))
			{
				_session.AccountStateUpdated -= new OnAccountStateEvent(_AccountStateUpdated);
			}
			base.Dispose();
		}
	}
}

/*
 * Holds the account of the current session. On Connected it adds one Account built from the
 * session's account details, and on Disconnected it clears the collection. Dispose only detaches
 * from the connection event.
 */
using Com.Lmax.Api;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Reject;

using LMAX.Common;
using static LMAX.Common.Utils;
using CollectionItems = LMAX.Common.BaseCollectionItems<LMAX.Common.Account>;

namespace LMAX.Server
{
	sealed internal class Accounts : CollectionItems, LMAX.Common.IAccounts
	{
		private readonly ICore m_ctx;
		public Accounts(ICore _ctx) : base(_ctx, true)
		{
			m_ctx = _ctx;
			m_ctx.ConnectionStateChanged += new TConnectionStateChanged(_ConnectionStateChanged);
		}
		void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
		{
			switch (_new_state)
			{
			case ConnectionState.Connected:
				// AccountBalances reads each account's currency from this collection.
				_added(new Account[]{ new Account(m_ctx.Session.AccountDetails)});
				break;
			case ConnectionState.Disconnected:
				_removed_all();
				break;
			default:
				break;
			}
		}
		public override void Dispose()
		{
			if (disposed) return;
			disposed = true;
			m_ctx.ConnectionStateChanged -= new TConnectionStateChanged(_ConnectionStateChanged);
			base.Dispose();
		}
	}
}

/*
 * Immutable snapshots of a broker account and of its balance, built either from explicit values or
 * from the LMAX API's account details and account-state event. Both types are equal only when
 * every field matches, while CompareTo and ID use the account id alone. So two snapshots of one
 * account sort together, yet they stop being equal as soon as any figure changes. Each type has a
 * typed Clone and an explicit ICloneable.Clone that forwards to it, and == and != go through
 * object.Equals so nulls are handled.
 */
using System;

namespace LMAX.Common
{
    [Serializable]
    public sealed class Account : IEntity<Account>
    {
        private readonly long m_accountId;
        private readonly string m_username;
        private readonly string m_currency;

        public Account(long m_accountId, string m_username, string m_currency)
        {
            this.m_accountId = m_accountId;
            this.m_username = m_username;
            this.m_currency = m_currency;
        }

        /// <summary>
        /// Leaves the id at 0 and the username and currency null.
        /// </summary>
        public Account()
        {}

        /// <summary>
        /// Copies only the id, username and currency from the API details.
        /// </summary>
        public Account(Com.Lmax.Api.Account.AccountDetails accountDetails )
            :this(accountDetails.AccountId, accountDetails.Username, accountDetails.Currency)
        {}

        public string Currency
        {
            get { return m_currency; }
        }

        public string Username
        {
            get { return m_username; }
        }

        /// <summary>
        /// MyID and ID carry the same number, and ID is its decimal text; for example, 12345 gives
        /// "12345".
        /// </summary>
        public long MyID
        {
            get { return m_accountId; }
        }

        /// <summary>
        /// Orders by id only and reads other.MyID, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(Account other)
        {
            return this.MyID.CompareTo(other.MyID);
        }

        public string ID
        {
            get { return MyID.ToString(); }
        }

        public bool Equals(Account obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // object.Equals on the strings treats two nulls as equal.
            return obj.m_accountId == this.m_accountId && Equals(obj.m_currency, this.m_currency) && Equals(obj.m_username, this.m_username);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(Account)) return false;
            return Equals((Account)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields that Equals uses, so equal accounts hash alike;
                // null strings add 0.
                int result = m_accountId.GetHashCode();
                result = (result * 397) ^ (m_currency != null ? m_currency.GetHashCode() : 0);
                result = (result * 397) ^ (m_username != null ? m_username.GetHashCode() : 0);
                return result;
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static bool operator ==(Account left, Account right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Account left, Account right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Builds a new instance holding the same id, username and currency.
        /// </summary>
        public Account Clone()
        {
            return new Account(m_accountId, m_username, m_currency);
        }

        public override string ToString()
        {
            return string.Format("AccountId: {0}, Username: {1}, Currency: {2}", m_accountId, m_username, m_currency);
        }
    }

    [Serializable]
    public sealed class AccountBalance : IEntity<AccountBalance>
    {
        private readonly long m_accountId;
        private readonly decimal m_balance;
        private readonly decimal m_availableFunds;
        private readonly decimal m_availableToWithdraw;
        private readonly decimal m_unrealisedProfitAndLoss;
        private readonly decimal m_margin;
        private readonly string m_currency;

        public string Currency
        {
            get
            {
                return m_currency;
            }
        }

        public AccountBalance(long m_accountId, decimal m_balance, decimal m_availableFunds, decimal m_availableToWithdraw, decimal m_unrealisedProfitAndLoss, decimal m_margin, string m_currency)
        {
            this.m_accountId = m_accountId;
            this.m_balance = m_balance;
            this.m_availableFunds = m_availableFunds;
            this.m_availableToWithdraw = m_availableToWithdraw;
            this.m_unrealisedProfitAndLoss = m_unrealisedProfitAndLoss;
            this.m_margin = m_margin;
            this.m_currency = m_currency;
        }

        public AccountBalance()
        {}

        /// <summary>
        /// The currency is not read from the event; the caller passes it in separately.
        /// </summary>
        public AccountBalance(Com.Lmax.Api.Account.AccountStateEvent accountState, string _currency)
        {
            this.m_accountId = accountState.AccountId;
            this.m_balance = accountState.Balance;
            this.m_availableFunds = accountState.AvailableFunds;
            this.m_availableToWithdraw = accountState.AvailableToWithdraw;
            this.m_unrealisedProfitAndLoss = accountState.UnrealisedProfitAndLoss;
            this.m_margin = accountState.Margin;
            this.m_currency = _currency;
        }

        public decimal Margin
        {
            get { return m_margin; }
        }

        /// <summary>
        /// Equity over margin as a percentage, giving 0 when the margin is 0 so that no
        /// DivideByZeroException occurs. For example, balance 1000, unrealised -200 and margin 400
        /// give 800 / 400 * 100 = 200.
        /// </summary>
        public decimal MarginPrcnt
        {
            get
            {
                return 0 == Margin ? 0 : (this.Balance + UnrealisedProfitAndLoss) / Margin * 100m;
            }
        }

        public decimal UnrealisedProfitAndLoss
        {
            get { return m_unrealisedProfitAndLoss; }
        }

        public decimal AvailableToWithdraw
        {
            get { return m_availableToWithdraw; }
        }

        /// <summary>
        /// Exposes the available-funds figure under another name.
        /// </summary>
        public decimal Available2Trade
        {
            get { return m_availableFunds; }
        }

        public decimal Balance
        {
            get { return m_balance; }
        }

        public long AccountId
        {
            get { return m_accountId; }
        }

        /// <summary>
        /// Orders by account id only, so CompareTo returns 0 for two balances of one account even
        /// when Equals is false.
        /// </summary>
        public int CompareTo(AccountBalance other)
        {
            return AccountId.CompareTo(other.AccountId);
        }

        public string ID
        {
            get { return AccountId.ToString(); }
        }

        public bool Equals(AccountBalance obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Decimal == compares numeric value, so 1.0 and 1.00 match; the currency compares by
            // string value.
            return obj.m_accountId == m_accountId && obj.m_availableFunds == m_availableFunds && obj.m_availableToWithdraw == m_availableToWithdraw && obj.m_balance == m_balance && obj.m_margin == m_margin && obj.m_unrealisedProfitAndLoss == m_unrealisedProfitAndLoss && obj.m_currency == m_currency;
        }

        public AccountBalance Clone()
        {
            return new AccountBalance(m_accountId, m_balance, m_availableFunds, m_availableToWithdraw, m_unrealisedProfitAndLoss, m_margin, m_currency);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(AccountBalance)) return false;
            return Equals((AccountBalance)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same seven fields as Equals with the 397 multiplier; unchecked lets
                // the value wrap.
                int result = m_accountId.GetHashCode();
                result = (result * 397) ^ m_availableFunds.GetHashCode();
                result = (result * 397) ^ m_availableToWithdraw.GetHashCode();
                result = (result * 397) ^ m_balance.GetHashCode();
                result = (result * 397) ^ m_margin.GetHashCode();
                result = (result * 397) ^ m_unrealisedProfitAndLoss.GetHashCode();
                result = (result * 397) ^ (m_currency != null ? m_currency.GetHashCode() : 0);
                return result;
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static bool operator ==(AccountBalance left, AccountBalance right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AccountBalance left, AccountBalance right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Lists the six numeric fields and leaves out the currency.
        /// </summary>
        public override string ToString()
        {
            return string.Format("M_accountId: {0}, M_balance: {1}, M_availableFunds: {2}, M_availableToWithdraw: {3}, M_unrealisedProfitAndLoss: {4}, M_margin: {5}", new object[6]{ m_accountId, m_balance, m_availableFunds, m_availableToWithdraw, m_unrealisedProfitAndLoss, m_margin });
        }
    }
}

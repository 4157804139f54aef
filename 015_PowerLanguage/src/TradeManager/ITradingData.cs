/*
 * Groups the accounts, positions, orders and logs collections.
 */
namespace PowerLanguage.TradeManager
{
    public interface  ITradingData
    {
        // Objects
        IAccounts Accounts { get; }
        IPositions Positions { get; }
        IOrders Orders { get; }
        ILogs Logs { get;}
    }
}

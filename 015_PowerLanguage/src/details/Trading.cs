/*
 * Wraps registered orders in objects that send them to a host. Each order object registers its
 * Order with the IOrderControl host when constructed and keeps the returned ID. Every Send builds
 * an SOrder from that ID, the prices, the contract size and a name, then passes it to
 * GenerateOrder. Market orders send no price, priced orders send one, and stop-limit orders send
 * two.
 */
namespace PowerLanguage.details
{
    public struct SOrder
    {
        /// <summary>
        /// Every shorter constructor chains to this one. Missing prices become 0.0, a single price
        /// is repeated, a missing contract size becomes Contracts.Default, and a missing name
        /// becomes an empty string.
        /// </summary>
        public SOrder(int orderId, double price1, double price2, Contracts lots, string name) : this()
        {
            OrderID = orderId;
            Price1 = price1;
            Price2 = price2;
            Contract = lots;
            Name = name;
        }

        public SOrder(int orderId, double price1, double price2)
            : this(orderId, price1, price2, Contracts.Default, string.Empty)
        { }

        /// <summary>
        /// A single price fills both slots; for example, price 100.5 gives Price1 = Price2 = 100.5.
        /// </summary>
        public SOrder(int orderId, double price1, Contracts lots, string newName)
            : this(orderId, price1, price1, lots, newName)
        { }

        public SOrder(int orderId, Contracts lots, string newName)
            : this(orderId, 0.0,0.0, lots, newName)
        { }

        public SOrder(int orderId, double price1)
            : this(orderId, price1, Contracts.Default, string.Empty)
        { }

        public SOrder(int orderId)
            : this(orderId, 0.0)
        { }

        public int OrderID { get; private set; }

        public double Price1 { get; private set; }

        public double Price2 { get; private set; }

        public Contracts Contract { get; private set; }

        public string Name { get; private set; }

    }

    public class CBaseOrderObject : IOrderObject
    {
        protected CBaseOrderObject(Order info, IOrderControl host)
        {
            Host = host;
            Info = info;
            // Registration happens in the constructor, so ID is set before any Send can run.
            // Subclasses may still change ID.
            ID = Host.RegisterOrder(Info);
        }

        protected IOrderControl Host {get; private set;}

        public Order Info { get; private set;}

        public int ID { get; protected set; }
    }

    public sealed class COrderMarket : CBaseOrderObject, IOrderMarket
    {
        public COrderMarket(Order info, IOrderControl host)
            : base(info, host)
        { }

        public void Send()
        {
            Send(string.Empty); 
        }

        public void Send(int numLots)
        {
            Send(string.Empty, numLots);
        }


        public void Send(string new_name)
        {
            // Without a lot count the order's own Info.Contracts is used. The overloads that take
            // numLots replace it with Contracts.CreateUserSpecified.
            Host.GenerateOrder(new SOrder(ID, Info.Contracts, new_name));
        }

        public void Send(string new_name, int numLots)
        {
            Host.GenerateOrder(new SOrder(ID, Contracts.CreateUserSpecified(numLots), new_name));
        }
    }

    public sealed class COrderPriced : CBaseOrderObject, IOrderPriced
    {
        public COrderPriced(Order info, IOrderControl host)
            : base(info, host)
        { }

        public void Send(double price)
        {
            Send(string.Empty, price); 
        }

        public void Send(double price, int numLots)
        {
            Send(string.Empty, price, numLots);
        }

        public void Send(string new_name, double price)
        {
            // The price is stored in both Price1 and Price2 through the single-price SOrder
            // constructor.
            Host.GenerateOrder(new SOrder(ID, price, Info.Contracts, new_name));
        }

        public void Send(string new_name, double price, int numLots)
        {
            Host.GenerateOrder(new SOrder(ID, price, Contracts.CreateUserSpecified(numLots), new_name));
        }
    }

    public sealed class COrderStopLimit : CBaseOrderObject, IOrderStopLimit
    {
        public COrderStopLimit(Order info, IOrderControl host)
            : base(info, host)
        { }

        public void Send(double stopPrice, double limitPrice)
        {
            Send(string.Empty, stopPrice, limitPrice); 
        }

        public void Send(double stopPrice, double limitPrice, int numLots)
        {
            Send(string.Empty, stopPrice, limitPrice, numLots);
        }

        public void Send(string new_name, double stopPrice, double limitPrice)
        {
            // The stop price goes to Price1 and the limit price goes to Price2.
            Host.GenerateOrder(new SOrder(ID, stopPrice, limitPrice, Info.Contracts, new_name));
        }

        public void Send(string new_name, double stopPrice, double limitPrice, int numLots)
        {
            Host.GenerateOrder(new SOrder(ID, stopPrice, limitPrice, Contracts.CreateUserSpecified(numLots), new_name)); 
        }
    }
}

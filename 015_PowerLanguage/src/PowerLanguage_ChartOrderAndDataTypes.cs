/*
 * The library's chart point and text object, function base, order exit and parameters and data requests, with the
 * members the library, its example and its users call.
 */
using System;
using System.Drawing;

namespace PowerLanguage
{
    /// <summary>A point of a chart drawing: the time (bar) and the price.</summary>
    public struct ChartPoint
    {
        public ChartPoint(DateTime time, double price) : this()
        {
            Time = time;
            Price = price;
        }

        public DateTime Time { get; set; }
        public double Price { get; set; }

        public override string ToString()
        {
            return String.Format("{0} {1}", Time, Price);
        }
    }

    public interface ITextObject : IDrawObject, IEquatable<IDrawObject>, IEquatable<ITextObject>
    {
        Color Color { get; set; }
        Color BGColor { get; set; }
        ChartPoint Location { get; set; }
        ETextStyleH HStyle { get; set; }
        ETextStyleV VStyle { get; set; }
        bool Border { get; set; }
        int Size { get; set; }
        bool HaveFont(FontStyle style);
        void SetFont(FontStyle style, bool val);
        string FontName { get; set; }
        string Text { get; set; }
    }

    /// <summary>A function object that a study registers through IStudyControl.AddFunction.</summary>
    public interface IFunctionAbstract
    {
    }

    /// <summary>Which entries an exit order closes: all of them, or the one entry given.</summary>
    public sealed class OrderExit
    {
        private OrderExit(IOrderObject entry)
        {
            Entry = entry;
        }

        public static readonly OrderExit FromAll = new OrderExit(null);

        public static OrderExit FromEntry(IOrderObject entry)
        {
            return new OrderExit(entry);
        }

        public IOrderObject Entry { get; private set; }
    }

    /// <summary>What IOrderCreator builds an order from.</summary>
    public struct SOrderParameters
    {
        public SOrderParameters(Contracts lots, string name, EOrderAction action, OrderExit exitInfo = null) : this()
        {
            Lots = lots;
            Name = name;
            Action = action;
            ExitTypeInfo = exitInfo;
        }

        public SOrderParameters(string name, EOrderAction action) : this(Contracts.Default, name, action) { }

        public string Name { get; private set; }
        public EOrderAction Action { get; private set; }
        public Contracts Lots { get; private set; }
        public OrderExit ExitTypeInfo { get; private set; }
    }

    /// <summary>The range of a data request: from/to, days back or bars back from To.</summary>
    public struct DataRequest
    {
        public DataRequestType RequestType { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public int Count { get; set; }
    }

    /// <summary>A request of an instrument's data.</summary>
    public struct InstrumentDataRequest
    {
        public string Symbol { get; set; }
        public string DataFeed { get; set; }
        public Resolution Resolution { get; set; }
        public DataRequest Range { get; set; }
    }
}

namespace PowerLanguage.Function
{
}

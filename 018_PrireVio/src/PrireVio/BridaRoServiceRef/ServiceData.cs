// The client copies of the data contracts of 020's service (020 ServiceData.cs): the same wire names and members.
using System;
using System.Runtime.Serialization;

namespace PrireVio.BridaRoServiceRef
{
    [DataContract(Name = "Order", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class Order
    {
        [DataMember] public bool IsBuy;
        [DataMember] public int Quantity;
        [DataMember] public double PriceLimit;
        [DataMember] public double PriceStop;
    }

    [DataContract(Name = "ConnectionParams", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class ConnectionParams
    {
        [DataMember] public string IP;
        [DataMember] public ushort Port;
        [DataMember] public string HttpIP;
        [DataMember] public ushort HttpPort;
    }

    [DataContract(Name = "Symbol", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class Symbol
    {
        [DataMember] public string Name;
        [DataMember] public string Root;
        [DataMember] public string Description;
        [DataMember] public string Exchange;
        [DataMember] public string SymbolType;
        [DataMember] public int MinMove;
        [DataMember] public double PriceScale;
        [DataMember] public double PointValue;
    }

    [DataContract(Name = "RTTick", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public struct RTTick
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Price;
        [DataMember] public int Volume;
        [DataMember] public int Field;
    }

    [DataContract(Name = "SLData", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class SLData
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Last;
        [DataMember] public int Volume;
    }

    [DataContract(Name = "HTick", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class HTick
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Price;
        [DataMember] public int Volume;
    }

    [DataContract(Name = "HBar", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class HBar
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Close;
        [DataMember] public int Volume;
    }

    [DataContract(Name = "DOMLevel", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class DOMLevel
    {
        [DataMember] public double Ask;
        [DataMember] public double Bid;
        [DataMember] public int AskSize;
        [DataMember] public int BidSize;
    }

    [DataContract(Name = "DOMData", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class DOMData
    {
        [DataMember] public DOMLevel[] Levels;
        [DataMember] public double Last;
    }
}

// The data contracts and the callback contract of 020's service that Reference.cs does not carry: the same wire
// names and members as 020 ServiceData.cs and IBridaRoCallbacks.cs (callbacks one-way).
namespace CynoDor.BridaRoServiceRef {
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [DataContract(Name = "Order", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class Order {
        [DataMember] public bool IsBuy;
        [DataMember] public int Quantity;
        [DataMember] public double PriceLimit;
        [DataMember] public double PriceStop;
    }

    [DataContract(Name = "ConnectionParams", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class ConnectionParams {
        [DataMember] public string IP;
        [DataMember] public ushort Port;
        [DataMember] public string HttpIP;
        [DataMember] public ushort HttpPort;
    }

    [DataContract(Name = "Symbol", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class Symbol {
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
    public struct RTTick {
        [DataMember] public string SymbolHash;
        [DataMember] public double Price;
        [DataMember] public int Volume;
        [DataMember] public int Field;
    }

    [DataContract(Name = "SLData", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class SLData {
        [DataMember] public string SymbolHash;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Last;
        [DataMember] public int Volume;
    }

    [DataContract(Name = "HTick", Namespace = "http://schemas.datacontract.org/2004/07/DalbeVia")]
    public class HTick {
        [DataMember] public DateTime Time;
        [DataMember] public double Price;
        [DataMember] public int Volume;
    }

    public interface IBridaRoServiceCallback {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/BridaRoInfo")]
        void BridaRoInfo(int code, int addressee, string info);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnConnectionState")]
        void OnConnectionState(int state);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnOrderState")]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice, int state);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnRealTime")]
        void OnRealTime(RTTick tick);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnStatusLine")]
        void OnStatusLine(SLData tick);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnHistoryTicks")]
        void OnHistoryTicks(int reqID, HTick[] ticks);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnHistoryBars")]
        void OnHistoryBars(int reqID, HBar[] bars);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnSymbolSearch")]
        void OnSymbolSearch(string pattern, Symbol[] symbols);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnDOM")]
        void OnDOM(int id, DOMData data);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnBalance")]
        void OnBalance(string account, double balance);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnPosition")]
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnPositionPL")]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}

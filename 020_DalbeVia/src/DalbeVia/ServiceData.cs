/*
 * Defines the data contracts exchanged between the service and its clients: order and connection
 * parameters going in, and symbols, quotes, history, depth and account data coming out. Each type
 * carries [DataContract] and marks its serialized members with [DataMember], either on properties
 * over private fields or on public fields. Constructors only fill those members, and Symbol also
 * derives Root.
 */
using System.Runtime.Serialization;
using System;

namespace DalbeVia
{
	[DataContract]
	public class Order
	{
		/// <summary>
		/// A new Order is a buy unless IsBuy is set to false.
		/// </summary>
		private bool m_isBuy = true;
		[DataMember]
		public bool IsBuy { get { return m_isBuy; } set { m_isBuy = value; } }

		private int m_quantity;
		[DataMember]
		public int Quantity { get { return m_quantity; } set { m_quantity = value; } }

		private double m_priceLimit;
		[DataMember]
		public double PriceLimit { get { return m_priceLimit; } set { m_priceLimit = value; } }

		private double m_priceStop;
		[DataMember]
		public double PriceStop { get { return m_priceStop; } set { m_priceStop = value; } }
	}

	[DataContract]
	public class ConnectionParams
	{
        /// <summary>
        /// Default endpoints are localhost port 5333 for the main connection and localhost port
        /// 8333 for HTTP.
        /// </summary>
        public ConnectionParams() : this("localhost", 5333, "localhost", 8333)
        {}

		/// <summary>
		/// Ports are ushort, so only 0–65535 can be stored.
		/// </summary>
		public ConnectionParams(string ip, ushort port, string ip_http, ushort port_http)
		{ 
			m_IP = ip;
			m_port = port;
			m_http_IP = ip_http;
			m_http_port = port_http;
		}

		private string m_IP;
		[DataMember]
		public string IP { get { return m_IP; } set { m_IP = value; } }

		private ushort m_port;
		[DataMember]
		public ushort Port { get { return m_port; } set { m_port = value; } }

		private string m_http_IP;
		[DataMember]
		public string HttpIP { get { return m_http_IP; } set { m_http_IP = value; } }

		private ushort m_http_port;
		[DataMember]
		public ushort HttpPort { get { return m_http_port; } set { m_http_port = value; } }
	}

	[DataContract]
	public class Symbol
	{
		public Symbol(string name, string desc, string exch, string type)
		{
			Name = name;
			Description = desc;
			Exchange = exch;
			SymbolType = type;
			// A futures name loses its last two characters, so "ABCD" gives "AB"; every other
			// type, matched case-sensitively, keeps the whole name. A null or one-character
			// futures name makes the constructor throw.
			Root = (type == "Futures") ? Name.Substring(0, Name.Length - 2) : Name;
		}

		private string m_name = "";
		[DataMember]
		public string Name { get { return m_name; } set { m_name = value; } }

		private string m_root = "";
		[DataMember]
		public string Root { get { return m_root; } set { m_root = value; } }

		private string m_description = "";
		[DataMember]
		public string Description { get { return m_description; } set { m_description = value; } }

		private string m_exchange = "";
		[DataMember]
		public string Exchange { get { return m_exchange; } set { m_exchange = value; } }

		private string m_symbolType = "";
		[DataMember]
		public string SymbolType { get { return m_symbolType; } set { m_symbolType = value; } }

		/// <summary>
		/// MinMove, PriceScale and PointValue are not set by the constructor and stay 0 unless
		/// assigned afterwards.
		/// </summary>
		private int m_minMove;
		[DataMember]
		public int MinMove { get { return m_minMove; } set { m_minMove = value; } }

		private double m_priceScale;
		[DataMember]
		public double PriceScale { get { return m_priceScale; } set { m_priceScale = value; } }

		private double m_pointValue;
		[DataMember]
		public double PointValue { get { return m_pointValue; } set { m_pointValue = value; } }
	}

	[DataContract]
	public struct RTTick
	{
		/// <summary>
		/// Field is passed through from the core unchanged; the idle heartbeat sends -1 with an
		/// empty SymbolHash.
		/// </summary>
		public RTTick(string symbol_hash, double price, int vol, int field)
		{
			SymbolHash = symbol_hash;
			Price = price;
			Volume = vol;
			Field = field;
		}

		[DataMember]
		public string SymbolHash;

		[DataMember]
		public double Price;

		[DataMember]
		public int Volume;

		[DataMember]
		public int Field;
	};

	[DataContract]
	public class SLData
	{
		public SLData(string hash, double open, double high, double low, double last, int volume)
		{
			SymbolHash = hash;
			Open = open;
			High = high;
			Low = low;
			Last = last;
			Volume = volume;
		}

		[DataMember]
		public string SymbolHash;

		[DataMember]
		public double Open;

		[DataMember]
		public double High;

		[DataMember]
		public double Low;

		[DataMember]
		public double Last;

		[DataMember]
		public int Volume;
	}

	[DataContract]
	public class HTick
	{
		public HTick(DateTime time, double price, int volume)
		{
			Time = time;
			Price = price;
			Volume = volume;
		}

		[DataMember]
		public DateTime Time;

		[DataMember]
		public double Price;

		[DataMember]
		public int Volume;
	}

	[DataContract]
	public class HBar
	{
		/// <summary>
		/// BridaRoUtils fills close from BarData.Price.
		/// </summary>
		public HBar(DateTime time, double open, double high, double low, double close, int volume)
		{
			Time = time;
			Open = open;
			High = high;
			Low = low;
			Close = close;
			Volume = volume;
		}

		[DataMember]
		public DateTime Time;

		[DataMember]
		public double Open;

		[DataMember]
		public double High;

		[DataMember]
		public double Low;

		[DataMember]
		public double Close;


		[DataMember]
		public int Volume;
	}

	[DataContract]
	public class DOMLevel
	{
		public DOMLevel(double ask, double bid, int askSize, int bidSize)
		{
			Ask = ask;
			Bid = bid;
			AskSize = askSize;
			BidSize = bidSize;
		}

		[DataMember]
		public double Ask;

		[DataMember]
		public double Bid;

		[DataMember]
		public int AskSize;

		[DataMember]
		public int BidSize;
	}

	[DataContract]
	public class DOMData
	{
		/// <summary>
		/// Copies the list into an array, so later changes to the list are not seen; a null list
		/// throws.
		/// </summary>
		public DOMData(System.Collections.Generic.List<DOMLevel> levels, double last)
		{
			Levels = levels.ToArray();
			Last = last;
		}

		[DataMember]
		public DOMLevel[] Levels;

		[DataMember]
		public double Last;
	}
}

/*
 * Plain data holders for market feeds: a tick with time, price and volume, a bar that adds open,
 * high and low to it, symbol descriptors, and one depth-of-market level whose update changes only
 * the fields given positive values.
 */
using System;

namespace SolneRex {
   /// <summary>
   /// Price, Volume data only
   /// </summary>
   public class TickData {
      public DateTime Time;
      public double Price;
      public int Volume;
      public TickData(DateTime time,double price,int volume) {
         Time = time;
         Price = price;
         Volume = volume;
      }
   }

   /// <summary>
   /// Full OHLCV data
   /// </summary>
   public class BarData : TickData {
      public double Open;
      public double High;
      public double Low;
      /// <summary>
      /// The close goes to the base as its Price, so code reading a tick's Price gets a bar's
      /// close.
      /// </summary>
      public BarData(DateTime time,double open,double high,double low,double close,int volume) : base(time,close,volume) {
         Open = open;
         High = high;
         Low = low;
         }
      }

   /// <summary>
   /// symbol information
   /// </summary>
   public class SymbolData {
      public string Name = "";
      public string Desc = "";
      public string Exch = "";
      public string Type = "";
      /// <summary>
      /// All four strings stay empty rather than null.
      /// </summary>
      public SymbolData() { }
      public SymbolData(string name,string desc,string exch,string type) {
         Name = name;
         Desc = desc;
         Exch = exch;
         Type = type;
         }
      }

   /// <summary>
   /// Market Depth Level
   /// </summary>
   public class DOMlvl {
      public double Ask = 0d;
      public int AskVolume = 0;
      public double Bid = 0d;
      public int BidVolume = 0;

      public DOMlvl(int id, double a, double b, int aV, int bV) {
         Ask = a;
         Bid = b;
         AskVolume = aV;
         BidVolume = bV;
         }
      /// <summary>
      /// A value of zero or less keeps the stored field, so Update(0, 101.5, 0, 0) changes only
      /// Bid, and Update can never set a field back to zero.
      /// </summary>
      public void Update(double a, double b, int aV, int bV) {
         if(a > 0d) { Ask = a; }
         if(b > 0d) { Bid = b; }
         if(aV > 0 ) { AskVolume = aV; }
         if(bV > 0 ) { BidVolume = bV; }
         }
      }
   }

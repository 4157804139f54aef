/*
 * Converts orders between the host's MTPA_SOrder3 record and the LMAX.Common order types, in both
 * directions. Going in, ParamsFromOrder builds OrderPlaceParams from small per-field mappers for
 * category, action, price and time in force, and these throw on values they do not know. Going
 * out, SOrder3FromParams and SOrder3FromOrder fill a new MTPA_SOrder3 as an entry order with fixed
 * defaults. A static counter, seeded from the time of day, hands out IDs with atomic operations so
 * that callers on several threads can share it.
 */
using System ;
using ATPluginInterfaceInterop ;
using Com.Lmax.Api ;
using LMAX.Common ;
using System.Windows.Forms ;

namespace LMAX.TradingPlugin
{
	public struct OrderUtils
	{
		public static OrderCategory	CategoryFromOrder ( MTPA_SOrder3 Order )
		{
			switch ( Order.Category ) 
			{
				case MTPA_OrdrCtgry.MTOC_Limit:	    return OrderCategory.Limit ;
				case MTPA_OrdrCtgry.MTOC_Market:	return OrderCategory.Market ;
				case MTPA_OrdrCtgry.MTOC_Stop :	    return OrderCategory.Stop ;	

				default: throw new Exception ("Unsupported Order Category") ;
			}
		}

		public static OrderAction	ActionFromOrder ( MTPA_SOrder3 Order )
		{
			switch ( Order.Action )
			{
				case MTPA_OrdrActn.MTOA_Buy:	    return OrderAction.Buy ;
				case MTPA_OrdrActn.MTOA_Sell:	    return OrderAction.Sell ;
				
				default: throw new Exception ("Unsupported Order Action") ;
			}
		}



		/// <summary>
		/// Market orders yield 0 because their price is never passed on. Stop and limit orders cast
		/// their double field to decimal, and ParamsFromPricedOrder then casts it back to double.
		/// </summary>
		public static decimal		PriceFromOrder ( MTPA_SOrder3 Order )
		{
			switch ( Order.Category )
			{
				case MTPA_OrdrCtgry.MTOC_Market:	return 0 ;
				case MTPA_OrdrCtgry.MTOC_Stop:	    return (decimal)Order.StopPrice ;
				case MTPA_OrdrCtgry.MTOC_Limit:	    return (decimal)Order.LimitPrice ;

				default: throw new Exception ("Unsupported Order Category") ;
			}
		}

		public static bool			IsMarketOrder ( MTPA_SOrder3 Order )
		{
			return Order.Category == MTPA_OrdrCtgry.MTOC_Market ;
		}

		public static bool			IsStopOrder ( MTPA_SOrder3 Order )
		{
			return Order.Category == MTPA_OrdrCtgry.MTOC_Stop ;
		}




		/// <summary>
		/// GTD has no LMAX counterpart and TIFGTDDate is not read. A limit or stop GTD order
		/// becomes GoodUntilCancelled, and a market GTD order becomes ImmediateOrCancel.
		/// </summary>
		public static TimeInForce	TIFFromOrder ( MTPA_SOrder3 Order )
		{
			switch ( Order.TIFType )
			{
				case ( MTPA_OrdrTimeInForce.MTIF_TIF_DAY ):	    return TimeInForce.GoodForDay ;
				case ( MTPA_OrdrTimeInForce.MTIF_TIF_FOK ):	    return TimeInForce.FillOrKill ;
				case ( MTPA_OrdrTimeInForce.MTIF_TIF_GTD ):         
					if (Order.Category != MTPA_OrdrCtgry.MTOC_Market) {
						return TimeInForce.GoodUntilCancelled;
					} else { 
						return TimeInForce.ImmediateOrCancel; 
					} 
				case ( MTPA_OrdrTimeInForce.MTIF_TIF_IOC ):	    return TimeInForce.ImmediateOrCancel ;
				case ( MTPA_OrdrTimeInForce.MTIF_TIF_GTC ):	    return TimeInForce.GoodUntilCancelled ;

				default: throw new NotSupportedException ( string.Format ( "Unsuppported TIF: {0}", Order.TIFType ) ) ;

			}
		}

		/// <summary>
		/// GTD is never produced here, so an order that came in as GTD comes back out as GTC or
		/// IOC.
		/// </summary>
		public static MTPA_OrdrTimeInForce	TIF2TIF ( TimeInForce tif )
		{
			switch ( tif )
			{
				case TimeInForce.GoodForDay:           return MTPA_OrdrTimeInForce.MTIF_TIF_DAY ;
				case TimeInForce.FillOrKill:           return MTPA_OrdrTimeInForce.MTIF_TIF_FOK ;
				case TimeInForce.ImmediateOrCancel:    return MTPA_OrdrTimeInForce.MTIF_TIF_IOC ;
				case TimeInForce.GoodUntilCancelled:      return MTPA_OrdrTimeInForce.MTIF_TIF_GTC ;

				default: throw new NotSupportedException ( string.Format ( "Unsuppported TIF: {0}", tif ) ) ;
			}
		}

		private static OrderPlaceParams		ParamsFromMarketOrder ( long acc_id, long instrument_id, MTPA_SOrder3 Order )			
		{
			return new OrderPlaceParams ( 	acc_id,
											instrument_id,
											CategoryFromOrder ( Order ),
											ActionFromOrder ( Order ),
											Order.Quantity,
											TIFFromOrder ( Order ) ) ;
		}
		
		private static OrderPlaceParams		ParamsFromPricedOrder ( long acc_id, long instrument_id, MTPA_SOrder3 Order )			
		{
			return new OrderPlaceParams ( 	acc_id,
											instrument_id,
											CategoryFromOrder ( Order ),
											ActionFromOrder ( Order ),
											Order.Quantity,
											(double)PriceFromOrder ( Order ),
											TIFFromOrder ( Order ) ) ;
		}
		
		/// <summary>
		/// Market orders use the OrderPlaceParams constructor that takes no price. Every other
		/// category takes the priced constructor, and a category other than limit or stop throws in
		/// CategoryFromOrder.
		/// </summary>
		public static OrderPlaceParams		ParamsFromOrder ( long acc_id, long instrument_id, MTPA_SOrder3 Order )
		{
			if ( IsMarketOrder ( Order ) ) return ParamsFromMarketOrder ( acc_id, instrument_id, Order ) ;
			return ParamsFromPricedOrder ( acc_id, instrument_id, Order ) ;
		}


		/// <summary>
		/// Unlike the inbound mapper, this one does not throw: any value other than Buy maps to
		/// Sell.
		/// </summary>
		public static MTPA_OrdrActn ActionFromOrder ( Common.OrderAction order_act )
		{
			return order_act == OrderAction.Buy?MTPA_OrdrActn.MTOA_Buy:MTPA_OrdrActn.MTOA_Sell ;
		}

		public static MTPA_OrdrCtgry CategoryFromOrder ( OrderCategory order_cat )
		{
			switch ( order_cat )
			{
				case OrderCategory.Limit: return MTPA_OrdrCtgry.MTOC_Limit ;
				case OrderCategory.Market: return MTPA_OrdrCtgry.MTOC_Market ;
				case OrderCategory.Stop : return MTPA_OrdrCtgry.MTOC_Stop ;

				default: throw new ArgumentOutOfRangeException ( "order_cat" ) ;
			}
		}

		public static double		LimitPriceFromOrder ( LMAX.Common.Order order )
		{
			if ( OrderCategory.Limit == order.Category ) return (double)order.Price.Value ;
			return 0 ;
		}

		public static double		StopPriceFromOrder ( LMAX.Common.Order order )
		{
			// A stop order with a null Price falls back to FilledPriceD. Every other category,
			// including a limit order, gets 0 here.
			if ( OrderCategory.Stop == order.Category )		    return order.Price == null ? order.FilledPriceD : (double)order.Price.Value ;
			
			return 0 ;
		}

		public static MTPA_SOrder3			SOrder3FromParams ( OrderPlaceParams _params )
		{
			var ret = new MTPA_SOrder3 ()		;

			ret.Action		= ActionFromOrder ( _params.Action ) ;
			ret.Category 	= CategoryFromOrder ( _params.Category ) ;
			// The one price is written into both the limit and stop fields whatever the category,
			// so the field that does not match Category holds it as well.
			ret.LimitPrice 	= _params.Price ;
			ret.StopPrice	= _params.Price ;
			// The int cast drops any fractional part of the contract count.
			ret.Quantity 	= (int)_params.Conracts ;
			// These defaults are shared with SOrder3FromOrder. The default DateTime is harmless
			// because TIF2TIF never returns GTD.
			ret.ReplacedOrderID = -1 ;
			ret.tag			= 0L ;
			ret.TIFGTDDate 	= new DateTime () ;
			ret.TIFType		= TIF2TIF ( _params.TIF ) ;
			ret.Type 		= MTPA_OrdrType.MTOT_Entry ;

			return ret ;
		}

		public static MTPA_SOrder3			SOrder3FromOrder ( LMAX.Common.Order order )
		{
			var ret = new MTPA_SOrder3 ()		;

			ret.Action		= ActionFromOrder ( order.Action ) ;
			ret.Category 	= CategoryFromOrder ( order.Category ) ;
			ret.LimitPrice 	= LimitPriceFromOrder ( order ) ;
			ret.StopPrice	= StopPriceFromOrder ( order ) ;
			ret.Quantity 	= (int)order.Quantity ;
			ret.ReplacedOrderID = -1 ;
			ret.tag			= 0L ;
			ret.TIFGTDDate 	= new DateTime () ;
			ret.TIFType		= TIF2TIF ( order.TIF ) ;
			ret.Type 		= MTPA_OrdrType.MTOT_Entry ;

			return ret ;
		}

		public static MTPA_SOrder3			NormalizeOrder3 ( MTPA_SOrder3 order3 )
		{
			return order3 ;
		}

		/// <summary>
		/// Interlocked.Increment wraps past int.MaxValue without throwing. For example, 2147483647
		/// becomes -2147483648, which is negative, so the counter is reset to 0 and the recursive
		/// call returns 1. IDs therefore stay positive.
		/// </summary>
		public static int	Get_NextMC_ID ()
		{
			int ret = System.Threading.Interlocked.Increment ( ref next_mc_order_id ) ;
			if ( 0 > ret )
			{
				System.Threading.Interlocked.Exchange ( ref next_mc_order_id, 0 ) ;
				return Get_NextMC_ID () ;
			}

			return ret ;
		}

		/// <summary>
		/// Picks a default time in force from the category: market and stop orders get IOC, limit
		/// orders get DAY, and anything else falls back to IOC.
		/// </summary>
		private static MTPA_OrdrTimeInForce			CalcTIFByCategory ( ATPluginInterfaceInterop.MTPA_OrdrCtgry category )
		{
			switch ( category )
			{
				case MTPA_OrdrCtgry.MTOC_Market:
				case MTPA_OrdrCtgry.MTOC_Stop:
					return MTPA_OrdrTimeInForce.MTIF_TIF_IOC ;

				case MTPA_OrdrCtgry.MTOC_Limit:
					return MTPA_OrdrTimeInForce.MTIF_TIF_DAY ;

				default:
					return MTPA_OrdrTimeInForce.MTIF_TIF_IOC ;
			}
		}

		/// <summary>
		/// The seed is the number of milliseconds since UTC midnight, from 0 to 86,399,999, so the
		/// first ID depends on the time of day the process starts.
		/// </summary>
		static private int	next_mc_order_id = (int)DateTime.UtcNow.TimeOfDay.TotalMilliseconds ;
	}
}

/*
 * Watches live prices and converts resting orders once the market reaches them. setCorrentPrice
 * caches the latest price per exchange_symbol key and calls chkOrderPrice, which walks
 * WashOrderList. For each order on that symbol whose trigger condition is met, it marks the order
 * CancelSending and calls SendNewOrder. SendNewOrder cancels the original on a worker thread and
 * places a market order, or a limit order for a stop-limit. While the walk runs washOrderFlag is
 * set, and AddOrders, RemoveOrder and chgMCOrderID park their changes in NewOrders,
 * FinishCanceledOrders and waitChangOrders. chkOrderPrice applies those after the walk. The
 * remaining methods let callers query or update an order's wash state by MCOrderID.
 */
using System;
using System.Collections.Generic;
using ATPluginInterfaceInterop;
using Cubic.CSTC;
using Fenvivia;
using System.Windows.Forms;
using System.Threading;

namespace MCTP
{
    public class WashMachine : Control
    {
        /// <summary>
        /// Supplies the settings, logging, trader lookup and cancel/place calls that everything
        /// below depends on.
        /// </summary>
        Fenvivia.BaseTradingCenter TradingCenter = null;
        /// <summary>
        /// A fraction, not a percent: 0.50 lets the market sit anywhere from half to one and a half
        /// times the order price. Any exception while reading the settings, including a null
        /// TradingCenter, yields that 0.50.
        /// </summary>
        public double WashPriceRange
        {
            get 
            {
                try
                {
                    return TradingCenter.CommonSettings.WashPriceRange;
                }
                catch
                {
                    return 0.50; //預設 50%
                }
            }
        }
        /// <summary>
        /// When false, checkPriceRange accepts every market price. A failure reading the settings
        /// leaves the check switched on.
        /// </summary>
        public bool isCheckWashPrice
        {
            get
            {
                try
                {
                    return TradingCenter.CommonSettings.IsCheckWashPrice;
                }
                catch
                {
                    return true; 
                }
            }
        }
        /// <summary>
        /// Keyed by "exchange_symbol" built through MakeMCSymbolInfo2, the same format WashOrder
        /// stores in BrokerSymbolKey, so a price update finds its orders by string equality.
        /// </summary>
        public SortedList<string, SymbolPrice> SymbolPriceList = new SortedList<string, SymbolPrice>();
        /// <summary>
        /// Orders under watch, keyed by MCOrderID. It must not change while chkOrderPrice
        /// enumerates it, so the lists below hold changes requested during a scan.
        /// </summary>
        public SortedList<int, WashOrder> WashOrderList = new SortedList<int, WashOrder>();
        List<WashOrder> NewOrders = new List<WashOrder>();
        List<int> FinishCanceledOrders = new List<int>();

        /// <summary>
        /// Maps old MCOrderID to new MCOrderID. A later change for the same old ID overwrites the
        /// earlier one.
        /// </summary>
        SortedList<int, int> waitChangOrders = new SortedList<int, int>();   //要替換的ID

        public class SymbolPrice
        {
            public string SymbolKey;
            public string SymbolName;
            public Double Price;

            public SymbolPrice(string symbolKey,string symbolname, double price)
            {
                SymbolKey = symbolKey;
                SymbolName = symbolname;
                Price = price;
            }
        }
        /// <summary>
        /// Set only for the duration of chkOrderPrice's walk. AddOrders, RemoveOrder and
        /// chgMCOrderID consult it to defer edits, and getCurrentOrders consults it to skip
        /// reporting.
        /// </summary>
        bool washOrderFlag = false;


        public WashMachine(Fenvivia.BaseTradingCenter tradingCenter)
        {
            // Creating the handle here ties the control to the constructing thread, which lets
            // InvokeRequired, Invoke and BeginInvoke marshal work back to it.
            this.CreateHandle();
            TradingCenter = tradingCenter;

        }
        void WriteToLog(Fenvivia.MessageLevel ML,string message)  //因為寫Log有可能是被另外Thread呼叫，因此需多此動做，否則有可能會因為同步問題當完
        {
            MethodInvoker method = null;
            // Invoke blocks the calling thread until the control's thread has written the message.
            if (this.InvokeRequired)
            {
                if (method == null)
                    method = delegate { TradingCenter.WriteLogMsg(ML, message); };
                this.Invoke(method);
            }
            else
            {
                TradingCenter.WriteLogMsg(ML, message);
            }
        }
        /// <summary>
        /// Scans every order on symbolkey that is still below FullFilled. An order outside the
        /// allowed price band is logged and left alone. A triggered order is set to CancelSending
        /// before SendNewOrder, so the next price tick skips it.
        /// </summary>
        void chkOrderPrice(string symbolkey, double price)
        {
            try
            {
                // Raised before enumeration so that SendNewOrder's synchronous RemoveOrder path,
                // and any other caller, queue their edits instead of altering WashOrderList
                // mid-loop.
                washOrderFlag = true;
                WashOrder w;
                foreach (WashOrder w1 in WashOrderList.Values)
                {
                    w = w1;
                    if (w.washOrderState < WashOrderStatus.FullFilled)
                    {
                        if (w.BrokerSymbolKey == symbolkey)
                        {
                            // With range 0.50 and order price 100, a market price of 160 falls
                            // outside 50..150, so it is logged and skipped.
                            if (!checkPriceRange(price, w.SOrder.Price_))
                            {
                                WriteToLog(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]市價【{2}】超出委託價格【{3}】上下【{4}%】範圍", w.APTrderID, w.APOrderID, price, w.SOrder.Price_, WashPriceRange * 100));
                                continue; //委託價格與市價差異過大時，不修改市價委託
                            }
                            switch (w.SOrder.PType_)
                            {
                                // A buy limit at 100 triggers once the market is at or below 100,
                                // for example at 99.5. A sell limit triggers at or above its
                                // price.
                                case OrderPType.ptLMT:
                                    if (w.SOrder.Side_ == OrderSide.osBuy && w.SOrder.Price_ >= price)
                                    {
                                        w.washOrderState = WashOrderStatus.CancelSending;
                                        WriteToLog(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]Market 委託修改中(B limit)，市價：{2}", w.APTrderID, w.APOrderID, price));
                                        SendNewOrder(w);
                                    }
                                    else if (w.SOrder.Side_ == OrderSide.osSell && w.SOrder.Price_ <= price)
                                    {
                                        w.washOrderState = WashOrderStatus.CancelSending;
                                        WriteToLog(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]Market 委託修改中(S limit)，市價：{2}", w.APTrderID, w.APOrderID, price));
                                        SendNewOrder(w);
                                    }
                                    break;
                                // A buy stop at 100 triggers once the market is at or above 100. A
                                // sell stop triggers at or below its price.
                                case OrderPType.ptSTP:
                                case OrderPType.ptSTPLMT:
                                    if (w.SOrder.Side_ == OrderSide.osBuy && w.SOrder.Price_ <= price)
                                    {
                                        w.washOrderState = WashOrderStatus.CancelSending;
                                        WriteToLog(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]Market 委託修改中(B stop/stoplimit)，市價：{2}", w.APTrderID, w.APOrderID, price));
                                        SendNewOrder(w);
                                    }
                                    else if (w.SOrder.Side_ == OrderSide.osSell && w.SOrder.Price_ >= price)
                                    {
                                        w.washOrderState = WashOrderStatus.CancelSending;
                                        WriteToLog(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]Market 委託修改中(S stop/stoplimit)，市價：{2}", w.APTrderID, w.APOrderID, price));
                                        SendNewOrder(w);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Cleared before the buffers are applied, so the edits below go straight to
                // WashOrderList. The order of steps is adds, then ID changes, then removals.
                washOrderFlag = false;

                if (NewOrders.Count > 0)
                {
                    foreach (WashOrder w1 in NewOrders)
                    {
                        w = w1;
                        // An ID that is already present is skipped rather than allowed to throw.
                        if (!WashOrderList.ContainsKey(w.MCOrderID))
                        {
                            WashOrderList.Add(w.MCOrderID, w);
                        }
                    }
                    NewOrders.Clear();
                }
                if (waitChangOrders.Count > 0)
                {
                    foreach (KeyValuePair<int, int> cg in waitChangOrders)
                    {
                        WashOrder o = null;
                        // Only IDs still present are rekeyed. The entry moves to the new key and
                        // its MCOrderID is updated to match.
                        if (WashOrderList.TryGetValue(cg.Key, out o))
                        {
                            o.MCOrderID = cg.Value;
                            WashOrderList.Remove(cg.Key);
                            WashOrderList.Add(cg.Value, o);
                        }
                    }
                    waitChangOrders.Clear();
                }
                // Removals run last, so an order added or rekeyed during the same scan can still
                // be dropped here.
                if (FinishCanceledOrders.Count > 0)
                {
                    foreach (int id in FinishCanceledOrders)
                    {
                        if (WashOrderList.ContainsKey(id))
                        {
                            TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("WM 移除Order {0}", id));
                            WashOrderList.Remove(id);
                        }
                    }
                    FinishCanceledOrders.Clear();
                }
            }
            catch (System.Exception ex)
            {
                WriteToLog(Fenvivia.MessageLevel.Exception, "檢查是否觸價exception=" + ex.Message);
            }
        }
        /// <summary>
        /// Returns false only when the check is on and the market price leaves the band. With range
        /// 0.50 and order price 80, the band is 40..120, so a market price of 39 fails.
        /// </summary>
        bool checkPriceRange(double mktPrice, double ordPrice)
        {
            if (!isCheckWashPrice) return true; //不開啟檢查
            if (mktPrice > ordPrice * (1 + WashPriceRange) || mktPrice < ordPrice * (1 - WashPriceRange))
                return false; //若開啟 且 市價與委託價格 超過允許範圍，則return false
            return true; //其他皆return true
        }
        /// <summary>
        /// An empty name is ignored. The price is stored or overwritten under its exchange_symbol
        /// key, and then orders on that key are checked against it.
        /// </summary>
        public void setCorrentPrice(string symbolname, double price)
        {
            if (!string.IsNullOrEmpty(symbolname))
            {
                MTPA_MCSymbolInfo2 sym = new MTPA_MCSymbolInfo2();
                MCTPTools.MakeMCSymbolInfo2(ref sym, symbolname);
                string key = string.Format("{0}_{1}", sym.SymbolExchange, sym.SymbolName);

                SymbolPrice sp = null;
                if (this.SymbolPriceList.TryGetValue(key, out sp))
                {
                    sp.Price = price;
                }
                else
                {
                    sp = new SymbolPrice(key, symbolname, price);
                    this.SymbolPriceList.Add(key, sp);
                }
                chkOrderPrice(key, price);
            }
        }
        /// <summary>
        /// Returns 0 when the name is empty or no price has been recorded for its key.
        /// </summary>
        public double GetCurrentPrice(string symbolname)
        {
            if (!string.IsNullOrEmpty(symbolname))
            {
                MTPA_MCSymbolInfo2 sym = new MTPA_MCSymbolInfo2();
                MCTPTools.MakeMCSymbolInfo2(ref sym, symbolname);
                string key = string.Format("{0}_{1}", sym.SymbolExchange, sym.SymbolName);

                SymbolPrice sp = null;
                if (this.SymbolPriceList.TryGetValue(key, out sp))
                {
                    return sp.Price;
                }
            }
            return 0;
        }
        /// <summary>
        /// Gives the cached SymbolPrice object itself. sp_ is null and the result is false when
        /// nothing is found.
        /// </summary>
        public bool GetCurrentPrice(string symbolname,out SymbolPrice sp_)
        {
            SymbolPrice sp = null;
            if (!string.IsNullOrEmpty(symbolname))
            {
               
                MTPA_MCSymbolInfo2 sym = new MTPA_MCSymbolInfo2();
                MCTPTools.MakeMCSymbolInfo2(ref sym, symbolname);
                string key = string.Format("{0}_{1}", sym.SymbolExchange, sym.SymbolName);
                if (this.SymbolPriceList.TryGetValue(key, out sp))
                {
                    sp_ = sp;
                    return true;
                }
            }
            sp_ = sp;
            return false;
        }
        /// <summary>
        /// The two parts must match what MakeMCSymbolInfo2 produces, or the key is not found and 0
        /// is returned.
        /// </summary>
        public double getMarketPriceByExchangeSymbol(string SymbolExchange, string SymbolName)
        {
            string key = string.Format("{0}_{1}", SymbolExchange, SymbolName);
            SymbolPrice sp = null;
            if (this.SymbolPriceList.TryGetValue(key, out sp))
            {
                return sp.Price;
            }
            else
            {
                return 0;
            }
        }



        /// <summary>
        /// Clears prices only. Watched orders remain and wait for the next price.
        /// </summary>
        public void CleanPrice()
        {
            this.SymbolPriceList.Clear();
        }
        /// <summary>
        /// Outside a scan, a duplicate MCOrderID makes SortedList.Add throw. During a scan the
        /// order is queued, and duplicates are dropped when the queue is applied.
        /// </summary>
        public void AddOrders(WashOrder washOrder)
        {
            if (washOrderFlag)
            {
                NewOrders.Add(washOrder);
            }
            else
            {
                WashOrderList.Add(washOrder.MCOrderID, washOrder);
            }
            
        }
        /// <summary>
        /// Only orders in None, FullFilled, Canceled or Rejected are removed. An order in any other
        /// state stays in the list.
        /// </summary>
        public void RemoveOrder(int MCOrderID)
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                if (o.washOrderState == WashOrderStatus.None || o.washOrderState == WashOrderStatus.FullFilled || o.washOrderState == WashOrderStatus.Canceled || o.washOrderState == WashOrderStatus.Rejected)
                {
                    if (washOrderFlag)
                    {
                        FinishCanceledOrders.Add(MCOrderID);
                    }
                    else
                    {
                        WashOrderList.Remove(MCOrderID);
                        TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("WM 移除Order {0}", MCOrderID));
                    }
                }
            }
        }

        /// <summary>
        /// Either removes the order or hands the conversion to a new thread and returns at once.
        /// The cancel and new placement happen later.
        /// </summary>
        public void SendNewOrder(WashOrder w)
        {
            try
            {
                // When the trading center rejects the order for washing, the state is set to None
                // first so that RemoveOrder's state test lets it go.
                if (!TradingCenter.ChkForWM(w.MCOrderID))
                {
                    TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][MCOrderID:{2}] 委託狀態異常，洗價不送單，從洗價機移除", w.APTrderID, w.APOrderID, w.MCOrderID));
                    w.StateChange(WashOrderStatus.None);
                    this.RemoveOrder(w.MCOrderID);
                    return;
                }

                // Started on a new thread, where InvokeRequired is normally true, so the work is
                // posted with BeginInvoke to the control's thread.
                ThreadStart st = delegate() 
                {
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new MethodInvoker(delegate()
                        {
                            APTrader trader = null;
                            APOrder newOrder = null;
                            string rejectMsg;
                            int oldAPOrderID = w.APOrderID;
                            // Limit and stop orders become market orders. A stop-limit becomes a
                            // limit at its StopLimitPrice_, for example stop 100 with limit 101
                            // becomes a limit at 101.
                            switch (w.SOrder.PType_)
                            {
                                case OrderPType.ptLMT:
                                case OrderPType.ptSTP:
                                    w.SOrder.PType_ = OrderPType.ptMKT;
                                    break;
                                case OrderPType.ptSTPLMT:
                                    w.SOrder.PType_ = OrderPType.ptLMT;
                                    w.SOrder.Price_ = w.SOrder.StopLimitPrice_;
                                    break;
                            }

                            if (TradingCenter.TryGetTrader(w.APTrderID, out trader))
                            {
                                w.StateChange(WashOrderStatus.CancelSending);
                                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}]MarketCancelOrder 傳送中1", w.APTrderID, w.APOrderID, trader.StrategyName));
                                // The old AP order is cancelled before the replacement is placed.
                                // oldAPOrderID, captured earlier, keeps the original ID for the
                                // mapping and any reject report.
                                TradingCenter.CancelOrder(trader, w.APOrderID);
                                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}]MarketSendNewOrder 傳送中1", w.APTrderID, w.APOrderID, trader.StrategyName));
                                w.SOrder.WashOrderFlag = true;
                                int newAPOrderID = TradingCenter.PlaceOrder(trader, ref w.SOrder, out newOrder, out rejectMsg);
                                // An empty rejectMsg counts as accepted. The new AP order ID is
                                // recorded with the trading center and on the wash order, and the
                                // state becomes NewOrderSending.
                                if (string.IsNullOrEmpty(rejectMsg))
                                {
                                    (TradingCenter as BaseImplMCTP).changAPOrderID(w.MCOrderID, newAPOrderID, oldAPOrderID, false);
                                    w.APOrderID = newAPOrderID;
                                    w.StateChange(WashOrderStatus.NewOrderSending);
                                }
                                else
                                {
                                    // The reject is reported as an order status for the old AP
                                    // order ID from another thread that Invokes back. That Invoke
                                    // waits until the control's thread has finished the current
                                    // delegate.
                                    Thread rejectThread = new Thread(delegate()
                                    {
                                        this.Invoke(new MethodInvoker(delegate()
                                        {
                                            (TradingCenter as BaseImplMCTP).OnOrderState(trader, w.BrokerSymbolName, w.Acccount, oldAPOrderID, (MTPA_OrdrsStatus)4, 0, 0, 0, "", rejectMsg);
                                        }));
                                    });
                                    rejectThread.Start();
                                }
                                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", w.APTrderID, newAPOrderID, oldAPOrderID));
                            }
                            else
                            {
                                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, "APTrader 不存在");
                            }
                        }));
                    }
                    else
                    {
                        // Runs on the worker thread itself when no marshalling is needed, with the
                        // same conversion, cancel and place steps.
                        APTrader t = null;
                        APOrder new_trader = null;
                        string rejectMsg;
                        int oldAPOrderID = w.APOrderID;
                        switch (w.SOrder.PType_)
                        {
                            case OrderPType.ptLMT:
                            case OrderPType.ptSTP:
                                w.SOrder.PType_ = OrderPType.ptMKT;
                                break;
                            case OrderPType.ptSTPLMT:
                                w.SOrder.PType_ = OrderPType.ptLMT;
                                w.SOrder.Price_ = w.SOrder.StopLimitPrice_;
                                break;
                        }

                        if (TradingCenter.TryGetTrader(w.APTrderID, out t))
                        {
                            w.StateChange(WashOrderStatus.CancelSending);
                            TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}]MarkertCancelOrder 傳送中2", w.APTrderID, w.APOrderID, t.StrategyName));
                            Fenvivia.BrokerCancelState bs = TradingCenter.CancelOrder(t, w.APOrderID);
                            TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}]MarkertSendNewOrder 傳送中2", w.APTrderID, w.APOrderID, t.StrategyName));
                            int newAPOrderID = TradingCenter.PlaceOrder(t, ref w.SOrder, out new_trader, out rejectMsg);
                            (TradingCenter as BaseImplMCTP).changAPOrderID(w.MCOrderID, newAPOrderID, oldAPOrderID, false);
                            w.APOrderID = newAPOrderID;
                            TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", w.APTrderID, newAPOrderID, oldAPOrderID));
                        }
                        else
                        {
                            TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, "APTrader 不存在");
                        }
                    }
                    return;
                };
                // Nothing waits on this thread. The caller continues with the order already in
                // CancelSending.
                Thread th = new Thread(st);
                 th.Start();
             }
            catch (System.Exception ex)
            {
                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}]Market SendNewOrder Exception={2}", w.APTrderID, w.APOrderID, ex.Message));
            }
        }
        /// <summary>
        /// Reports the wash state of a tracked order. It gives None and false when the MCOrderID is
        /// not watched.
        /// </summary>
        public bool chkDisableOrderState(int MCOrderID, out WashOrderStatus state)
        {
            
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                state = o.washOrderState;
                return true ;
            }
            state = WashOrderStatus.None;
            return false;
        }
        /// <summary>
        /// isMarket reflects isSetMarlet, which WashOrder.setSOrder raises when a market-type order
        /// is assigned.
        /// </summary>
        public bool chkDisableOrderStateWithMarket(int MCOrderID, out WashOrderStatus state, out bool isMarket)  //DisabelOrder 則是市價單
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                state = o.washOrderState;
                isMarket = o.isSetMarlet;
                return true;
            }
            state = WashOrderStatus.None;
            isMarket = false;
            return false;
        }
        /// <summary>
        /// Untracked orders may always be cancelled. Tracked ones follow their CancelByMC flag.
        /// </summary>
        public bool isAllowCancelByMC(int MCOrderID)  //是不是可以讓MC刪除
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                return o.CancelByMC;
            }
            return true;
        }
        /// <summary>
        /// States at or above FullFilled are final and are never overwritten. Reaching FullFilled
        /// or Rejected triggers RemoveOrder, which respects an ongoing scan.
        /// </summary>
        public void setkDisableOrderState(int MCOrderID, WashOrderStatus state)
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                if (o.washOrderState >= WashOrderStatus.FullFilled) return;
                TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("[{0}:{1}] WM 狀態修改 {2} to {3}", o.APTrderID, o.APOrderID, o.washOrderState, state));
                o.washOrderState = state;
                if (state == WashOrderStatus.FullFilled || state == WashOrderStatus.Rejected)   //成交或是送出為確認時候刪除
                {
                    RemoveOrder(MCOrderID);
                }
            }
        }
        /// <summary>
        /// Swaps in a replacement order. A market-type order also moves the wash order to
        /// Submitted.
        /// </summary>
        public void ModifyDisableOrder(int MCOrderID, SNewOrder newSOrder)
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                o.setSOrder(newSOrder);
            }
        }
        /// <summary>
        /// Domestic and foreign filters compare the trader's SymbolMarket text. Orders whose trader
        /// cannot be found are kept. Any other strMarket clears every watched order.
        /// </summary>
        public void CleanDisableOrders(string strMarket)
        {
            if (strMarket == "國內" || strMarket == "國外")
            {
                APTrader o = null;
                List<int> o1 = new List<int>();
                foreach (WashOrder wo in WashOrderList.Values)
                {
                    if (TradingCenter.TryGetTrader(wo.APTrderID, out o))
                    {
                        string market = o.SymbolMarket.ToString();

                        if ((strMarket == "國內" && (market == "台灣期貨" || market == "台灣證券")) ||
                            (strMarket == "國外" && (market != "台灣期貨" && market != "台灣證券")) || strMarket=="All")
                        {
                            // IDs are gathered first and removed after the loop, because
                            // WashOrderList cannot change while it is enumerated.
                            o1.Add(wo.MCOrderID); //刪除訂單
                        }
                        
                    }
                    
                }
                foreach (int o2 in o1)
                {
                    WashOrderList.Remove(o2);
                }
                o1.Clear();

            }
            else
            {
                WashOrderList.Clear();
            }
        }
        /// <summary>
        /// During a scan the change is queued and chkOrderPrice applies it afterwards. Otherwise
        /// the entry is rekeyed at once. An unknown old ID is ignored.
        /// </summary>
        public void chgMCOrderID(int oldMCOrderID, int newMCOrderID)
        {
            try
            {
                WashOrder o = null;
                if (washOrderFlag)
                {
                    TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("洗價檢查觸價中，替換ID排入佇列 ({0},{1})", oldMCOrderID, newMCOrderID));
                    if (!waitChangOrders.ContainsKey(oldMCOrderID))
                    {
                        waitChangOrders.Add(oldMCOrderID, newMCOrderID);
                    }
                    else
                    {
                        waitChangOrders.Remove(oldMCOrderID);
                        waitChangOrders.Add(oldMCOrderID, newMCOrderID);
                    }
                }
                else
                {
                    if (WashOrderList.TryGetValue(oldMCOrderID, out o))
                    {
                        TradingCenter.WriteLogMsg(Fenvivia.MessageLevel.Critical, string.Format("洗價機替換ID{0} to {1}", oldMCOrderID, newMCOrderID));
                        o.MCOrderID = newMCOrderID;
                        WashOrderList.Remove(oldMCOrderID);
                        // Add throws if newMCOrderID is already watched, and that exception is
                        // logged by the catch below.
                        WashOrderList.Add(newMCOrderID, o);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteToLog(Fenvivia.MessageLevel.Critical, "OCO改單替換MCOrderID Exception:" + ex.Message);
            }
        }
        /// <summary>
        /// Only MCOrderID locates the order. Its AP order ID is overwritten, and nothing happens
        /// when it is not tracked.
        /// </summary>
        public void ChgAPOrderID(int MCOrderID, int newAPorderID, int oldAPOrderId)
        {
            WashOrder o = null;
            if (WashOrderList.TryGetValue(MCOrderID, out o))
            {
                o.APOrderID = newAPorderID;
            }
        }
        /// <summary>
        /// Gives one "[MCOrderID: state]" entry per watched order, or a busy message while a scan
        /// is running.
        /// </summary>
        public string getCurrentOrders()
        {
            try
            {
                if (!washOrderFlag)
                {
                    string Orders = "下單機洗價中的Orders：";
                    for (int i = 0; i < WashOrderList.Count; i++)
                    {
                        Orders += string.Format("[{0}: {1}] | ", WashOrderList.Values[i].MCOrderID, WashOrderList.Values[i].washOrderState);
                    }
                    return Orders;
                }
                else
                {
                    return "目前洗價Orders修改中";
                }
            }
            catch (System.Exception ex)
            {
                return string.Format("取得內容  disableOrderFlag:{0}, Exception:{1}", washOrderFlag, ex.Message);
            }
        }
    }
}

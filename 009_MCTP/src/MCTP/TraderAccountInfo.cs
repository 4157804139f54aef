/*
 * Keeps the bookkeeping that links one MC trader's orders to per-account, per-strategy AP trader
 * records. MCTrader owns the ApTraderInfo records keyed by AP trader ID, plus an index from MC
 * order ID to AP trader ID. Records are found or created by tryGetAPTraderID, filled by
 * SaveAPOrder, re-keyed by chgMCOrderID when an amendment issues a new order ID, and read back by
 * the lookups. AP trader IDs come from one static counter shared by all MCTrader instances, so IDs
 * from the static and instance overloads never collide. PositionInfo derives average price and
 * open P/L from a cost total, position, current price and a lazily fetched big point value.
 */
using ATPluginInterfaceInterop;
using Cubic.CSTC;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MCTP
{
    public class MCTrader
    {
        private int MCTraderID_;
        public int MCTraderID { get { return MCTraderID_; }  }

        //APTraderID-->APTraderInfo
        public readonly SortedList<int, ApTraderInfo> APTraderInfos = new SortedList<int, ApTraderInfo>();
        
        //TraderInfo和 Order形成的一個索引
        //MCOrderID-->APTraderID
        public SortedList<int, int> MCOrderID2APTrderIDs = new SortedList<int, int>();
                
        public MCTrader(int mcTraderID)
        {
            this.MCTraderID_ = mcTraderID;
        }

        //判断deleteTrader是否结束
        public bool isWorking = false;

        /// <summary>
        /// Returns 0 for an unknown order. The counter pre-increments from 0, so 0 is never a real
        /// AP trader ID.
        /// </summary>
        public int GetAPTraderIDbyOrderID(int orderID)
        {
            try
            {
                int apTraderID = 0;
                if (this.MCOrderID2APTrderIDs.TryGetValue(orderID, out apTraderID))
                {
                    return apTraderID;
                }
                return 0;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return 0;
            }
        }

        /// <summary>
        /// Resolves order to AP trader to account, and returns null if either step misses.
        /// </summary>
        public string GetAccountbyOrderID(int orderID)
        {
            ApTraderInfo tInfo = null;
            int apTraderID = 0;
            if (this.MCOrderID2APTrderIDs.TryGetValue(orderID, out apTraderID))
            {
                if (APTraderInfos.TryGetValue(apTraderID, out tInfo))
                    return tInfo.Account;
            }
            return null;
        }
        
        static int APTraderID = 0;
        public static int tryGetAPTraderID()
        {
            return ++APTraderID;
        }
        /// <summary>
        /// Returns 0 when any argument is empty. Matching needs ApSymboID, which only SaveAPOrder
        /// sets, so a fresh record matches later calls only after an order was saved for it.
        /// </summary>
        public int tryGetAPTraderID(string account, string strategyName, string symboID)
        {
            //Account,StrategyName,BrokerSymbol不能為空
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(strategyName) || string.IsNullOrEmpty(symboID))
            {
                return 0;
            }

            foreach (ApTraderInfo item in APTraderInfos.Values)
            {
                if (item.Account == account && item.StrategyName == strategyName && item.ApSymboID == symboID)
                {
                    return item.APTrderID;
                }
            }
            // A miss takes the next shared ID, so the first record ever created gets 1.
            int newAPTraderID = ++APTraderID;
            APTraderInfos.Add(newAPTraderID, new ApTraderInfo(account, MCTraderID_ ,newAPTraderID, strategyName));
            return newAPTraderID;
        }
        //顯示參數中有SymbolID和SymbolKey用來刪除單或刪預約單，增加判斷存進去的有沒有重複防止洗掉
        //商品組合的SymbolID和SymbolKey是一樣的，所以會出現两次
        public void SaveAPOrder(int APTraderID, int newMCOrderId, string brokerSymbol, string apSymboID, string apSymbolKey)
        {
            // If the AP trader ID is unknown, only the order index below is updated.
            ApTraderInfo mCOrderID2BrokerSymbol = null;
            if (APTraderInfos.TryGetValue(APTraderID, out mCOrderID2BrokerSymbol))
            {
                // A duplicate order ID keeps its first broker symbol, while the symbol ID and key
                // below are overwritten on every call.
                if (!mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.ContainsKey(newMCOrderId))
                {
                    mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.Add(newMCOrderId, brokerSymbol);
                }
                //存放 APSymbolID
                mCOrderID2BrokerSymbol.ApSymboID = apSymboID;
                mCOrderID2BrokerSymbol.ApSymbolKey = apSymbolKey;
            }

            if (!this.MCOrderID2APTrderIDs.ContainsKey(newMCOrderId))
            {
                this.MCOrderID2APTrderIDs.Add(newMCOrderId, APTraderID);
            }
        }

        /// <summary>
        /// 改單改時，會重新編一個MCOrderID，要替換掉
        /// </summary>
        /// <param name="newMCOrderId"></param>
        /// <param name="OrigMCOrderID"></param>
        public void chgMCOrderID(int newMCOrderID, int OrigMCOrderID)
        {
            // Nothing changes when newMCOrderID is not indexed. For example, with order 10 amended
            // as 15, a call with (15, 10) moves the broker symbol and index entry from 15 to 10
            // and removes 15.
            int apTraderID = -1;
            //先改MCOrderID2APTrderIDs
            if (this.MCOrderID2APTrderIDs.TryGetValue(newMCOrderID, out apTraderID))
            {
                ApTraderInfo mCOrderID2BrokerSymbol;
                if (this.APTraderInfos.TryGetValue(apTraderID, out mCOrderID2BrokerSymbol))
                {
                    //改MCOrderIDstoSymbol
                    string BrokerSymbol = string.Empty;
                    if (mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.TryGetValue(newMCOrderID, out BrokerSymbol))
                    {
                        // An existing symbol entry for the original ID is kept, while the index
                        // entry for it below is always replaced.
                        if (!mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.ContainsKey(OrigMCOrderID))
                        {
                            mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.Add(OrigMCOrderID, BrokerSymbol);
                        }
                        mCOrderID2BrokerSymbol.MCOrderIDstoSymbol.Remove(newMCOrderID);
                    }
                }

                if (!this.MCOrderID2APTrderIDs.ContainsKey(OrigMCOrderID))
                {
                    this.MCOrderID2APTrderIDs.Add(OrigMCOrderID, apTraderID);
                }
                else
                {
                    this.MCOrderID2APTrderIDs.Remove(OrigMCOrderID);
                    this.MCOrderID2APTrderIDs.Add(OrigMCOrderID, apTraderID);
                }

                this.MCOrderID2APTrderIDs.Remove(newMCOrderID);
            }
        }
        /// <summary>
        /// Asks the trading center to delete each AP trader, but leaves this object's own lists
        /// intact.
        /// </summary>
        public void DeleteTrader(Fenvivia.BaseTradingCenter TC)
        {
            foreach (ApTraderInfo item in APTraderInfos.Values)
            {
                TC.DeleteTrader(item.APTrderID);
            }
        }
    }

    /// <summary>
    /// 每個策略進來的股票是唯一的
    /// </summary>
    public class ApTraderInfo
    {
        private string StrategyName_;
        public string Account;
        public int MCTraderID;
        public int APTrderID;
        //先存下來SymboID, 不然會當用接回報續單的時候抓不到
        public string ApSymboID;
        public string ApSymbolKey;
        public string StrategyName
        {
            get { return this.StrategyName_; }
            set { this.StrategyName_ = value; }
        }
        //MCOrderID-->BrokerSymbolName
        public SortedList<int, string> MCOrderIDstoSymbol = new SortedList<int, string>();
    
        public SortedList<string, PositionInfo> PositionInfos = new SortedList<string, PositionInfo>();
        public bool isOCOGruper = false;

        public bool isChgOrders = false;
  
        /// <summary>
        /// 帳戶OpenPL
        /// </summary>
        public double AccountOpenPL = 0;
  
        

        public ApTraderInfo(string account, int mcTraderID, int apTraderID, string  strategAName)
        {
            this.Account = account;
            this.MCTraderID = mcTraderID;
            this.APTrderID = apTraderID;
            this.StrategyName_ = strategAName;
        }
    }
    public class PositionInfo
    {
        private int Position_ = 0;
        private double BigPointValue_ = 0;
        private double CurrentPrice_ = 0;
        //成本
        public double totalAmount_ = 0;
        public string BrokerSymbolName;

        public double CurrentPrice
        {
            get
            {
                return CurrentPrice_;
            }
            set
            {
                CurrentPrice_ = value;
            }
        }

        /// <summary>
        /// A zero value triggers a lookup from BrokerSymbolName and is cached. If the lookup also
        /// yields 0, it repeats on every read.
        /// </summary>
        public double BigPointValue
        {
            get
            {
                if (this.BigPointValue_ == 0)
                {
                    MTPA_MCSymbolInfo2 carWay;
                    carWay = new MTPA_MCSymbolInfo2();
                    MCTPTools.MakeMCSymbolInfo2(ref carWay, BrokerSymbolName);
                    this.BigPointValue_ = carWay.BigPointValue;
                    return carWay.BigPointValue;
                }
                else
                {
                    return this.BigPointValue_;
                }
            }
            set
            {
                this.BigPointValue_ = value;
            }
        }

        public int Position
        {
            get {
                return this.Position_;
            }

            set {
                this.Position_ = value; 
            }
        }

        /// <summary>
        /// Cost divided by position, e.g. 200 over 2 gives 100. Falls back to the current price
        /// when either is zero.
        /// </summary>
        public double AvgPrice
        {
            get
            {
                if (totalAmount_ != 0 && this.Position_ != 0)
                {
                    return totalAmount_ / Position_;
                }
                else
                {
                    return CurrentPrice_;
                }
            }
        }

        /// <summary>
        /// For price 105, position 2, cost 200 and big point value 50: (210 − 200) × 50 = 500.
        /// </summary>
        public double OpenPL
        {
            get { return (CurrentPrice * this.Position - totalAmount_) * this.BigPointValue; }
        }

    }
}

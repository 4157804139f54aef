namespace CynoDor.BridaRoServiceRef {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="HBar", Namespace="http://schemas.datacontract.org/2004/07/DalbeVia")]
    [System.SerializableAttribute()]
    public class HBar : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double CloseField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double HighField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double LowField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double OpenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime TimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int VolumeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Close {
            get {
                return this.CloseField;
            }
            set {
                if ((this.CloseField.Equals(value) != true)) {
                    this.CloseField = value;
                    this.RaisePropertyChanged("Close");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double High {
            get {
                return this.HighField;
            }
            set {
                if ((this.HighField.Equals(value) != true)) {
                    this.HighField = value;
                    this.RaisePropertyChanged("High");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Low {
            get {
                return this.LowField;
            }
            set {
                if ((this.LowField.Equals(value) != true)) {
                    this.LowField = value;
                    this.RaisePropertyChanged("Low");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Open {
            get {
                return this.OpenField;
            }
            set {
                if ((this.OpenField.Equals(value) != true)) {
                    this.OpenField = value;
                    this.RaisePropertyChanged("Open");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Time {
            get {
                return this.TimeField;
            }
            set {
                if ((this.TimeField.Equals(value) != true)) {
                    this.TimeField = value;
                    this.RaisePropertyChanged("Time");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Volume {
            get {
                return this.VolumeField;
            }
            set {
                if ((this.VolumeField.Equals(value) != true)) {
                    this.VolumeField = value;
                    this.RaisePropertyChanged("Volume");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DOMData", Namespace="http://schemas.datacontract.org/2004/07/DalbeVia")]
    [System.SerializableAttribute()]
    public class DOMData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double LastField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DOMLevel[] LevelsField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Last {
            get {
                return this.LastField;
            }
            set {
                if ((this.LastField.Equals(value) != true)) {
                    this.LastField = value;
                    this.RaisePropertyChanged("Last");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DOMLevel[] Levels {
            get {
                return this.LevelsField;
            }
            set {
                if ((object.ReferenceEquals(this.LevelsField, value) != true)) {
                    this.LevelsField = value;
                    this.RaisePropertyChanged("Levels");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DOMLevel", Namespace="http://schemas.datacontract.org/2004/07/DalbeVia")]
    [System.SerializableAttribute()]
    public class DOMLevel : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double AskField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int AskSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double BidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BidSizeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Ask {
            get {
                return this.AskField;
            }
            set {
                if ((this.AskField.Equals(value) != true)) {
                    this.AskField = value;
                    this.RaisePropertyChanged("Ask");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AskSize {
            get {
                return this.AskSizeField;
            }
            set {
                if ((this.AskSizeField.Equals(value) != true)) {
                    this.AskSizeField = value;
                    this.RaisePropertyChanged("AskSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Bid {
            get {
                return this.BidField;
            }
            set {
                if ((this.BidField.Equals(value) != true)) {
                    this.BidField = value;
                    this.RaisePropertyChanged("Bid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BidSize {
            get {
                return this.BidSizeField;
            }
            set {
                if ((this.BidSizeField.Equals(value) != true)) {
                    this.BidSizeField = value;
                    this.RaisePropertyChanged("BidSize");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace CynoDor.BridaRoServiceRef {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BridaRoServiceRef.IBridaRoService", CallbackContract=typeof(CynoDor.BridaRoServiceRef.IBridaRoServiceCallback))]
    public interface IBridaRoService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/Register", ReplyAction="http://tempuri.org/IBridaRoService/RegisterResponse")]
        void Register(string clientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/UnRegister", ReplyAction="http://tempuri.org/IBridaRoService/UnRegisterResponse")]
        void UnRegister(string clientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/Connect", ReplyAction="http://tempuri.org/IBridaRoService/ConnectResponse")]
        bool Connect(ConnectionParams connParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/AccountsList", ReplyAction="http://tempuri.org/IBridaRoService/AccountsListResponse")]
        string[] AccountsList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/PlaceOrder", ReplyAction="http://tempuri.org/IBridaRoService/PlaceOrderResponse")]
        int PlaceOrder(string symbol, string account, CynoDor.BridaRoServiceRef.Order order);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/CancelOrder", ReplyAction="http://tempuri.org/IBridaRoService/CancelOrderResponse")]
        bool CancelOrder(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/AddTicker", ReplyAction="http://tempuri.org/IBridaRoService/AddTickerResponse")]
        void AddTicker(string hash, string ticker);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/SymbolByHash", ReplyAction="http://tempuri.org/IBridaRoService/SymbolByHashResponse")]
        CynoDor.BridaRoServiceRef.Symbol SymbolByHash(string hash);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/DataSubscribe", ReplyAction="http://tempuri.org/IBridaRoService/DataSubscribeResponse")]
        void DataSubscribe(CynoDor.BridaRoServiceRef.Symbol symbol);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/DataUnsubscribe", ReplyAction="http://tempuri.org/IBridaRoService/DataUnsubscribeResponse")]
        void DataUnsubscribe(CynoDor.BridaRoServiceRef.Symbol symbol);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/HistorySubscribe", ReplyAction="http://tempuri.org/IBridaRoService/HistorySubscribeResponse")]
        void HistorySubscribe(CynoDor.BridaRoServiceRef.Symbol symbol, int id, int res, int resSize, System.DateTime from, System.DateTime to, string sessTZinfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/DOMSubscribe", ReplyAction="http://tempuri.org/IBridaRoService/DOMSubscribeResponse")]
        void DOMSubscribe(int id, CynoDor.BridaRoServiceRef.Symbol symbol);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/DOMUnsubscribe", ReplyAction="http://tempuri.org/IBridaRoService/DOMUnsubscribeResponse")]
        void DOMUnsubscribe(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/SearchSymbols", ReplyAction="http://tempuri.org/IBridaRoService/SearchSymbolsResponse")]
        void SearchSymbols(string pattern);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribe", ReplyAction="http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribeResponse")]
        void MarketPositionUpdatesSubscribe(string account);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/OrderUpdatesSubscribe", ReplyAction="http://tempuri.org/IBridaRoService/OrderUpdatesSubscribeResponse")]
        void OrderUpdatesSubscribe(string account);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribe", ReplyAction="http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribeResponse")]
        void BalanceUpdatesSubscribe(string account);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class BridaRoServiceClient : System.ServiceModel.DuplexClientBase<IBridaRoService>, IBridaRoService {
        
        public BridaRoServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public BridaRoServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public BridaRoServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public BridaRoServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public BridaRoServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Register(string clientID) {
            base.Channel.Register(clientID);
        }
        
        public void UnRegister(string clientID) {
            base.Channel.UnRegister(clientID);
        }
        
        public bool Connect(ConnectionParams connParams) {
            return base.Channel.Connect(connParams);
        }
        
        public string[] AccountsList() {
            return base.Channel.AccountsList();
        }
        
        public int PlaceOrder(string symbol, string account, CynoDor.BridaRoServiceRef.Order order) {
            return base.Channel.PlaceOrder(symbol, account, order);
        }
        
        public bool CancelOrder(int id) {
            return base.Channel.CancelOrder(id);
        }
        
        public void AddTicker(string hash, string ticker) {
            base.Channel.AddTicker(hash, ticker);
        }
        
        public CynoDor.BridaRoServiceRef.Symbol SymbolByHash(string hash) {
            return base.Channel.SymbolByHash(hash);
        }
        
        public void DataSubscribe(CynoDor.BridaRoServiceRef.Symbol symbol) {
            base.Channel.DataSubscribe(symbol);
        }
        
        public void DataUnsubscribe(CynoDor.BridaRoServiceRef.Symbol symbol) {
            base.Channel.DataUnsubscribe(symbol);
        }
        
        public void HistorySubscribe(CynoDor.BridaRoServiceRef.Symbol symbol, int id, int res, int resSize, System.DateTime from, System.DateTime to, string sessTZinfo) {
            base.Channel.HistorySubscribe(symbol, id, res, resSize, from, to, sessTZinfo);
        }
        
        public void DOMSubscribe(int id, CynoDor.BridaRoServiceRef.Symbol symbol) {
            base.Channel.DOMSubscribe(id, symbol);
        }
        
        public void DOMUnsubscribe(int id) {
            base.Channel.DOMUnsubscribe(id);
        }
        
        public void SearchSymbols(string pattern) {
            base.Channel.SearchSymbols(pattern);
        }
        
        public void MarketPositionUpdatesSubscribe(string account) {
            base.Channel.MarketPositionUpdatesSubscribe(account);
        }
        
        public void OrderUpdatesSubscribe(string account) {
            base.Channel.OrderUpdatesSubscribe(account);
        }
        
        public void BalanceUpdatesSubscribe(string account) {
            base.Channel.BalanceUpdatesSubscribe(account);
        }
    }
}

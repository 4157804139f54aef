/*
 * Builds the history subscriber that matches a request's resolution: daily, tick or minute. Each
 * private subclass derives from HSubscriber over its own record type (SBarEx for days, STick for
 * ticks, SBar for minutes). Each overrides only SendData, which hands the whole array to the sink
 * in a single OnHData call.
 */
namespace ElsaVia {
    using MPSCLib;
    using IxteTo.DataFeeds;
    using System;
    internal class HSubscribersFactory {
        /// <summary>
        /// Resolutions are tested as day, then tick, then minute, and every subscriber gets the
        /// same parameters, control and connection manager passed in here.
        /// </summary>
        public static Subscriber Create(HTransactionParams transactionParams, AxMPSC mpsc, ConnectionManager connector) {
            if (Resolution.eR_DAY == transactionParams.Resolution) {
                return new HDailySubscriber(transactionParams, mpsc, connector);
            }
            if (Resolution.eR_TICK == transactionParams.Resolution) {
                return new HTickSubscriber(transactionParams, mpsc, connector);
            }
            if (Resolution.eR_MINUTE == transactionParams.Resolution) {
                return new HMinuteSubscriber(transactionParams, mpsc, connector);
            }
            // Any other resolution ends in NotSupportedException, so a caller never receives a
            // default subscriber.
            throw new NotSupportedException("Unsupported history resolution " + transactionParams.Resolution);
        }
        private class HMinuteSubscriber : HSubscriber<SBar> {
            public HMinuteSubscriber(TransactionParams transactionParams, AxMPSC mpsc, ConnectionManager connectionManager) : base(transactionParams, mpsc, connectionManager) {
            }
            protected override void SendData(IHDataSink sink, SBar[] bars) {
                sink.OnHData(bars);
            }
        }
        private class HDailySubscriber : HSubscriber<SBarEx> {
            public HDailySubscriber(TransactionParams transactionParams, AxMPSC mpsc, ConnectionManager connectionManager) : base(transactionParams, mpsc, connectionManager) {
            }
            protected override void SendData(IHDataSink sink, SBarEx[] bars) {
                sink.OnHData(bars);
            }
        }
        private class HTickSubscriber : HSubscriber<STick> {
            public HTickSubscriber(TransactionParams transactionParams, AxMPSC mpsc, ConnectionManager connectionManager) : base(transactionParams, mpsc, connectionManager) {
            }
            protected override void SendData(IHDataSink sink, STick[] bars) {
                sink.OnHData(bars);
            }
        }
    }
}

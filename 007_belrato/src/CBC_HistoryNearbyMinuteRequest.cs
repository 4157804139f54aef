/*
 * Wraps a nearby-minute history request with a transaction ID, which stays -1 until SetTransID is
 * called, so that callbacks can be matched to the requestor.
 */
namespace belrato
{
    using ddfplus.Historical.Client;

    public class CBC_HistoryNearbyMinuteRequest : NearbyMinuteRequest, IBC_HistoryRequest
    {
        protected long m_TransID;

        public CBC_HistoryNearbyMinuteRequest() : base()
        {
            this.SetTransID(-1);
        }

        public void SetTransID(long TransID)
        {
            this.m_TransID = TransID;
        }

        public long GetTransID()
        {
            return this.m_TransID;
        }

        public string GetReqSymb()
        {
            // Unlike the other request types, this adds an '@' prefix, so Symbol "ZC" returns
            // "@ZC".
            return "@" + Symbol;
        }
    }
}

namespace belrato
{
    using ddfplus.Historical.Client;

    /// <summary>
    /// Custum request object to hold the transID - used to map callbacks to the requestor.
    /// </summary>
    public class CBC_HistoryEODRequest : EODRequest, IBC_HistoryRequest
    {
        protected long m_TransID;

        public CBC_HistoryEODRequest(EODData data)
            : base(data)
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
            return Symbol;
        }
    }
}

namespace IxteTo.Broker
{
    // values of the host's order statuses
    public enum EOrderState : int
    {
        Unknown = 0,
        Active = 1,
        PartlyFilled = 2,
        Filled = 3,
        WaitingCancel = 4,
        Cancelled = 5,
        BrokerDenied = 6,
    }
}

namespace IxteTo.Broker
{
    // values of the host's order statuses
    public enum EOrderState : int
    {
        Unknown = 0,
        Active = 1,
        PartlyFilled = 2,
        Filled = 3,
        BrokerDenied = 4,
        Cancelled = 5,
        WaitingCancel = Active,   // the host has no status of its own for it: the order is still working
    }
}

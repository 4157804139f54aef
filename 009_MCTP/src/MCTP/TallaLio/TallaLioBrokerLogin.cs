namespace MCTP.TallaLio
{
    // the broker's sign-in: the OEM sign-in service as it is
    public class TallaLioBrokerLogin : Fenvivia.BrokerLogin
    {
    }
}

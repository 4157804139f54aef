/*
 * Defines nine order states, from None through cancel sending, new-order sending, pre-submitted,
 * submitted and partial or full fill to Rejected, numbered 0 to 8 in declaration order.
 */
using System.Windows.Forms;


using Microsoft.Win32;

using acMultiBroker;
using Cubic.Fenvivia;
using Cubic.Fenvivia.Data;
using Fenvivia;
using Fenvivia.Logging;
using Cubic.Fenvivia.Layout;
using Fenvivia.Remote;

using Cubic.CSTC.XSim64;
using Cubic.CSTC.XSim;
using Cubic.CSTC.Broker.XSim64;
using Cubic.CSTC.Base;
using Cubic.CSTC.Gateway;

using XSim;
using XSim64;

using Cubic.Logging;

using Cubic.Dialogs;

namespace MCTP
{
    public enum WashOrderStatus
    {
        None,
        CancelSending,
        Canceled,
        NewOrderSending,
        PreSubmitted,
        Submitted,
        PartialFilled,
        FullFilled,
        Rejected
    }
}

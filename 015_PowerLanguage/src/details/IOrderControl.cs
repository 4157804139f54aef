/*
 * Contract that registers an Order in return for an int and generates an SOrder.
 */
using PowerLanguage;
using ATCenterProxy.interop;

namespace PowerLanguage.details {
    public interface IOrderControl {
        int RegisterOrder(Order info);
        void GenerateOrder(SOrder order);
    }
}

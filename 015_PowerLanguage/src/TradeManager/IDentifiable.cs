/*
 * Contract for objects that expose a read-only string ID.
 */
using System;
using ATCenterProxy.interop;

namespace PowerLanguage.TradeManager
{    
    public interface IDentifiable
    {
        String ID { get; }
    }    
}

/*
 * Declares the generic data-source contract that the order, position and log collections extend.
 * It has batch-change and reload events, Added, Changed and Deleted events that carry arrays of
 * items, a DeletedAll event, the current Items and an ID comparison.
 */
using ATCenterProxy.interop;
using System;

namespace PowerLanguage.TradeManager
{
    public delegate void TItemsChanged<T>(params T[] _items);
    
    public interface  IDataSource <T>
    {
        #region | Events |
        event EventHandler StartChanging;
        event EventHandler FinishChanging;
        event EventHandler ReloadStarted;
        event EventHandler ReloadFinished;
        
        event TItemsChanged <T> Added;
        event TItemsChanged <T> Changed;
        event TItemsChanged <T> Deleted;
        event EventHandler      DeletedAll;
        #endregion

        T[] Items { get; }        
        Int32 CompareToByID(T left, T right);
    }
}

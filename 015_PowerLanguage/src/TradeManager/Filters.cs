/*
 * Filter contracts share the CurrentChanged event of IBaseFilterNotify. A date filter holds a
 * From/To range that Set takes as a pair. A generic filter exposes its current value, the
 * available Values and a CurrentIsAll flag, and list filters add change and reload events.
 */
using System;

namespace PowerLanguage.TradeManager
{
    public interface IDateTimeFilter : IBaseFilterNotify
    {
        DateTime From { get; set; }
        DateTime To { get; set; }

        void Set(DateTime from, DateTime to);
    }

    public interface IBaseFilterNotify
    {
        #region | Events |
        event EventHandler CurrentChanged;
        #endregion
    }
    
    public interface IBaseFilter<T> : IBaseFilterNotify
    {
        T CurrentValue { get; set; }
        Boolean CurrentIsAll { get; }
        T[] Values { get; }        
    }

    public interface IListFilter<T> : IBaseFilter<T>, IBaseFilterNotify
    {
        #region | Events |
        event EventHandler StartChanging;
        event EventHandler FinishChanging;
        event EventHandler ReloadStarted;
        event EventHandler ReloadFinished;
        #endregion

        Boolean ResetEmptyFilter2Default { set; }
    }    
}

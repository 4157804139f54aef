/*
 * Wraps one trade-manager log item from the interop layer as an immutable value for display. The
 * constructor copies the item's fields once, and read-only properties expose them. The
 * System.ComponentModel attributes give grid-style views their column captions and hide the raw
 * Category and ID, while CategoryStr supplies the category text that is shown instead.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ATCenterProxy.interop;

namespace PowerLanguage.TradeManager
{
    public struct Log:IDentifiable
    {
        /// <summary>
        /// Chaining to this() zeroes every backing field first, which a struct constructor needs
        /// before it may call auto-property setters.
        /// </summary>
        public Log(ITC_LogItem item)
            : this()
        {
            Time = item.Time;
            // The invariant culture keeps the ID text the same whatever culture the current thread
            // uses.
            ID = item.ID.ToString(CultureInfo.InvariantCulture);
            Symbol = item.Symbol;
            Profile = item.Broker;
            Text = item.Message;
            Category = item.Category;
            Source = item.Source;
        }

        [DisplayName("Date/Time")]
        public DateTime Time
        {
            get;
            private set;
        }

        [DisplayName("Category")]
        public string CategoryStr
        {
            get
            {
                // Any category other than the three listed throws when this column is read, not
                // when the log value is built.
                switch (Category)
                {
                    case ETM_MessageCategory.ETM_Information:
                        return "Information";
                    case ETM_MessageCategory.ETM_Warning:
                        return "Warning";
                    case ETM_MessageCategory.ETM_Error:
                        return "Error";
                    default:
                        throw new ArgumentOutOfRangeException(Category.ToString());
                }
            }
        }

        public string Profile
        {
            get;
            private set;
        }

        [DisplayName("Instrument")]
        public string Symbol
        {
            get;
            private set;
        }

        [DisplayName("Strategy")]
        public string Source
        {
            get;
            private set;
        }

        [DisplayName("Message")]
        public string Text
        {
            get;
            private set;
        }

        [Browsable(false)]
        public ETM_MessageCategory Category
        {
            get;
            private set;
        }

        [Browsable(false)]
        public string ID
        {
            get;
            private set;
        }
    }
}

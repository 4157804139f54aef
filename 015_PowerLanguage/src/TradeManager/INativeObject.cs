using System;

namespace PowerLanguage.TradeManager
{
    /// <summary>Provides native layer object</summary>
    /// <remarks>
    /// Can be useful only for extended interop
    /// </remarks>
    public interface INativeObject
    {
        /// <summary>Native layer object</summary>
        Object Object { get; }
    }
}

/*
 * Declares delegate types for a parameterless action and for a symbol search that takes a pattern
 * string.
 */
using System.Collections;                       // IEnumerator is here
using System.Reflection;                        // for MethodInfo
using IxteTo;
using IxteTo.Configuration;
using IxteTo.Logger;
using IxteTo.DataFeeds;
using IxteTo.QuoteExtentions;
using CynoDor.BridaRoServiceRef;
namespace CynoDor
{
	#region Request / Response
	public delegate void action();
	public delegate void search_symbols(string pattern);

	#endregion
}

/*
 * Lets a history request store and report its Int64 TransID and symbol.
 */
using System;

namespace belrato
{
	public interface IBC_HistoryRequest
	{
		void	SetTransID(Int64 TransID);
		Int64	GetTransID();
		String	GetReqSymb();
	}
}

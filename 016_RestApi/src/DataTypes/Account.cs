/*
 * Account data whose AccountProperties getter joins the names in accountPropertyName into one
 * string.
 */
using System;
using System.Collections.Generic;

namespace RestApi.DataTypes
{
	/// Data Type for Account
	public class Account
	{
		/// Account ID
		public int accountId { get; set; }
		/// Account name
		public string accountName { get; set; }
		/// List of individual account properties, currently not used for this type of account
		public List<string> accountPropertyName;
		/// Qccount currency, only USD at the moment
		public string accountCurrency { get; set; }
		/// Account margin rate, allowed min = 0.02, assumes leverage of 50:1
		public double marginRate { get; set; }
		/// generates a string representation of individual account properties
		public string AccountProperties
		{
			get
			{
				string Result = "";
				// Names are appended with no separator, so ["a","b"] gives "ab"; an empty list
				// gives an empty string, and a null list throws.
				foreach(string i  in accountPropertyName)
				{
					Result += i;
				}
				return Result;
			}
		}
	};
}

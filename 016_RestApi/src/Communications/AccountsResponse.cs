/*
 * Holds the list of accounts parsed from a GET Accounts response, with nothing else.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
    /// Used to Parse response from GET Accounts
    internal class AccountsResponse
    {
        public List<Account> accounts { get; set; }
    };
}

/*
 * Maps currency abbreviations to display signs using a static table filled once in the static
 * constructor. SignByAbbr returns the sign when the code is found and otherwise returns the
 * abbreviation unchanged.
 */
using System.Collections.Generic;

namespace PowerLanguage
{
    public static class CurrencyUtils
    {
        /// <summary>
        /// The lookup is case-sensitive because the dictionary uses the default comparer: "USD"
        /// gives "$", but "usd" comes back as "usd". A null abbr makes TryGetValue throw.
        /// </summary>
        public static string SignByAbbr(string abbr)
        {
            string result;
            if (s_codes.TryGetValue(abbr, out result))
                return result;
            return abbr;
        }

        static CurrencyUtils()
        {
            // "None" maps to an empty string, so callers get no sign. Several codes share a sign;
            // for example USD, AUD and NZD all give "$".
            s_codes["None"] = string.Empty;
            s_codes["USD"] = "$";
            s_codes["EUR"] = "€";
            s_codes["JPY"] = "¥";
            s_codes["YEN"] = "¥";
            s_codes["GBP"] = "£";
            s_codes["STG"] = "£";
            s_codes["CHF"] = "Fr.";
            s_codes["SWF"] = "Fr.";
            s_codes["SFR"] = "Fr.";
            s_codes["AUD"] = "$";
            s_codes["CAD"] = "C$";
            s_codes["SEK"] = "kr";
            s_codes["HKD"] = "HK$";
            s_codes["NOK"] = "kr";
            s_codes["NZD"] = "$";
            s_codes["MXN"] = "Mex$";
            s_codes["SGD"] = "S$";
            s_codes["KRW"] = "₩";
            s_codes["ZAR"] = "R";
            s_codes["DKK"] = "kr";
            s_codes["RUB"] = "р.";
            s_codes["RUR"] = "р.";
        }

        static readonly Dictionary<string, string> s_codes = new Dictionary<string, string>();
    }
}

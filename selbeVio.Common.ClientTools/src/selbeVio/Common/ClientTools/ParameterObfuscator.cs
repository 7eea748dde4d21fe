/*
 * Returns a copy of a query string in which the values of matching attribute parameters are
 * replaced with the same number of asterisks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace selbeVio.Common.ClientTools
{
    public class ParameterObfuscator
    {
        public static string ObscureAttributeValues(string parameters, String[] matchNames)
        {
            string[] parametersSplit = parameters.Split(new string[] { "?", "&" }, StringSplitOptions.RemoveEmptyEntries);
            List<String> obscuredParameters = new List<string>();
            foreach (String parameter in parametersSplit)
            {
                var keyValSplit = parameter.Split('=');
                if (string.Compare(keyValSplit[0], "attribute", true) == 0)
                {
                    var attributeParts = keyValSplit[1].Split(':');
                    // Parameter names are compared ignoring case, but the attribute name is
                    // matched with a case-sensitive substring test: with matchNames {"pass"},
                    // "attribute=userpass:abc" becomes "attribute=userpass:***".
                    if (matchNames.Any<String>(matchName => CultureInfo.InvariantCulture.CompareInfo.IndexOf(attributeParts[0], matchName) >= 0))
                    {
                        string strObs = new string('*', attributeParts[1].Length);
                        obscuredParameters.Add(keyValSplit[0] + "=" + attributeParts[0] + ":" + strObs);
                    }
                    else
                    {
                        obscuredParameters.Add(parameter);
                    }
                }
                else
                {
                    obscuredParameters.Add(parameter);
                }
            }
            // The result always starts with "?" and uses "&" between parameters, so an empty input
            // yields just "?".
            return "?" + string.Join("&", obscuredParameters.ToArray());
        }
    }
}

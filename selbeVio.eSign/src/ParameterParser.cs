/*
 * Turns the program's startup input into option sets. ParseStartupArguments reads one
 * query-string-style text into a NameValueCollection, taking it from the first command-line
 * argument or else from a command file. The Get methods then each pick their keys from that
 * collection. GetSignerOptions and GetAttributeOptions read name:value entries through
 * SeperateValuesToCollection, GetOpenOptions collects file paths, and GetStartupOptions takes
 * every other key. Keys are matched lowercase, and for a repeated signer or startup key the first
 * value is kept.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using selbeVio.Common.ClientTools;
using System.Collections.ObjectModel;

namespace selbeVio.eSign
{
    public class ParameterParser
    {
        
        #region Properties

        /// <summary>
        /// Quotes and spaces are stripped from both ends of names and values in
        /// SeperateValuesToCollection; a new array is built on every get.
        /// </summary>
        public static char[] TrimChars
        {
            get { return new char[] {'\"', ' '}; }
        }

        #endregion

        /// <summary>
        /// Returns the arguments allowed at startup QA versions are dependent upon QA Mode setting
        /// </summary>
        /// <param name="args">The startup arguments</param>
        /// <returns>A NameValueCollection of startup arguments and values</returns>
        public static NameValueCollection ParseStartupArguments(ReadOnlyCollection<string> args)
        {
            string startupParameters = null;
            NameValueCollection startupArguments = new NameValueCollection();

            Log.WriteEntry(2, "Enter ParseStartupArguments()");

            // Each raw argument is logged only in a QA mode, with the Primary and Secondary
            // attribute values obscured; null or empty arguments are logged as they are.
            if (EsignEnvironment.QALevel > EsignEnvironment.QAMode.Disabled)
            {
                for (int counter = 0; counter <= args.Count - 1; counter++)
                {
                    string loggedArgument = string.IsNullOrEmpty(args[counter]) ? args[counter] : ParameterObfuscator.ObscureAttributeValues(args[counter], new string[] { "Primary", "Secondary" });
                    Log.WriteEntry(99, string.Format("Startup argument {0}: {1}", counter, loggedArgument));
                }
            }

            // A non-empty first argument wins and any further arguments are ignored; the command
            // file is read only when the first argument is missing or empty.
            if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
            {
                Log.WriteEntry(3, "Reading command line...");
                startupParameters = args[0];
            }
            else if (System.IO.File.Exists(EsignEnvironment.CommandArgFilePath))
            {
                Log.WriteEntry(3, "Reading command file...");
                startupParameters = System.IO.File.ReadAllText(EsignEnvironment.CommandArgFilePath);
                try
                {
                    // The command file is kept in QA modes and removed otherwise; a failed delete
                    // is swallowed so startup goes on.
                    if (EsignEnvironment.QALevel == EsignEnvironment.QAMode.Disabled)
                    {
                        System.IO.File.Delete(EsignEnvironment.CommandArgFilePath);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!string.IsNullOrEmpty(startupParameters))
            {
                // Only the obscured form of the parameters reaches the log, while the unobscured
                // text is what gets parsed.
                string obfuscatedStr = ParameterObfuscator.ObscureAttributeValues(startupParameters, new string[] { "Primary", "Secondary" });

                Log.WriteEntry(3, "Activation data is " + obfuscatedStr + " ");

                // Parses text like "signer=buyer:1&open=a.pdf" into keys and values, URL-decoding
                // them; with nothing to parse, an empty collection is returned.
                startupArguments = System.Web.HttpUtility.ParseQueryString(startupParameters);
            }

            Log.WriteEntry(2, "Exit ParseStartupArguments()");

            return startupArguments;
        }

        /// <summary>
        /// Gets the startup options along with their values
        /// </summary>
        /// <param name="startupArguments">The NameValueCollection of startup arguments</param>
        /// <returns>A Dictionary of startup arguments and values</returns>
        public static Dictionary<string, string> GetStartupOptions(NameValueCollection startupArguments)
        {
            var lowerKey = "";
            var startupOptions = new Dictionary<string, string>();

            // AllKeys can hold null, as for a query segment with no '='; such keys are skipped
            // here and in the other Get methods.
            foreach (string key in startupArguments.AllKeys)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    lowerKey = key.ToLower();
                    //signer and attribute will be processed differently
                    if (lowerKey != "signer" && lowerKey != "attribute" && lowerKey != "open")
                    {
                        // A key may carry several values. For "mode=a&mode=b", "mode" gets "a" and
                        // "b" is logged as ignored.
                        foreach (string val in startupArguments.GetValues(key))
                        {
                            if (startupOptions.ContainsKey(key.ToLower()))
                            {
                                Log.WriteEntry(3, "Ignoring duplicate startup key=" + key + ", value=" + val);
                            }
                            else
                            {
                                Log.WriteEntry(3, "Startup key=" + key + ", value=" + val);
                                // Keys are stored lowercase, so callers look options up by
                                // lowercase name.
                                startupOptions.Add(key.ToLower(), val);
                            }
                        }
                    }
                }
            }
            return startupOptions;
        }

        /// <summary>
        /// Gets the attribute options along with their values
        /// </summary>
        /// <param name="startupArguments">The NameValueCollection of startup arguments</param>
        /// <returns>A Dictionary of attribute names and values</returns>
        public static Dictionary<string, string> GetAttributeOptions(NameValueCollection startupArguments)
        {
            NameValueCollection attributes = null;
            Dictionary<string, string> attributeOptions = new Dictionary<string, string>();
            string attrName = "";

            // Includes multiple attribute:=xxx values for all attributes or an attribute named 'attribute' with each attribute=value (overriding all)
            foreach (string key in startupArguments.AllKeys)
            {
                if (!string.IsNullOrEmpty(key) && key.ToLower() == "attribute")
                {
                    // Each value is split at its first colon, so "attribute=Color:Red" yields the
                    // name "color" and the value "Red".
                    attributes = SeperateValuesToCollection(startupArguments.GetValues(key));

                    foreach (string attr in attributes)
                    {
                        foreach (string thisValue in attributes.GetValues(attr))
                        {
                            // Names are stored with one leading underscore: "color" becomes
                            // "_color", and "_color" stays as it is.
                            if (attr.StartsWith("_"))
                            {
                                attrName = attr;
                            }
                            else
                            {
                                attrName = "_" + attr;
                            }
                            // The helper's boolean result only chooses which log line is written.
                            if (AttributeHelper.AddValueToCollection(attributeOptions, attrName, thisValue))
                            {
                                Log.WriteEntry(99, "Attribute attribute=" + attr + ", value=" + thisValue);
                            }
                            else
                            {
                                Log.WriteEntry(99, "Attribute attribute=" + attr + " skipped, value=" + thisValue);
                            }
                        }
                    }
                }
            }

            return attributeOptions;
        }

        /// <summary>
        /// Gets the Signer options along with their values
        /// </summary>
        /// <param name="startupArguments">The NameValueCollection of startup arguments</param>
        /// <returns>A Dictionary of signer arguments and values</returns>
        public static Dictionary<string, int> GetSignerOptions(NameValueCollection startupArguments)
        {
            int parsedValue = 0;
            NameValueCollection signers = null;
            Dictionary<string, int> signerOptions = new Dictionary<string, int>();

            foreach (string key in startupArguments.AllKeys)
            {
                if (!string.IsNullOrEmpty(key) && key.ToLower() == "signer")
                {
                    signers = SeperateValuesToCollection(startupArguments.GetValues(key));

                    // Iterating a NameValueCollection yields each distinct name once, and
                    // GetValues then returns all values given for it.
                    foreach (string signerType in signers)
                    {
                        foreach (string thisValue in signers.GetValues(signerType))
                        {
                            // Values that are not integers, such as "buyer:two", are dropped
                            // without a log line. For "signer=Buyer:2&signer=buyer:3" the result
                            // is buyer → 2, and the 3 is logged as ignored.
                            if (int.TryParse(thisValue, out parsedValue))
                            {
                                if (signerOptions.ContainsKey(signerType))
                                {
                                    Log.WriteEntry(3, string.Format("Ignoring duplicate signer={0}, value={1}", signerType, parsedValue));
                                }
                                else
                                {
                                    Log.WriteEntry(3, string.Format("Signer={0}, value={1}", signerType, parsedValue));
                                    // Unlike startup keys, the signer type here is already
                                    // lowercased by SeperateValuesToCollection.
                                    signerOptions.Add(signerType, parsedValue);
                                }
                            }
                        }
                    }
                }
            }

            return signerOptions;
        }

        /// <summary>
        /// Collects the values of every "open" key in order of first appearance.
        /// </summary>
        public static StringCollection GetOpenOptions(NameValueCollection startupArguments)
        {
            StringCollection files = new StringCollection();

            foreach (string key in startupArguments.AllKeys)
            {
                if (!string.IsNullOrEmpty(key) && key.ToLower() == "open")
                {
                    foreach (string val in startupArguments.GetValues(key))
                    {
                        // File paths are kept as given (their case names the file) and
                        // de-duplicated, and empty values are skipped.
                        if (!string.IsNullOrEmpty(val) && !files.Contains(val))
                        {
                            Log.WriteEntry(3, "Argument key=open, value=" + val);
                            files.Add(val);
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Turns name:value strings into a collection where one name can hold several values.
        /// </summary>
        private static NameValueCollection SeperateValuesToCollection(string[] value)
        {
            int colonIndex = 0;
            NameValueCollection seperatedValues = new NameValueCollection();

            for (int index = 0; index <= value.Length - 1; index++)
            {
                // Splits at the first colon only, so "a:b:c" gives the name "a" and the value
                // "b:c".
                colonIndex = value[index].IndexOf(":");
                // A value with no colon, or one starting with a colon, has no name and is dropped.
                if (colonIndex > 0)
                {
                    // The name is trimmed and lowercased while the value is only trimmed, so
                    // "\"Buyer\" : 2" gives "buyer" and "2".
                    seperatedValues.Add(value[index].Substring(0, colonIndex).Trim(TrimChars).ToLower(), value[index].Substring(colonIndex + 1).Trim(TrimChars));
                }
            }

            return seperatedValues;
        }
    }
}

/*
 * Splits a raw command-line string into tokens, groups the tokens into named options with values,
 * and writes options back as a command-line string. CommandLineToArgs tokenizes and strips quotes,
 * SplitCommandLine groups those tokens into CommandLineArgument objects, and ToCommandLine
 * reverses the process through each argument's ToString. The parser keeps no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace selbeVio.Common.ClientTools
{
	public class CommandLineParser
	{
        /// <summary>
        /// Only a space outside double quotes separates tokens, and runs of spaces give no empty
        /// tokens. For example /name "a b" -x gives /name, a b and -x.
        /// </summary>
        public static string[] CommandLineToArgs(string argumentString)
        {
            bool isInQuotes = false;

            // Escaped quotes become a carriage return first, so they neither toggle the quote
            // state nor get stripped as pairs; the last loop turns them back into quotes.
            StringBuilder argList = new StringBuilder(argumentString).Replace("\\\"", "\r");

            for (int i = 0; i <= argList.Length - 1; i++)
            {
                if (argList[i] == '\"')
                {
                    isInQuotes = !isInQuotes;
                }
                if (argList[i] == ' ' && !isInQuotes)
                {
                    argList[i] = '\n';
                }
            }

            string[] argSplit = argList.ToString().Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i <= argSplit.Length - 1; i++)
            {
                // Quote pairs are removed before the carriage returns are restored, so escaped
                // quotes survive as literal quotes.
                argSplit[i] = RemoveMatchingQuotes(argSplit[i]);
                argSplit[i] = argSplit[i].Replace("\r", "\"");
            }

            return argSplit;
        }

        /// <summary>
        /// Removes the first and last remaining quote together until at most one is left. For "a"b"
        /// the quotes at 0 and 4 go, leaving a"b. A string with no quotes has both indexes at -1
        /// and comes back unchanged.
        /// </summary>
        public static string RemoveMatchingQuotes(string stringToTrim)
        {
            int firstQuoteIndex = stringToTrim.IndexOf('\"');
            int lastQuoteIndex = stringToTrim.LastIndexOf('\"');

            while (firstQuoteIndex != lastQuoteIndex)
            {
                stringToTrim = stringToTrim.Remove(firstQuoteIndex, 1);
                stringToTrim = stringToTrim.Remove(lastQuoteIndex - 1, 1); //-1 for the first quote you removed.
                firstQuoteIndex = stringToTrim.IndexOf('\"');
                lastQuoteIndex = stringToTrim.LastIndexOf('\"');
            }

            return stringToTrim;
        }

        public static CommandLineArgument[] SplitCommandLine(string commandLine)
        {
            return SplitCommandLine(CommandLineToArgs(commandLine));
        }

        /// <summary>
        /// A token starting with / or - opens an option named by the rest of the token. Its values
        /// come from the text after its first =, or else from the following tokens up to the next
        /// option, with quotes trimmed. For -in a b /out=c the result is in with a and b, then out
        /// with c. Tokens before the first option or after an =-style option are dropped, and a
        /// repeated option gives a separate entry.
        /// </summary>
        public static CommandLineArgument[] SplitCommandLine(string[] args)
        {
            int i = 0;
            string argumentName = "";

            ArrayList argumentListContainer = new ArrayList();
            StringCollection argumentList = null;

            while (i < args.Length)
            {
                if (IsAnOptionString(args[i]))
                {
                    argumentName = args[i].Substring(1);
                    i++;
                    argumentList = new StringCollection();

                    if (argumentName.Contains("="))
                    {
                        // The value is read before the name is cut, because both use the first =;
                        // /a=b=c gives name a and value b=c.
                        argumentList.Add(argumentName.Substring(argumentName.IndexOf("=") + 1));
                        argumentName = argumentName.Substring(0, argumentName.IndexOf("="));
                    }
                    else
                    {
                        while (i < args.Length)
                        {
                            if (IsAnOptionString(args[i])) break;
                            argumentList.Add(args[i].Trim(new char[] { '\"' }));
                            i++;
                        }
                    }

                    string[] argumentsStringArray = new string[argumentList.Count];
                    argumentList.CopyTo(argumentsStringArray, 0);
                    argumentListContainer.Add(new CommandLineArgument(argumentName, argumentsStringArray));
                }
                else
                {
                    i++;
                }
            }

            CommandLineArgument[] arguments = new CommandLineArgument[argumentListContainer.Count];
            argumentListContainer.CopyTo(arguments, 0);

            return arguments;
        }

        /// <summary>
        /// Joins each argument's ToString with single spaces; an empty array gives an empty string,
        /// and only each argument's first value is written.
        /// </summary>
        public static string ToCommandLine(CommandLineArgument[] args)
        {
            CommandLineArgument argument = null;

            StringBuilder arguments = new StringBuilder();

            for (int i = 0; i <= args.Length - 1; i++)
            {
                argument = args[i];

                if (arguments.Length > 0)
                {
                    arguments.Append(" ");
                }

                arguments.Append(argument.ToString());
            }

            return arguments.ToString();
        }

        /// <summary>
        /// Determins if the specified stirng is an option string, supported commmands are "/" and "-"
        /// </summary>
        /// <param name="commandOption">The command line argument which we want to evaluate</param>
        /// <returns>Returns true if the argument starts with either "/" or "-"</returns>
        private static bool IsAnOptionString(string commandOption)
        {
            if (commandOption.StartsWith("/") || commandOption.StartsWith("-"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }

    public class CommandLineArgument
    {
        private string mArgumentName;
        private string[] mArgumentValues;

        public string ArgumentName
        {
            get { return mArgumentName; }
        }

        public string[] ArgumentValues
        {
            get { return mArgumentValues; }
        }

        public string GetSingleStringValue()
        {
            string strValue = string.Empty;

            if (mArgumentValues.Length != 0)
            {
                strValue = mArgumentValues[0];
            }

            return strValue;
        }

        /// <summary>
        /// A value of a b on name in becomes /in="a b", which CommandLineToArgs and
        /// SplitCommandLine read back as the same name and value; an empty or missing first value
        /// writes just /in.
        /// </summary>
        public override string ToString()
        {
            StringBuilder commandLineArgument = new StringBuilder();

            commandLineArgument.Append("/");
            commandLineArgument.Append(ArgumentName);

            //also add the values if they exist
            if (!string.IsNullOrEmpty(GetSingleStringValue()))
            {
                commandLineArgument.Append("=");
                //quote the string values
                commandLineArgument.Append("\"");
                commandLineArgument.Append(GetSingleStringValue());
                commandLineArgument.Append("\"");
            }

            return commandLineArgument.ToString();
        }

        //Constructors
        public CommandLineArgument(string argumentName, string[] argumentValues)
        {
            mArgumentName = argumentName;
            mArgumentValues = argumentValues;
        }
    }
}

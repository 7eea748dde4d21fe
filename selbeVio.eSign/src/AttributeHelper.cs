/*
 * Stores several values in one string by joining them with a separator character, and splits such
 * strings back apart. Values reach a form attribute from list box items, from DataSet tables or
 * from a string collection, and leave through CopyValues. A multi-value attribute collects every
 * value joined by the separator. A single-value attribute keeps only its first segment, which
 * CleanAttribute enforces before values are read or written.
 */
using System;
using System.Collections.Specialized;
using Microsoft.VisualBasic;
using selbeVio.Common.FormLibrary.Models;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace selbeVio.eSign
{
    public class AttributeHelper
    {
        /// <summary>
        /// Every join and split in this class uses this character, so a single value must not
        /// contain it.
        /// </summary>
        public const Char SeperatorChar = (char)3;
        /// <summary>
        /// Adds value to the separator-joined entry under key, comparing case-insensitively, and
        /// returns true only when something was added. Example: with the entry "a", value "A"
        /// returns false and leaves it unchanged, while value "b" turns it into "a", separator,
        /// "b". An empty key or value returns false at once.
        /// </summary>
        public static bool AddValueToCollection(Dictionary<string, string> collection, string key, string value)
        {
            bool valueIsAdded = false;

            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return valueIsAdded;
            }

            if (collection == null)
            {
                collection = new Dictionary<string, string>();
            }

            if (collection.ContainsKey(key))
            {
                string[] splitValue = collection[key].Split(SeperatorChar);
                bool found = false;
                for (int i = 0; i <= splitValue.Length - 1; i++)
                {
                    if (string.Compare(splitValue[i], value, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // An existing empty entry takes the value without a leading separator.
                    if (!string.IsNullOrEmpty(collection[key]))
                    {
                        collection[key] = collection[key] + SeperatorChar;
                    }

                    collection[key] = collection[key] + value;


                    valueIsAdded = true;
                }
            }
            else
            {
                collection.Add(key, value);
                valueIsAdded = true;
            }

            return valueIsAdded;
        }

        /// <summary>
        /// The foreach casts each list box item to string, so a non-string item throws
        /// InvalidCastException.
        /// </summary>
        public static void AddValues(ref FormAttributeModel toAttribute, System.Windows.Forms.ListBox.ObjectCollection values)
        {
            var strValues = new StringCollection();
            foreach (string curValue in values)
            {
                strValues.Add(curValue);
            }

            AddValues(toAttribute, strValues);
        }

        /// <summary>
        /// For each attribute, reads the table named after its columnName, collects the first
        /// column of every row except DBNull ones, and passes the result to the StringCollection
        /// overload.
        /// </summary>
        public static void AddValues(List<FormAttributeModel> formAttributes, DataSet attributeSet)
        {
            var values = new StringCollection();
            foreach (FormAttributeModel currentAttribute in formAttributes)
            {
                if (attributeSet.Tables.Contains(currentAttribute.columnName))
                {
                    foreach (DataRow curRow in attributeSet.Tables[currentAttribute.columnName].Rows)
                    {
                        if (!Information.IsDBNull(curRow[0]))
                        {
                            values.Add(curRow[0].ToString());
                        }
                    }

                    if (values.Count > 0)
                    {
                        AddValues(currentAttribute, values);
                        // The buffer is reused for every attribute, so clearing it keeps one
                        // attribute's rows out of the next.
                        values.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// For a multi-value attribute, appends all values to dataValue, with no separator before
        /// the first only when dataValue was empty. Example: an empty dataValue with B and C gives
        /// "B", separator, "C", and "A" gives "A", separator, "B", separator, "C". Duplicates are
        /// not filtered. A single-value attribute takes the first value only if it is still empty
        /// after cleaning.
        /// </summary>
        public static void AddValues(FormAttributeModel toAttribute, StringCollection values)
        {
            bool isFirstRow = false;
            StringBuilder displayString = new StringBuilder();

            if (toAttribute.multiValue)
            {
                if (string.IsNullOrEmpty(toAttribute.dataValue))
                {
                    isFirstRow = true;
                }

                foreach (string curValue in values)
                {
                    if (!isFirstRow)
                    {
                        displayString.Append(SeperatorChar);
                    }

                    displayString.Append(curValue);

                    isFirstRow = false;
                }

                toAttribute.dataValue += displayString.ToString();
            }
            else
            {
                //Don't want to overwrite dataValue on a single attribute
                //Just pick the first datarow in the collection

                CleanAttribute(toAttribute);
                if (string.IsNullOrEmpty(toAttribute.dataValue) && values.Count > 0)
                {
                    toAttribute.dataValue = values[0];
                }


            }
        }

        public static void CopyValues(FormAttributeModel sourceAttribute, ref StringCollection toCollection)
        {
            if (toCollection == null)
            {
                toCollection = new StringCollection();
            }

            if (sourceAttribute.multiValue)
            {
                string[] multiValues = GetMultiValues(sourceAttribute.dataValue);
                // GetMultiValues returns an empty array when there is no separator, so a plain
                // single value, or an empty or null dataValue, is added here whole.
                if (multiValues.Count() <= 1)
                {
                    toCollection.Add(sourceAttribute.dataValue);
                }
                else
                {
                    foreach (string value in multiValues)
                    {
                        toCollection.Add(value);
                    }
                }
            }
            else
            {
                CleanAttribute(sourceAttribute);
                toCollection.Add(sourceAttribute.dataValue);
            }
        }

        /// <summary>
        /// Returns an empty array, not a one-element array, when value is null, empty or has no
        /// separator. Otherwise returns every segment, empty ones included: "A", separator,
        /// separator, "B" gives "A", "", "B".
        /// </summary>
        public static string[] GetMultiValues(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains(SeperatorChar.ToString()))
                {
                    return value.Split(SeperatorChar);
                }
            }

            return new string[] { };
        }

        /// <summary>
        /// For a single-value attribute, keeps only the text before the first separator, so "A",
        /// separator, "B" becomes "A".
        /// </summary>
        public static void CleanAttribute(FormAttributeModel dirtyAttribute)
        {
            string[] values = null;
            if (dirtyAttribute.multiValue == false)
            {
                values = GetMultiValues(dirtyAttribute.dataValue);
                if (values.Count() > 0)
                {
                    dirtyAttribute.dataValue = values[0];
                }
            }
        }
    }
}

/*
 * Sorts items of type T by the value of one named property, ascending or descending. The value is
 * read by reflection on each item's runtime type. Descending order is built by negating the
 * ascending result, so both directions share one set of comparison rules.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;


namespace selbeVio.eSign
{
    public class PropertyComparer<T> : Comparer<T>
    {
        private PropertyDescriptor _property;
        private ListSortDirection _direction;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        /// <summary>
        /// Only the descriptor's Name is used. The property is looked up on each item's own type,
        /// not through the descriptor.
        /// </summary>
        public override int Compare(T xWord, T yWord)
        {
            // Get property values
            object xValue = GetPropertyValue(xWord, _property.Name);
            object yValue = GetPropertyValue(yWord, _property.Name);

            // Determine sort order
            if (_direction == ListSortDirection.Ascending)
            {
                return CompareAscending(xValue, yValue);
            }
            else
            {
                return CompareDescending(xValue, yValue);
            }

        }   // Compare

        public bool Equals(T xWord, T yWord)
        {
            return xWord.Equals(yWord);

        }   // Equals

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();

        }   // GetHashCode

        /// <summary>
        /// When the x value is IComparable its own CompareTo decides, with y passed as is.
        /// Otherwise, values that are equal give 0 and anything else falls back to an ordinal-free
        /// string comparison of their text forms.
        /// </summary>
        private int CompareAscending(object xValue, object yValue)
        {
            int result = 0;

            // If values implement IComparable
            if (xValue is IComparable)
            {
                result = ((IComparable)xValue).CompareTo(yValue);
            }
            // If they don't, just compare the strings; a null value compares as an empty string
            else if (object.Equals(xValue, yValue))
            {
                result = 0;
            }
            else
            {
                result = Convert.ToString(xValue).CompareTo(Convert.ToString(yValue));
            }

            return result;

        }   // CompareAscending

        private int CompareDescending(object xValue, object yValue)
        {
            // Example: values 3 and 5 give a negative ascending result, and multiplying by -1
            // makes it positive, so 5 sorts first.
            return CompareAscending(xValue, yValue) * -1;

        }   // CompareDescending

        private object GetPropertyValue(T value, string property)
        {
            // GetProperty returns null when the runtime type has no public property with that
            // name, and the chained GetValue call then throws.
            return value.GetType().GetProperty(property).GetValue(value, null);

        }   // GetPropertyValue

    }   // PropertyComparer
}

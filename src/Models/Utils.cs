/*
 * Helpers for comparing values and for binding optional query parameters. The ValueOrDbNull
 * overloads turn a missing value into DBNull.Value so the SQL sees NULL, and the equality helpers
 * treat two nulls as equal.
 */
using System;

namespace CalendarioReservas.Models
{
    public static class Utils
    {
        public static bool ArrayEquals(string[] a1, string[] a2)
        {
            if (ReferenceEquals(a1, a2))
                return true;

            // This is reached only when the references differ, so one null array and one non-null
            // array are unequal.
            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;

            return true;
        }

        public static bool NullAwareEquals(this object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
                return true;
            else if (obj1 != null && obj2 != null)
                return obj1.Equals(obj2);
            else
                return false;
        }

        public static object ValueOrDbNull(DateTime? value)
        {
            return value == null ? (object)DBNull.Value : (DateTime)value;
        }
        public static object ValueOrDbNull(string value)
        {
            // Empty strings become DBNull too, so an empty filter code means no filter in the
            // queries.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }
        public static object ValueOrDbNull(short? value)
        {
            return value == null ? (object)DBNull.Value : (short)value;
        }
        public static object ValueOrDbNull(int? value)
        {
            return value == null ? (object)DBNull.Value : (int)value;
        }
    }
}

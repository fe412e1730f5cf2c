/*
 * Converts a string to T through Convert.ChangeType and reports success instead of throwing. On
 * any failure it gives default(T) and false.
 */
using System;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public class ConvertEx
    {
        public static bool TryChangeType<T>(string value, out T val)
        {
            try
            {
                val = (T) Convert.ChangeType(value, typeof (T));
                return true;
            }
            catch (Exception)
            {
                val = default(T);
                return false;
            }
        }
    }
}

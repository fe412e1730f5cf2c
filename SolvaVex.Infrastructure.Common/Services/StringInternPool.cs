/*
 * Keeps one shared instance per distinct string value. Intern returns the first instance stored
 * for an equal value, so later equal strings map to it until Clear empties the pool.
 */
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.Services
{
    public class StringInternPool
    {
        public string Intern(string item)
        {
            string result;
            if (!_contents.TryGetValue(item, out result))
            {
                _contents[item] = item;
                result = item;
            }

            return result;
        }

        public void Clear() 
        {
            _contents.Clear();
        }

        private readonly Dictionary<string, string> _contents = new Dictionary<string, string>(10 * 1000);
    }
}

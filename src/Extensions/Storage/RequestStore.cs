/*
 * Holds one typed value per HTTP request under a string key in HttpContext.Current.Items, and
 * refuses to build a second store with a key that is already registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ElbeVel.Web.Extensions.Storage
{
    public class RequestStore<TData>
    {
        /// <summary>
        /// Being static inside a generic class, this set is separate for each TData. The same key
        /// used with two different TData types is not rejected.
        /// </summary>
        private static readonly ISet<string> UsedKeys = new HashSet<string>();

        public string Key { get; private set; }

        public RequestStore(string key)
        {
            if (UsedKeys.Contains(key))
            {
                throw new ArgumentException(string.Format("The key {0} has already been registered as a RequestStore key. Ensure each RequestStore is created only once, and that each key used is unique.", key));
            }

            UsedKeys.Add(key);
            Key = key;
        }

        public TData GetValue()
        {
            // If nothing was set this request, Items yields null, so a reference type gets null
            // and a value type throws on the cast.
            return (TData)HttpContext.Current.Items[Key];
        }

        public void SetValue(TData value)
        {
            HttpContext.Current.Items[Key] = value;
        }
    }
}

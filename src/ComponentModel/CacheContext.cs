/*
 * Wraps the ASP.NET application cache behind ICacheContext, returning null or doing nothing when
 * there is no current HTTP context.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace Lannera.Afx.ComponentModel
{
    public class CacheContext : ICacheContext
    {
        public object Get(string key)
        {
            HttpContext current = HttpContext.Current;
            return (current == null) ? null : current.Cache[key];
        }

        public void Set(string key, object value, int cacheExpirationMinutes)
        {
            HttpContext current = HttpContext.Current;

            if (current != null)
            {
                // Entries expire an absolute number of minutes after insertion, so 30 means now
                // plus 30 minutes, with no sliding renewal.
                current.Cache.Insert(key, value, null, DateTime.Now.AddMinutes(cacheExpirationMinutes), System.Web.Caching.Cache.NoSlidingExpiration);
            }
        }

        public void Remove(string key)
        {
            HttpContext current = HttpContext.Current;

            if (current != null)
            {
                current.Cache.Remove(key);
            }
        }

        public void Clear()
        {
            HttpContext current = HttpContext.Current;

            if (current != null)
            {
                var cacheEnumerator = current.Cache.GetEnumerator();

                while (cacheEnumerator.MoveNext())
                {
                    // Every key the enumerator yields is removed, so the whole application cache
                    // is emptied, not only entries set here.
                    current.Cache.Remove(cacheEnumerator.Key.ToString());
                }
            }
        }
    }
}

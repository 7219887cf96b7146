/*
 * Stand-in for SharePoint's client library (CSOM). It keeps each site, with its lists, fields and
 * item values, in memory under the URL that a ClientContext is made with, and reaches no network:
 * writes are kept at once, Load does nothing and ExecuteQuery only raises ExecutingWebRequest and
 * throws the WebExceptions queued in Failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default,
        FormsAuthentication,
        Anonymous
    }

    public class ClientContext : IDisposable
    {
        private static readonly Dictionary<string, Site> Sites = new Dictionary<string, Site>(StringComparer.OrdinalIgnoreCase);

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
            lock (Sites)
            {
                Site site;
                if (!Sites.TryGetValue(webFullUrl, out site))
                {
                    Sites[webFullUrl] = site = new Site(this);
                }
                Site = site;
            }
        }

        public string Url { get; private set; }
        public Site Site { get; private set; }
        public Web Web { get { return Site.RootWeb; } }
        public int RequestTimeout { get; set; }
        public ICredentials Credentials { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }

        /// <summary>
        /// The errors that the next calls of ExecuteQuery throw, one each, in order.
        /// </summary>
        public Queue<WebException> Failures = new Queue<WebException>();

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public void Load<T>(T clientObject)
        {
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects)
        {
            return clientObjects.ToList();
        }

        public void ExecuteQuery()
        {
            if (ExecutingWebRequest != null)
            {
                ExecutingWebRequest(this, new WebRequestEventArgs { WebRequestExecutor = new WebRequestExecutor { WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(Url) } });
            }
            if (Failures.Count > 0)
            {
                throw Failures.Dequeue();
            }
        }

        public void Dispose()
        {
        }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestExecutor WebRequestExecutor { get; set; }
    }

    public class WebRequestExecutor
    {
        /// <summary>
        /// Created for the context's URL and never sent.
        /// </summary>
        public HttpWebRequest WebRequest { get; set; }
    }
}

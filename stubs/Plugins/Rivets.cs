// Stands in for the Rivets package (App Links): the query parameters of an incoming link.
using System;
using System.Collections.Generic;

namespace Rivets
{
    public class AppLinkUrl
    {
        public AppLinkUrl(string url, string data)
        {
            int query = url.IndexOf('?');
            if (query < 0)
                return;
            foreach (string pair in url.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                InputQueryParameters[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
        }

        public IDictionary<string, string> InputQueryParameters { get; } = new Dictionary<string, string>();
    }
}

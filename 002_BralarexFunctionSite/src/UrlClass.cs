/*
 * Builds a domain string from the request host, prefixing the Alias query value when one is
 * present.
 */
using System;
using System.Web;
using Bralarex.Function;

namespace Bralarex.Function.Site
{
    public sealed class URLClass
    {
        public string GetDom(HttpRequest Request)
        {
            // Only the host is lowercased; the alias is prepended as given, separated by a dot.
            string sito = Request.Url.Host.ToLower();
            string sAlias = "";
            if (Request.QueryString["Alias"] != null) sAlias = Request.QueryString["Alias"];
            // A missing Alias and an empty Alias both return the bare host.
            if (sAlias == "")
            {
                return sito;
            }
            else
            {
                return sAlias + "." + sito;
            }
        }
    }

}

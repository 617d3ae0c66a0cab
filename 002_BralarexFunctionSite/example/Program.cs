using System;
using System.Web;

namespace Bralarex.Function.Site.Example
{
    /// <summary>
    /// The library's example: sends one mail with SendEmail through the SMTP host and port given,
    /// then prints GetDom for the URL given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: BralarexFunctionSite.Example.exe <smtp host> <smtp port> <url>");
                return 2;
            }

            string errore = SiteEmailManager.SendEmail("site@site.example", "user@user.example", "Example site",
                "Hello", "A mail sent by the example.", serverSmtp: args[0], portaServer: Convert.ToInt32(args[1]));
            Console.WriteLine(errore.Length == 0 ? "mail sent" : "mail not sent: " + errore);

            Uri url = new Uri(args[2]);
            HttpRequest request = new HttpRequest("", url.GetLeftPart(UriPartial.Path), url.Query.TrimStart('?'));
            Console.WriteLine("domain: " + new URLClass().GetDom(request));
            return errore.Length == 0 ? 0 : 1;
        }
    }
}

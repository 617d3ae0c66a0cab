namespace FromAzureBlobToAzureBlob.Tests
{
    using System.Web;
    using Bralarex.Function.Site;
    using Xunit;

    /// <summary>
    /// Here rather than beside the mail tests: under Mono an HttpRequest switches the process to the
    /// web configuration, and new SmtpClient() then no longer reads App.config.
    /// </summary>
    public class URLClassTests
    {
        [Fact]
        public void GetDomGivesTheHostLowerCasedWithTheAliasInFront()
        {
            var url = new URLClass();
            Assert.Equal("www.site.example", url.GetDom(new HttpRequest("", "http://WWW.Site.Example/page", "")));
            Assert.Equal("shop.www.site.example", url.GetDom(new HttpRequest("", "http://WWW.Site.Example/page", "x=1&Alias=shop")));
        }
    }
}

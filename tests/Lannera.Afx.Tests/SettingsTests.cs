/*
 * Reads the RsaSettings and FormsAuthSettings sections, the latter for a request at the site root,
 * and checks the values the test configuration gives them.
 */
using System.IO;
using System.Web;
using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void RsaSettingsAreReadFromConfig()
        {
            Assert.Equal("test-key", RsaSettings.GetSection().Key);
        }

        [Fact]
        public void FormsAuthSettingsAreReadForTheRequestPath()
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));

            Assert.False(FormsAuthSettings.GetSection(context).IsEnabled);
        }
    }
}

using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void RsaSettingsAreRead()
        {
            Assert.Equal("test-key", RsaSettings.GetSection().Key);
        }
    }
}

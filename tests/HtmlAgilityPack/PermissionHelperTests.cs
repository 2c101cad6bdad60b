/*
 * With full trust, a PermissionHelper used through IPermissionHelper must report both registry and
 * DNS access as available.
 */
using HtmlAgilityPack;
using Xunit;

namespace PritaTo.Tests.HtmlAgilityPack
{
    public class PermissionHelperTests
    {
        [Fact]
        public void FullTrustDomainHasRegistryAndDns()
        {
            IPermissionHelper helper = new PermissionHelper();

            Assert.True(helper.GetIsRegistryAvailable());
            Assert.True(helper.GetIsDnsAvailable());
        }
    }
}

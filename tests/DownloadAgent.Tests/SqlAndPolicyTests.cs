/*
 * Checks three helpers from CYVETO.Sys: removing SQL comments, the rule for which DLLs are
 * searched for WCF services, and a certificate policy that accepts only a zero problem code.
 */
using CYVETO.Sys;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Knihovní volání z CYVETO.Sys.
    /// </summary>
    public class SqlAndPolicyTests
    {
        [Fact]
        public void SqlCommentsAreRemoved()
        {
            var sql = "SELECT a /* blok /* vnořený */ konec */FROM t -- řádek\nWHERE b = 1 --konec";
            // The block comment, including the one nested inside it, disappears, and each line
            // comment disappears together with its newline. The spaces before them remain, which
            // is why "t WHERE" has one space and the result ends with a space.
            Assert.Equal("SELECT a FROM t WHERE b = 1 ", SharedFramework.RemoveAllSQLComments(sql, true));
        }

        [Fact]
        public void WcfDllRuleMatchesPrefixOrExactDll()
        {
            Assert.True(SharedFramework.IsPovoleneDllHledaniWcfSluzeb("ba2.dll"));
            // Spaces around the name and letter case are ignored, while a name that continues
            // after .dll is refused.
            Assert.True(SharedFramework.IsPovoleneDllHledaniWcfSluzeb(" FRAMEWORK.dll "));
            Assert.False(SharedFramework.IsPovoleneDllHledaniWcfSluzeb("Framework.dll.config"));
            Assert.False(SharedFramework.IsPovoleneDllHledaniWcfSluzeb("Klient.dll"));
        }

        [Fact]
        public void CertificatePolicyAcceptsOnlyZero()
        {
            var policy = new CYVETOCertificatePolicy();
            Assert.True(policy.CheckValidationResult(null, null, null, 0));
            Assert.False(policy.CheckValidationResult(null, null, null, unchecked((int)CYVETOCertificatePolicy.CertificateProblem.CertEXPIRED)));
        }
    }
}

/*
 * Checks the bindings WcfProxy builds: https gets transport security and http gets none, NeProxy
 * turns off the default web proxy and bypasses the proxy for local addresses, and the net.tcp
 * binding has no security.
 */
using System.ServiceModel;
using CYVETO.DownloadAgent;
using CYVETO.Wcf;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Vazby, přes které se agent připojuje k serveru.
    /// </summary>
    public class BindingTests
    {
        [Fact]
        public void HttpsUsesTransportSecurity()
        {
            var settings = new cAgentSettings();
            Assert.Equal(BasicHttpSecurityMode.Transport, WcfProxy.GetBasicHttpBinding(Protokol.https, settings).Security.Mode);
            Assert.Equal(BasicHttpSecurityMode.None, WcfProxy.GetBasicHttpBinding(Protokol.http, settings).Security.Mode);
        }

        [Fact]
        public void NeProxyTurnsOffDefaultProxy()
        {
            var settings = new cAgentSettings();
            // A new cAgentSettings leaves NeProxy off, so the binding uses the system's default
            // proxy.
            Assert.True(WcfProxy.GetBasicHttpBinding(Protokol.http, settings).UseDefaultWebProxy);

            settings.NeProxy = true;
            var binding = WcfProxy.GetBasicHttpBinding(Protokol.http, settings);
            Assert.False(binding.UseDefaultWebProxy);
            Assert.True(binding.BypassProxyOnLocal);
        }

        /// <summary>
        /// Runs on .NET Framework only; under Mono the test is reported as skipped.
        /// </summary>
        [NetFrameworkFact]
        public void NetTcpHasNoSecurity()
        {
            Assert.Equal(SecurityMode.None, WcfProxy.GetNetTcpBinding().Security.Mode);
        }
    }
}

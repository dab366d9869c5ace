/*
 * Checks how cAgentSettings loads and saves AgentSetting.xml in the application folder. The tests
 * cover defaults when the file is missing, values surviving a write and a read, parameter XML
 * overriding the file, and null when the settings window is refused after an error. The
 * constructor and Dispose both delete the file, and Dispose clears NastaveniZParametru, so each
 * test starts without a file or parameter settings left by another test.
 */
using System;
using System.IO;
using CYVETO.DownloadAgent;
using CYVETO.Sys;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Nastavení agenta v AgentSetting.xml vedle agenta.
    /// </summary>
    public class AgentSettingsTests : IDisposable
    {
        /// <summary>
        /// The path comes from SharedFramework.GetAppPath, while WrittenValuesComeBack looks for
        /// the file under AppDomain.CurrentDomain.BaseDirectory. That test therefore also depends
        /// on both giving the same folder.
        /// </summary>
        private readonly string soubor = Path.Combine(SharedFramework.GetAppPath(), "AgentSetting.xml");

        public AgentSettingsTests()
        {
            File.Delete(soubor);
        }

        public void Dispose()
        {
            File.Delete(soubor);
            cAgentSettings.NastaveniZParametru = null;
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            var settings = cAgentSettings.NactiNastaveni(null, null);
            // No file and no parameter settings exist here, so every value checked must be a
            // default.
            Assert.True(settings.ZobrazovatDotaz);
            Assert.True(settings.PouzivatWcf);
            Assert.Equal("DllClient", settings.TargetPath);
            Assert.Equal("", settings.SourcePath);
        }

        [Fact]
        public void WrittenValuesComeBack()
        {
            var settings = new cAgentSettings { SourcePath = "http://server/", StartUpFile = @"DllClient\Klient.exe", ZobrazovatDotaz = false, NeProxy = true };
            settings.ZapisSeDoSouboru();
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentSetting.xml")));

            var nactene = new cAgentSettings();
            nactene.NactiSeZXmlFajlu();
            Assert.Equal("http://server/", nactene.SourcePath);
            Assert.Equal(@"DllClient\Klient.exe", nactene.StartUpFile);
            Assert.False(nactene.ZobrazovatDotaz);
            Assert.True(nactene.NeProxy);
        }

        [Fact]
        public void ParameterSettingsApplyOverFile()
        {
            // The file holds both SourcePath and LogovatPrubeh, but the parameter XML sets only
            // SourcePath. So SourcePath must come from the parameters, while LogovatPrubeh staying
            // true shows that file values survive where the parameters say nothing.
            new cAgentSettings { SourcePath = "http://soubor/", LogovatPrubeh = true }.ZapisSeDoSouboru(true);
            cAgentSettings.NastaveniZParametru = "<AgentSetting><SourcePath>tcp://parametr:8080/</SourcePath></AgentSetting>";

            var settings = cAgentSettings.NactiNastaveni(null, null);
            Assert.Equal("tcp://parametr:8080/", settings.SourcePath);
            Assert.True(settings.LogovatPrubeh);
        }

        [Fact]
        public void RefusedSettingsWindowAfterErrorGivesNull()
        {
            // The exception is passed together with a window whose ShowSettingsWindowWinForms
            // returns false, and NactiNastaveni must then return null rather than settings.
            Assert.Null(cAgentSettings.NactiNastaveni(new Exception("chyba"), new OknoOdmitajiciNastaveni()));
        }

        /// <summary>
        /// Only ShowSettingsWindowWinForms matters to the test; every other member has an empty
        /// body.
        /// </summary>
        private class OknoOdmitajiciNastaveni : IDownloadProgressWindow
        {
            public bool ShowSettingsWindowWinForms(cAgentSettings settings, Exception e) => false;
            public void InicializeDownload(int max, bool justPreInit) { }
            public void NastavPozici(int pozice) { }
            public void SetMainText(string text) { }
            public void SetText(string text) { }
            public void SetMoveAndStart() { }
            public void LoginOrShowProxyAuthenticationWindow(string userName, string password) { }
        }
    }
}

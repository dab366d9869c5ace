/*
 * Drives the agent's download path against a real AgentServer process. Over WCF it lists the
 * client files, fetches one by its .zip name, saves it and checks both its content and hash. It
 * then checks that the agent file is returned only when the caller's hash differs. Over .NET
 * Remoting it reads the client settings that were passed to the server on its command line.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CYVETO.DownloadAgent;
using CYVETO.Wcf;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Spojení s náhradou aplikačního serveru tak, jak ho skládá agent: WCF, a .NET Remoting jako záloha.
    /// </summary>
    public class ServerConnectionTests
    {
        [Fact]
        public void WcfUpdateBringsClientFileThatCountsAsCurrent()
        {
            using (var server = new AgentServerProces())
            {
                var obsah = new byte[50000];
                // A fixed seed gives the same 50000 bytes on every run.
                new Random(7).NextBytes(obsah);
                server.Zapis(@"Klient\Moduly\Knihovna.dll", obsah);
                // Copies the assembly that holds cServerAgent to the server as the agent file; any
                // real file works for the hash check below.
                var agentNaServeru = server.Zapis("RISZEDAgent.exe", File.ReadAllBytes(typeof(cServerAgent).Assembly.Location));
                // With the zip option each list row also names a serverFileZIP entry.
                server.Spust("zip");

                var binding = WcfProxy.GetBasicHttpBinding(Protokol.http, new cAgentSettings());
                IClientServerProxy proxy = new ClientServerProxyWcf(new WcfProxy(binding, new EndpointAddress(server.Adresa)));

                proxy.Ping();
                // The file column is relative to the Klient folder and starts with a backslash, so
                // Klient\Moduly\Knihovna.dll is listed as \Moduly\Knihovna.dll.
                var radek = proxy.VratSeznamPotrebnychSouboru().Rows.Cast<DataRow>().Single(r => (string)r["file"] == @"\Moduly\Knihovna.dll");

                // Asking for the serverFileZIP name gets the file compressed even though the flag
                // is false. Because the saved bytes must equal the original, SaveFileToDisk,
                // called with true as its last argument, has to unpack them.
                var soubor = proxy.NavalSoubor((string)radek["serverFileZIP"], null, false);
                var cil = Path.Combine(server.Slozka, "DllClient", "Moduly", "Knihovna.dll");
                cClientAgent.SaveFileToDisk(cil, soubor.Buffer, soubor.LastWriteTime, true);

                Assert.Equal(obsah, File.ReadAllBytes(cil));
                // The quick hash of the saved file must match the listed hashVersion so that the
                // agent treats it as current. This requires the saved file to keep the server's
                // size and write time.
                Assert.Equal((string)radek["hashVersion"], cServerAgent.vratHashVerze(cil, true).HashVerze);

                // Kontrola agenta: se stejným hashem nic, s jiným nová verze.
                var hashAgenta = cServerAgent.vratHashVerze(agentNaServeru, false).HashVerze;
                Assert.Null(proxy.NavalSoubor("RISZEDAgent.exe", hashAgenta));
                // Appending X makes the hash differ from the server's, so the file is sent.
                Assert.NotNull(proxy.NavalSoubor("RISZEDAgent.exe", hashAgenta + "X").Buffer);
            }
        }

        [Fact]
        public void RemotingGivesClientSettingsFromServer()
        {
            using (var server = new AgentServerProces())
            {
                server.Spust("remoting", "ZobrazovatDotaz=false", "LogName=server.log");

                // Activator.GetObject only builds a proxy for the address; the server is reached
                // on the first call.
                var remoting = (cServerAgent)Activator.GetObject(typeof(cServerAgent), server.Adresa);
                IClientServerProxy proxy = new ClientServerProxyRemoting(remoting);

                var nastaveni = proxy.ZmenNastaveniKlienta().Rows.Cast<DataRow>()
                    .Select(r => r["nazev"] + "=" + r["hodnota"]).ToArray();
                // The test expects the rows in the same order as the options on the command line.
                Assert.Equal(new[] { "ZobrazovatDotaz=false", "LogName=server.log" }, nastaveni);
            }
        }
    }
}

// Stand-in for the application server: serves a folder to the download agent over WCF, or over
// .NET Remoting with the argument "remoting".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.ServiceModel;
using CYVETO.DownloadAgent;
using CYVETO.Wcf;

namespace AgentServer
{
    /// <summary>
    /// Spuštění: AgentServer &lt;adresář&gt; &lt;port&gt; [remoting] [zip] [nazev=hodnota ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("AgentServer <slozka> <port> [remoting] [zip] [nazev=hodnota ...]");
                return 1;
            }

            var port = int.Parse(args[1]);
            var volby = args.Skip(2).ToList();
            var nastaveniKlienta = volby.Where(v => v.Contains("="))
                .ToDictionary(v => v.Substring(0, v.IndexOf('=')), v => v.Substring(v.IndexOf('=') + 1));
            var agent = new cSlozkaServerAgent(args[0], volby.Contains("zip"), nastaveniKlienta);

            ServiceHost host = null;
            string adresa;
            if (volby.Contains("remoting"))
            {
                // Stejný název jako Utils.JmenoAplikace: jméno agenta bez koncového Agent.
                var jmenoAgenta = typeof(cServerAgent).Assembly.GetName().Name;
                var jmenoAplikace = jmenoAgenta.EndsWith("Agent") ? jmenoAgenta.Substring(0, jmenoAgenta.Length - "Agent".Length) : jmenoAgenta;
                var entryPointName = string.Format("CYVETO_{0}_DownloadAgent_cServerAgent.rem", jmenoAplikace);

                ChannelServices.RegisterChannel(new HttpChannel(port), false);
                RemotingServices.Marshal(agent, entryPointName, typeof(cServerAgent));
                adresa = string.Format("http://localhost:{0}/{1}", port, entryPointName);
            }
            else
            {
                adresa = string.Format("http://localhost:{0}/BasicAgentEndpoint.svc", port);
                host = new ServiceHost(agent);
                host.AddServiceEndpoint(typeof(IcServerAgent), WcfProxy.GetBasicHttpBinding(Protokol.http, new cAgentSettings()), adresa);
                host.Open();
            }

            Console.WriteLine(adresa);
            Console.ReadLine();

            if (host != null)
            {
                host.Close();
            }
            return 0;
        }
    }
}

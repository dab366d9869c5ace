using System;
using System.Data;
using System.ServiceModel;
using System.Xml;
using CYVETO.DownloadAgent;

namespace CYVETO.Wcf
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class WcfProxy : ClientBase<IcServerAgent>, IcServerAgent
    {
        public static BasicHttpBinding GetBasicHttpBinding(Protokol protokol, cAgentSettings settings)
        {
            BasicHttpBinding binding = new BasicHttpBinding(protokol == Protokol.http ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.Transport);
            binding.CloseTimeout = new TimeSpan(10, 0, 0);
            binding.OpenTimeout = new TimeSpan(10, 0, 0);
            binding.ReceiveTimeout = new TimeSpan(10, 0, 0);
            binding.SendTimeout = new TimeSpan(10, 0, 0);
            binding.MaxBufferPoolSize = 5242880L;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            if (settings.NeProxy)
            {
                binding.BypassProxyOnLocal = true;
                binding.UseDefaultWebProxy = false;
            }
            binding.ReaderQuotas = getQuotas();
            return binding;
        }

        public static NetTcpBinding GetNetTcpBinding()
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                CloseTimeout = new TimeSpan(10, 0, 0),
                OpenTimeout = new TimeSpan(10, 0, 0),
                ReceiveTimeout = new TimeSpan(10, 0, 0),
                SendTimeout = new TimeSpan(10, 0, 0),
                MaxBufferPoolSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = getQuotas(),
                ReliableSession = new OptionalReliableSession
                {
                    Enabled = false,
                    InactivityTimeout = TimeSpan.FromHours(10)
                },
                Security = new NetTcpSecurity
                {
                    Mode = SecurityMode.None,
                    Message = new MessageSecurityOverTcp
                    {
                        ClientCredentialType = MessageCredentialType.None
                    },
                    Transport = new TcpTransportSecurity
                    {
                        ClientCredentialType = TcpClientCredentialType.None,
                        ProtectionLevel = System.Net.Security.ProtectionLevel.None
                    }
                }
            };
        }

        private static XmlDictionaryReaderQuotas getQuotas()
        {
            return new XmlDictionaryReaderQuotas
            {
                MaxDepth = int.MaxValue,
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };
        }

        public WcfProxy()
        {
        }

        public WcfProxy(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public WcfProxy(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public WcfProxy(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public WcfProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public DataTable VratSeznamPotrebnychSouboru()
        {
            return Channel.VratSeznamPotrebnychSouboru();
        }

        public DataTable VratSeznamPotrebnychSouboruDleSpecSlozky(string specialFolder)
        {
            return Channel.VratSeznamPotrebnychSouboruDleSpecSlozky(specialFolder);
        }

        public DataTable VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(string specialFolder, string verze)
        {
            return Channel.VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(specialFolder, verze);
        }

        public cFileInfo VratHashVerze(string fileName)
        {
            return Channel.VratHashVerze(fileName);
        }

        public cFileInfo NavalSoubor(string fileName)
        {
            return Channel.NavalSoubor(fileName);
        }

        public cFileInfo NavalSouborDleJmenaAHashe(string fileName, string hash)
        {
            return Channel.NavalSouborDleJmenaAHashe(fileName, hash);
        }

        public cFileInfo NavalSouborDleJmenaHasheAComprese(string fileName, string hash, bool compree)
        {
            return Channel.NavalSouborDleJmenaHasheAComprese(fileName, hash, compree);
        }

        public DataTable ZmenNastaveniKlienta()
        {
            return Channel.ZmenNastaveniKlienta();
        }

        public int Ping()
        {
            return Channel.Ping();
        }
    }
}

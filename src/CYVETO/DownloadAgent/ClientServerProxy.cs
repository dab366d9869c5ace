/*
 * Two adapters put the same download-server calls behind IClientServerProxy, one forwarding to a
 * cServerAgent and the other to a WcfProxy, so callers can switch transport without changing their
 * code. Each method passes its arguments straight through and returns the server's result
 * unchanged. The remoting adapter keeps the overloads as they are, while the WCF adapter maps each
 * overload onto a differently named WcfProxy method.
 */
using CYVETO.Wcf;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using System.Data;

namespace CYVETO.DownloadAgent
{
    public class ClientServerProxyRemoting : IClientServerProxy
    {
        /// <summary>
        /// Set once in the constructor and used by every call, so a null argument makes each method
        /// throw.
        /// </summary>
        readonly cServerAgent remotingProxy;

        public ClientServerProxyRemoting(cServerAgent remoting)
        {
            this.remotingProxy = remoting;
        }

        public DataTable VratSeznamPotrebnychSouboru()
        {
            return remotingProxy.VratSeznamPotrebnychSouboru();
        }

        public DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            return remotingProxy.VratSeznamPotrebnychSouboru(specialFolder, verze);
        }

        public cFileInfo NavalSoubor(string fileName, string hash)
        {
            return remotingProxy.NavalSoubor(fileName, hash);
        }

        public cFileInfo NavalSoubor(string fileName)
        {
            return remotingProxy.NavalSoubor(fileName);
        }

        public cFileInfo NavalSoubor(string fileName, string hash, bool comprese)
        {
            return remotingProxy.NavalSoubor(fileName, hash, comprese);
        }

        public DataTable ZmenNastaveniKlienta()
        {
            return remotingProxy.ZmenNastaveniKlienta();
        }

        public int Ping()
        {
            return remotingProxy.Ping();
        }
    }

    public class ClientServerProxyWcf : IClientServerProxy 
    {
        /// <summary>
        /// Set once in the constructor and used by every call, so a null argument makes each method
        /// throw.
        /// </summary>
        readonly WcfProxy wcfProxy;

        public ClientServerProxyWcf(WcfProxy wcf)
        {
            this.wcfProxy = wcf;
        }

        public DataTable VratSeznamPotrebnychSouboru()
        {
            return wcfProxy.VratSeznamPotrebnychSouboru();
        }

        public DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            // The overloads map to differently named WcfProxy methods, chosen by which arguments
            // are passed; keep each pairing when adding a variant.
            return wcfProxy.VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(specialFolder, verze);
        }

        public cFileInfo NavalSoubor(string fileName, string hash)
        {
            return wcfProxy.NavalSouborDleJmenaAHashe(fileName, hash);
        }

        public cFileInfo NavalSoubor(string fileName)
        {
            return wcfProxy.NavalSoubor(fileName);
        }

        public cFileInfo NavalSoubor(string fileName, string hash, bool comprese)
        {
            // The three-argument overload goes to the variant that also takes the compression
            // flag.
            return wcfProxy.NavalSouborDleJmenaHasheAComprese(fileName, hash, comprese);
        }

        public DataTable ZmenNastaveniKlienta()
        {
            return wcfProxy.ZmenNastaveniKlienta();
        }

        public int Ping()
        {
            return wcfProxy.Ping();
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Proxy server pro síťovou komunikaci agenta a přihlášení k němu.
    /// </summary>
    public static class NetKredence
    {
        /// <summary>
        /// Adresa, na které se proxy server zkouší.
        /// </summary>
        private static string adresa;

        private static string souborKredenci
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CYVETO", Utils.JmenoAplikace, "ProxyKredence.dat");
            }
        }

        /// <summary>
        /// Komunikace půjde bez proxy serveru.
        /// </summary>
        public static void SkipProxy()
        {
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Zkusí adresu přes výchozí proxy server; pokud proxy vyžaduje přihlášení, nabídne ho
        /// s uloženými přihlašovacími údaji.
        /// </summary>
        public static void OtestujProxy(string adresa, IDownloadProgressWindow okno)
        {
            NetKredence.adresa = adresa;
            bool prihlasit;
            try
            {
                prihlasit = vyzadujePrihlaseni();
            }
            catch (Exception)
            {
                // Nedostupný server ohlásí až samotné připojení k němu.
                prihlasit = false;
            }

            if (prihlasit)
            {
                string jmeno = null;
                string heslo = null;
                if (File.Exists(souborKredenci))
                {
                    var kredence = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(souborKredenci), null, DataProtectionScope.CurrentUser)).Split(new[] { '\n' }, 2);
                    jmeno = kredence[0];
                    heslo = kredence[1];
                }
                okno.LoginOrShowProxyAuthenticationWindow(jmeno, heslo);
            }
        }

        /// <summary>
        /// Nastaví výchozímu proxy serveru přihlašovací údaje a znovu zkusí adresu.
        /// </summary>
        /// <param name="ulozit">Údaje se po úspěšném přihlášení uloží pro tohoto uživatele Windows.</param>
        /// <param name="vychoziKredence">Použijí se údaje přihlášeného uživatele Windows.</param>
        /// <param name="showEx">Jiné chyby než odmítnutí proxy se zobrazí.</param>
        /// <returns>False, pokud proxy přihlášení stále odmítá.</returns>
        public static bool PripojSeNaProxy(string jmeno, string heslo, bool ulozit, bool vychoziKredence = false, bool showEx = true)
        {
            if (WebRequest.DefaultWebProxy != null)
            {
                WebRequest.DefaultWebProxy.Credentials = vychoziKredence
                    ? CredentialCache.DefaultNetworkCredentials
                    : new NetworkCredential(jmeno, heslo);
            }

            try
            {
                if (vyzadujePrihlaseni())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (showEx)
                {
                    Utils.MessageBoxErrorShow(ex, "Nepodařilo se připojit přes proxy server.");
                }
            }

            if (ulozit)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(souborKredenci));
                File.WriteAllBytes(souborKredenci, ProtectedData.Protect(Encoding.UTF8.GetBytes(jmeno + "\n" + heslo), null, DataProtectionScope.CurrentUser));
            }
            return true;
        }

        /// <summary>
        /// Zkusí zapamatovanou adresu přes výchozí proxy server. Jakákoli odpověď kromě 407 znamená,
        /// že proxy pustila požadavek dál; chyby bez odpovědi se vyhodí.
        /// </summary>
        private static bool vyzadujePrihlaseni()
        {
            if (adresa == null)
            {
                return false;
            }
            try
            {
                var request = WebRequest.Create(adresa);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.GetResponse().Close();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
            }
            return false;
        }
    }
}

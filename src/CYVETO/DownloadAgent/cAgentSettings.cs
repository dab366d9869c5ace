using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CYVETO.Sys;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Nastavení agenta ukládané v souboru AgentSetting.xml v adresáři agenta. Každá vlastnost je
    /// jeden element pod kořenovým elementem.
    /// </summary>
    public class cAgentSettings
    {
        private const string jmenoSouboru = "AgentSetting.xml";

        /// <summary>
        /// Adresa aplikačního serveru.
        /// </summary>
        public string SourcePath { get; set; } = "";

        /// <summary>
        /// Lokální složky aplikace oddělené středníkem.
        /// </summary>
        public string TargetPath { get; set; } = "DllClient";

        /// <summary>
        /// Spouštěcí soubor klienta, relativně k adresáři agenta.
        /// </summary>
        public string StartUpFile { get; set; } = "";

        /// <summary>
        /// Název logovacího souboru.
        /// </summary>
        public string LogName { get; set; } = "DownloadAgent.log";

        /// <summary>
        /// Adresář pro soubory instalací.
        /// </summary>
        public string LpTempPath { get; set; } = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

        /// <summary>
        /// Stránka s informací, která se otevře, když server neodpovídá.
        /// </summary>
        public string UrlInfoMessage { get; set; } = "";

        public bool LogovatPrubeh { get; set; }

        public bool ZobrazovatDotaz { get; set; } = true;

        public bool PouzivatWcf { get; set; } = true;

        public bool NeProxy { get; set; }

        public bool StahovatPDBKnihovny { get; set; }

        public bool Bit32 { get; set; }

        public bool KlasickyKlient { get; set; }

        public bool IsRobot { get; set; }

        public bool StahovatKnihovnyNaVyzadani { get; set; }

        public bool ZipovaniSouboruPovoleno { get; set; }

        /// <summary>
        /// Nastavení v XML předané parametrem xmlNastaveni=, ve stejném formátu jako soubor.
        /// </summary>
        public static string NastaveniZParametru { get; set; }

        private static string cestaSouboru
        {
            get { return Path.Combine(SharedFramework.GetAppPath(), jmenoSouboru); }
        }

        private static PropertyInfo[] vlastnosti
        {
            get { return typeof(cAgentSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance); }
        }

        /// <summary>
        /// Načte nastavení ze souboru, použije nastavení z parametru a po chybě nabídne okno nastavení.
        /// </summary>
        /// <returns>Null, pokud uživatel v okně nastavení nepokračoval.</returns>
        public static cAgentSettings NactiNastaveni(Exception e, IDownloadProgressWindow okno)
        {
            var settings = new cAgentSettings();
            settings.NactiSeZXmlFajlu();
            if (!String.IsNullOrEmpty(NastaveniZParametru))
            {
                settings.nactiZXml(XDocument.Parse(NastaveniZParametru));
            }

            if (e != null && !okno.ShowSettingsWindowWinForms(settings, e))
            {
                return null;
            }
            return settings;
        }

        /// <summary>
        /// Načte nastavení ze souboru AgentSetting.xml; bez souboru zůstanou výchozí hodnoty.
        /// </summary>
        public void NactiSeZXmlFajlu()
        {
            if (File.Exists(cestaSouboru))
            {
                nactiZXml(XDocument.Load(cestaSouboru));
            }
        }

        /// <summary>
        /// Zapíše všechna nastavení do souboru AgentSetting.xml.
        /// </summary>
        /// <param name="naDisk">Soubor se zapíše v obou případech.</param>
        public void ZapisSeDoSouboru(bool naDisk = false)
        {
            new XDocument(new XElement("AgentSetting",
                vlastnosti.Select(p => new XElement(p.Name, p.GetValue(this))))).Save(cestaSouboru);
        }

        /// <summary>
        /// Zkopíruje AgentSetting.xml do adresáře DllClient, odkud nastavení čte klient.
        /// </summary>
        public void ZkopirujSeDoDllClient()
        {
            var dllClient = Path.Combine(SharedFramework.GetAppPath(), "DllClient");
            if (Directory.Exists(dllClient) && File.Exists(cestaSouboru))
            {
                File.Copy(cestaSouboru, Path.Combine(dllClient, jmenoSouboru), true);
            }
        }

        /// <summary>
        /// Převezme nastavení, která klientům určuje server (sloupce nazev a hodnota), a při změně
        /// je zapíše do souboru.
        /// </summary>
        public void PretahniNastaveniZeServeru(IClientServerProxy proxy, cClientAgent agent)
        {
            var tabulka = proxy.ZmenNastaveniKlienta();
            if (tabulka == null)
            {
                return;
            }

            var zmeneno = false;
            foreach (DataRow radek in tabulka.Rows)
            {
                var nazev = radek["nazev"].ToString();
                var vlastnost = vlastnosti.FirstOrDefault(p => p.Name == nazev);
                if (vlastnost == null)
                {
                    agent.PisDoLogu("Neznámé nastavení ze serveru: " + nazev);
                    continue;
                }

                var puvodni = vlastnost.GetValue(this);
                nastav(vlastnost, radek["hodnota"].ToString());
                var nova = vlastnost.GetValue(this);
                if (!Equals(puvodni, nova))
                {
                    agent.PisDoLogu("Nastavení " + nazev + " změněno serverem z '" + puvodni + "' na '" + nova + "'.");
                    zmeneno = true;
                }
            }

            if (zmeneno)
            {
                ZapisSeDoSouboru();
            }
        }

        private void nactiZXml(XDocument xml)
        {
            foreach (var vlastnost in vlastnosti)
            {
                var element = xml.Root.Element(vlastnost.Name);
                if (element != null)
                {
                    nastav(vlastnost, element.Value);
                }
            }
        }

        private void nastav(PropertyInfo vlastnost, string hodnota)
        {
            if (vlastnost.PropertyType == typeof(bool))
            {
                vlastnost.SetValue(this, bool.TryParse(hodnota.Trim(), out var b) && b);
            }
            else
            {
                vlastnost.SetValue(this, hodnota);
            }
        }
    }
}

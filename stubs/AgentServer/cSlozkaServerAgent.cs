// Stand-in for the application server: it serves the files of one folder to the download agent.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using CYVETO.DownloadAgent;
using CYVETO.Wcf;
using ICSharpCode.SharpZipLib.Zip;

namespace AgentServer
{
    /// <summary>
    /// Serverový objekt agenta nad adresářem: soubory klienta leží v podadresáři Klient, agent,
    /// MoveAndStart.exe a instalace ve speciálních složkách přímo v adresáři.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class cSlozkaServerAgent : cServerAgent, IcServerAgent
    {
        private readonly string slozka;

        private readonly bool zip;

        private readonly IDictionary<string, string> nastaveniKlienta;

        /// <param name="slozka">Obsluhovaný adresář.</param>
        /// <param name="zip">Seznam souborů nabízí i komprimované soubory (sloupec serverFileZIP).</param>
        /// <param name="nastaveniKlienta">Nastavení, která server určuje klientům.</param>
        public cSlozkaServerAgent(string slozka, bool zip, IDictionary<string, string> nastaveniKlienta)
        {
            this.slozka = Path.GetFullPath(slozka);
            this.zip = zip;
            this.nastaveniKlienta = nastaveniKlienta;
        }

        /// <summary>
        /// Objekt pro .NET Remoting nevyprší.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public override DataTable VratSeznamPotrebnychSouboru()
        {
            var tabulka = new DataTable("SeznamSouboru");
            tabulka.Columns.Add("file");
            tabulka.Columns.Add("serverFile");
            tabulka.Columns.Add("hashVersion");
            tabulka.Columns.Add("serverFileZIP");
            foreach (var soubor in vratSoubory("Klient"))
            {
                var serverFile = vratRelativniCestu(soubor, slozka);
                tabulka.Rows.Add(
                    vratRelativniCestu(soubor, Path.Combine(slozka, "Klient")),
                    serverFile,
                    vratHashVerze(soubor, true).HashVerze,
                    zip ? serverFile + ".zip" : "");
            }
            return tabulka;
        }

        public override DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            var adresar = Path.Combine(specialFolder, verze ?? "");
            var tabulka = new DataTable("SeznamSouboruInstalace");
            tabulka.Columns.Add("file");
            tabulka.Columns.Add("serverFile");
            tabulka.Columns.Add("jeToSpoustak", typeof(bool));
            foreach (var soubor in vratSoubory(adresar))
            {
                tabulka.Rows.Add(
                    vratRelativniCestu(soubor, Path.Combine(slozka, adresar)),
                    vratRelativniCestu(soubor, slozka),
                    soubor.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
            }
            return tabulka;
        }

        public DataTable VratSeznamPotrebnychSouboruDleSpecSlozky(string specialFolder)
        {
            return VratSeznamPotrebnychSouboru(specialFolder, "");
        }

        public DataTable VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(string specialFolder, string verze)
        {
            return VratSeznamPotrebnychSouboru(specialFolder, verze);
        }

        public cFileInfo VratHashVerze(string fileName)
        {
            return vratHashVerze(vratCestu(fileName), false);
        }

        public override cFileInfo NavalSoubor(string fileName)
        {
            return NavalSoubor(fileName, null, false);
        }

        public override cFileInfo NavalSoubor(string fileName, string hash)
        {
            return NavalSoubor(fileName, hash, false);
        }

        /// <summary>
        /// Soubor, pokud existuje a jeho hash se liší od zadaného. Název s příponou .zip, jehož
        /// soubor bez .zip existuje, vrátí tento soubor komprimovaný.
        /// </summary>
        public override cFileInfo NavalSoubor(string fileName, string hash, bool comprese)
        {
            var cesta = vratCestu(fileName);
            if (cesta.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && File.Exists(cesta.Substring(0, cesta.Length - 4)))
            {
                cesta = cesta.Substring(0, cesta.Length - 4);
                comprese = true;
            }

            var verze = vratHashVerze(cesta, false);
            if (verze == null || verze.HashVerze == hash)
            {
                return null;
            }

            var obsah = File.ReadAllBytes(cesta);
            verze.Buffer = comprese ? zabal(obsah, Path.GetFileName(cesta)) : obsah;
            return verze;
        }

        public cFileInfo NavalSouborDleJmenaAHashe(string fileName, string hash)
        {
            return NavalSoubor(fileName, hash);
        }

        public cFileInfo NavalSouborDleJmenaHasheAComprese(string fileName, string hash, bool compree)
        {
            return NavalSoubor(fileName, hash, compree);
        }

        public override DataTable ZmenNastaveniKlienta()
        {
            var tabulka = new DataTable("NastaveniKlienta");
            tabulka.Columns.Add("nazev");
            tabulka.Columns.Add("hodnota");
            foreach (var nastaveni in nastaveniKlienta)
            {
                tabulka.Rows.Add(nastaveni.Key, nastaveni.Value);
            }
            return tabulka;
        }

        public override int Ping()
        {
            return 1;
        }

        private string[] vratSoubory(string adresar)
        {
            var cesta = Path.Combine(slozka, adresar);
            return Directory.Exists(cesta) ? Directory.GetFiles(cesta, "*", SearchOption.AllDirectories) : new string[0];
        }

        /// <summary>
        /// Cesta k souboru pod adresářem ve tvaru agenta: začíná znakem \ a odděluje se \.
        /// </summary>
        private static string vratRelativniCestu(string soubor, string adresar)
        {
            return soubor.Substring(adresar.TrimEnd(Path.DirectorySeparatorChar).Length).Replace(Path.DirectorySeparatorChar, '\\');
        }

        private string vratCestu(string fileName)
        {
            return Path.Combine(slozka, fileName.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        private static byte[] zabal(byte[] obsah, string nazev)
        {
            using (var vysledek = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(vysledek))
                {
                    zipStream.PutNextEntry(new ZipEntry(nazev));
                    zipStream.Write(obsah, 0, obsah.Length);
                }
                return vysledek.ToArray();
            }
        }
    }
}

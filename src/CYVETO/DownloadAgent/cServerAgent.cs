using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Serverový objekt agenta pro .NET Remoting. Metody implementuje aplikační server.
    /// </summary>
    public abstract class cServerAgent : MarshalByRefObject
    {
        /// <summary>
        /// Seznam souborů klienta.
        /// </summary>
        public abstract DataTable VratSeznamPotrebnychSouboru();

        /// <summary>
        /// Seznam souborů pro instalaci ze speciální složky v dané verzi.
        /// </summary>
        public abstract DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze);

        /// <summary>
        /// Soubor, pokud se jeho hash liší od zadaného, jinak null.
        /// </summary>
        public abstract cFileInfo NavalSoubor(string fileName, string hash);

        /// <summary>
        /// Soubor ze serveru.
        /// </summary>
        public abstract cFileInfo NavalSoubor(string fileName);

        /// <summary>
        /// Soubor, pokud se jeho hash liší od zadaného, případně komprimovaný.
        /// </summary>
        public abstract cFileInfo NavalSoubor(string fileName, string hash, bool comprese);

        /// <summary>
        /// Nastavení klienta určená serverem (sloupce nazev a hodnota).
        /// </summary>
        public abstract DataTable ZmenNastaveniKlienta();

        /// <summary>
        /// Ověří spojení se serverem.
        /// </summary>
        public abstract int Ping();

        /// <summary>
        /// Vrátí čas posledního zápisu a verzi souboru, nebo null, pokud soubor neexistuje. Server
        /// počítá verzi stejně, takže se hodnoty dají porovnat.
        /// </summary>
        /// <param name="cesta">Cesta k souboru.</param>
        /// <param name="rychle">Verze z velikosti a času posledního zápisu místo hashe obsahu.
        /// Agent proto ukládá stažené soubory s časem ze serveru.</param>
        public static cFileInfo vratHashVerze(string cesta, bool rychle)
        {
            var soubor = new FileInfo(cesta);
            if (!soubor.Exists)
            {
                return null;
            }

            string hashVerze;
            if (rychle)
            {
                // Čas na celé sekundy: ne každý souborový systém uloží čas zápisu přesněji.
                hashVerze = soubor.Length + "_" + soubor.LastWriteTimeUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            else
            {
                using (var sha = SHA256.Create())
                using (var stream = soubor.OpenRead())
                {
                    hashVerze = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                }
            }

            return new cFileInfo()
            {
                LastWriteTime = soubor.LastWriteTime,
                HashVerze = hashVerze
            };
        }
    }
}

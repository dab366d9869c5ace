using System.Data;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Spojení agenta s aplikačním serverem, nezávislé na přenosu (WCF nebo .NET Remoting).
    /// </summary>
    public interface IClientServerProxy
    {
        /// <summary>
        /// Seznam souborů klienta.
        /// </summary>
        DataTable VratSeznamPotrebnychSouboru();

        /// <summary>
        /// Seznam souborů pro instalaci ze speciální složky v dané verzi.
        /// </summary>
        DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze);

        /// <summary>
        /// Soubor, pokud se jeho hash liší od zadaného, jinak null.
        /// </summary>
        cFileInfo NavalSoubor(string fileName, string hash);

        /// <summary>
        /// Soubor ze serveru.
        /// </summary>
        cFileInfo NavalSoubor(string fileName);

        /// <summary>
        /// Soubor, pokud se jeho hash liší od zadaného, případně komprimovaný.
        /// </summary>
        cFileInfo NavalSoubor(string fileName, string hash, bool comprese);

        /// <summary>
        /// Nastavení klienta určená serverem (sloupce nazev a hodnota).
        /// </summary>
        DataTable ZmenNastaveniKlienta();

        /// <summary>
        /// Ověří spojení se serverem.
        /// </summary>
        int Ping();
    }
}

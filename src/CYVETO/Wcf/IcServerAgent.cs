/*
 * Declares the operations a download-agent proxy can call on the server over WCF. They cover three
 * ways to list the files a client needs, returned as DataTables; the hash version of one file;
 * three ways to fetch a file as cFileInfo; a table of client settings; and an int-returning Ping.
 * An operation needs [OperationContract] to be exposed.
 */
using System.Data;
using System.ServiceModel;
using CYVETO.DownloadAgent;

namespace CYVETO.Wcf
{
    /// <summary>
    /// WCF kontrakt serverového objektu agenta. WCF nedovolí přetížení, proto má každé přetížení
    /// vlastní název operace.
    /// </summary>
    [ServiceContract]
    public interface IcServerAgent
    {
        [OperationContract]
        DataTable VratSeznamPotrebnychSouboru();

        [OperationContract]
        DataTable VratSeznamPotrebnychSouboruDleSpecSlozky(string specialFolder);

        [OperationContract]
        DataTable VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(string specialFolder, string verze);

        [OperationContract]
        cFileInfo VratHashVerze(string fileName);

        [OperationContract]
        cFileInfo NavalSoubor(string fileName);

        [OperationContract]
        cFileInfo NavalSouborDleJmenaAHashe(string fileName, string hash);

        [OperationContract]
        cFileInfo NavalSouborDleJmenaHasheAComprese(string fileName, string hash, bool compree);

        [OperationContract]
        DataTable ZmenNastaveniKlienta();

        [OperationContract]
        int Ping();
    }
}

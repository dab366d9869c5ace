// Stand-in for SAP's Crystal Reports runtime (CrystalDecisions.CrystalReports.Engine), which no
// registry serves. It only lets the agent build; on a real client the SAP runtime is installed.
namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// Prázdná náhrada dokumentu sestavy; agent ji pouze vytváří při kontrole verze Crystal Reports.
    /// </summary>
    public class ReportDocument
    {
    }
}

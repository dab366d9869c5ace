using System.Windows;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Hlavní ovládací prvek agenta, přes který dialogy najdou své hlavní okno.
    /// </summary>
    public interface IMainWPFControl
    {
        /// <summary>
        /// Hlavní okno agenta.
        /// </summary>
        Window MainWPFWindow { get; }
    }
}

using System;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Okno, které zobrazuje průběh stahování a načítání agenta.
    /// </summary>
    public interface IDownloadProgressWindow
    {
        /// <summary>
        /// Připraví progressBar na stahování max souborů, nebo jen na úvodní načítání.
        /// </summary>
        void InicializeDownload(int max, bool justPreInit);

        /// <summary>
        /// Nastaví pozici progressBaru.
        /// </summary>
        void NastavPozici(int pozice);

        /// <summary>
        /// Zobrazí hlavní text.
        /// </summary>
        void SetMainText(string text);

        /// <summary>
        /// Zobrazí podrobný text.
        /// </summary>
        void SetText(string text);

        /// <summary>
        /// Označí, že se agent vyměňuje za novou verzi přes MoveAndStart.
        /// </summary>
        void SetMoveAndStart();

        /// <summary>
        /// Nabídne nastavení po chybě; false znamená, že uživatel pokračovat nechce.
        /// </summary>
        bool ShowSettingsWindowWinForms(cAgentSettings settings, Exception e);

        /// <summary>
        /// Přihlásí se k proxy serveru, případně zobrazí okno pro zadání přihlašovacích údajů.
        /// </summary>
        void LoginOrShowProxyAuthenticationWindow(string userName, string password);
    }
}

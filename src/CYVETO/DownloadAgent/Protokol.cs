namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Protokol spojení s aplikačním serverem.
    /// </summary>
    public enum Protokol
    {
        http,
        https,
        tcp
    }
}

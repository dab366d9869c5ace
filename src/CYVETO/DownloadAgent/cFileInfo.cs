using System;
using System.Runtime.Serialization;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Obsah a verze souboru, jak je přenáší WCF i .NET Remoting.
    /// </summary>
    [Serializable]
    [DataContract]
    public class cFileInfo
    {
        /// <summary>
        /// Obsah souboru.
        /// </summary>
        [DataMember]
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Čas posledního zápisu souboru.
        /// </summary>
        [DataMember]
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Verze souboru, viz <see cref="cServerAgent.vratHashVerze"/>.
        /// </summary>
        [DataMember]
        public string HashVerze { get; set; }
    }
}

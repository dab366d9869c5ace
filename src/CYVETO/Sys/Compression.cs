using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace CYVETO.Sys
{
    /// <summary>
    /// Komprese souborů přenášených ze serveru.
    /// </summary>
    public static class Compression
    {
        /// <summary>
        /// Vrátí obsah jediné položky ZIP archivu.
        /// </summary>
        public static byte[] DecompressByteArray(byte[] zip)
        {
            using (var zipStream = new ZipInputStream(new MemoryStream(zip)))
            using (var vysledek = new MemoryStream())
            {
                zipStream.GetNextEntry();
                zipStream.CopyTo(vysledek);
                return vysledek.ToArray();
            }
        }
    }
}

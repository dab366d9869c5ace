/*
 * Checks cServerAgent.vratHashVerze in both its quick and full modes. A missing file gives null
 * rather than a version. A file whose content and length change, or whose content and write time
 * change, gets a different hash version.
 */
using System;
using System.IO;
using CYVETO.DownloadAgent;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Verze souboru, podle které agent pozná neaktuální soubory.
    /// </summary>
    public class HashVersionTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MissingFileHasNoVersionAndChangedFileAnother(bool rychle)
        {
            var soubor = Path.Combine(Path.GetTempPath(), "HashVerze" + Guid.NewGuid().ToString("N") + ".dll");
            Assert.Null(cServerAgent.vratHashVerze(soubor, rychle));
            try
            {
                // The write time is fixed so that only the steps below change it.
                var cas = new DateTime(2020, 5, 1, 10, 0, 0);
                Func<string, DateTime, string> zapisAVratVerzi = (obsah, casZapisu) =>
                {
                    File.WriteAllText(soubor, obsah);
                    File.SetLastWriteTime(soubor, casZapisu);
                    return cServerAgent.vratHashVerze(soubor, rychle).HashVerze;
                };

                // Rychlá verze pozná změnu podle velikosti a času zápisu, úplná podle obsahu.
                var puvodni = zapisAVratVerzi("verze 1", cas);
                var delsi = zapisAVratVerzi("verze 22", cas);
                // "verze 22" and "verze 33" have the same length, so in the quick mode only the
                // write time, one second later, separates the two versions.
                var pozdejsi = zapisAVratVerzi("verze 33", cas.AddSeconds(1));
                Assert.NotEqual(puvodni, delsi);
                Assert.NotEqual(delsi, pozdejsi);
            }
            finally
            {
                File.Delete(soubor);
            }
        }
    }
}

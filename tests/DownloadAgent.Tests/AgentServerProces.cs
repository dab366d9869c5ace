/*
 * Runs the AgentServer program as a child process for tests. The constructor creates an empty temp
 * folder with a unique name, and Zapis writes files into it. Spust picks a free loopback port,
 * starts the server on that folder and reads the address the server prints. Dispose stops the
 * process and deletes the folder. Adresa stays null until Spust returns, so use the instance in a
 * using block so that Dispose always runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// Náhrada aplikačního serveru ze stubs/AgentServer, spuštěná nad dočasným adresářem na
    /// volném portu loopbacku; pod Mono přes mono.
    /// </summary>
    public sealed class AgentServerProces : IDisposable
    {
        private Process proces;

        public AgentServerProces()
        {
            Slozka = Path.Combine(Path.GetTempPath(), "AgentServer" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Slozka);
        }

        /// <summary>
        /// Adresář, který server obsluhuje.
        /// </summary>
        public string Slozka { get; }

        /// <summary>
        /// Adresa, kterou server vypsal po startu.
        /// </summary>
        public string Adresa { get; private set; }

        /// <summary>
        /// Zapíše soubor do adresáře serveru; název je relativní a odděluje se \.
        /// </summary>
        public string Zapis(string nazev, byte[] obsah)
        {
            var cesta = Path.Combine(Slozka, nazev.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(cesta));
            File.WriteAllBytes(cesta, obsah);
            return cesta;
        }

        public void Spust(params string[] volby)
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once, only to learn
            // the number, so that the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentServer.exe");
            // The folder is quoted because a temp path can contain spaces. The options are joined
            // with single spaces, so Spust("zip") on port 50123 gives the folder in quotes, then
            // 50123 zip. An option containing a space would split into two arguments.
            var parametry = "\"" + Slozka + "\" " + port + " " + string.Join(" ", volby);
            // Under Mono the exe is handed to the mono runtime as its first argument rather than
            // started itself.
            var mono = Type.GetType("Mono.Runtime") != null;
            proces = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + parametry : parametry)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });
            // The server writes its address as the first output line once it is listening, so this
            // read blocks until it is ready. An empty or null line means the process ended before
            // that.
            Adresa = proces.StandardOutput.ReadLine();
            if (string.IsNullOrEmpty(Adresa))
            {
                throw new InvalidOperationException("AgentServer se nespustil.");
            }
        }

        public void Dispose()
        {
            if (proces != null)
            {
                // The server waits on Console.ReadLine, so one empty line makes it close its host
                // and exit. If it has not exited within 10 seconds, it is killed.
                proces.StandardInput.WriteLine();
                if (!proces.WaitForExit(10000))
                {
                    proces.Kill();
                }
                proces.Dispose();
            }
            // Deletes the folder recursively, including any files the tests saved under it.
            Directory.Delete(Slozka, true);
        }
    }
}

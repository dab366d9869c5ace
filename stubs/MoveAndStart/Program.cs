// Stand-in for the application server's MoveAndStart program: the download agent starts it to
// replace itself with the new version it saved beside itself, then to start that version.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MoveAndStart
{
    /// <summary>
    /// Spuštění: MoveAndStart /S:&lt;nový soubor&gt; /T:&lt;cílový soubor&gt;, cesty relativně k pracovnímu adresáři.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string odkud = null;
            string kam = null;
            foreach (var arg in args)
            {
                if (arg.StartsWith("/S:", StringComparison.OrdinalIgnoreCase))
                {
                    odkud = Path.GetFullPath(arg.Substring(3));
                }
                else if (arg.StartsWith("/T:", StringComparison.OrdinalIgnoreCase))
                {
                    kam = Path.GetFullPath(arg.Substring(3));
                }
            }

            if (odkud == null || kam == null)
            {
                Console.Error.WriteLine("MoveAndStart /S:<zdroj> /T:<cil>");
                return 1;
            }
            if (!File.Exists(odkud))
            {
                Console.Error.WriteLine("Soubor " + odkud + " neexistuje.");
                return 1;
            }

            // Agent se ukončuje až po spuštění, cíl může být chvíli používán.
            var konec = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    if (File.Exists(kam))
                    {
                        File.Delete(kam);
                    }
                    File.Move(odkud, kam);
                    break;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    if (DateTime.Now >= konec)
                    {
                        Console.Error.WriteLine("Soubor " + kam + " nelze nahradit: " + ex.Message);
                        return 2;
                    }
                    Thread.Sleep(500);
                }
            }

            var procInfo = new ProcessStartInfo(kam);
            procInfo.WorkingDirectory = Path.GetDirectoryName(kam);
            procInfo.UseShellExecute = false;
            Process.Start(procInfo);
            return 0;
        }
    }
}

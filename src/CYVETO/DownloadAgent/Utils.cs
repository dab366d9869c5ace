using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CYVETO.Sys;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Pomocné metody a přepínače agenta, včetně pomocníků pro WPF.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Agent běží jako WPF aplikace; zprávy se zobrazují přes winMessageBox.
        /// </summary>
        public static bool IsWPF { get; set; }

        /// <summary>
        /// Připojení se zkouší vždy přes WCF, i když nastavení WCF nepoužívá.
        /// </summary>
        public static bool OnlyWcf { get; set; }

        /// <summary>
        /// Hlavní ovládací prvek agenta.
        /// </summary>
        public static IMainWPFControl MainWPFControl { get; set; }

        public static ImageSource OverlayInfo { get; set; }

        public static ImageSource OverlayQuestionmark { get; set; }

        public static ImageSource OverlayDownloading { get; set; }

        public static ImageSource OverlayCancel { get; set; }

        /// <summary>
        /// Stahuje se hned, bez dotazu na nastavení.
        /// </summary>
        public static bool DownloadImmediately { get; private set; }

        /// <summary>
        /// Běží v prostředí Citrix; klient se po stažení nespouští.
        /// </summary>
        public static bool IsCitrix { get; private set; }

        public static bool Force32bitClient { get; private set; }

        public static bool ForceAnyCPUClient { get; private set; }

        public static bool ForceClassicClient { get; private set; }

        public static bool ForceWPFClient { get; private set; }

        /// <summary>
        /// Chybová hlášení obsahují i výpis zásobníku.
        /// </summary>
        public static bool ShowExceptionCallStack { get; private set; }

        /// <summary>
        /// Agent byl spuštěn z webové stránky (parametr parzwebu).
        /// </summary>
        public static bool BezimZWebu { get; private set; }

        /// <summary>
        /// Agent běží v prohlížeči jako XBAP.
        /// </summary>
        public static bool IsXBAP
        {
            get { return BrowserInteropHelper.IsBrowserHosted; }
        }

        /// <summary>
        /// Název aplikace: jméno agenta bez koncového Agent.
        /// </summary>
        public static string JmenoAplikace
        {
            get
            {
                var jmeno = Assembly.GetExecutingAssembly().GetName().Name;
                return jmeno.EndsWith("Agent") ? jmeno.Substring(0, jmeno.Length - "Agent".Length) : jmeno;
            }
        }

        /// <summary>
        /// Název souboru agenta.
        /// </summary>
        public static string MojePuvodniJmeno
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name + ".exe"; }
        }

        /// <summary>
        /// Cesta ke spuštěnému souboru agenta.
        /// </summary>
        public static string ExecutablePath
        {
            get { return System.Windows.Forms.Application.ExecutablePath; }
        }

        /// <summary>
        /// Adresář agenta.
        /// </summary>
        public static string GetLocalAppPath()
        {
            return SharedFramework.GetAppPath();
        }

        /// <summary>
        /// Zpracuje parametry příkazové řádky.
        /// </summary>
        /// <returns>True pro /?, po zobrazení nápovědy; aplikace se pak ukončí.</returns>
        public static bool ProcessCommandLineArguments(string[] args)
        {
            var prepinace = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
            {
                { "DownloadImmediately", () => DownloadImmediately = true },
                { "IsCitrix", () => IsCitrix = true },
                { "Force32bitClient", () => Force32bitClient = true },
                { "ForceAnyCPUClient", () => ForceAnyCPUClient = true },
                { "ForceClassicClient", () => ForceClassicClient = true },
                { "ForceWPFClient", () => ForceWPFClient = true },
                { "ShowExceptionCallStack", () => ShowExceptionCallStack = true },
            };

            foreach (var arg in args)
            {
                if (arg.Trim() == "/?")
                {
                    MessageBoxShow("Parametry agenta:\r\n" +
                        "DownloadImmediately - stáhne soubory bez dotazu na nastavení\r\n" +
                        "IsCitrix - klient se po stažení nespustí\r\n" +
                        "Force32bitClient, ForceAnyCPUClient - platforma klienta je určena, v nastavení se nevybírá\r\n" +
                        "ForceClassicClient, ForceWPFClient - typ klienta je určen, v nastavení se nevybírá\r\n" +
                        "ShowExceptionCallStack - chyby zobrazí i s výpisem zásobníku\r\n" +
                        "parzwebu=... - parametry z webové stránky předané klientovi\r\n" +
                        "xmlNastaveni=... - nastavení agenta zapsané čísly\r\n" +
                        "/? - tato nápověda");
                    return true;
                }

                Action nastav;
                if (prepinace.TryGetValue(arg.Trim(), out nastav))
                {
                    nastav();
                }
                if (arg.ToLower().Contains("parzwebu"))
                {
                    BezimZWebu = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Spojí cestu s relativní cestou. Cesta s diskem, síťová cesta nebo adresa se schématem
        /// (http://, tcp://) se vrací beze změny.
        /// </summary>
        public static string CombinePath(string cesta, string relativni)
        {
            Uri adresa;
            if (Uri.TryCreate(relativni, UriKind.Absolute, out adresa))
            {
                return relativni;
            }
            return cesta.TrimEnd('\\', '/') + Path.DirectorySeparatorChar + relativni.TrimStart('\\', '/');
        }

        /// <summary>
        /// Zobrazí zprávu; ve WPF agentovi přes winMessageBox.
        /// </summary>
        public static MessageBoxResult MessageBoxShow(string text, string caption = null, bool isQuestion = false, bool isWarning = false)
        {
            if (IsWPF)
            {
                return winMessageBox.Show(text, isQuestion, isWarning);
            }
            return MessageBox.Show(text, caption ?? JmenoAplikace,
                isQuestion ? MessageBoxButton.YesNo : MessageBoxButton.OK,
                isQuestion ? MessageBoxImage.Question : isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }

        /// <summary>
        /// Zobrazí chybu jako varování, s výpisem zásobníku, je-li zapnut ShowExceptionCallStack.
        /// </summary>
        public static void MessageBoxErrorShow(Exception ex, string text = null, string caption = null, Window owner = null)
        {
            var zprava = (String.IsNullOrEmpty(text) ? "" : text + "\r\n\r\n") +
                (ShowExceptionCallStack ? GetFullExceptionText(ex) : ex?.Message);
            if (IsWPF || owner == null)
            {
                MessageBoxShow(zprava, caption, false, true);
            }
            else
            {
                MessageBox.Show(owner, zprava, caption ?? JmenoAplikace, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Zprávy a výpisy zásobníku chyby a všech vnitřních chyb.
        /// </summary>
        public static string GetFullExceptionText(Exception e)
        {
            var text = new StringBuilder();
            for (var chyba = e; chyba != null; chyba = chyba.InnerException)
            {
                text.AppendLine(chyba.GetType().FullName + ": " + chyba.Message);
                text.AppendLine(chyba.StackTrace);
            }
            return text.ToString();
        }

        /// <summary>
        /// Rada k chybám, na které agent naráží, jako RTF; null pro ostatní chyby.
        /// </summary>
        public static MemoryStream GetTipMessageRTFStream(Exception e)
        {
            string tip = null;
            for (var chyba = e; chyba != null && tip == null; chyba = chyba.InnerException)
            {
                if (chyba is ClientExeFileNotFoundException)
                {
                    tip = "Spouštěcí soubor klienta " + ((ClientExeFileNotFoundException)chyba).FileName +
                        " nebyl nalezen. Zkontrolujte adresu aplikačního serveru a lokální složku aplikace.";
                }
                else if (chyba is UnauthorizedAccessException)
                {
                    tip = "Do lokální složky aplikace nelze zapisovat. Zvolte jinou lokální složku aplikace.";
                }
                else if (chyba is EndpointNotFoundException || chyba is WebException || chyba is RemotingException)
                {
                    tip = "Nepodařilo se připojit k aplikačnímu serveru. Zkontrolujte adresu aplikačního serveru a nastavení proxy serveru.";
                }
            }
            if (tip == null)
            {
                return null;
            }

            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Segoe UI;}}\f0\fs20 ");
            foreach (var znak in tip)
            {
                if (znak == '\\' || znak == '{' || znak == '}')
                {
                    rtf.Append('\\').Append(znak);
                }
                else if (znak > 127)
                {
                    rtf.Append(@"\u").Append((int)znak).Append('?');
                }
                else
                {
                    rtf.Append(znak);
                }
            }
            rtf.Append('}');
            return new MemoryStream(Encoding.ASCII.GetBytes(rtf.ToString()));
        }

        /// <summary>
        /// Pokud chyba vznikla odepřením přístupu, přesune lokální složky aplikace na stejnou
        /// relativní cestu pod lokální data uživatele.
        /// </summary>
        /// <returns>True, pokud se TargetPath změnil.</returns>
        public static bool OpravCestuAccesDenied(Exception e, cAgentSettings settings)
        {
            var chyba = e;
            while (chyba != null && !(chyba is UnauthorizedAccessException))
            {
                chyba = chyba.InnerException;
            }
            if (chyba == null)
            {
                return false;
            }

            var lokalniData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CYVETO", JmenoAplikace);
            var cesty = settings.TargetPath.Split(';');
            var zmeneno = false;
            for (int i = 0; i < cesty.Length; i++)
            {
                var cesta = cesty[i].Trim();
                if (cesta.Length > 0 && !cesta.StartsWith(lokalniData, StringComparison.OrdinalIgnoreCase))
                {
                    cesty[i] = CombinePath(lokalniData, cesta.Substring(Path.GetPathRoot(cesta).Length));
                    zmeneno = true;
                }
            }
            settings.TargetPath = String.Join(";", cesty);
            return zmeneno;
        }

        /// <summary>
        /// Spustí instalaci a počká na její konec.
        /// </summary>
        public static void RunAndWait(string soubor, string parametry)
        {
            using (var proces = Process.Start(new ProcessStartInfo(soubor, parametry)
            {
                WorkingDirectory = Path.GetDirectoryName(soubor)
            }))
            {
                proces.WaitForExit();
            }
        }

        /// <summary>
        /// Spouštěcí soubor klienta nebyl nalezen.
        /// </summary>
        public class ClientExeFileNotFoundException : FileNotFoundException
        {
            public ClientExeFileNotFoundException(string soubor)
                : base("Spouštěcí soubor klienta nebyl nalezen: " + soubor, soubor)
            {
            }
        }

        /// <summary>
        /// Převede bitmapu na BitmapSource pro WPF.
        /// </summary>
        public static BitmapSource GetBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var obrazek = new BitmapImage();
                obrazek.BeginInit();
                obrazek.CacheOption = BitmapCacheOption.OnLoad;
                obrazek.StreamSource = stream;
                obrazek.EndInit();
                obrazek.Freeze();
                return obrazek;
            }
        }

        /// <summary>
        /// Ikona souboru agenta pro okna WPF, nebo null.
        /// </summary>
        public static ImageSource GetIconForWPFWindow()
        {
            try
            {
                using (var ikona = System.Drawing.Icon.ExtractAssociatedIcon(ExecutablePath))
                {
                    return Imaging.CreateBitmapSourceFromHIcon(ikona.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Projde vizuální strom od prvku sender nahoru k prvnímu prvku typu TTo, nebo vrátí null.
        /// </summary>
        public static TTo GetControlFromTo<TFrom, TTo>(object sender)
            where TFrom : DependencyObject
            where TTo : DependencyObject
        {
            DependencyObject prvek = sender as TFrom;
            while (prvek != null && !(prvek is TTo))
            {
                prvek = VisualTreeHelper.GetParent(prvek);
            }
            return prvek as TTo;
        }
    }
}

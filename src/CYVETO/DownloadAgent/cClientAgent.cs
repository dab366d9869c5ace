/*
 * Keeps a client installation in step with an application server and then starts the client
 * program. TakToVsechnoSpust drives every step in order: it loads settings, connects over WCF or
 * .NET Remoting, checks for a newer agent and hands over to MoveAndStart if one exists, then syncs
 * each target directory with the server's file list. After the sync it checks the runtime, patches
 * client.config and starts the startup executable. The instance shares four pieces of state:
 * Setting, clientServerProxy, the lazily opened logWriter and cachePredLogem, which collects every
 * log line. pripojSeNaServer must assign clientServerProxy before any download or install helper
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using CYVETO.Sys;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;
using CYVETO.Wcf;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CrystalDecisions.CrystalReports.Engine;
using System.Runtime.Remoting.Activation;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Klientský agent. Stará se o stažení všech potřebných souborů.
    /// </summary>
    public class cClientAgent
    {
        /// <summary>
        /// Nastavení načítané ze souboru AgentSetting.xml.
        /// </summary>
        public cAgentSettings Setting { get; set; }

        /// <summary>
        /// Spojení na klientský proxy.
        /// </summary>
        private IClientServerProxy clientServerProxy = null;

        /// <summary>
        /// Neobsahuje cestu k logovacímu souboru, pouze text dle nastavení.
        /// </summary>
        private System.IO.StreamWriter logWriter = null;

        /// <summary>
        /// Zavírací a otvírací okno s progressBarem.
        /// </summary>
        private readonly IDownloadProgressWindow frmProgress;

        /// <summary>
        /// Programy využívající ASP.NET na serveru
        /// </summary>
        private readonly string[] iisAgents = new string[]
        {
            "EDSAgent",
            "SMVSAgent",
            "DotaceAgent",
            "NSAAgent",
            "RISZEDAgent",
        };

        /// <summary>
        /// Vše, co bylo zapsáno do logu, i když logování není zapnuté.
        /// </summary>
        private StringBuilder cachePredLogem = new StringBuilder();

        /// <summary>
        /// Inicializace agenta.
        /// </summary>
        /// <param name="frmProgress">Reference na objekt zobrazující statut stahování a načítání.</param>
        public cClientAgent(IDownloadProgressWindow frmProgress)
        {
            // Only stores the progress window. No settings are read and no connection is made
            // until NactiNastaveni or TakToVsechnoSpust is called.
            this.frmProgress = frmProgress;
        }

        /// <summary>
        /// Načte počáteční nastavení agenta.
        /// </summary>
        public void NactiNastaveni()
        {
            // Loads settings without passing a prior exception. TakToVsechnoSpust reloads them on
            // every pass anyway, passing the last caught exception.
            Setting = cAgentSettings.NactiNastaveni(null, this.frmProgress);
        }

        /// <summary>
        /// Stays true only until the first TakToVsechnoSpust call returns, because its outer
        /// finally clears it even on failure. As a result the certificate hooks below are installed
        /// once per process, however often the method is called.
        /// </summary>
        private bool firstCycle = true;

        /// <param name="oldWinFormsAgent"> Original win forms agent as opposite to new implemented asynchronous win forms agent with splash screen</param>
        public TakToVsechnoSpustResult TakToVsechnoSpust(bool oldWinFormsAgent)
        {
            try
            {
                // Sets the progress bar to a 100-step scale before the file count is known.
                // stahniNoveVerze re-initialises it later with the number of rows in the server
                // list.
                frmProgress.InicializeDownload(100, true);

                if (firstCycle)
                {
                    //vadi se to se startovacim argumentem "SAPI" - v tomto pripade se opakujete spoustej, coz vede k chybe na volani
                    ServicePointManager.CertificatePolicy = new CYVETOCertificatePolicy();
                    // Appends a validation callback that accepts a server certificate only when
                    // SSL reports no policy errors. Because += adds another handler on every call,
                    // the firstCycle guard keeps a single copy.
                    ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                }
                var r = new TakToVsechnoSpustResult();

                // Continue starts as true and becomes false on success or when the user declines
                // to go on. If a pass fails and the user answers Yes, or the failure is an
                // access-denied error, Continue stays true so the caller can retry.
                r.Continue = true;
                r.ProcessException = null;
                var cyklus = true;
                try
                {
                    // In old WinForms mode this loop retries after a failure the user chose to
                    // continue past. In every other mode the finally block below ends it after one
                    // pass, whatever the outcome.
                    while (cyklus)
                    {
                        try
                        {
                            pisDoProgresu("Probíhá načítání nastavení agenta...", true);

                            // Called here for its side effect. It stores any xmlNastaveni argument
                            // into cAgentSettings.NastaveniZParametru before the settings load
                            // below, and its return value is discarded.
                            vratParametryProSpusteni();

                            // On the first pass ProcessException is null; on a retry it holds the
                            // exception from the previous failed pass.
                            Setting = cAgentSettings.NactiNastaveni(r.ProcessException, this.frmProgress);

                            // Forcing the classic-client flag off here means stahniNoveVerze will
                            // accept only rows whose clientType is WPF, not WF.
                            if (Setting != null && (Utils.DownloadImmediately || !Setting.ZobrazovatDotaz))
                            {
                                Setting.KlasickyKlient = false;
                            }

                            if (Setting != null)
                            {
                                pisDoProgresu("Probíhá připojení na aplikační server...", true);

                                // Must run before every later step, because all server calls below
                                // go through the clientServerProxy this sets.
                                pripojSeNaServer();

                                pisDoProgresu("Probíhá kontrola aktuálnosti agenta...", true);
                                // A false result means a newer agent was saved and MoveAndStart
                                // was launched. The whole update is then skipped, and the pass
                                // still ends normally with Continue set to false.
                                if (stahniNovehoAgenta())
                                {
                                    pisDoProgresu("Probíhá kontrola nastavení klient-server...", true);

                                    Setting.PretahniNastaveniZeServeru(clientServerProxy, this);

                                    pisDoProgresu("Probíhá zápis na serverový log...", true);

                                    pisDoProgresu("Probíhá kontrola verzí souborů...", true);

                                    // TargetPath is a semicolon-separated list of paths relative
                                    // to the local application folder. For example "bin; plugins;"
                                    // is processed as "bin" and "plugins", and the empty last
                                    // segment is skipped.
                                    var adresare = Setting.TargetPath.Split(';');
                                    bool? OnDemandAllowed = null;
                                    bool? ZIPAllowed = null;
                                    foreach (var cest in adresare)
                                    {
                                        if (cest.Length > 0)
                                        {
                                            var result = stahniNoveVerze(cest.Trim());
                                            // Each iteration overwrites both flags, so the values
                                            // from the last processed directory decide what gets
                                            // written back.
                                            OnDemandAllowed = result.OnDemandAllowed;
                                            ZIPAllowed = result.ZIPAllowed;
                                        }
                                    }

                                    // Both nullables are assigned in the same iteration, so they
                                    // are either both null or both set, and reading .Value is
                                    // covered by the first HasValue. For example, if the server
                                    // list has an onDemand column while StahovatKnihovnyNaVyzadani
                                    // is false, both settings are overwritten and saved.
                                    if ((OnDemandAllowed.HasValue && OnDemandAllowed.Value != Setting.StahovatKnihovnyNaVyzadani) || (ZIPAllowed.HasValue && ZIPAllowed.Value != Setting.ZipovaniSouboruPovoleno))
                                    {
                                        Setting.StahovatKnihovnyNaVyzadani = OnDemandAllowed.Value;
                                        Setting.ZipovaniSouboruPovoleno = ZIPAllowed.Value;
                                        Setting.ZapisSeDoSouboru(true); // bude zapsano na disk
                                    }

                                    pisDoProgresu("Probíhá kontrola aktuálnosti .net Frameworku...", true);

                                    zkontrolujFramework();

                                    pisDoProgresu("Probíhá kontrola aktuálnosti Crystal reports.", true);
                                    // Only a startup file name containing one of the two listed
                                    // markers triggers the registry check. That check can show a
                                    // warning but installs nothing.
                                    if (Setting.StartUpFile.Contains("AvisME") || Setting.StartUpFile.Contains("EDS"))
                                    {
                                        crystalReportsGetOldVersionAndShowMessage(true);
                                    }

                                    Setting.ZkopirujSeDoDllClient();

                                    // Adjusts proxy and user-type entries in
                                    // DllClient\client.config to match the current settings.
                                    nastavClientConfig(Setting.NeProxy, Setting.IsRobot);

                                    // On Citrix the files are updated but the application is not
                                    // started from here.
                                    if (!Utils.IsCitrix && !String.IsNullOrWhiteSpace(Setting.StartUpFile))
                                    {
                                        var soubor = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.StartUpFile);
                                        if (File.Exists(soubor))
                                        {
                                            pisDoProgresu("Probíhá spouštění aplikace " + soubor + ".", true);

                                            // The child process runs in its own folder and
                                            // receives the parzwebu portion rebuilt from this
                                            // process's command line.
                                            Process.Start(new ProcessStartInfo(soubor)
                                            {
                                                WorkingDirectory = Path.GetDirectoryName(soubor),
                                                Arguments = vratParametryProSpusteni()
                                            });
                                        }
                                        else
                                        {
                                            // A missing startup file is raised as an exception, so
                                            // the catch below logs it, writes error.log and asks
                                            // the user whether to continue.
                                            throw new Utils.ClientExeFileNotFoundException(soubor);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the settings could not be loaded, the stored settings are
                                // read again with no prior exception, and only client.config is
                                // adjusted.
                                var ulozene = cAgentSettings.NactiNastaveni(null, this.frmProgress);
                                nastavClientConfig(ulozene.NeProxy, ulozene.IsRobot);
                            }

                            r.Continue = false;
                            cyklus = false;
                        }
                        catch (Exception exc)
                        {
                            // Stored so the caller sees the failure and the next pass can hand it
                            // to cAgentSettings.NactiNastaveni.
                            r.ProcessException = exc;
                            PisDoLogu(exc.Message + "\r\n" + exc.StackTrace);
                            // Logs the whole inner-exception chain. After this loop, exc refers to
                            // the innermost exception, so the access-denied test and the message
                            // box below both use it.
                            while (exc.InnerException != null)
                            {
                                exc = exc.InnerException;
                                PisDoLogu(exc.Message + "\r\n" + exc.StackTrace);
                            }

                            // Overwrites error.log with everything logged so far, even when file
                            // logging is switched off in the settings.
                            zapisDoLoguCoMuzes();

                            // An innermost UnauthorizedAccessException skips the prompt and leaves
                            // both flags true, so old mode retries silently. For any other error,
                            // only a Yes answer keeps the loop going.
                            if (!(exc is UnauthorizedAccessException) && MessageBoxResult.Yes !=
                                Utils.MessageBoxShow("Za běhu aplikace došlo k chybě: " + exc.Message + "\r\n\r\nPřejete si pokračovat?",
                                    Utils.JmenoAplikace, true, false))
                            {
                                cyklus = false;
                                r.Continue = false;
                            }
                        }
                        finally
                        {
                            // Runs after success and failure alike, so the new agent always makes
                            // exactly one attempt.
                            if (!oldWinFormsAgent)
                                cyklus = false;
                        }
                    }
                }
                finally
                {
                    // Closing here flushes the log file. A later PisDoLogu call reopens it and
                    // writes the header and the full cache again.
                    if (logWriter != null)
                    {
                        logWriter.Close();
                        logWriter = null;
                    }
                }
                return r;
            }
            finally
            {
                // Runs even when an exception escapes, so the certificate hooks are never
                // registered a second time.
                firstCycle = false;
            }
        }

        #region Pomocne

        /// <summary>
        /// Scans every command-line argument, including the executable path, and returns the
        /// parzwebu part of the last argument that contains it, or an empty string. For example,
        /// "parzwebu=abcxmlNastaveni=065066" yields "parzwebu:abc" and decodes "065066" into the
        /// settings.
        /// </summary>
        private string vratParametryProSpusteni()
        {
            string parametry = "";
            foreach (string p in Environment.GetCommandLineArgs())
            {
                // The key is matched case-insensitively here, but the Replace below only rewrites
                // the exact lowercase "parzwebu=". A mixed-case key is therefore returned without
                // its '=' turned into ':'.
                if (p.ToLower().IndexOf("parzwebu") != -1)
                {
                    parametry = p.Substring(p.ToLower().IndexOf("parzwebu")).Replace("parzwebu=", "parzwebu:");
                    //ma v parametrech nastaveni, tak odseknu vse za nim
                    if (parametry.IndexOf("xmlNastaveni=") > -1)
                    {
                        parametry = parametry.Substring(0, parametry.IndexOf("xmlNastaveni="));
                    }
                }
                if (p.IndexOf("xmlNastaveni=") > -1)
                {
                    // Everything after the xmlNastaveni= key in that argument is decoded and
                    // stored statically on cAgentSettings for the next settings load. A later
                    // matching argument overwrites an earlier one.
                    cAgentSettings.NastaveniZParametru = prevedCislaNaString(p.Substring(p.IndexOf("xmlNastaveni=")).Replace("xmlNastaveni=", ""));
                }
            }
            return parametry;
        }

        /// <summary>
        /// Turns a run of three-digit decimal groups into ASCII text, after dropping everything
        /// from the first '#'. Each group must be a value from 0 to 255, and the remaining length
        /// should be a multiple of three. For example, "072105#note" becomes "072105", and then the
        /// two bytes 72 and 105.
        /// </summary>
        private static string prevedCislaNaString(string vstup)
        {
            int i = 0;
            // Odsekni cast za znakem #, ta je komentar
            if (vstup.IndexOf("#") != -1)
            {
                vstup = vstup.Substring(0, vstup.IndexOf("#"));
            }
            // Integer division sizes the array at one byte per full three-character group.
            var bytesToRead = new byte[vstup.Length / 3];

            while (i < vstup.Length)
            {
                var nextItem = vstup.Substring(i, 3);
                if (nextItem.IndexOf("#") != -1)
                {
                    break;
                }
                bytesToRead[i / 3] = Convert.ToByte(nextItem);
                i += 3;
            }

            // ASCII decoding turns any byte above 127 into '?'.
            return Encoding.ASCII.GetString(bytesToRead);
        }

        /// <summary>
        /// Zapíše veškeré dosud zaznamenané debugové info do souboru error.log.
        /// </summary>
        private void zapisDoLoguCoMuzes()
        {
            // File.CreateText truncates, so error.log always holds just the full cache from this
            // run, not earlier runs.
            try
            {
                var sw = File.CreateText(Utils.GetLocalAppPath() + @"\error.log");
                sw.Write(cachePredLogem.ToString());
                sw.Close();
            }
            catch (Exception e)
            {
                // The failure is only shown and not rethrown, so the caller's error handling
                // carries on after the dialog.
                Utils.MessageBoxErrorShow(e, "Nepodařilo se zapsat error.log", Utils.JmenoAplikace);
            }
        }

        /// <summary>
        /// Napíše vzkaz do logu.
        /// </summary>
        /// <param name="text">Text zprávy.</param>
        public void PisDoLogu(string text)
        {
            // The timestamp uses the current culture's date format, and the same prefix is used
            // for the file line and the cache line.
            var dateString = System.DateTime.Now + " ";
            // Writing to the file needs loaded settings with LogovatPrubeh on. The in-memory cache
            // below is appended in every case.
            if (this.Setting != null && this.Setting.LogovatPrubeh)
            {
                try
                {
                    // The file is opened on first use. The header and the whole cache are written
                    // first, so messages logged before the settings loaded also reach the file.
                    if (logWriter == null)
                    {
                        var cestaLogu = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.LogName);

                        var dir = Path.GetDirectoryName(cestaLogu);
                        // The folder of the log path is created when it does not exist yet. An
                        // empty folder part skips this step.
                        if (dir.Length > 0)
                        {
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                        }

                        if (File.Exists(cestaLogu))
                        {
                            logWriter = File.AppendText(cestaLogu);
                        }
                        else
                        {
                            logWriter = File.CreateText(cestaLogu);
                        }

                        logWriter.WriteLine(dateString + "Začátek logu");
                        logWriter.WriteLine("***********************************");
                        logWriter.WriteLine(cachePredLogem.ToString());
                    }
                    logWriter.WriteLine(dateString + text);
                }
                catch (Exception exc)
                {
                    // Switching logging off stops the error dialog from appearing again for every
                    // later message. Caching still continues.
                    Setting.LogovatPrubeh = false;
                    Utils.MessageBoxErrorShow(exc, "Nepodařilo se zapsat do souboru '" + this.Setting.LogName + "'", Utils.JmenoAplikace);
                }
            }
            cachePredLogem.Append(dateString + text + "\r\n");
        }

        /// <summary>
        /// Předpis pro psaní zpráv do okna a logu.
        /// </summary>
        private void pisDoProgresu(string text, bool hlavni)
        {
            // hlavni selects the window's main line; otherwise the secondary detail line is set.
            // Either way the text is logged.
            if (hlavni)
            {
                frmProgress.SetMainText(text);
            }
            else
            {
                frmProgress.SetText(text);
            }

            PisDoLogu(text);
        }

        /// <summary>
        /// Zkontroluje verzi frameworku a pokud je třeba nainstaluje.
        /// </summary>
        void zkontrolujFramework()
        {
            // Any failure here is only logged, so a framework problem never stops the update or
            // the application start.
            try
            {
                PisDoLogu("Kontroluje se verze frameworku.");

                var vstupniSoubor = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.StartUpFile);
                if (File.Exists(vstupniSoubor))
                {
                    var jeNalezeno = false;

                    // The startup executable is loaded into this process only to read the runtime
                    // version it was built for.
                    var assembly = assemblyLoadFile(vstupniSoubor);
                    // For example, "v4.0.30319" becomes "4.0.30319".
                    var imageVersion = assembly.ImageRuntimeVersion.Replace("v", "");

                    // Accepts when the running runtime's version string contains the image
                    // version. For example, "4.0.30319.42000" contains "4.0.30319".
                    if (!jeNalezeno && (Environment.Version.ToString().IndexOf(imageVersion) > -1))
                    {
                        jeNalezeno = true;
                    }

                    // Lowercasing first makes the "\system32" replacement match. For example,
                    // "C:\Windows\System32" becomes
                    // "c:\windows\Microsoft.NET\Framework\v4.0.30319".
                    var cestaFramework = Environment.GetFolderPath(Environment.SpecialFolder.System).ToLower().Replace((@"\system32"), "") + @"\Microsoft.NET\Framework\v" + imageVersion;
                    try
                    {
                        // A framework folder with more than 100 files counts as installed. Access
                        // errors while listing it are ignored.
                        if (Directory.Exists(cestaFramework) && Directory.GetFiles(cestaFramework).Length > 100)
                        {
                            jeNalezeno = true;
                        }
                    }
                    catch
                    {
                    }

                    if (!jeNalezeno)
                    {
                        // WMI is queried only when both quick checks failed. It looks at installed
                        // products whose name contains "Framework".
                        var searcher = new ManagementObjectSearcher(new WqlObjectQuery("select Name, Version from Win32_Product where Name like '%Framework%'"));
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            if (managementObject["Name"] != null && managementObject["Version"] != null)
                            {
                                var name = managementObject["Name"].ToString();
                                var version = managementObject["Version"].ToString();
                                // Needs an exact match between the installed product version and
                                // the image version string.
                                if (name.Contains("Microsoft .NET Framework") && imageVersion == version)

                                {
                                    jeNalezeno = true;
                                    PisDoLogu("Nalezena odpovídající verze frameworku.");
                                    break;
                                }
                            }
                        }
                    }

                    if (!jeNalezeno)
                    {
                        PisDoLogu("Nenalezena odpovídající verze frameworku.");
                        Utils.MessageBoxShow(
                            $"Nyní proběhne update na framework verze {imageVersion}. Toto může trvat i několik minut. Pokud budete dotázáni na běžící programy, zvolte tlačítko ignore/přeskočit.",
                            Utils.JmenoAplikace);

                        // Downloads the server's "Framework" install package for this version and
                        // runs it.
                        instalujNeco("Framework", imageVersion);
                    }
                }
            }
            catch (Exception e)
            {
                PisDoLogu("Chyba při načítání síťového objektu.\r\n" + e.Message + "\r\n" + e.StackTrace);
            }
        }

        private void createRD()
        {
            // Constructing a report document forces the report engine to load. In
            // zkontrolujKrystaly a failure here lands in the catch, which makes the versions
            // compare as different.
            new ReportDocument();
        }

        /// <summary>
        /// Zkontroluje verzi krystalu a pokud je třeba nainstaluje.
        /// </summary>
        private void zkontrolujKrystaly()
        {
            // Only a BadImageFormatException is caught at this level; other errors from loading
            // Framework.dll propagate to the caller.
            PisDoLogu("Kontroluje se verze crystal report.");

            try
            {
                var vstupniSoubor = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.StartUpFile);
                if (File.Exists(vstupniSoubor))
                {
                    // Framework.dll next to the startup executable is the assembly whose
                    // references show which report engine version the application needs.
                    var soucastLocal = Path.Combine(Path.GetDirectoryName(vstupniSoubor), "Framework.dll");
                    if (File.Exists(soucastLocal))
                    {
                        var assembly = assemblyLoadFile(soucastLocal);
                        var enu = getReferencedAssemblies(assembly);
                        var verzeKrystaluVAplikaci = "Neni potreba";
                        AssemblyName odkazovanyKrystal = null;
                        // If several references match, the last one wins. If none match, the
                        // marker text stays and odkazovanyKrystal remains null.
                        foreach (var an in enu)
                        {
                            if (an.FullName.IndexOf("CrystalDecisions.CrystalReports.Engine") > -1)
                            {
                                verzeKrystaluVAplikaci = an.Version.ToString();
                                odkazovanyKrystal = an;
                                PisDoLogu("Verze crystal report v aplikaci = " + verzeKrystaluVAplikaci);
                            }
                        }

                        // A marker that never equals a version string, so failing to read the
                        // attribute counts as a mismatch.
                        var verzeKrystaluNaPocitaci = "A";
                        try
                        {
                            // Loads the referenced engine by its exact full name and reads the
                            // version from its satellite-contract attribute. With no reference
                            // found, the null reference throws, and the catch below sets the error
                            // marker.
                            var customAttributes = Assembly.Load(odkazovanyKrystal.FullName).GetCustomAttributes(true);
                            foreach (var o in customAttributes)
                            {
                                if (o is System.Resources.SatelliteContractVersionAttribute)
                                {
                                    verzeKrystaluNaPocitaci = ((System.Resources.SatelliteContractVersionAttribute) o).Version;
                                    break;
                                }
                            }

                            PisDoLogu("Verze crystal report na počítači = " + verzeKrystaluNaPocitaci);

                            createRD();
                        }
                        catch
                        {
                            verzeKrystaluNaPocitaci = "chybka";
                        }

                        // A plain string comparison between the version the application expects
                        // and the version found on this machine.
                        var jeNalezeno = verzeKrystaluNaPocitaci == verzeKrystaluVAplikaci;

                        // Installation runs only when the application actually references the
                        // engine and the two versions differ.
                        if (!jeNalezeno && verzeKrystaluVAplikaci != "Neni potreba")
                        {
                            PisDoLogu("Nenalezena odpovídající verze krystalu.");

                            instalujNeco("Crystal");
                        }
                    }
                }
            }
            catch (BadImageFormatException bad)
            {
                PisDoLogu("Pravděpodobně je aplikace v novější verzi Framework.");
                PisDoLogu(bad.ToString());
            }
        }

        private System.Reflection.Assembly assemblyLoadFile(string fileName)
        {
            try
            {
                return System.Reflection.Assembly.LoadFile(fileName);
            }
            catch (Exception e)
            {
                // Re-raises with the file path added. Only the original message is carried over,
                // not the original exception object.
                throw new Exception(String.Format("Assembly.LoadFile: {0}\r\nAssembly: {1}", e.Message, fileName));
            }
        }

        private AssemblyName[] getReferencedAssemblies(System.Reflection.Assembly asm)
        {
            try
            {
                return asm.GetReferencedAssemblies();
            }
            catch (Exception e)
            {
                // Adds the assembly location to the message, in the same way as assemblyLoadFile.
                throw new Exception(String.Format("GetReferencedAssemblies: {0}\r\nAssembly: {1}", e.Message, asm.Location));
            }
        }

        /// <summary>
        /// Doinstaluje .
        /// </summary>
        /// <param name="KeyWord">Klíčové slovo tabulky v databázi.</param>
        private void instalujNeco(string KeyWord)
        {
            // An empty version asks the server for the keyword's package without a version filter.
            instalujNeco(KeyWord, "");
        }

        /// <summary>
        /// The server returns rows with serverFile, file and jeToSpoustak. Each file is downloaded
        /// into the temporary folder, and the row flagged as the launcher is then run and awaited.
        /// Errors are only logged.
        /// </summary>
        private void instalujNeco(string KeyWord, string verze)
        {
            try
            {
                var exeFile = "";
                foreach (DataRow dr in clientServerProxy.VratSeznamPotrebnychSouboru(KeyWord, verze).Rows)
                {
                    pisDoProgresu("Stahování souborů pro instalaci " + KeyWord + dr["serverFile"], false);

                    // The null second argument requests the file without comparing it to a local
                    // hash.
                    var cfile = clientServerProxy.NavalSoubor(dr["serverFile"].ToString(), null);
                    // The file value is appended straight after the keyword. For example,
                    // "Crystal" plus "\setup.exe" gives "<temp>\Crystal\setup.exe".
                    var cestaPro = Setting.LpTempPath + @"\" + KeyWord + dr["file"];
                    // Rows whose resolved path escapes the temporary folder, for example through
                    // "..", are skipped and never written.
                    if (!jeUvnitrAdresare(cestaPro, Setting.LpTempPath + @"\"))
                    {
                        PisDoLogu("Soubor mimo cílový adresář nebude uložen. (" + dr["file"] + ")");
                        continue;
                    }
                    if (Convert.ToBoolean(dr["jeToSpoustak"]))
                    {
                        exeFile = cestaPro;
                    }
                    saveToDisk(cestaPro, cfile.Buffer, cfile.LastWriteTime);
                }

                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving "Win32" or
                // "Win64" as the installer argument.
                string proArch = "Win" + (IntPtr.Size * 8).ToString();

                Utils.RunAndWait(exeFile, proArch);
            }
            catch (Exception e)
            {
                PisDoLogu(e.Message);
            }
        }

        private void pripojSeNaServer()
        {
            // Any WCF failure falls back to Remoting, even when only WCF is requested. A Remoting
            // failure then propagates to TakToVsechnoSpust.
            if (Setting.PouzivatWcf || Utils.OnlyWcf)
            {
                try
                {
                    connectViaWcf();
                }
                catch (Exception)
                {
                    connectViaRemoting();
                }
            }
            else
            {
                connectViaRemoting();
            }
        }

        private void connectViaRemoting()
        {
            try
            {
                PisDoLogu("REMOTING: Načítám síťový objekt.");

                // The server address comes from SourcePath, resolved against the local application
                // path.
                string cestaZdroje = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.SourcePath);
                object[] urlAtributy = {new UrlAttribute(cestaZdroje)};

                // With NeProxy set, the proxy is skipped; otherwise the proxy is tested against
                // the server address, with progress shown in the window.
                if (Setting.NeProxy)
                {
                    NetKredence.SkipProxy();
                }
                else
                {
                    NetKredence.OtestujProxy(cestaZdroje, frmProgress);
                }

                // The object name is built from the application name plus "XBAP" when running as
                // XBAP. For an application named X this gives
                // "CYVETO_X_DownloadAgent_cServerAgent.rem".
                var entryPointName = string.Format("CYVETO_{0}{1}_DownloadAgent_cServerAgent.rem", Utils.JmenoAplikace, Utils.IsXBAP ? "XBAP" : "");

                // Activator.GetObject only creates a local proxy without contacting the server, so
                // the Ping below is the first real network call.
                cServerAgent serverAgent = (cServerAgent)Activator.GetObject(typeof(cServerAgent), combineUrl(cestaZdroje, entryPointName));

                clientServerProxy = new ClientServerProxyRemoting(serverAgent);

                PisDoLogu(String.Format("Síťový objekt (SAO - CYVETO) úspěšně nalezen. ({0})", entryPointName));

                try
                {
                    clientServerProxy.Ping();
                }
                catch
                {
                    // When the server cannot be reached, an informational web page is opened in
                    // the browser if it downloads correctly. The original error is then rethrown.
                    var url = Setting.UrlInfoMessage;
                    if (!String.IsNullOrEmpty(url) && checkWebsite(url))
                    {
                        Process.Start(url);
                    }
                    throw;
                }
            }
            catch (Exception e)
            {
                PisDoLogu("Chyba při načítání síťového objektu.\r\n" + e.Message + "\r\n" + e.StackTrace);
                throw;
            }
        }

        private void connectViaWcf()
        {
            try
            {
                PisDoLogu("WCF: Pokus o připojení.");
                string strUri = "";
                // The protocol is taken from Setting.SourcePath; see zjistiProtokol.
                var protokol = zjistiProtokol(Setting.SourcePath);

                if (!Setting.SourcePath.Contains(".svc"))
                {
                    // Tests whether the name of the assembly defining the Protokol type is listed
                    // in iisAgents. If so, the .svc endpoint path is used, and otherwise the
                    // self-hosted path.
                    var jeIisAgent = iisAgents.Contains(protokol.GetType().Assembly.GetName().Name);
                    if (protokol == Protokol.tcp)
                        strUri += "net.";
                    strUri += appendUrl(Setting.SourcePath, jeIisAgent ? "BasicAgentEndpoint.svc" : "DownloadAgent/BasicAgentEndpoint");
                }
                else
                {
                    // An address that already names a .svc endpoint is used unchanged.
                    strUri = Setting.SourcePath;
                }

                if (String.IsNullOrEmpty(strUri))
                    throw new Exception("Neplatná URL adresa pro připojení k serveru. Adresa by měla obsahovat protokol TCP, či HTTP.");

                System.ServiceModel.Channels.Binding myCustomBinding = null;
                // TCP addresses use the net.tcp binding. HTTP and HTTPS use the basic HTTP binding
                // configured from the protocol and the settings.
                if (protokol == Protokol.tcp)
                    myCustomBinding = WcfProxy.GetNetTcpBinding();
                else
                    myCustomBinding = WcfProxy.GetBasicHttpBinding(protokol, Setting);

                var spojeniSeServerem = new WcfProxy(myCustomBinding, new EndpointAddress(new Uri(strUri)));
                clientServerProxy = new ClientServerProxyWcf(spojeniSeServerem);

                // Confirms the channel works. A failure is logged and rethrown, which makes
                // pripojSeNaServer fall back to Remoting.
                clientServerProxy.Ping();
            }
            catch (Exception e)
            {
                PisDoLogu("Chyba při načítání WCF: \r\n" + e.Message + "\r\n" + e.StackTrace);
                throw;
            }
        }

        private Protokol zjistiProtokol(string adresa)
        {
            var protokol = Protokol.http;// v cem nyni bezime
            if (Setting.SourcePath.Contains("tcp:"))
                protokol = Protokol.tcp;

            if (Setting.SourcePath.Contains("http:"))
                protokol = Protokol.http;

            if (Setting.SourcePath.Contains("https:"))
                protokol = Protokol.https;

            return protokol;
        }

        private string combineUrl(string baseUrl, string relativeUrl)
        {
            UriBuilder b = new UriBuilder(baseUrl);
            Uri u;
            if (Uri.TryCreate(b.Uri, relativeUrl, out u))
            {
                return u.ToString();
            }
            else
            {
                throw new ArgumentException("Nepodařilo se vytvořit správnou URL adresu pro připojení k serveru. Zkontrolujte nastavení položky Zdroj pro {Avis Me}");
            }
        }

        private string appendUrl(string baseUrl, string appendUrl)
        {
            var result = baseUrl.TrimEnd('/') + '/' + appendUrl.TrimStart('/');
            try
            {
                // The UriBuilder constructor throws on a malformed address, and the catch turns
                // that into an ArgumentException with a settings hint.
                new UriBuilder(result); //Validation
            }
            catch
            {
                throw new ArgumentException("Nepodařilo se vytvořit správnou URL adresu pro připojení k serveru. Zkontrolujte nastavení položky Zdroj pro {Avis Me}");
            }

            return result;
        }

        /// <summary>
        /// Pokud je na serveru novější verze agenta, nahraje se nový a spustí se.
        /// </summary>
        private bool stahniNovehoAgenta()
        {
            var vsechnoOk = true;
            // When running from the web or as XBAP, no self-update is attempted and true is
            // returned.
            if (!Utils.BezimZWebu && !Utils.IsXBAP)
            {
                PisDoLogu("Zjišťuje se verze agenta.");
                var cestaKAgentovi = Utils.ExecutablePath;
                var vlastnostiSouboru = cServerAgent.vratHashVerze(cestaKAgentovi, false);
                // Sends the local agent's hash to the server. A non-null reply is treated as a
                // newer agent, along with its contents.
                vlastnostiSouboru = clientServerProxy.NavalSoubor(Utils.MojePuvodniJmeno, vlastnostiSouboru.HashVerze);

                if (vlastnostiSouboru != null)
                {
                    PisDoLogu("Byl nalezen nový agent.");
                    // Saved next to the running agent under its lowercased name with every "exe"
                    // replaced by "ex_". For example, "C:\App\Agent.exe" gives "c:\app\agent.ex_".
                    saveToDisk(cestaKAgentovi.ToLower().Replace(Utils.MojePuvodniJmeno.ToLower(), Utils.MojePuvodniJmeno.ToLower().Replace("exe", "ex_")), vlastnostiSouboru.Buffer,
                        vlastnostiSouboru.LastWriteTime);

                    PisDoLogu("Zjišťuje se verze MoveAndStart.");
                    // When no local MoveAndStart.exe hash exists, the file is requested
                    // unconditionally; otherwise only a newer version is fetched.
                    vlastnostiSouboru = cServerAgent.vratHashVerze("MoveAndStart.exe", false);
                    vlastnostiSouboru = vlastnostiSouboru == null
                        ? clientServerProxy.NavalSoubor("MoveAndStart.exe")
                        : clientServerProxy.NavalSoubor("MoveAndStart.exe", vlastnostiSouboru.HashVerze);
                    if (vlastnostiSouboru != null)
                    {
                        PisDoLogu("Nahrává se na disk soubor MoveAndStart.");
                        saveToDisk(Utils.GetLocalAppPath() + @"\MoveAndStart.exe", vlastnostiSouboru.Buffer, vlastnostiSouboru.LastWriteTime);
                    }

                    spustMoveAndStart();
                    // Returning false tells TakToVsechnoSpust to skip the rest of the update.
                    vsechnoOk = false;
                }
            }
            return vsechnoOk;
        }

        /// <summary>
        /// Stáhne a uloží cílový knihovnu.
        /// </summary>
        private void stahniZipovaciDll()
        {
            PisDoLogu("Zjišťuje se verze ICSharpCode.SharpZipLib.dll");
            // Same pattern as the agent check. A missing local library is always downloaded, and
            // an existing one only when the server has a different version.
            var vlastnostiSouboru = cServerAgent.vratHashVerze("ICSharpCode.SharpZipLib.dll", false);

            vlastnostiSouboru = vlastnostiSouboru == null
                ? clientServerProxy.NavalSoubor("ICSharpCode.SharpZipLib.dll")
                : clientServerProxy.NavalSoubor("ICSharpCode.SharpZipLib.dll", vlastnostiSouboru.HashVerze);

            if (vlastnostiSouboru != null)
            {
                PisDoLogu("Nahrává se na disk soubor ICSharpCode.SharpZipLib.dll.");
                saveToDisk(Utils.GetLocalAppPath() + @"\ICSharpCode.SharpZipLib.dll", vlastnostiSouboru.Buffer, vlastnostiSouboru.LastWriteTime);
            }
        }

        private void spustMoveAndStart()
        {
            spustMoveAndStart(null);
        }

        private void spustMoveAndStart(string odkud)
        {
            pisDoProgresu("Spouští se výměna agenta za novou verzi.", true);
            // Tells the progress window the agent is about to be replaced, before the helper
            // process is started.
            frmProgress.SetMoveAndStart();

            if (odkud == null)
            {
                // Defaults to the "ex_" file name written by stahniNovehoAgenta.
                odkud = Utils.MojePuvodniJmeno.Replace("exe", "ex_");
            }
            Thread.Sleep(1000);
            PisDoLogu("Spouští se výměna agenta za nového.");

            // For example, the arguments are " /S:Agent.ex_ /T:Agent.exe", run in the local
            // application folder.
            ProcessStartInfo procInfo =
                new ProcessStartInfo("MoveAndStart.exe", " /S:" + odkud + " /T:" + Utils.MojePuvodniJmeno);

            procInfo.WorkingDirectory = Utils.GetLocalAppPath();
            procInfo.CreateNoWindow = true;//To prevent console from showing
            procInfo.UseShellExecute = false; //To bypass that is a Windows Forms program
            Process proc = new Process();
            proc.StartInfo = procInfo;
            // The helper is started without waiting for it to finish.
            proc.Start();
        }

        /// <summary>
        /// Reports whether the server list supports on-demand download and ZIP transfer.
        /// </summary>
        internal struct stahniNoveVerzeResult
        {
            public bool OnDemandAllowed;

            public bool ZIPAllowed;
        }

        /// <summary>
        /// Smaže soubory, které se v daném adresáři nenachází v DataTable.
        /// </summary>
        /// <param name="seznamSouboru">DataTable obsahující seznam relativních cest i s názvy požadovaných souborů.</param>
        /// <param name="cilovyAdresar">Cílový adresář, ve kterém se hledánájí přebývající soubory.</param>
        private void smazNadbytecneSoubory(DataTable seznamSouboru, string cilovyAdresar)
        {
            try
            {
                // Builds a one-column table of absolute paths for every server file, plus the
                // application's .manifest file, which is always kept.
                DataTable novaTabulka = new DataTable();
                novaTabulka.Columns.Add("celaCesta");
                DataRow dr;
                foreach (DataRow r in seznamSouboru.Rows)
                {
                    dr = novaTabulka.NewRow();
                    dr["celaCesta"] = Utils.CombinePath(cilovyAdresar, r["file"].ToString());
                    novaTabulka.Rows.Add(dr);
                }

                // Manifest aplikace se nemaže
                string manifest = Utils.JmenoAplikace;
                manifest += ".manifest";
                dr = novaTabulka.NewRow();
                dr["celaCesta"] = Utils.CombinePath(cilovyAdresar, manifest);
                novaTabulka.Rows.Add(dr);

                var rychleOboustrannyHledani = new DataView(novaTabulka);
                // A file listed under an OptionalDlls folder is kept at the folder above it. For
                // example, "C:\App\bin\OptionalDlls\x.dll" becomes "C:\App\bin\x.dll", so that
                // local copy survives.
                foreach (DataRowView w in rychleOboustrannyHledani)
                {
                    var key = w["celaCesta"].ToString();
                    if (key.IndexOf("OptionalDlls") != -1)
                        w["celaCesta"] = Path.Combine(key.Substring(0, key.IndexOf("OptionalDlls")), Path.GetFileName(key));
                }
                // Sorting lets the recursive method look up each disk file with DataView.Find.
                // That lookup follows the table's default case-insensitive comparison.
                rychleOboustrannyHledani.Sort = "celaCesta";
                // Nothing is deleted when the target folder does not exist yet.
                if (Directory.Exists(cilovyAdresar))
                {
                    smazNadbytecneSoubory(rychleOboustrannyHledani, cilovyAdresar);
                }
            }
            catch (Exception e)
            {
                // Cleanup failures are shown and logged but not rethrown, so the download still
                // runs.
                Utils.MessageBoxShow("Při odstraňování přebytečných souborů došlo k chybě: " + e.Message + "\r\n\r\nVíce viz log.", Utils.JmenoAplikace, false, true);
                PisDoLogu("Při odstraňování přebytečných souborů došlo k chybě: " + e.Message + "\r\n\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Cyklus pro prohledávání adresářů, pokud v rychlém seznamu není zahrnut dané soubor, tak se smaže a stejně tak se mažou
        /// i adresáře, pokud jsou prázdné.
        /// </summary>
        private void smazNadbytecneSoubory(DataView fastSeznam, string cesta)
        {
            // Any file or folder whose path contains \_nemazat_, in any letter case, is never
            // deleted or descended into.
            if (!cesta.ToLower().Contains(@"\_nemazat_"))
            {
                foreach (string s in Directory.GetFiles(cesta))
                {
                    if (!s.ToLower().Contains(@"\_nemazat_"))
                    {
                        // Find returns -1 when the full disk path is not in the server list, and
                        // such a file is deleted.
                        if (fastSeznam.Find(s) == -1)
                        {
                            PisDoLogu("Odmazává se soubor z disku (" + s + ")");
                            File.Delete(s);
                        }
                    }
                }

                string[] adresare = Directory.GetDirectories(cesta);
                foreach (string s in adresare)
                {
                    if (!s.ToLower().Contains(@"\_nemazat_"))
                    {
                        // Zavolá se rekurze.
                        smazNadbytecneSoubory(fastSeznam, s);
                    }
                }

                // Re-read after deleting and recursing, so a folder emptied by this pass is
                // removed too. This includes the target folder itself.
                var soubory = Directory.GetFiles(cesta);
                adresare = Directory.GetDirectories(cesta);
                // Pokud je adresář prázný, smaže se.
                if (soubory.Length + adresare.Length == 0)
                {
                    PisDoLogu("Ruší se prázdný adresář (" + cesta + ")");
                    Directory.Delete(cesta);
                }
            }
        }

        /// <summary>
        /// Stáhne do cílového adresáře neaktuální soubory a vrátí, zda server podporuje stahování na vyžádání a ZIP.
        /// </summary>
        private stahniNoveVerzeResult stahniNoveVerze(string cilovyAdresar)
        {
            // Target paths are relative to the local application folder.
            cilovyAdresar = Utils.CombinePath(Utils.GetLocalAppPath(), cilovyAdresar);

            //pokud se updatuje vice dllek, tak se vzdy musi stahnout
            stahniZipovaciDll();

            // The same full file list is requested for each target directory.
            var serverSeznam = clientServerProxy.VratSeznamPotrebnychSouboru();
            // When PDB download is off, rows whose file name ends in .pdb are deleted, ignoring
            // trailing spaces and letter case.
            if (serverSeznam != null && !Setting.StahovatPDBKnihovny)
            {
                serverSeznam.AsEnumerable().ToList().ForEach(dr =>
                {
                    if (dr["file"].ToString().TrimEnd().ToLower().EndsWith(".pdb"))
                        dr.Delete();
                });
            }

            // Smazání přebývajících souborů
            smazNadbytecneSoubory(serverSeznam, cilovyAdresar);



            // The progress range is the number of rows, and the position advances once per row.
            frmProgress.InicializeDownload(serverSeznam.Rows.Count, false);

            pisDoProgresu("Kontrola souboru...", false);

            int counter = 0;

            long transferredSize = 0;
            long realSize = 0;
            int stazenych = 0;

            bool isCompressed = false;

            foreach (DataRow serverSoubor in serverSeznam.Rows)
            {
                try
                {
                    frmProgress.NastavPozici(counter++);

                    // Backslashes are removed only for display, so "\bin\x.dll" is shown as
                    // "binx.dll".
                    pisDoProgresu("Kontrola souboru " + (serverSoubor["file"].ToString() ?? "").Replace(@"\", "") + ".", false);

                    // This placeholder serves as the local hash when no local file exists, so it
                    // differs from the server's hash and forces an update.
                    string hashVersion = "lokální verze neexistuje";
                    var cestaKSouboru = Utils.CombinePath(cilovyAdresar, serverSoubor["file"].ToString());

                    // Rows whose resolved path escapes the target folder are skipped, with a log
                    // entry.
                    if (!jeUvnitrAdresare(cestaKSouboru, cilovyAdresar))
                    {
                        PisDoLogu("Soubor mimo cílový adresář nebude zpracován. (" + serverSoubor["file"] + ")");
                        continue;
                    }

                    // EDS Client - nemazat pro autoudrzbu
                    if (cestaKSouboru.IndexOf(@"\_Nemazat_") != -1)
                        continue;

                    var vlastnostiSouboru = cServerAgent.vratHashVerze(cestaKSouboru, true);

                    if (vlastnostiSouboru != null)
                    {
                        hashVersion = vlastnostiSouboru.HashVerze;
                    }

                    // Any difference between the local and server hash strings counts as outdated.
                    bool update = hashVersion != serverSoubor["hashVersion"].ToString();
                    // A file is fetched compressed only when the list has the serverFileZIP column
                    // and this row's value is not blank.
                    bool compress = serverSeznam.Columns.Contains("serverFileZIP") && !String.IsNullOrWhiteSpace(serverSoubor["serverFileZIP"].ToString());// if server supports ZIP and column exists

                    if (compress)
                        isCompressed = true;

                    if (update)
                    {
                        var frmtFile = (serverSoubor["file"].ToString() ?? "").Replace(@"\", "");
                        // Outdated files under OptionalDlls are never downloaded here. Instead, a
                        // same-named copy in the target root is deleted.
                        if (cestaKSouboru.IndexOf("OptionalDlls") != -1)
                        {
                            //"OptionalDlls" - kvuli od 10.8.0 se smazou optional dd. pro EDSDll a Framework  na clientu pokusi nacist ihned dll z client site
                            var _odkud = Path.Combine(cilovyAdresar, Path.GetFileName(cestaKSouboru));
                            if (File.Exists(_odkud))
                            {
                                pisDoProgresu("Soubor " + frmtFile + " není aktuální - soubor byl smazán a bude stažen klientem při prvním použití.", false);
                                File.Delete(_odkud);
                            }
                        }
                        else
                        {
                            bool onDemandDelete = false;
                            string extension = Path.GetExtension(frmtFile).ToLower();
                            // Rows marked on demand with a .dll, .exe or .pdb extension are
                            // deleted locally instead of downloaded.
                            if (serverSoubor.Table.Columns.Contains("onDemand") && (bool)serverSoubor["onDemand"])
                            {
                                if (extension == ".dll" || extension == ".exe" || extension == ".pdb")
                                {
                                    onDemandDelete = true;
                                }
                            }

                            bool download = !onDemandDelete;
                            // The project and client-type filters apply only when the list has the
                            // onDemand column.
                            if (download && serverSoubor.Table.Columns.Contains("onDemand"))
                            {
                                if (serverSoubor["projects"] != DBNull.Value)
                                {
                                    // The application name has its spaces removed and its commas
                                    // turned into semicolons, and is matched as a whole item. For
                                    // example, projects "EDS;AvisMe" and name "AvisMe" give
                                    // ";EDS;AVISME;", which contains ";AVISME;".
                                    download = (";" + serverSoubor["projects"].ToString().ToUpper() + ";").Contains(";" + Utils.JmenoAplikace.Replace(" ", "").Replace(",", ";").ToUpper() + ";");
                                }
                                if (download && serverSoubor["clientType"] != DBNull.Value)
                                {
                                    // A clientType value must be WF for the classic client and WPF
                                    // otherwise.
                                    download = serverSoubor["clientType"].ToString().ToUpper() == (Setting.KlasickyKlient ? "WF" : "WPF");
                                }
                            }

                            if (download)
                            {
                                pisDoProgresu("Soubor " + frmtFile + " není aktuální - stahuje se nová verze" + (compress ? " [ZIP]." : "."), false);

                                // Requests the ZIP variant or the plain file by its server name,
                                // without a hash check.
                                vlastnostiSouboru = clientServerProxy.NavalSoubor(compress ? serverSoubor["serverFileZIP"].ToString() : serverSoubor["serverFile"].ToString(), null, false);
                                // The returned size is that of the saved file, after unpacking
                                // when compressed.
                                var ulozenoVeVelkosti = saveToDisk(cestaKSouboru, vlastnostiSouboru.Buffer, vlastnostiSouboru.LastWriteTime, compress);
                                stazenych++;
                                // transferredSize counts bytes received, and realSize counts bytes
                                // written, for the summary below.
                                transferredSize += vlastnostiSouboru.Buffer.Length;
                                realSize += ulozenoVeVelkosti;

                                if (Setting != null && Setting.LogovatPrubeh)
                                {
                                    PisDoLogu("Soubor " + frmtFile + " není aktuální - stahuje se nová verze" + (compress ? " [ZIP]," : ",") + " velikost: " + ((decimal)vlastnostiSouboru.Buffer.Length / 1024).ToString("N2") + "/" + ((decimal)ulozenoVeVelkosti / 1024).ToString("N2") + " kB. (" +
                                              hashVersion + " - verze ze serveru: " + serverSoubor["hashVersion"].ToString() + ")");
                                }
                            }
                            else
                            {
                                // Files filtered out by project or client type are handled like
                                // on-demand files, so an outdated local copy is deleted.
                                onDemandDelete = true;
                            }

                            if (onDemandDelete && File.Exists(cestaKSouboru))
                            {
                                pisDoProgresu("Soubor " + frmtFile + " není aktuální - soubor byl smazán a bude stažen klientem při prvním použití.", false);
                                File.Delete(cestaKSouboru);
                            }
                        }
                    }
                    else
                    {
                        PisDoLogu("Soubor je aktuální. (" + hashVersion + ")");
                    }
                }
                catch
                {
                    // Any failure on one file ends processing of the remaining rows and propagates
                    // to TakToVsechnoSpust.
                    throw;
                }
            }
            if (Setting != null && Setting.LogovatPrubeh)
            {
                // Sizes are divided as integers before formatting, so kilobytes are whole numbers.
                // For example, 3000 bytes sent against 9000 written gives 2, 8 and 5 kB and 67 %.
                // The realSize check avoids dividing by zero.
                PisDoLogu("Celkem staženo souborů: " + stazenych + ", přenášená" + (isCompressed ? " (komprimovaná [ZIP])" : "") + " velikost: " + (transferredSize / 1024).ToString("N2") +
                    " kB, skutečná velikost: " + (realSize / 1024).ToString("N2") +
                    " kB, komunikace snížena o: " +
                          ((realSize - transferredSize) / 1024).ToString("N2") + " kB (" +
                          ((realSize > 0) ? (100 - ((100 * transferredSize) / realSize)).ToString("N2") : "0") + " %) .");
            }

            // On-demand support is signalled by the onDemand column alone. ZIP support also needs
            // at least one non-blank serverFileZIP value.
            return new stahniNoveVerzeResult() 
            { 
                OnDemandAllowed = serverSeznam.Columns.Contains("onDemand"), 
                ZIPAllowed = serverSeznam.Columns.Contains("serverFileZIP") && serverSeznam.AsEnumerable().Any(a => !String.IsNullOrWhiteSpace(a.Field<string>("serverFileZIP"))) 
            };
        }

        /// <summary>
        /// Uloží na disk.
        /// </summary>
        /// <param name="destinationFullFileName">Cílový název souboru. Viz <see cref="cFileInfo.RelativniSCestou"/></param>
        /// <param name="buffer">Buffer s daty k uložení.</param>
        /// <param name="createdTime">Datum vytvoření souboru.</param>
        /// <param name="unpackZIP">Zda se jedná o ZIP</param>
        public static int SaveFileToDisk(string destinationFullFileName, byte[] buffer, DateTime createdTime, bool unpackZIP = false)
        {
            // Public entry to the same write routine, without the log line and the null-buffer
            // shortcut of saveToDisk.
            return saveToDiskBase(destinationFullFileName, buffer, createdTime, unpackZIP);
        }

        private static bool jeUvnitrAdresare(string cesta, string adresar)
        {
            // Both paths are resolved with GetFullPath, which removes ".." segments. The base
            // always ends in one separator, so "C:\App" does not match "C:\AppOther\x.dll", and
            // the folder itself does not count as inside.
            var zaklad = Path.GetFullPath(adresar).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores letter case, as Windows paths do.
            return Path.GetFullPath(cesta).StartsWith(zaklad, StringComparison.OrdinalIgnoreCase);
        }

        private int saveToDisk(string sPath, byte[] buffer, DateTime createdTime, bool unpackZIP = false)
        {
            // A null buffer, which the server proxy can return for a file, means nothing is
            // written and 0 is returned.
            var nahranaVelikost = 0;
            if (buffer != null)
            {
                PisDoLogu("Nahrává se soubor na disk. (" + sPath + ")");
                nahranaVelikost = saveToDiskBase(sPath, buffer, createdTime, unpackZIP);
            }
            return nahranaVelikost;
        }

        /// <summary>
        /// Uloží na disk.
        /// </summary>
        /// <param name="destinationFullFileName">Cílový název souboru. Viz <see cref="cFileInfo.RelativniSCestou"/></param>
        /// <param name="buffer">Buffer s daty k uložení.</param>
        /// <param name="createdTime">Datum vytvoření souboru.</param>
        /// <param name="unpackZIP">Zda se jedná o ZIP</param>
        private static int saveToDiskBase(string destinationFullFileName, byte[] buffer, DateTime createdTime, bool unpackZIP = false)
        {
            var nahranaVelikost = 0;
            if (buffer != null)
            {
                // Missing parent folders are created before writing.
                var dir = Path.GetDirectoryName(destinationFullFileName);
                if (dir.Length > 0)
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
                if (unpackZIP)
                {
                    // Unpacking happens before the size is taken, so the returned size is the
                    // unpacked length.
                    buffer = Compression.DecompressByteArray(buffer);
                }

                nahranaVelikost = buffer.Length;

                // FileMode.Create overwrites an existing file and truncates it to the new
                // contents.
                using (FileStream fs = new FileStream(destinationFullFileName, FileMode.Create, FileAccess.Write))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(buffer);
                        bw.Close();
                        fs.Close();
                    }
                }
                // The file's last-write time is set to the server's timestamp, not the time of
                // download.
                File.SetLastWriteTime(destinationFullFileName, createdTime);
                buffer = null;
            }
            return nahranaVelikost;
        }

        private void nastavClientConfig(bool neProxy, bool isRobot)
        {
            // The path is resolved against the current directory, not the local application
            // folder. Nothing happens when the file is missing.
            string path = Path.Combine(Directory.GetCurrentDirectory(), "DllClient\\client.config");
            if (File.Exists(path))
            {
                try
                {
                    var doc = XDocument.Load(path);
                    // More than one misc element makes SingleOrDefault throw. The catch then logs
                    // the error and the file is not saved.
                    var nodeMisc = doc.Descendants("misc").SingleOrDefault();

                    if (nodeMisc != null)
                    {
                        var attr = nodeMisc.Attribute("userType");
                        // A robot run sets the userType attribute to the test-tool value, and a
                        // normal run removes it.
                        if (isRobot)
                        {
                            if (attr == null)
                            {
                                attr = new XAttribute("userType", "TestComplete");
                                nodeMisc.Add(attr);
                            }
                            else
                            {
                                attr.SetValue("TestComplete");
                            }
                        }
                        else if (attr != null)
                        {
                            attr.Remove();
                        }
                    }

                    // Any endpoint element without a name attribute throws during this search.
                    // Endpoints whose address contains "tcp:" are left untouched.
                    var nodeEndpoint = doc.Descendants("endpoint").SingleOrDefault(p => p.Attribute("name").Value == "BasicEndpoint");
                    if (nodeEndpoint != null && !nodeEndpoint.Attribute("address").Value.Contains("tcp:"))
                    {
                        var nodeConfName = nodeEndpoint.Attribute("bindingConfiguration").Value;
                        var nodeBinding = doc.Descendants("binding").SingleOrDefault(p => p.Attribute("name").Value == nodeConfName);
                        if (nodeBinding != null)
                        {
                            // The proxy attributes are matched ignoring letter case.
                            var attrBypassProxy = nodeBinding.Attributes().SingleOrDefault(p => p.Name.ToString().ToLower() == "bypassproxyonlocal");
                            var attrDefaultWebProxy = nodeBinding.Attributes().SingleOrDefault(p => p.Name.ToString().ToLower() == "usedefaultwebproxy");
                            // With NeProxy, missing proxy attributes are added as bypass-on-local
                            // true and default proxy false, and existing values are left as they
                            // are. Without it, both attributes are removed.
                            if (neProxy)
                            {
                                if (attrBypassProxy == null)
                                    nodeBinding.Add(new XAttribute("bypassProxyOnLocal", true));
                                if (attrDefaultWebProxy == null)
                                    nodeBinding.Add(new XAttribute("useDefaultWebProxy", false));
                            }
                            else
                            {
                                if (attrBypassProxy != null)
                                    attrBypassProxy.Remove();
                                if (attrDefaultWebProxy != null)
                                    attrDefaultWebProxy.Remove();
                            }
                        }
                    }

                    // The document is saved even when nothing changed.
                    doc.Save(path);
                }
                catch (Exception e)
                {
                    PisDoLogu("Chyba při nastavení client.configu: " + e.Message);
                }
            }
        }

        private bool crystalReportsGetOldVersionAndShowMessage(bool showMessage = false)
        {
            var result = false;
            try
            {

                // Checks four registry locations in order: the 64-bit value, the 32-bit value, and
                // then both again under Wow6432Node. Registry.GetValue returns null when the key
                // is missing.
                var versiondata = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime64Version", null) as string;
                if (string.IsNullOrEmpty(versiondata))
                {
                    versiondata = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime32Version", null) as string;
                }
                if (string.IsNullOrEmpty(versiondata))
                {
                    versiondata = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime64Version", null) as string;
                }
                if (string.IsNullOrEmpty(versiondata))
                {
                    // Only the last lookup supplies a default string, returned when the value is
                    // missing under an existing key.
                    versiondata = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime32Version", "13.0.13") as string;
                } 

                // Only this one exact version string counts as current. Every other result,
                // including the default above, is treated as outdated.
                if (versiondata == "13.0.22")
                {
                    result = true;
                }
                else
                {
                    result = false;
                    // Startup files containing "EDS" get a different cut-off version in the
                    // warning text.
                    var isEDS = Setting.StartUpFile.Contains("EDS");
                    // info message, pokud je nalezen zastaraly krystal
                    if (showMessage)
                        Utils.MessageBoxShow(string.Format("Nemáte nainstalovanou nejnovější verzi Crystal Reports.\r\nOd verze {0} nebude tato verze podporována.\r\nKontaktujte, prosím, administrátora systému.", isEDS ? "6.6.4" : "19.1.0"), Utils.JmenoAplikace);
                }
            }
            catch
            {
                // Any failure during the check counts as current and shows no message.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Kontroluje SSL certifikát
        /// </summary>
        private bool checkWebsite(string URL)
        {
            // Returns true only when the whole page downloads. Any error, including a certificate
            // rejected by the validation callback, gives false.
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadString(URL);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Reports the outcome of TakToVsechnoSpust to its caller.
        /// </summary>
        public struct TakToVsechnoSpustResult
        {
            /// <summary>
            /// The exception from the last failed pass, or null when no pass failed.
            /// </summary>
            public Exception ProcessException;

            /// <summary>
            /// True when a failed run may be retried. False after success or after the user
            /// declined to continue.
            /// </summary>
            public bool Continue;
        }
    }
}

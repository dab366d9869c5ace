using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.Data.SqlClient;
using CYVETO.Wcf;
using System.Linq;
using System.ComponentModel;

namespace CYVETO.Sys
{
    public class SharedFramework
    {

        /// <summary>
        /// Umožní správnou práci s lognutím nespadlé exceptions na serverové straně
        /// -- max. je možné nainvokovat, nikdy nepouzivat pro nejakou caastejsi praci
        /// </summary>
        public static void ZalogujExceptionANikdyNespadniActionServerCallOnlyInvoke(Exception ex,
                                                                            string className = "CYVETOSharedClasses",
                                                                            string methodName = "ZalogujExceptionANikdyNespadni",
                                                                            Guid? sessionId = null)
        {
            if (_zalogujExceptionANikdyNespadniActionServerCallOnly_nevolatPrimo != null)
            {
                // only invoke
                _zalogujExceptionANikdyNespadniActionServerCallOnly_nevolatPrimo.Invoke(ex, className, methodName, sessionId);
            }
            else
            {
                throw new Exception("Pri startu serveru nebyly nastaveny systemove promenne pro praci s metodou ZalogujExceptionANikdyNespadniActionServerCallOnlyInvoke.");
            }
        }
        /// <summary>
        /// Metoda ZalogujExceptionANikdyNespadniActionServerCallOnlyInvoke vyuzije promennou a bude typicky
        /// priradena metoda v podobe v Framework.cs (typicky se nastavuje pri startu serveru)
        /// -- toto neni metoda ZalogujExceptionANikdyNespadni (nepřejmenovavat)
        /// </summary>
        public static Action<Exception, string, string, Guid?> _zalogujExceptionANikdyNespadniActionServerCallOnly_nevolatPrimo = null;

        private static bool oneProxyWCF = true;
        public static bool OneProxyWCF
        {
            get { return oneProxyWCF; }
            internal set { oneProxyWCF = value; }
        }

        /// <summary>
        /// 
        /// UNCAdresarKterySeNemaze, 
        /// mohou se tam generovat docasne adresare a soubory, ktere se neze potrat, cim udelat out of process hosta
        /// 
        /// </summary>
        public static string UNCAdresarKterySeNemaze { get; internal set; }

        private static volatile bool zaviraniAplikaceZahajenoB = false;
        private static DateTime zaviraniAplikaceZahajeno = System.DateTime.MaxValue;
        public static void NastavZaviraniAplikaceZahajeno()
        {
            zaviraniAplikaceZahajenoB = true;
            zaviraniAplikaceZahajeno = DateTime.Now;
        }
        public static bool ZaviraniAplikaceZahajenoB { get { return zaviraniAplikaceZahajenoB; } }
        public static DateTime ZaviraniAplikaceZahajeno { get { return zaviraniAplikaceZahajeno; } }


        private static bool bezimClientServer = true;

        public static void NastavBezimClientServer(bool bezim)
        {
            bezimClientServer = bezim;
        }
        public static void NastavBezimClientServer(XmlDocument xmlDocClientConfig)
        {
            XmlNodeList exs = xmlDocClientConfig.GetElementsByTagName((OneProxyWCF) ? "system.serviceModel" : "system.runtime.remoting");
            NastavBezimClientServer(exs != null && exs.Count > 0);
        }

        public static bool BezimClientServer { get { return bezimClientServer; } }
        public static bool BezimBezDatabaze { get; private set; }
        public static void SetBezimBezDatabaze(bool bezDB)
        {
            BezimBezDatabaze = bezDB;
        }

        public static bool NotDesignMode
        {
            get
            {
                bool vr = true;
                try { vr = innerNotDesignMode; }
                catch (Exception) { vr = true; }

                return vr;
            }
        }

        private static bool innerNotDesignMode { get {
            bool vr = System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;

            if (!vr)
            {
                string pn = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                vr = pn.ToLower().Contains("devenv") || pn.ToLower().Contains("xdesproc") || pn.ToLower().Contains("mda_winclient") || pn.ToLower().Contains("formdesignersimple");
            }

            return !vr;
        }
        }

        public static string GetAppPath()
        {
            return GetAppPath(false);
        }
        public static string CYVETOAdresarKterySeNemaze
        {
            get
            {
                return "_Nemazat_";
            }
        }

        private static bool isClient = false;
        public static bool IsClient { get { return isClient; } set { isClient = value; } }

        private static bool isDesignMode = true;
        public static bool IsDesignMode { get { return isDesignMode; } set { isDesignMode = value; } }

        public static void ResetAbort()
        {
            try
            {
                System.Threading.Thread.ResetAbort();
            }
            catch (System.Threading.ThreadStateException)
            {
            }
        }
        public static string CheckSeparatorChars(string inputString)
        {
            string vr = inputString;
            if (!string.IsNullOrEmpty(vr))
            {
                vr = vr.Replace("\\", "" + System.IO.Path.DirectorySeparatorChar + "");
            }
            return vr;
        }

        public enum CYVETOPlatformEnum { Unknown, Win, Unix }
        public static CYVETOPlatformEnum CYVETOPlatform
        {
            get
            {
                CYVETOPlatformEnum vr = CYVETOPlatformEnum.Unknown;
                string plat = System.Environment.OSVersion.Platform.ToString().ToLower();
                if (plat.Contains("win"))  vr = CYVETOPlatformEnum.Win;
                if (plat.Contains("unix")) vr = CYVETOPlatformEnum.Unix;

                return vr;
            }
        }

        private static string _executingAssembly_DirectoryName = null;
        private static string executingAssembly_DirectoryName
        {
            get
            {
                if (_executingAssembly_DirectoryName == null)
                {
                    _executingAssembly_DirectoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "").Replace('/', Path.DirectorySeparatorChar));
                }
                return _executingAssembly_DirectoryName;
            }
        }

        public static string GetAppPath(bool bezUprav)
        {
            string vr = executingAssembly_DirectoryName;
            

            if (CYVETOPlatform == CYVETOPlatformEnum.Unix) { vr = "/" + vr; bezUprav = true; }

            if (!bezUprav)
            {
                if (BezimPodIIS)
                {
                    int pos = (vr.Trim() + "\\").ToLower().IndexOf("\\bin\\");
                    vr = vr.Remove(pos, vr.Length - pos);
                }
            }
            return vr;
        }

        /// <summary>
        /// True pokud je aplikace vykonavana na serveru (prohlizeci)
        /// </summary>
        public static bool BezimPodIIS
        {
            get
            {
                bool bezimPodIIS = false;
                string appPath = executingAssembly_DirectoryName;
                appPath = Path.Combine(appPath, "framework.dll");
                appPath = appPath.ToLower();
                if (appPath.Contains("bin\\framework.dll") && File.Exists(appPath.Replace("bin\\framework.dll", "web.config")))
                {
                    bezimPodIIS = true;
                }
                return bezimPodIIS;
            }
        }


        public static bool IsCYVETOEnvironment()
        {
            System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
            if (user.Name.IndexOf("PROSEK\\") > -1 | user.Name.IndexOf("KRE\\") > -1 | user.Name.IndexOf("HK\\") > -1) { return true; }
            return false;
        }

        public static string RemoveAllSQLComments(string sqlScript, bool throwEx)
        {
            if (!string.IsNullOrEmpty(sqlScript))
            {
                #region }))))))-- /** SQL COMMENT )))))))) --/
                // /** SQL COMMENT */ --
                string spaces = null;
                string tabs = null;
                for (int i = 1; i < 20; i++)
                {
                    spaces = "".PadRight(i, ' ');
                    tabs = "".PadRight(i, '\t');
                    sqlScript = sqlScript.Replace("/" + spaces + "*", "/*")
                               .Replace("*" + spaces + "/", "*/")
                               .Replace("/" + tabs + "*", "/*")
                               .Replace("*" + tabs + "/", "*/");
                }


                int len = sqlScript.Length;
                int end1 = -1;
                int start2 = -1;
                int start1 = sqlScript.IndexOf("/*");
                while (start1 > -1)
                {
                    if (start1 + 2 < len) start2 = sqlScript.IndexOf("/*", start1 + 2); //if is /** return /*
                    end1 = sqlScript.IndexOf("*/");
                    while (end1 > -1 && start2 > -1 && start2 < end1)
                    {
                        if (start2 + 2 < len) start2 = sqlScript.IndexOf("/*", start2 + 2); //if is ** return *
                        if (end1 + 2 < len) end1 = sqlScript.IndexOf("*/", end1 + 2);
                    }

                    if (end1 > -1) end1 = end1 + 2;
                    end1 = Math.Min(end1, len);

                    if (throwEx && end1 == -1) throw new Exception("Could not find end of comment */");

                    if (end1 > start1) sqlScript = sqlScript.Remove(start1, end1 - start1);
                    else sqlScript = sqlScript.Remove(start1);

                    len = sqlScript.Length;
                    start1 = sqlScript.IndexOf("/*");
                }
                #endregion


                #region }))))))-- SQL COMMENT )))))))) --
                start1 = sqlScript.IndexOf("--");
                while (start1 > -1)
                {
                    end1 = sqlScript.IndexOf("\n", start1);
                    if (end1 == -1) end1 = sqlScript.IndexOf("\r", start1);
                    if (end1 > -1) end1 = end1 + 1;
                    end1 = Math.Min(end1, sqlScript.Length);

                    if (end1 > start1) sqlScript = sqlScript.Remove(start1, end1 - start1);
                    else sqlScript = sqlScript.Remove(start1);

                    start1 = sqlScript.IndexOf("--");
                }

                #endregion
            }

            return sqlScript;
        }

        /// <summary>
        /// Umožní definovat, která dll je povolena na serveru pro nalezení wcf služeb.
        /// Pokud je povolena (kontroluje se v aktuálním zavaděči), může se nalezené wcf služby
        /// nasdílet i do zcelotřídních komponentů (CYVETO.Sys.cImplements).
        /// 
        /// Pokud je napřiklad dlneName="ba", je po uvolnění aplikace v bin adresáři existence dll
        /// iterativně hledana pro ba.dll, ba2.dll .... Pokud je dllName="ba.dll" kontroluje se pouze
        /// existence "ba.dll"
        /// </summary>
	    public static bool IsPovoleneDllHledaniWcfSluzeb(string dllName)
        {
            dllName = dllName.Trim().ToLower();
            return (from s in povolenaDllHledaniWcfSluzeb.Select(a => a.Trim().ToLower()) 
                    where (s.EndsWith(".dll")) ? s == dllName : dllName.StartsWith(s)
                    select s).Any();
        }
        private static string[] povolenaDllHledaniWcfSluzeb = { "Framework.dll", "ba", "CYVETO" };

        /// <summary>Umozni volat pri info hlasenich</summary>
        public static SqlInfoMessageEventHandler infoMessageNaJednoPouziti;
    }
}

/*
 * Starts the installer UI. It reads the user's app theme from the registry to switch the shared
 * Utils colors to their light values, and it registers the bundled font files for this session. It
 * also clears a compatibility-layer value for this executable, then shows FirstChoiceDialog and
 * runs a message loop that has no main form. If a stored DriverUpdating flag parses as true,
 * firstdlg.Start also runs on a background thread. When the loop ends, the same seven fonts are
 * removed again, so the add and remove lists must stay in step.
 */
using CustomControlsNameSpace;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Microsoft.Win32;
using ApplicationInstallerNameSpace.Properties;
using InstallerApplication;

namespace ApplicationInstallerNameSpace
{
    static class Program
    {
        /// <summary>
        /// GDI imports that add or remove a font file, given by path, for this session. Their
        /// return counts are ignored below.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int AddFontResourceA([In][MarshalAs(UnmanagedType.LPStr)] string lpFileName);
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int RemoveFontResourceA([In][MarshalAs(UnmanagedType.LPStr)] string lpFileName);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Only a stored value of 1 selects the light theme, and it must be set before any form
            // reads the *_Current colors. A missing value gives -1 and keeps the dark defaults. A
            // missing key returns null, which makes the int cast throw, and the catch swallows
            // that.
            try { if ((int)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", -1) == 1) { Utils.LightTheme = 1; Utils.Background_Current = Utils.Light_Background; Utils.MainText_Current = Utils.Light_MainText; } } catch { }

            // Both calls must happen before any form is created, so they come before
            // FirstChoiceDialog is constructed.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Each path is the startup folder plus a file name from Utils, and registration
            // finishes before the dialog exists.
            AddFontResourceA(Application.StartupPath + "\\" + Utils.FontNameRegular);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.FontNameLight);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.FontNameBold);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.MontserratFontNameLight);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.MontserratFontNameExtraBold);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.InterFontNameRegular);
            AddFontResourceA(Application.StartupPath + "\\" + Utils.OpenSansFontNameBold);

            // Removes the value named by this exe's full path; an absent value is no error, so the
            // key is still closed.
            try { RegistryKey delKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers", true); if (delKey != null) { delKey.DeleteValue(Application.ExecutablePath, false); delKey.Close(); } } catch { }


            FirstChoiceDialog firstdlg = new FirstChoiceDialog();

            
            // CreateSubKey creates the key when absent, so GetValue returns null and nothing
            // starts. Text such as "True" parses, while a non-boolean value throws and is
            // swallowed. Start runs off the UI thread, and its exceptions are discarded.
            try { RegistryKey maxKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Welvitec Systems\\MAX"); object valObj = maxKey.GetValue("DriverUpdating"); if (valObj != null) { if (bool.Parse(valObj.ToString())) { new Thread(() => { try { firstdlg.Start(); } catch { } }).Start(); } } maxKey.Close(); } catch { }

            firstdlg.Show();
            // Run without a form returns only when Application.Exit or ExitThread is called, so
            // closing the dialog alone does not reach the cleanup below.
            Application.Run();


            // Reached only after the message loop ends, and undoes each registration above.
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.FontNameRegular);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.FontNameLight);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.FontNameBold);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.MontserratFontNameLight);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.MontserratFontNameExtraBold);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.InterFontNameRegular);
            RemoveFontResourceA(Application.StartupPath + "\\" + Utils.OpenSansFontNameBold);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using ApplicationInstallerNameSpace;
using System.Drawing.Text;
using System.Drawing;

namespace InstallerApplication
{
    static class Program
    {
        public static PrivateFontCollection PrivateFonts = new PrivateFontCollection();
        // Font files added system-wide by LoadFont, removed again when the message loop ends.
        static readonly List<string> SystemWideFonts = new List<string>();
        #region ===== Fonts management =====
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int AddFontResourceA([In][MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int RemoveFontResourceA([In][MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        // send messages to other applications
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, out IntPtr lpdwResult);

        static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        const int WM_FONTCHANGE = 0x001D;
        const int SMTO_ABORTIFHUNG = 0x0002;
        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // A missing value or key returns -1 or null; a null cast to int throws and
            // lands in the catch, keeping the dark defaults from Utils.
            try
            {
                // Check user's Windows theme and set background color
                int appsThemeValue = (int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", -1);
                // Only an explicit 1 switches to light; 0, -1 or any other value keeps the dark
                // theme.
                if (appsThemeValue == 1)
                {
                    Utils.LightTheme = 1;
                    Utils.Background_Current = Utils.Light_Background;
                    Utils.MainText_Current = Utils.Light_MainText;
                }
            }
            catch
            {
                // Use default dark theme if we can't read the registry
            }
            
            // These two calls must come before any form or control is created, which is why they
            // precede the dialog construction below.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // Load fonts from the application folder
            LoadFont(Utils.FontNameRegular);
            LoadFont(Utils.FontNameLight);
            LoadFont(Utils.FontNameBold);
            LoadFont(Utils.MontserratFontNameLight);
            LoadFont(Utils.MontserratFontNameExtraBold);
            LoadFont(Utils.InterFontNameRegular);
            LoadFont(Utils.OpenSansFontNameBold);
            
            // Turn off full screen auto-detection for InstallerApplication from Registry
            try
            {
                // Opened writable because DeleteValue needs write access; a null key means the
                // Layers key does not exist for this user.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true))
                {
                    if (key != null)
                    {
                        // The value name is the full executable path, so only this program's
                        // compatibility entry is removed; DeleteValue throws when the value is
                        // absent, handled by the catch.
                        key.DeleteValue(Application.ExecutablePath);
                        key.Close();
                    }
                }
            }
            catch
            {
                // not a problem at all if not found in registry
            }

            // Created before the registry check so the background thread and the UI thread share
            // this same dialog instance.
            FirstChoiceDialog firstdlg = new FirstChoiceDialog();

            // Any failure here, including a non-boolean string that makes bool.Parse throw, skips
            // the resume and still shows the dialog.
            try
            {
                // Check for driver updating in registry
                RegistryKey MaxKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Welvitec Systems\MAX");
                object valObj = MaxKey.GetValue("DriverUpdating");
                // The stored value must parse as "True" or "False" (case-insensitive); anything
                // else throws into the outer catch.
                if (valObj != null && bool.Parse(valObj.ToString()))
                {
                    // Start is called on this worker thread, not the UI thread, while the dialog
                    // is shown and run on the main thread.
                    Thread updater = new Thread(() =>
                    {
                        try
                        {
                            // Exceptions are swallowed here because an unhandled one on a worker
                            // thread would end the whole process.
                            firstdlg.Start();
                        }
                        catch
                        {
                        }
                    });
                    updater.Start();
                }

                MaxKey.Close();
            }
            catch
            {

            }
            firstdlg.Show();
            
            // Run without a form, so the loop only ends when something calls Application.Exit, not
            // when the first dialog closes.
            Application.Run();
            // Runs only after the message loop ends; fonts must stay alive while any control may
            // still draw with them.
            PrivateFonts.Dispose();
            foreach (string fontPath in SystemWideFonts)
            {
                RemoveFontResourceA(fontPath);
            }
        }
        
        /// <summary>
        /// Loads a font file and adds it to the system font collection
        /// </summary>
        private static void LoadFont(string fontFileName)
        {
            try
            {
                string fontPath = Path.Combine(Application.StartupPath, fontFileName);
                // A missing file is skipped quietly, so callers fall back to default fonts rather
                // than failing startup.
                if (File.Exists(fontPath))
                {
                    // Add font to PrivateFonts collection
                    PrivateFonts.AddFontFile(fontPath);
                    
                    // Also install font system-wide so it can be referenced as a font family name
                    // This allows the font to be found by font family name if needed
                    try
                    {
                        int result = AddFontResourceA(fontPath);
                        // A zero result means no fonts were added, so no broadcast is sent.
                        if (result > 0)
                        {
                            SystemWideFonts.Add(fontPath);
                            // Notify system of font change
                            IntPtr lResult;
                            // Abort-if-hung with a 100 ms timeout keeps a frozen top-level window
                            // from stalling startup.
                            SendMessageTimeout(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 100, out lResult);
                        }
                    }
                    catch
                    {
                        // If system-wide install fails, fonts still work via PrivateFonts collection
                    }
                }
            }
            catch
            {
                // Font loading failed, will fall back to system default font
            }
        }
    }
}

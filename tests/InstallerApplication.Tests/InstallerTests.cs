/*
 * Runs the installer end to end in one process. Each test first clears the driver values and moves
 * both driver folders aside, then starts Program.Main on the shared STA thread and waits for the
 * visible dialog. It reads and clicks the dialog only through Invoke, then ends Main with the
 * close control. Each registry or folder change adds an undo to the restore list, and Dispose ends
 * a loop still running before replaying that list in reverse.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the folders and the one message loop of Program.Main.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallerApplication.Tests
{
    /// <summary>
    /// Runs Program.Main as the program runs it, on its own thread, against the user's registry
    /// (under Mono, files in $HOME/.mono/registry) and folders; each test puts back what it changed.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Must name the same key the dialog reads and writes, or the values set here would never
        /// reach Main or Start.
        /// </summary>
        const string MaxKey = @"SOFTWARE\Welvitec Systems\MAX";
        const string ThemeKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        /// <summary>
        /// The light-theme test writes a HIGHDPIAWARE entry for the executable here and expects it
        /// gone once the dialog shows.
        /// </summary>
        const string LayersKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
        /// <summary>
        /// The same folder Start copies from, so the tests control what package it finds.
        /// </summary>
        static readonly string DriverSource = Path.Combine(Application.StartupPath, "Driver");
        static readonly string DriverTarget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvitec Systems", "MAX", "Driver");

        // Mono posts Application.Exit's quit to the thread that made the first window, so every run
        // of Main takes one thread, as the one run of a process does.
        static readonly BlockingCollection<Action> mainRuns = new BlockingCollection<Action>();

        readonly List<Action> restore = new List<Action>();
        readonly ManualResetEventSlim mainEnded = new ManualResetEventSlim();
        FirstChoiceDialog dialog;

        /// <summary>
        /// A single background STA thread takes the queued runs in order, so two runs of Main never
        /// overlap and the thread cannot keep the test process alive.
        /// </summary>
        static InstallerTests()
        {
            Thread uiThread = new Thread(() =>
            {
                foreach (Action run in mainRuns.GetConsumingEnumerable())
                {
                    run();
                }
            }) { IsBackground = true };
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
        }

        public InstallerTests()
        {
            // Every test starts with no driver installed and no update pending.
            SetValue(MaxKey, "DriverUpdating", null);
            SetValue(MaxKey, "DriverVersion", null);
            // With both folders aside, Start finds no package and no earlier install. The restore
            // entry deletes whatever the test made, then moves the originals back.
            MoveAside(DriverSource);
            MoveAside(DriverTarget);
        }

        [Fact]
        public void StartShowsTheDialogInTheLightThemeAndItsCloseControlEndsMain()
        {
            SetValue(ThemeKey, "AppsUseLightTheme", 1, RegistryValueKind.DWord);
            SetValue(LayersKey, Application.ExecutablePath, "HIGHDPIAWARE");
            string font = Path.Combine(Application.StartupPath, Utils.FontNameRegular);
            // Puts a known font beside the executable under the name Program loads, so its family
            // can be checked in PrivateFonts.
            File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", font, true);
            restore.Add(() => File.Delete(font));

            StartMain();

            Assert.Equal(Utils.Light_Background, On(() => dialog.BackColor));
            Assert.Equal(Utils.Light_MainText, On(() => dialog.ForeColor));
            using (RegistryKey layers = Registry.CurrentUser.OpenSubKey(LayersKey))
            {
                Assert.Null(layers.GetValue(Application.ExecutablePath));
            }
            Assert.Contains(Program.PrivateFonts.Families, family => family.Name == "DejaVu Sans");
            CloseAndWait();
        }

        [Fact]
        public void MainResumesAnInterruptedUpdate()
        {
            // With DriverUpdating at "True", Main resumes through Start with no click.
            SetValue(MaxKey, "DriverUpdating", "True");
            WriteDriverPackage();

            StartMain();
            // StatusDone is posted only after Start has written DriverVersion and DriverUpdating,
            // so the registry checks below see final values.
            WaitForStatus(Utils.localization.StatusDone);

            Assert.Equal("driver", File.ReadAllText(Path.Combine(DriverTarget, "max.sys")));
            Assert.Equal("setup", File.ReadAllText(Path.Combine(DriverTarget, "max.inf")));
            Assert.Equal(Utils.DriverVersionNumber, MaxValue("DriverVersion"));
            Assert.Equal("False", MaxValue("DriverUpdating"));
            CloseAndWait();
        }

        [Fact]
        public void InstallChoiceInstallsThenOffersTheUpdate()
        {
            SetValue(ThemeKey, "AppsUseLightTheme", 0, RegistryValueKind.DWord);
            WriteDriverPackage();

            StartMain();
            Assert.Equal(Utils.Dark_Background, On(() => dialog.BackColor));
            Assert.Equal(Utils.localization.ButtonInstall, On(() => Find("actionButton").Text));
            On(() => { ((Button)Find("actionButton")).PerformClick(); return 0; });
            WaitForStatus(Utils.localization.StatusDone);

            Assert.True(File.Exists(Path.Combine(DriverTarget, "max.sys")));
            // The done status passes installed as true, so ShowChoice relabels the button as
            // Update, and working false re-enables it.
            Assert.Equal(Utils.localization.ButtonUpdate, On(() => Find("actionButton").Text));
            Assert.True(On(() => Find("actionButton").Enabled));
            CloseAndWait();
        }

        [Fact]
        public void MissingPackageInstallsNothingAndKeepsTheUpdatePending()
        {
            // No package is written, so Start finds no files and returns before it creates the
            // target folder or clears DriverUpdating.
            SetValue(MaxKey, "DriverUpdating", "True");

            StartMain();
            WaitForStatus(Utils.localization.StatusMissingPackage);

            Assert.False(Directory.Exists(DriverTarget));
            Assert.Null(MaxValue("DriverVersion"));
            Assert.Equal("True", MaxValue("DriverUpdating"));
            CloseAndWait();
        }

        private void StartMain()
        {
            // What a new process has: Main disposes the fonts when it ends, and it changes the
            // colours only for the light theme.
            Program.PrivateFonts = new PrivateFontCollection();
            Utils.LightTheme = 0;
            Utils.Background_Current = Utils.Dark_Background;
            Utils.MainText_Current = Utils.Dark_MainText;

            // Main is private and static, hence the reflection lookup; it is invoked with no
            // arguments.
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            mainRuns.Add(() =>
            {
                main.Invoke(null, null);
                // Set only after Main returns, which happens once its message loop has ended.
                mainEnded.Set();
            });
            // Only a visible dialog counts, because the constructor already makes a handle before
            // Show. The match is kept for On and Find.
            WaitUntil(() => (dialog = Application.OpenForms.OfType<FirstChoiceDialog>().FirstOrDefault(form => form.Visible)) != null);
        }

        private void CloseAndWait()
        {
            On(() => { ((Button)Find("closeButton")).PerformClick(); return 0; });
            // Allows the same 20 seconds as WaitUntil for Application.Exit to end the loop.
            Assert.True(mainEnded.Wait(20000), "Main did not end");
        }

        /// <summary>
        /// Runs the read on the dialog's UI thread and blocks until it returns, since controls must
        /// be touched on that thread.
        /// </summary>
        private T On<T>(Func<T> read) => (T)dialog.Invoke(read);

        /// <summary>
        /// Single throws when the name is missing or used twice, which fails the test at once.
        /// </summary>
        private Control Find(string name) => dialog.Controls.Find(name, true).Single();

        private void WaitForStatus(string status) => WaitUntil(() => On(() => Find("statusLabel").Text) == status);

        /// <summary>
        /// Polls up to 400 times at 50 ms, about 20 seconds. The final assert checks once more and
        /// fails the test if the condition still does not hold.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        private static object MaxValue(string name) => Registry.GetValue(@"HKEY_CURRENT_USER\" + MaxKey, name, null);

        private static void WriteDriverPackage()
        {
            Directory.CreateDirectory(DriverSource);
            File.WriteAllText(Path.Combine(DriverSource, "max.sys"), "driver");
            File.WriteAllText(Path.Combine(DriverSource, "max.inf"), "setup");
        }

        /// <summary>
        /// Sets or, for null, deletes a value under HKCU, and remembers the old one.
        /// </summary>
        private void SetValue(string keyPath, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                object old = key.GetValue(name);
                // A missing value keeps the requested kind. Its undo then has old as null and
                // deletes the value again.
                RegistryValueKind oldKind = old == null ? kind : key.GetValueKind(name);
                restore.Add(() => PutValue(keyPath, name, old, oldKind));
            }
            PutValue(keyPath, name, value, kind);
        }

        private static void PutValue(string keyPath, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                if (value == null)
                {
                    // The false argument lets deleting an absent value pass without an exception.
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value, kind);
                }
            }
        }

        private void MoveAside(string folder)
        {
            // For example, a target folder named Driver goes to Driver.before-test until the
            // restore entry moves it back.
            string aside = folder + ".before-test";
            if (Directory.Exists(folder))
            {
                Directory.Move(folder, aside);
            }
            restore.Add(() =>
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                if (Directory.Exists(aside))
                {
                    Directory.Move(aside, folder);
                }
            });
        }

        public void Dispose()
        {
            try
            {
                // dialog is null when StartMain never found a form, and mainEnded is set once the
                // loop has already ended. Only an open loop is exited here.
                if (dialog != null && !mainEnded.IsSet)
                {
                    // A failed test leaves the dialog open: end its loop as the close control does.
                    dialog.BeginInvoke((MethodInvoker)Application.Exit);
                    mainEnded.Wait(20000);
                }
            }
            finally
            {
                // Undoing newest first returns a value set twice to its first state. For example,
                // the constructor clears DriverUpdating and the test sets it to "True", so the
                // test's undo clears it before the constructor's undo restores the original.
                restore.Reverse();
                restore.ForEach(undo => undo());
            }
        }
    }
}

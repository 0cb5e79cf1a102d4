using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using InstallerApplication.Properties;

namespace InstallerApplication
{
    /// <summary>
    /// The installer's window: a borderless form built in code that offers to install or update
    /// the driver. Program shows it and runs the message loop with no main form, so only its close
    /// control ends the program.
    /// </summary>
    class FirstChoiceDialog : Form
    {
        // Holds DriverUpdating, which Program reads at start to resume an interrupted run, and
        // DriverVersion, whose presence turns the install choice into an update.
        const string MaxKeyPath = @"SOFTWARE\Welvitec Systems\MAX";
        const int DialogWidth = 600;
        const int TopBarHeight = 40;
        const int SplashHeight = 250;

        private readonly Button actionButton;
        private readonly Label statusLabel;

        public FirstChoiceDialog()
        {
            bool light = Utils.LightTheme == 1;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Utils.Background_Current;
            ForeColor = Utils.MainText_Current;
            Icon = Resources.AppIcon;

            // Top bar: logo, close control and a one-pixel line under it
            PictureBox logo = new PictureBox
            {
                Image = light ? Resources.logo_welvitec_black : Resources.logo_welvitec_white,
                SizeMode = PictureBoxSizeMode.Zoom,
                Bounds = new Rectangle(Utils.ButtonPaddingExternal, 0, 120, TopBarHeight)
            };
            Image closeImage = light ? Resources.close_dark : Resources.close_light;
            Image closeHoverImage = Resources.close_hover;
            Button closeButton = new Button
            {
                Name = "closeButton",
                Image = closeImage,
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(DialogWidth - TopBarHeight, 0, TopBarHeight, TopBarHeight)
            };
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.FlatAppearance.MouseOverBackColor = Utils.Hover_CloseButton;
            closeButton.MouseEnter += (s, e) => closeButton.Image = closeHoverImage;
            closeButton.MouseLeave += (s, e) => closeButton.Image = closeImage;
            // The loop runs with no main form, so closing this window alone would not end it.
            closeButton.Click += (s, e) => Application.Exit();
            Panel topBarBorder = new Panel
            {
                BackColor = Utils.TopBarBottomBorderColor,
                Bounds = new Rectangle(0, TopBarHeight, DialogWidth, 1)
            };

            // Body: splash, versions, the action button and the status line
            PictureBox splash = new PictureBox
            {
                Image = light ? Resources.Splash_MAX_LM : Resources.Splash_MAX_DM,
                SizeMode = PictureBoxSizeMode.Zoom,
                Bounds = new Rectangle(0, TopBarHeight + 1, DialogWidth, SplashHeight)
            };
            int top = splash.Bottom + Utils.ButtonPaddingExternal;
            Label versionLabel = NewLine("versionLabel", Utils.FontSizeSmaller, ref top);
            versionLabel.Text = string.Format(Utils.localization.VersionLine, Utils.VersionNumber, Utils.DriverVersionNumber);
            actionButton = new Button
            {
                Name = "actionButton",
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Font.FontFamily, Utils.FontSizeNormal),
                Top = top,
                Height = Utils.ButtonHeight
            };
            actionButton.FlatAppearance.BorderSize = 0;
            // Runs the work on a worker thread, as Program does when it resumes an update.
            actionButton.Click += (s, e) => new Thread(() => { try { Start(); } catch { } }).Start();
            ShowChoice(Registry.GetValue(@"HKEY_CURRENT_USER\" + MaxKeyPath, "DriverVersion", null) != null);
            top = actionButton.Bottom + Utils.ButtonPaddingExternal;
            statusLabel = NewLine("statusLabel", Utils.FontSizeSmaller, ref top);

            ClientSize = new Size(DialogWidth, top + Utils.ButtonPaddingExternal);
            Controls.AddRange(new Control[] { logo, closeButton, topBarBorder, splash, versionLabel, actionButton, statusLabel });

            // Start may run on Program's worker thread before Show; BeginInvoke needs the handle.
            CreateHandle();
        }

        /// <summary>
        /// Installs the driver package from the Driver folder beside the executable. Called on a
        /// worker thread, by Program or by the action button.
        /// </summary>
        public void Start()
        {
            ShowProgress(Utils.localization.StatusInstalling, true, false);
            using (RegistryKey maxKey = Registry.CurrentUser.CreateSubKey(MaxKeyPath))
            {
                // Set first, so that Program resumes the update if this run is interrupted.
                maxKey.SetValue("DriverUpdating", "True");

                string source = Path.Combine(Application.StartupPath, "Driver");
                string[] files = Directory.Exists(source) ? Directory.GetFiles(source) : new string[0];
                if (files.Length == 0)
                {
                    ShowProgress(Utils.localization.StatusMissingPackage, false, false);
                    return;
                }
                string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvitec Systems", "MAX", "Driver");
                Directory.CreateDirectory(target);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                }
                maxKey.SetValue("DriverVersion", Utils.DriverVersionNumber);
                maxKey.SetValue("DriverUpdating", "False");
            }
            ShowProgress(Utils.localization.StatusDone, false, true);
        }

        /// <summary>
        /// A full-width centred text line at the given top, which moves below it.
        /// </summary>
        private Label NewLine(string name, float fontSize, ref int top)
        {
            Label line = new Label
            {
                Name = name,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, fontSize)
            };
            line.Bounds = new Rectangle(0, top, DialogWidth, line.Font.Height + Utils.ButtonPaddingInternal / 2);
            top = line.Bottom;
            return line;
        }

        /// <summary>
        /// Install on its colour until a driver version is recorded, then update.
        /// </summary>
        private void ShowChoice(bool installed)
        {
            actionButton.Text = installed ? Utils.localization.ButtonUpdate : Utils.localization.ButtonInstall;
            actionButton.BackColor = installed ? Utils.ButtonUpdateColorBackground : Utils.ButtonInstallColorBackground;
            actionButton.Width = Math.Max(Utils.ButtonWidthMin, TextRenderer.MeasureText(actionButton.Text, actionButton.Font).Width + 2 * Utils.ButtonPaddingInternal);
            actionButton.Left = (DialogWidth - actionButton.Width) / 2;
        }

        /// <summary>
        /// Posts a status to the UI thread, since Start runs on a worker.
        /// </summary>
        private void ShowProgress(string status, bool working, bool installed)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                statusLabel.Text = status;
                actionButton.Enabled = !working;
                if (installed)
                {
                    ShowChoice(true);
                }
            });
        }
    }
}

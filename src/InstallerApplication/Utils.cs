/*
 * Holds the installer UI's shared settings: version strings, font sizes, font file names, button
 * sizes, a localization instance and theme colors. Program.Main reads the font names to load
 * fonts, and may switch the theme before the first form is shown. The _Current fields therefore
 * hold the theme chosen at startup, while the Dark_ and Light_ fields keep both variants.
 */
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;
using CustomControlsNameSpace;

namespace InstallerApplication
{
    static class Utils
    {
        public const string VersionNumber = "1.4.0";
        public const string DriverVersionNumber = "1.4.0";

        //normal font assignments
        public const float FontSizeSmaller = 10;
        public const float FontSizeNormal = 15;
        public const float FontSizeSettingsTabLabels = 17;
        public const float FontSizeBigger = 20;
        //users passcode fontsize
        public const float FontSizeUsersPasscode = 14;
        
        // Font file names
        /// <summary>
        /// Each file name is resolved against the application folder by Program.LoadFont, so files
        /// must ship beside the executable.
        /// </summary>
        public static string FontNameRegular = "Roboto-Regular.ttf";
        public static string FontNameLight   = "Roboto-Light.ttf";
        public static string FontNameBold    = "Roboto-Bold.ttf";

        public static string MontserratFontNameLight      = "Montserrat-Light.ttf";
        public static string MontserratFontNameExtraBold  = "Montserrat-ExtraBold.ttf";

        public static string InterFontNameRegular  = "Inter-Regular.ttf";

        public static string OpenSansFontNameBold  = "OpenSans-Bold.ttf";

        //layout dimensions
        public static int ButtonHeight = 50;
        public static int ButtonWidthMin = 100;
        public static int ButtonPaddingInternal = 20;
        public static int ButtonPaddingExternal = 20;
        //localization control
        public static Localization localization = new Localization();

        //Default color setting
        public static int LightTheme = 0;
        public static Color ButtonInstallColorBackground = Color.FromArgb(255, 24, 99, 211);
        public static Color ButtonUpdateColorBackground = Color.FromArgb(255, 24, 99, 211);
        public static Color Dark_Background = Color.FromArgb(255, 17, 17, 17);
        /// <summary>
        /// Program.Main copies Light_Background and Light_MainText into the _Current fields, and
        /// sets LightTheme to 1, only when the AppsUseLightTheme registry value is 1; otherwise the
        /// dark values stay.
        /// </summary>
        public static Color Light_Background = Color.FromArgb(255, 255, 255, 255);
        /// <summary>
        /// Static initializers run in textual order, so Dark_Background must stay above this line;
        /// placed below it, this would read an empty Color.
        /// </summary>
        public static Color Background_Current = Utils.Dark_Background;
        public static Color Dark_MainText = Color.FromArgb(255, 255, 255, 255);
        public static Color Light_MainText = Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// Same ordering rule: Dark_MainText must be declared before this field.
        /// </summary>
        public static Color MainText_Current = Utils.Dark_MainText;
        public static Color TopBarBottomBorderColor = Color.FromArgb(255, 207, 207, 207);
        public static Color Hover_CloseButton = Color.FromArgb(255, 195, 59, 63);
    }
}

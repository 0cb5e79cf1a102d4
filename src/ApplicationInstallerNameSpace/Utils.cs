/*
 * Shared static settings for the installer UI: version strings, the font file names that Program
 * adds and removes, font sizes, button metrics and colors. Theme state is LightTheme plus the two
 * *_Current colors. They start as the dark values and are overwritten by Program.Main when the
 * user's theme is light.
 */
using CustomControlsNameSpace;
using System.Drawing;

namespace ApplicationInstallerNameSpace
{
    static class Utils
    {
        //APPLICATION VERSIONS
        public const string VersionNumber = "1.0.1";
        public const string DriverVersionNumber = "1.0.0";

        //FONTS
        public static Localization localization = new Localization();
        /// <summary>
        /// These are file names only; Program joins them to the startup folder, so the files must
        /// ship beside the executable.
        /// </summary>
        public static string FontNameRegular = "Roboto-Regular.ttf";
        public static string FontNameLight = "Roboto-Light.ttf";
        public static string FontNameBold = "Roboto-Bold.ttf";

        public static string MontserratFontNameLight = "Montserrat-Light.ttf";
        public static string MontserratFontNameExtraBold = "Montserrat-ExtraBold.ttf";
        public static string InterFontNameRegular = "Inter-Regular.ttf";
        public static string OpenSansFontNameBold = "OpenSans-Bold.ttf";


        public const float FontSizeSmaller = 10;
        public const float FontSizeNormal = 15;
        public const float FontSizeSettingsTabLabels = 17;
        public const float FontSizeBigger = 20;
        public const float FontSizeUsersPasscode = 14;


        //UTILS
        public static int ButtonHeight = 50;
        public static int ButtonWidthMin = 100;
        public static int ButtonPaddingInternal = 20;
        public static int ButtonPaddingExternal = 20;


        //THEMES
        public static int LightTheme = 0;

        //COLORS
        public static Color ButtonInstallColorBackground = Color.FromArgb(255, 24, 99, 211);
        /// <summary>
        /// Same color as the install button.
        /// </summary>
        public static Color ButtonUpdateColorBackground = Color.FromArgb(255, 24, 99, 211);

        public static Color Dark_Background = Color.FromArgb(255, 17, 17, 17);
        public static Color Light_Background = Color.FromArgb(255, 255, 255, 255);
        /// <summary>
        /// Static initializers run in textual order, so Dark_Background must stay declared above
        /// this line. Otherwise this field starts as Color.Empty.
        /// </summary>
        public static Color Background_Current = Utils.Dark_Background;

        public static Color Dark_MainText = Color.FromArgb(255, 255, 255, 255);
        public static Color Light_MainText = Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// Same ordering rule as Background_Current. For the light theme, Program.Main replaces it
        /// with Light_MainText.
        /// </summary>
        public static Color MainText_Current = Utils.Dark_MainText;

        public static Color TopBarBottomBorderColor = Color.FromArgb(255, 207, 207, 207);
        public static Color Hover_CloseButton = Color.FromArgb(255, 195, 59, 63);
    }
}

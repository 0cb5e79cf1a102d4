namespace CustomControlsNameSpace
{
    /// <summary>
    /// The English texts that FirstChoiceDialog shows; Utils holds the one instance.
    /// </summary>
    public class Localization
    {
        public string ButtonInstall = "Install";
        public string ButtonUpdate = "Update";
        /// <summary>
        /// Formatted with the application version, then the driver version.
        /// </summary>
        public string VersionLine = "Version {0} - Driver {1}";
        public string StatusInstalling = "Installing the driver...";
        public string StatusDone = "The driver is installed.";
        public string StatusMissingPackage = "The driver package is missing.";
    }
}

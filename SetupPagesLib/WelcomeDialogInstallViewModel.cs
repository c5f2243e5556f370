/*
 * View model for the welcome page, adding nothing to InstallDirectorySettings.
 */
namespace SetupPagesLib
{
    public class WelcomeDialogInstallViewModel : InstallDirectorySettings
    {
        #region Constructors
        public WelcomeDialogInstallViewModel()
        {
        }
        #endregion
    }
}

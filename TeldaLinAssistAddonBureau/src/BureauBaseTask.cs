using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// Base of the Bureau tasks: the install folder is the one the installation registered for
    /// Bureau.exe under App Paths.
    /// </summary>
    public abstract class BureauBaseTask : BaseTask
    {
        public override string InstallPath
        {
            get { return RegistryHelper.GetInstallPath(); }
        }
    }
}

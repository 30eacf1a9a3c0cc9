namespace Uninstall.ViewModels
{
    /// <summary> 卸载时依次执行的一步 </summary>
    public delegate void UninstallAction(UninstallContext context);
}

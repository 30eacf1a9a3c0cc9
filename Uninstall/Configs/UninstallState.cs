/*
 * Three uninstall run states: ready, running and finished.
 */
namespace Uninstall.Configs
{
    /// <summary> 卸载的运行状态 </summary>
    public enum UninstallState
    {
        Ready,
        Uninstalling,
        Uninstalled,
    }
}

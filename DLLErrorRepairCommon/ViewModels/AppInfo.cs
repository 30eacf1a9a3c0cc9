/*
 * Supplies app details: the display name from the language table, empty when missing, and the
 * entry assembly's version and informational version, the latter null without the attribute.
 */
using CamoryUI;
using System.Reflection;

namespace DLLErrorRepairCommon.ViewModels
{
    public class AppInfo : SingleInstanceUIVm<AppInfo>
    {
        public string AppName
        {
            get => CUI.GetLang("DUI_Caption_Title") ?? "";
        }

        public System.Version Version
        {
            get => Assembly.GetEntryAssembly().GetName().Version;
        }

        public string InformationalVersion
        {
            get => Assembly.GetEntryAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        }
    }
}

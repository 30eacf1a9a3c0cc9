namespace Uninstall.Models
{
    /// <summary> 产品在 Windows 卸载注册表中的信息 </summary>
    public class ProductInfo
    {
        public string InstallLocation { get; set; }
    }
}

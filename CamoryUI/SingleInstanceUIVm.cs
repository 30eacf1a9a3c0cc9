/*
 * Gives a view model type a shared Instance taken from SingleInstanceBuilder<T>; objects made with
 * new are separate from it.
 */
namespace CamoryUI
{
    /// <summary> 单例的视图模型：Instance 首次取用时创建 </summary>
    public class SingleInstanceUIVm<T> : UIVm where T : class, new()
    {
        public static T Instance => SingleInstanceBuilder<T>.Get();
    }
}

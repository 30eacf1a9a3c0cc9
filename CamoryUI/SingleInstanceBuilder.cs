/*
 * Keeps one lazily created instance per type argument: each closed generic type gets its own
 * static Lazy<T>, and Lazy's default thread-safe mode runs new T() at most once even when Get is
 * raced.
 */
using System;

namespace CamoryUI
{
    /// <summary> 按类型的单例，首次取用时创建 </summary>
    public static class SingleInstanceBuilder<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Get() => _instance.Value;
    }
}

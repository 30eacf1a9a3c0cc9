/*
 * Base for view models. Properties call SetValue, which stores a changed value, runs an optional
 * change callback and then raises PropertyChanged. Command properties call EnsureCommand to get an
 * ICommand cached under the property's name. Both rely on CallerMemberName, so they must be called
 * from inside the property whose name is meant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CamoryUI
{
    /// <summary> 视图模型基类：属性变更通知与按属性名缓存的命令 </summary>
    public class UIVm : INotifyPropertyChanged
    {
        /// <summary>
        /// Command cache keyed by the calling property's name; access is guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary> 值有变化时赋值并通知，返回是否变化 </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetValue(ref field, value, null, propertyName);
        }

        /// <summary> 值有变化时赋值、调用 onChanged(新值, 旧值) 并通知 </summary>
        protected bool SetValue<T>(ref T field, T value, Action<T, T> onChanged, [CallerMemberName] string propertyName = null)
        {
            // Values equal under the type's default equality change nothing and raise nothing, so
            // assigning a property its current value returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            T oldValue = field;
            field = value;
            // The callback sees the field already holding the new value and runs before this
            // property's own notification, so dependent-property notifications raised from it fire
            // first.
            onChanged?.Invoke(value, oldValue);
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary> 取得以调用属性名缓存的命令，首次调用时创建 </summary>
        protected ICommand EnsureCommand(Action execute, [CallerMemberName] string commandName = null)
        {
            lock (_commands)
            {
                // Only the first call for a name creates the command; the execute delegate passed
                // on later calls is discarded, so it must not capture state that varies between
                // calls.
                if (!_commands.TryGetValue(commandName, out ICommand command))
                {
                    command = new UICommand(execute);
                    _commands[commandName] = command;
                }
                return command;
            }
        }

        private class UICommand : ICommand
        {
            private readonly Action _execute;

            public UICommand(Action execute)
            {
                _execute = execute;
            }

            /// <summary>
            /// Empty accessors drop every subscriber, so bound controls never re-query CanExecute,
            /// which is constantly true.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            /// <summary>
            /// The command parameter is ignored; only the stored action runs.
            /// </summary>
            public void Execute(object parameter) => _execute();
        }
    }
}

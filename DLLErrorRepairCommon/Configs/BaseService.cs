/*
 * Base for observable services: derived classes call OnPropertyChanged, which defaults the
 * property name to the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DLLErrorRepairCommon.Configs
{
    public abstract class BaseService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

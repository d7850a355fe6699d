// Stand-in for MvvmLight's ViewModelBase (the MvvmLightLibs package is not served here).
using System.ComponentModel;
using System.Windows;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static bool IsInDesignModeStatic
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

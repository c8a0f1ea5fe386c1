/*
 * A base class that raises PropertyChanged. CallerMemberName fills in the caller's name, so a
 * setter can call NotifyPropertyChanged() with no argument and report its own property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Gen3Gui
{
    // http://msdn.microsoft.com/en-us/library/system.componentmodel.inotifypropertychanged.aspx
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

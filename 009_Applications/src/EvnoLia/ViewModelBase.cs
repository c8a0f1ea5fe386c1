/*
 * Base for view models: raises PropertyChanged, and the caller's member name fills in the property
 * name when none is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvnoLia
{
    public class ViewModelBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called from a property setter with no argument, it reports that property's name.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        
    }
}

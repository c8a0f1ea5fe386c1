/*
 * Keeps the main window's content view and calls the base change notification on every set, even
 * unchanged values.
 */
using System.Windows;

namespace EvnoLia
{
  public class MainWindowViewModel : ViewModelBase
  {
    private FrameworkElement _contentControlView;
    public FrameworkElement ContentControlView
    {
      get { return _contentControlView; }
      set { _contentControlView = value; this.NotifyPropertyChanged("ContentControlView"); }
    }
  }
}

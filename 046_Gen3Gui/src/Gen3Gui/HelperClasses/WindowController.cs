namespace Gen3Gui.HelperClasses
{
  using Gen3Gui.Windows;
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Threading;

  /// <summary>
  /// A utility class that can track and manipulate Windows in the Application model. MainWindow in particular, but other Windows are examined from time to time, depending on a client's needs. 
  /// </summary>
  public class WindowController
  {
    Dispatcher m_Dispatcher;
    /// <summary>
    /// Most methods need the Dispatcher to avoid cross-thread exceptions.
    /// &lt;para&gt;
    /// i.e. Invoke is required.
    /// &lt;/para&gt;
    /// </summary>
    /// <param name="dispatcher">The Dispatcher of the Application's Windows.</param>
    public WindowController( Dispatcher dispatcher ) {
      m_Dispatcher = dispatcher;
    }


    /// <summary>
    /// The currently active Window, if such a thing can be determined, otherwise, the currently visible Window, if such a thing can be determined, otherwise, null.
    /// </summary>
    public Window GetActiveWindow( ) {

      Window activeWindow = null;
      Window visibleWindow = null;

      // Application.Current.Windows must be read on the dispatcher's thread. Invoke blocks until
      // the loop ends, so the locals are set before they are read below.
      m_Dispatcher.Invoke( new System.Action( () => {
        foreach( Window w in Application.Current.Windows ) {

          // The last visible window in enumeration order is kept. An active window wins and ends
          // the loop. With no windows, both stay null.
          if( w.IsVisible ) {
            visibleWindow = w;
          }
          if( w.IsActive ) {
            activeWindow = w;
            break;
          }
        }
      }));

      if ( null != activeWindow ){
        return activeWindow;
      }

      return visibleWindow;
    }

    private MainWindow GetMainWindow( ) {

      Window windowFound;
      if( TryFindByType( typeof( MainWindow ), out windowFound ) ) {
        return windowFound as MainWindow;
      }
      return null;
    }

    private RunCompleteWindow GetRunCompleteWindow() {
      Window windowFound;
      if (TryFindByType(typeof(RunCompleteWindow), out windowFound)){
        return windowFound as RunCompleteWindow;
      }
      return null;
    }

    /// <summary>
    /// Looks for type match only, not instance equality. If multiple instances of Type exist, then any one might qualify for the match. But getting back a list of Windows has its own risks because those Windows will soon be out of date.
    /// </summary>
    /// <param name="type">The type to look for in the Windows Application model.</param>
    /// <param name="window">The first matching window, if any</param>
    private bool TryFindByType( Type type, out Window window ) {
      Window wResult = null;
      m_Dispatcher.Invoke( new System.Action( () => {
        foreach( Window w in Application.Current.Windows ) {
          // This is an exact type match, so windows of a subclass of type are not found.
          if( w.GetType().Equals( type ) ) {
            wResult = w;
            break;
          }
        }
      }));

      // An out parameter cannot be used inside a lambda, so the result is copied through a local.
      window = wResult;
      return !( null == wResult );
    }
  }
}

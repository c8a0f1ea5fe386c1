/*
 * Declares an event handler delegate whose event data is FailableEventArgs.
 */
namespace Gen3Gui
{
    public delegate void FailableEventHandler(object sender, FailableEventArgs e);
}

/*
 * Declares enums for cap colors and cursor move directions, each starting with None.
 */
using System.Collections.Concurrent;

namespace Gen3Gui.Windows
{
    public enum CapColors { None, Green, Blue, Red, White }
    public enum CursorMoveDirection { None, Left, Right }
}

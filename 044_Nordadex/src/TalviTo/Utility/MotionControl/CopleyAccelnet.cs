/*
 * Declares CopleyAccelnet, an empty class with no members or behaviour.
 */
namespace TalviTo.Utility.MotionControl
{
    public class CopleyAccelnet
    {
    }
}

// Stand-in for WpfKb.Controls.OnScreenKeypad (WpfKb on-screen numeric keypad).
using System.Windows.Controls;

namespace WpfKb.Controls
{
    public delegate void EnterKeyPressedHandler();

    public class OnScreenKeypad : UserControl
    {
        public event EnterKeyPressedHandler EnterKeyPressed;

        protected void OnEnterKeyPressed()
        {
            EnterKeyPressed?.Invoke();
        }
    }
}

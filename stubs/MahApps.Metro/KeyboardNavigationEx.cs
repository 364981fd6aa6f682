// Stand-in for ControlzEx's KeyboardNavigationEx: gives an element keyboard focus (with its focus visual).
using System.Windows;
using System.Windows.Input;

namespace ControlzEx
{
    public static class KeyboardNavigationEx
    {
        public static void Focus(UIElement element)
        {
            element?.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                element.Focus();
                Keyboard.Focus(element);
            }));
        }
    }
}

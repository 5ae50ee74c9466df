// Stand-in for Eto.Forms.Form (Eto): a modeless window. Show makes it visible and lists it among the
// application's windows (Application.Instance.Windows) until it is closed; nothing appears on a screen.

namespace Eto.Forms
{
    public class Form : Window
    {
        public WindowState WindowState { get; private set; }

        public void Show()
        {
            Visible = true;
            if (!Application.Instance._Windows.Contains(this))
                Application.Instance._Windows.Add(this);
        }

        public void Minimize()
        {
            WindowState = WindowState.Minimized;
        }
    }

    public enum WindowState
    {
        Normal,
        Minimized
    }
}

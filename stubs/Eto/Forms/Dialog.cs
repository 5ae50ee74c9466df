// Stand-in for Eto.Forms.Dialog<T> (Eto). There is no screen and nobody to answer a modal dialog, so ShowModal
// shows nothing and returns the dialog's Result as it stands: default(T) (false for bool) unless a handler set it.

namespace Eto.Forms
{
    public class Dialog<T> : Window
    {
        public T Result { get; set; }

        public T ShowModal(Control owner)
        {
            return Result;
        }
    }
}

/*
 * Each overload fills in defaults for the next one: OK buttons, then no icon. The last overload
 * shows a MessageBox owned by the given form and returns the button the user chose.
 */
namespace PenPusher
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Message boxes over their owner, shown on the owner's UI thread whatever thread asks.
    /// </summary>
    internal static class CenterWinDialog
    {
        public static DialogResult ShowMessageBox(Form owner, string text, string caption)
        {
            return ShowMessageBox(owner, text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult ShowMessageBox(Form owner, string text, string caption, MessageBoxButtons buttons)
        {
            return ShowMessageBox(owner, text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult ShowMessageBox(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // From another thread the call is sent through Invoke, which blocks until the box
            // closes and re-enters this method on the form's thread to get the result.
            if (owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => ShowMessageBox(owner, text, caption, buttons, icon)));
            }
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

/*
 * A small dialog that sends the typed supervisor password to the server for checking when OK is
 * pressed, and then closes either way. Callers show it and then read passwordAccepted, which stays
 * false after Cancel or after the window is closed.
 */
using System.Drawing;
using System.Windows.Forms;
using SdlBase;

namespace SulUtils
{
    /// <summary>
    /// Asks for the supervisor password and has the server check it.
    /// </summary>
    public class SulSuperPassword : FormTemplate
    {
        public bool passwordAccepted;

        private readonly TextBox mPasswordTextBox = new TextBox { PasswordChar = '*', Location = new Point(12, 12), Size = new Size(170, 20) };

        public SulSuperPassword()
        {
            SulOkCancel lButtons = new SulOkCancel { Location = new Point(12, 44) };
            lButtons.mOKFunc += () =>
            {
                // Set before Close, so the result is ready by the time the dialog has closed and
                // the caller reads it.
                passwordAccepted = SdlDB.DBServer.CheckSupervisorPassword(mPasswordTextBox.Text);
                Close();
            };
            lButtons.mCancelFunc += Close;
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = lButtons.OKButton;
            CancelButton = lButtons.CancelButton;
            Controls.Add(mPasswordTextBox);
            Controls.Add(lButtons);
            Text = "Supervisor Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(194, 81);
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace SulUtils
{
    /// <summary>
    /// A small window that shows a message while the program works, until kill().
    /// </summary>
    public class SulWaitDiag : Form
    {
        public SulWaitDiag(string pMessage, string pTitle)
        {
            Text = pTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 80);
            Controls.Add(new Label { Text = pMessage, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Show();
            // Refresh paints the label now, because the work that follows may keep the message
            // loop from drawing it.
            Refresh();
        }

        public void kill()
        {
            // kill may come after the window is already gone; the check keeps Close off a disposed
            // form.
            if (!IsDisposed) Close();
        }
    }
}

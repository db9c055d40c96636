/*
 * A two-button control that forwards OK and Cancel clicks to delegates its owner assigns. A click
 * with no delegate assigned does nothing. The buttons are exposed so an owning form can make them
 * its accept and cancel buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SulUtils
{
    /// <summary>
    /// An OK and a Cancel button that call their owner's functions.
    /// </summary>
    public class SulOkCancel : UserControl
    {
        public delegate void SulOkCancelClickFunc();

        /// <summary>
        /// Multicast delegates: owners add functions with +=, and every added function runs on each
        /// click.
        /// </summary>
        public SulOkCancelClickFunc mOKFunc;
        public SulOkCancelClickFunc mCancelFunc;

        public Button OKButton { get; } = new Button { Text = "OK", Location = new Point(0, 0), Size = new Size(80, 25) };
        public Button CancelButton { get; } = new Button { Text = "Cancel", Location = new Point(88, 0), Size = new Size(80, 25) };

        /// <summary>Whether the owner's data was changed.</summary>
        public bool Changed { get; set; }

        public SulOkCancel()
        {
            OKButton.Click += (pSender, pArgs) => mOKFunc?.Invoke();
            CancelButton.Click += (pSender, pArgs) => mCancelFunc?.Invoke();
            Controls.Add(OKButton);
            Controls.Add(CancelButton);
            // Wide enough for both 80-pixel buttons and the gap between them: 80 + 8 + 80 = 168.
            Size = new Size(170, 25);
        }
    }
}

using System;
using System.Windows.Forms;

namespace SdlBase
{
    /// <summary>
    /// The base of the desktop client's dialogs.
    /// </summary>
    public class FormTemplate : Form
    {
        /// <summary>
        /// Windows validates only the active control when a form closes, and that control was validated already when the
        /// focus moved to the button that closes it; Mono validates every control, and a list bound to a number with no
        /// item picked refuses that, which kept the form open.
        /// </summary>
        public override bool ValidateChildren()
        {
            return true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            writeBackPickedItems(this);
        }

        /// <summary>
        /// On Windows a list validates, and so writes its binding back, when the focus leaves it after an item is picked;
        /// under Mono a list dropped down from code takes no focus, so the item picked is written back as it is picked.
        /// </summary>
        private static void writeBackPickedItems(Control pParent)
        {
            foreach (Control lControl in pParent.Controls)
            {
                ComboBox lList = lControl as ComboBox;
                if (lList != null)
                    lList.SelectedIndexChanged += (pSender, pArgs) =>
                    {
                        if (lList.SelectedIndex >= 0)
                            foreach (Binding lBinding in lList.DataBindings) lBinding.WriteValue();
                    };
                writeBackPickedItems(lControl);
            }
        }
    }
}

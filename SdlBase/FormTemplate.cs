using System.Windows.Forms;

namespace SdlBase
{
    /// <summary>
    /// The base of the desktop client's dialogs.
    /// </summary>
    public class FormTemplate : Form
    {
    }
}

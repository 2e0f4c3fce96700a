using System.Windows.Forms;

namespace PlateSepaOutCS
{
    public static class UIUtils
    {
        /// <summary>
        /// Shows a message box over the owner, with the owner's title as its caption.
        /// </summary>
        public static void ShowMsg(Form owner, string text, MessageBoxIcon icon)
        {
            MessageBox.Show(owner, text, owner.Text, MessageBoxButtons.OK, icon);
        }
    }
}

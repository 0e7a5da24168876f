/*
 * Shows an OK/Cancel question in a message box and returns the button the user chose.
 */
using System.Windows.Forms;

namespace SystemLogging
{
	public static class SystemLog
	{
		public static DialogResult QuestionDialog(string text, string caption)
		{
			return MessageBox.Show(text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}
	}
}

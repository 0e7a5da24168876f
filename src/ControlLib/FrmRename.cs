/*
 * Shows a rename dialog: the caller shows it modally and reads NewName after it closes with OK.
 * The buttons' DialogResult closes the dialog, and Enter and Escape press OK and Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ControlLib
{
	/// <summary>
	/// Asks for a new name: a text box holding the current one, OK and Cancel.
	/// </summary>
	public class FrmRename : Form
	{
		private readonly TextBox _txtName;

		public FrmRename(string name, string caption, int maxLength)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 70);

			// A null name shows an empty box.
			_txtName = new TextBox { Location = new Point(10, 10), Width = 240, Text = name ?? string.Empty };
			// A maxLength of zero or less keeps the TextBox's default limit.
			if (maxLength > 0)
			{
				_txtName.MaxLength = maxLength;
			}

			var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(94, 40) };
			var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 40) };
			Controls.Add(_txtName);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		public string NewName
		{
			get
			{
				return _txtName.Text;
			}
		}
	}
}

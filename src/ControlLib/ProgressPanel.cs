/*
 * Reports progress in a window with Cancel. The caller builds it with Factory, sets Title,
 * ProgressText and ProgressMax, and calls ProgressShow. It then sets ProgressValue in its own loop
 * and checks Cancelled after each step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLib
{
	/// <summary>
	/// A modeless progress window with a Cancel button. Setting ProgressValue lets waiting
	/// messages run, so a click on Cancel is seen while the caller's loop goes on.
	/// </summary>
	public class ProgressPanel : Form
	{
		private readonly Label _lblText;

		private readonly ProgressBar _progressBar;

		private ProgressPanel()
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 90);

			_lblText = new Label { Location = new Point(10, 8), Size = new Size(280, 18) };
			_progressBar = new ProgressBar { Location = new Point(10, 30), Size = new Size(280, 20) };
			var btnCancel = new Button { Text = "Cancel", Location = new Point(215, 58) };
			// Cancel only sets the flag and never closes the window. Nothing resets the flag, so
			// each run needs a new panel from Factory.
			btnCancel.Click += (sender, e) => Cancelled = true;
			Controls.Add(_lblText);
			Controls.Add(_progressBar);
			Controls.Add(btnCancel);
		}

		public bool Cancelled { get; private set; }

		public int ProgressMax
		{
			get
			{
				return _progressBar.Maximum;
			}

			set
			{
				_progressBar.Maximum = value;
			}
		}

		public string ProgressText
		{
			get
			{
				return _lblText.Text;
			}

			set
			{
				_lblText.Text = value;
			}
		}

		public int ProgressValue
		{
			get
			{
				return _progressBar.Value;
			}

			set
			{
				// The value must lie between the bar's Minimum (0 by default) and ProgressMax, or
				// ProgressBar throws ArgumentOutOfRangeException.
				_progressBar.Value = value;
				// DoEvents can also run other handlers while the caller's loop is still inside
				// this setter.
				Application.DoEvents();
			}
		}

		public string Title
		{
			get
			{
				return Text;
			}

			set
			{
				Text = value;
			}
		}

		public static ProgressPanel Factory()
		{
			return new ProgressPanel();
		}

		public void ProgressShow()
		{
			Show();
		}
	}
}

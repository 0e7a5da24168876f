using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Grouping;

namespace ControlPanelLib
{
	/// <summary>
	/// The control panel of a device, a module or a group: its name can be edited and its
	/// incidents ignored. Closing it by the user only hides it and marks it dismissed.
	/// </summary>
	public class ctlControlPanelBase : Form
	{
		public delegate void AlarmsDisabledEventHandler(ctlControlPanelBase panel, bool disabled);

		public delegate void NameEventHandler(ctlControlPanelBase panel);

		private readonly CheckBox _chkAlarmsDisabled;

		private readonly TextBox _txtName;

		private string _deviceName;

		public ctlControlPanelBase()
		{
			ClientSize = new Size(240, 70);
			ShowInTaskbar = false;
			_txtName = new TextBox { Location = new Point(10, 10), Width = 220 };
			_txtName.Leave += (sender, e) => DeviceName = _txtName.Text;
			_chkAlarmsDisabled = new CheckBox { Location = new Point(10, 40), Width = 220, Text = "Ignore incidents" };
			_chkAlarmsDisabled.CheckedChanged += (sender, e) => AlarmsDisabled = _chkAlarmsDisabled.Checked;
			Controls.Add(_txtName);
			Controls.Add(_chkAlarmsDisabled);
		}

		public event AlarmsDisabledEventHandler AlarmsDisabledEvent;

		public event NameEventHandler NameEvent;

		public bool AlarmsDisabled
		{
			get
			{
				return _chkAlarmsDisabled.Checked;
			}

			set
			{
				_chkAlarmsDisabled.Checked = value;
				if (AlarmsDisabledEvent != null)
				{
					AlarmsDisabledEvent(this, value);
				}
			}
		}

		public bool Connected { get; set; }

		public string DeviceName
		{
			get
			{
				return _deviceName;
			}

			set
			{
				if (_deviceName == value)
				{
					return;
				}
				_deviceName = value;
				_txtName.Text = value;
				Text = value;
				if (NameEvent != null)
				{
					NameEvent(this);
				}
			}
		}

		public bool Dismissed { get; set; }

		public bool Edited { get; set; }

		public cGroup Group { get; set; }

		/// <summary>
		/// Null for the panel of a device or module.
		/// </summary>
		public GroupTypes? GroupType { get; set; }

		public bool IsHiddenGroupMember { get; set; }

		public string ModelName { get; set; }

		public static void TracePanelInfo(ctlControlPanelBase panel, string info)
		{
			PodConst.PodConst.TraceWriteLine(string.Format("ctlControlPanelBase: {0} ({1}): {2}", panel.DeviceName, panel.ModelName, info));
		}

		/// <summary>
		/// Takes a name of space-padded ASCII bytes.
		/// </summary>
		public void SetDeviceName(byte[] name)
		{
			DeviceName = Encoding.ASCII.GetString(name).Trim();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Dismissed = true;
				Hide();
			}
		}
	}
}

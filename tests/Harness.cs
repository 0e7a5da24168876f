using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Grouping;
using ObcomLib;
using SystemViewExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemViewLib.Tests
{
	/// <summary>
	/// The example program's host form, shown on the screen, and ways to use it as a person
	/// would: clicks reach the bars' own mouse handlers, modifier keys are held with xdotool,
	/// menus pop up on their bar, and dialogs are answered from a timer.
	/// </summary>
	internal sealed class Harness : IDisposable
	{
		private static uint _nextDeviceHandle = 0x00050001;

		public Harness(bool modules = false, bool online = false)
		{
			Array.Clear(cGrouping.Groups, 0, cGrouping.Groups.Length);
			cNetNode.DevicesViewChangeState = DevicesViewChangeState.None;
			Form = new HostForm(modules, online) { Text = "SystemViewTest", StartPosition = FormStartPosition.Manual, Location = Point.Empty };
			Form.Show();
			Pump(100);
		}

		public HostForm Form { get; private set; }

		public SystemView View
		{
			get
			{
				return Form.SystemView;
			}
		}

		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			while (DateTime.Now < end);
		}

		/// <summary>
		/// Waits out the sort throttle, so a sort asked for within it has run.
		/// </summary>
		public static void Sorted()
		{
			Pump(1100);
		}

		public static cNetNode Node(cVirtualNet vnet, string name, uint handle, uint model = 1)
		{
			return HostForm.Node(vnet, name, "M" + model, model, handle);
		}

		/// <summary>
		/// A network added to the view with its bars, laid out.
		/// </summary>
		public cVirtualNet AddNetwork(string name, NetworkTransportTypes transportType, params string[] deviceNames)
		{
			cVirtualNet vnet = HostForm.Network(name, transportType, name);
			foreach (string deviceName in deviceNames)
			{
				Node(vnet, deviceName, _nextDeviceHandle++);
			}
			Show(vnet);
			return vnet;
		}

		/// <summary>
		/// Adds the network and its bars to the view, lets the layout run and returns its bar.
		/// </summary>
		public NetworkBar Show(cVirtualNet vnet)
		{
			View.AddNetwork(vnet);
			View.AddBars(vnet);
			Sorted();
			return View.FindNetworkBar(vnet);
		}

		public SystemViewBarBase Bar(cNetNode netNode, uint? moduleIndex = null)
		{
			return View.SystemViewStrat.FindBar(new NetNodeModule(netNode, moduleIndex));
		}

		public SystemViewBarBase Bar(string text)
		{
			return View.SystemViewStrat.SystemViewBars.First(bar => bar.Text == text);
		}

		/// <summary>
		/// Presses and releases a mouse button on the bar with the pointer over it, holding the
		/// given xdotool keys (such as "ctrl") meanwhile.
		/// </summary>
		public void Click(Control bar, MouseButtons button = MouseButtons.Left, string keys = null, int x = 40)
		{
			Cursor.Position = bar.PointToScreen(new Point(x, bar.Height / 2));
			if (keys != null)
			{
				Xdotool("keydown " + keys);
			}
			try
			{
				var e = new MouseEventArgs(button, 1, x, bar.Height / 2, 0);
				Call(bar, "OnMouseDown", e);
				Call(bar, "OnMouseUp", e);
				Call(bar, "OnMouseClick", e);
			}
			finally
			{
				if (keys != null)
				{
					Xdotool("keyup " + keys);
				}
			}
		}

		public void DoubleClick(Control bar)
		{
			Click(bar);
			Call(bar, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 40, bar.Height / 2, 0));
		}

		/// <summary>
		/// Right-clicks the bar and pops its context menu up on it, as WinForms does on release.
		/// </summary>
		public ContextMenu RightClick(Control bar)
		{
			Click(bar, MouseButtons.Right);
			ContextMenu menu = bar.ContextMenu;
			typeof(ContextMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(field => field.FieldType == typeof(Control)).SetValue(menu, bar);
			Call(menu, "OnPopup", EventArgs.Empty);
			return menu;
		}

		/// <summary>
		/// Drops the bar on the target, as the end of a drag of it does.
		/// </summary>
		public static void Drop(Control target, SystemViewBarBase bar)
		{
			Call(target, "OnDragDrop", new DragEventArgs(new DataObject(bar), 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
		}

		public static MenuItem Item(Menu menu, string text)
		{
			return menu.MenuItems.Cast<MenuItem>().First(item => item.Text.TrimEnd('.') == text);
		}

		public static IEnumerable<string> Visible(Menu menu)
		{
			return menu.MenuItems.Cast<MenuItem>().Where(item => item.Visible).Select(item => item.Text.TrimEnd('.'));
		}

		/// <summary>
		/// Answers the next modal dialog: answer gets the dialog, and the button with this text
		/// is clicked.
		/// </summary>
		public static void AnswerDialog(string button, Action<Form> answer = null)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
				if (dialog == null)
				{
					return;
				}
				timer.Dispose();
				if (answer != null)
				{
					answer(dialog);
				}
				Descendants(dialog).OfType<Button>().First(control => control.Text == button).PerformClick();
			};
			timer.Start();
		}

		public static void Call(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
				null, args.Select(arg => arg.GetType()).ToArray(), null).Invoke(target, args);
		}

		public static Color PixelAt(Control control, Point point)
		{
			using (var bitmap = new Bitmap(control.Width, control.Height))
			{
				control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
				return bitmap.GetPixel(point.X, point.Y);
			}
		}

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				form.Dispose();
			}
		}

		private static IEnumerable<Control> Descendants(Control control)
		{
			return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
		}

		private void Xdotool(string command)
		{
			Process.Start("xdotool", "search --name ^" + Form.Text + "$ windowfocus --sync " + command).WaitForExit();
			Pump(100);
		}
	}
}

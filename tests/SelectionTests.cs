/*
 * Drives a system view through a test harness with simulated mouse clicks on device bars. It
 * checks which network nodes and bars end up selected after plain, ctrl, shift and right clicks,
 * and after a click on a group member bar. Each test builds its networks in a fresh harness that
 * is disposed at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grouping;
using ObcomLib;
using Xunit;

namespace SystemViewLib.Tests
{
	public class SelectionTests
	{
		[Fact]
		public void ClicksSelectBarsAndTellTheHost()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "C");
				var focusEvents = 0;
				harness.View.SetPanelFocusEvent += panel => focusEvents++;

				harness.Click(harness.Bar("A"));
				Assert.Same(harness.Bar("A"), harness.View.GetSelectedBar());
				Assert.Equal("A", harness.View.SelectedNetNode.DeviceName);
				// Ctrl adds C without dropping A and makes C the anchor, so the following
				// shift-click selects the range from C back to B, which is B and C.
				harness.Click(harness.Bar("C"), keys: "ctrl");
				Assert.Equal(new[] { "A", "C" }, Names(harness.View.SelectedNetNodes));
				harness.Click(harness.Bar("B"), keys: "shift");
				Assert.Equal(new[] { "B", "C" }, Names(harness.View.SelectedNetNodes));
				// One focus notification for each of the three clicks.
				Assert.Equal(3, focusEvents);

				// Giving node A group parameter categories makes AddBars build a single group root
				// with one child bar; clicking that member selects the bar but no net node.
				stage.AssignedNetwork.NetNodes[0].SetGroupParamCategories(0, cGroup.AllParamCategories);
				harness.View.AddBars(stage);
				SystemViewBarBase member = SystemView.GroupsBar.GroupRootBars.Single().ChildBars.Single();
				harness.Click(member);
				Assert.Empty(harness.View.SelectedNetNodes);
				Assert.Same(member, harness.View.GetSelectedBar());
			}
		}

		[Fact]
		public void ShiftSelectsARangeEitherWayWithinOneNetworkOnly()
		{
			using (var harness = new Harness())
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "C");
				harness.AddNetwork("Wing", NetworkTransportTypes.OneWire, "X");

				harness.Click(harness.Bar("A"));
				harness.Click(harness.Bar("C"), keys: "shift");
				Assert.Equal(new[] { "A", "B", "C" }, Names(harness.View.SelectedNetNodes));
				// A plain click makes C the anchor, so the shift-click on A selects the same range
				// from the other end.
				harness.Click(harness.Bar("C"));
				harness.Click(harness.Bar("A"), keys: "shift");
				Assert.Equal(new[] { "A", "B", "C" }, Names(harness.View.SelectedNetNodes));
				// The anchor stays on C, so shifting to B narrows the range to B and C.
				harness.Click(harness.Bar("B"), keys: "shift");
				Assert.Equal(new[] { "B", "C" }, Names(harness.View.SelectedNetNodes));
				// X is in another network, so the shift-click adds only X and keeps B and C.
				harness.Click(harness.Bar("X"), keys: "shift");
				Assert.Equal(new[] { "B", "C", "X" }, Names(harness.View.SelectedNetNodes));
			}
		}

		[Fact]
		public void APressKeepsTheSelectionAClickNarrowsItAndARightClickKeepsIt()
		{
			using (var harness = new Harness())
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "C");
				SystemViewBarBase a = harness.Bar("A");
				harness.Click(a);
				harness.Click(harness.Bar("C"), keys: "ctrl");
				harness.Click(a, keys: "ctrl");
				harness.Click(a, MouseButtons.Right);
				Assert.Equal(new[] { "A", "C" }, Names(harness.View.SelectedNetNodes));

				// Left button, one click, at point (40, 10), no wheel delta.
				var press = new MouseEventArgs(MouseButtons.Left, 1, 40, 10, 0);
				Harness.Call(a, "OnMouseDown", press);
				Assert.Equal(new[] { "A", "C" }, Names(harness.View.SelectedNetNodes));
				Harness.Call(a, "OnMouseClick", press);
				Assert.Equal(new[] { "A" }, Names(harness.View.SelectedNetNodes));

				// Right-clicking the unselected B replaces the selection with B.
				harness.Click(harness.Bar("B"), MouseButtons.Right);
				Assert.Equal(new[] { "B" }, Names(harness.View.SelectedNetNodes));
			}
		}

		/// <summary>
		/// Keeps the enumeration order, so Assert.Equal also checks the order of the selection.
		/// </summary>
		private static IEnumerable<string> Names(IEnumerable<cNetNode> netNodes)
		{
			return netNodes.Select(netNode => netNode.DeviceName);
		}
	}
}

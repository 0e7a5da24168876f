/*
 * Shows a tree of networks and their device or module bars in an upper devices panel, with a
 * groups bar and group root bars in a lower groups panel, all inside a scrolling user control. The
 * host supplies networks and nodes through AddNetwork, AddBars and AddOfflineBars, and the control
 * reports user actions back through its events: launching panels, renaming, creating groups,
 * winking and going online. The list of bars lives in the ISystemViewStrat held in
 * SystemViewStrat, which SetSystemViewDevView replaces for each view mode and which must be set
 * before bars are added. Selection is the BarFocused flag on each bar plus _selectedBar. Changes
 * to bars end in SortSystemView, which lays bars out from top to bottom and throttles repeated
 * layouts with a one-second timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ControlLib;
using ControlPanelLib;
using Grouping;
using ObcomLib;
using PodConst;
using PodConstWinForms;
using StackLib;
using SystemViewLib.SystemViewStrat;
using SystemLogging;

namespace SystemViewLib
{
	public partial class SystemView : UserControl
	{
		#region Delegate Definitions

		public delegate void ChangeGroupEventHandler(cGroup group, List<NetNodeModule> netNodeModules, bool add);

		public delegate void ChangeSortTypeDelegate(TreeSortTypes sortType);

		/// <summary>
		/// The handler returns the created group through newGroup. Callers here pass an index from
		/// 0 to 11 when making the fixed set of groups, a slot index from the node's group data, or
		/// -1 from NewDeviceGroup.
		/// </summary>
		public delegate void CreateGroupEventHandler(object sender, int groupIndex, out cGroup newGroup);

		public delegate void DeleteNetworkEventHandler(object sender, cVirtualNet vnet);

		public delegate bool DevicesViewTypeChangeDelegate(object sender, DevicesViewTypeChangeEventArgs e);

		public delegate void GoOnlineOfflineNetworkEventHandler(object sender, cVirtualNet vnet);

		public delegate void LaunchMultiplePanelsEventHandler(object sender, LaunchMultiplePanelEventArgs e);

		/// <summary>
		/// Its result becomes the result of RaiseLaunchPanelEvent. LaunchAllPanels2 stops launching
		/// the rest of a network's bars when it is false.
		/// </summary>
		public delegate bool LaunchPanelEventHandler(object sender, LaunchPanelEventArgs e);

		public delegate void NetworkPropertiesEventHandler(object sender, cVirtualNet vnet);

		public delegate void PropertiesViewEventHandler(List<cNetNode> netnodes, VirtualNetCollection vnets, List<cNetNode> selectedNodes);

		/// <summary>
		/// newName carries either twelve space-padded ASCII bytes from the rename dialog or five
		/// bytes of a handle name from MnuChangeHandleName.
		/// </summary>
		public delegate void RenameDeviceEventHandler(cNetNode netnode, byte[] newName);

		public delegate void RenameEtherbridgeNetworkEventHandler(string newName);

		public delegate void RenameGroupDelegate(int groupNumber, string groupName);

		public delegate void RenameNetworkEventHandler(string portname, string newName);

		public delegate void RoutingWinkDelegate(object sender, RoutingWinkEventArgs e);

		public delegate void SetDeviceCountDelegate(object sender, DeviceCountEventArgs e);

		public delegate void SetPanelFocusEventHandler(ctlControlPanelBase deviceControlPanel);

		public delegate void UpdateGroupPanelEventHandler(cGroup group, bool paramType, bool showit);

		public delegate void WinkDelegate(object sender, WinkEventArgs e);

		#endregion Delegate Definitions
		/// <summary>
		/// Spacing in pixels between stacked bars, and the left offset of container bars. Each bar
		/// advances the layout cursor by its height - 1 + BarMargin.
		/// </summary>
		public const int BarMargin = 4;

		/// <summary>
		/// Extra width added to each new group root bar.
		/// </summary>
		public const int GroupRootBarIndendation = 10;

		/// <summary>
		/// Horizontal offset of child bars under their container, so children sit at BarMargin + 10
		/// = 14 pixels from the left.
		/// </summary>
		private const int TreeItemIndentation = 10;

		private System.ComponentModel.IContainer components = null;

		private Panel _devicesPanel;

		private Panel _groupsPanel;

		private Panel _scrollablePanel;

		private Panel _splitPanel;

		private ToolStripButton TbDevices;

		private ToolStripMenuItem TbDevNameSort;

		private ToolStripMenuItem TbIdSort;

		private ToolStripButton TbModules;

		private ToolStripButton TbNetView;

		private ToolStripMenuItem TbPrstNameSort;

		private ToolStripButton TbRackView;

		private ToolStripDropDownButton ToolStripDropDownButton1;

		private ToolStripSeparator ToolStripSeparator1;

		private ToolStripSeparator ToolStripSeparator2;

		private ToolStrip ViewControlBar;

		private Label LblGroup;

		internal Panel panel1;

		private MenuItem _miApplyHandleName;

		private MenuItem _miCreateDeviceGroup;

		private MenuItem _miDeleteGroup;

		private MenuItem _miDeleteGroupPlural;

		private MenuItem _miDeleteNetwork;

		private MenuItem _miEnableDisableAlarms;

		private MenuItem _miSortDevices;

		private MenuItem _miLaunch;

		private MenuItem _miLaunchPlural;

		private MenuItem _miLoadFirmware;

		private MenuItem _miProperties;

		private MenuItem _miRenameDevice;

		private MenuItem _miRenameGroup;

		private MenuItem _miRenameNetwork;

		private MenuItem _miWink;

		/// <summary>
		/// Throttles layout. SortSysView enables it after each pass, and while it runs, further
		/// sort requests only set _sortRequired.
		/// </summary>
		private Timer _timerSortDelay;

		private NetworkBar _ethernetBar;

		/// <summary>
		/// Created on first read through NetworkBars.
		/// </summary>
		private List<NetworkBar> _networkBars;

		/// <summary>
		/// The bar whose control panel is brought forward. It is separate from the BarFocused flags
		/// that make up the multi-selection.
		/// </summary>
		private SystemViewBarBase _selectedBar;

		/// <summary>
		/// Bar that shift-click ranges extend from. It is updated on every bar focus event made
		/// without Shift held.
		/// </summary>
		private SystemViewBarBase _shiftSelectAnchorBar;

		/// <summary>
		/// Set when a sort was requested while _timerSortDelay was running, so the next tick
		/// performs one deferred sort.
		/// </summary>
		private bool _sortRequired;

		/// <summary>
		/// Holds the current view's list of bars. SetSystemViewDevView replaces it when the view
		/// mode changes.
		/// </summary>
		private ISystemViewStrat _viewStrat;

		private TreeSortTypes _devicesViewSortOrder;

		private TreeSortTypes _modulesViewSortOrder;

		#region Events

		public event ChangeGroupEventHandler ChangeGroupEvent;

		public event ChangeSortTypeDelegate ChangeDevicesViewSortTypeEvent;

		public event ChangeSortTypeDelegate ChangeModulesViewSortTypeEvent;

		public event CreateGroupEventHandler CreateGroupEvent;

		public event DeleteNetworkEventHandler DeleteNetworkEvent;

		public event DevicesViewTypeChangeDelegate DevicesViewTypeChangeEvent;

		public event EventHandler EnableDisableAlarms;

		public event EventHandler GetNextHandle;

		public event GoOnlineOfflineNetworkEventHandler GoOnlineOfflinetoNetworkEvent;

		public event EventHandler GroupsBarExpandedContractedEvent;

		public event SetPanelFocusEventHandler SetPanelFocusEvent;

		public event LaunchPanelEventHandler LaunchPanelEvent;

		public event LaunchMultiplePanelsEventHandler LaunchMultiplePanelsEvent;

		public event NetworkPropertiesEventHandler NetworkPropertiesEvent;

		public event PropertiesViewEventHandler PropertiesViewEvent;

		public event RenameDeviceEventHandler RenameDeviceEvent;

		public event RenameEtherbridgeNetworkEventHandler RenameEtherbridgeNetworkEvent;

		public event RenameGroupDelegate RenameGroupEvent;

		public event RenameNetworkEventHandler RenameNetworkEvent;

		public event RouteMessageEventHandler RouteMessageEvent;

		public event RoutingWinkDelegate RoutingWinkEvent;

		public event SetDeviceCountDelegate SetDeviceCountEvent;

		public event EventHandler StartLoaderEvent;

		public event UpdateGroupPanelEventHandler UpdateGroupPanelEvent;

		public event WinkDelegate WinkEvent;

		#endregion Events

		#region Nested type: SysButtonRenderer

		/// <summary>
		/// Draws a checked toggle button as a two-pixel white frame inset within the button bounds
		/// instead of the default checked background. Every other button falls back to the base
		/// renderer.
		/// </summary>
		private sealed class SysButtonRenderer : ToolStripProfessionalRenderer
		{
			protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
			{
				var toolStripButton = e.Item as ToolStripButton;

				if (toolStripButton != null && toolStripButton.CheckOnClick && toolStripButton.Checked)
				{
					Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
					using (Pen selectionPen = new Pen(Color.White, 2f) { Alignment = PenAlignment.Inset })
					{
						e.Graphics.DrawRectangle(selectionPen, bounds);
					}
				}
				else
					base.OnRenderButtonBackground(e);
			}
		}

		#endregion

		#region Private Enumerations

		/// <summary>
		/// States of the walk through a container's child bars in ShiftSelect.
		/// </summary>
		private enum BarListPosition
		{
			None,

			AboveSelection,

			InSelection,

			BelowSelection
		}

		/// <summary>
		/// Chooses what SortSysView lays out: network bars with their children, rack bars with
		/// their device bars, or all bars as one flat list.
		/// </summary>
		private enum NetworkViewType
		{
			Rack,

			Net,

			None
		}

		#endregion Private Enumerations

		#region Public Fields

		/// <summary>
		/// Reads and writes the virtual network of EthernetBar, creating that bar first if none
		/// exists.
		/// </summary>
		public cVirtualNet EthernetNodeVnet
		{
			get
			{
				return EthernetBar.VirtualNetwork;
			}

			set
			{
				EthernetBar.VirtualNetwork = value;
			}
		}

		public bool GroupNetworksByType { get; set; }

		public bool IgnorePasswords { private get; set; }

		public List<String> Keys
		{
			set
			{
				AlKeys = value;
			}
		}

		/// <summary>
		/// One node per supported bar, taken from the strategy's bar list. In module view a node
		/// with several input bars appears once per bar, and the unsupported-devices summary bar is
		/// left out.
		/// </summary>
		public List<cNetNode> NetNodes
		{
			get
			{
				return
					(from bar in SystemViewStrat.SystemViewBars
						where !(bar is UnsupportedDevicesBar)
						select bar.NetNodeModule.NetNode).ToList();
			}
		}

		public NetworkBar OfflineNetwork
		{
			get
			{
				return OfflineNetworkBar;
			}
		}

		public bool Online { private get; set; }

		#endregion Public Fields

		#region Public Properties

		/// <summary>
		/// Static, so it holds the groups bar of the SystemView constructed last; every new
		/// instance's constructor replaces it.
		/// </summary>
		internal static GroupsBar GroupsBar { get; private set; }

		/// <summary>
		/// With a bar, unfocuses every other selected bar and makes this one the selected bar,
		/// optionally raising SetPanelFocusEvent. SelectedBars builds a new list on every read, so
		/// clearing it changes no bar; deselection is the work of UnselectAllExcept.
		/// </summary>
		public void ClearSelectionAndSetSelectedBarAndNotify(SystemViewBarBase bar,
			bool setControlPanelFocus = true)
		{
			if (bar != null)
			{
				UnselectAllExcept(bar);
				SelectedBars.Clear();
				SelectSingleBarAndNotify(bar, setControlPanelFocus);
			}
			else
			{
				SelectedBars.Clear();
			}
		}

		/// <summary>
		/// Raises SetPanelFocusEvent with the bar's control panel, if anyone listens.
		/// </summary>
		private void NotifySelectionChanged(SystemViewBarBase bar)
		{
			if (bar != null && (SetPanelFocusEvent != null))
			{
				SetPanelFocusEvent(bar.ControlPanel);
			}
		}

		public SystemViewBarBase GetSelectedBar()
		{
			return _selectedBar;
		}

		/// <summary>
		/// Built fresh on each read. It holds the focused bars placed directly in the devices
		/// panel, leaving out the unsupported-devices bar, followed by whatever the groups bar
		/// appends for its own focused bars.
		/// </summary>
		internal List<SystemViewBarBase> SelectedBars
		{
			get
			{
				var selectedBars = new List<SystemViewBarBase>();

				selectedBars.AddRange((from bar in
										_devicesPanel.Controls.OfType<SystemViewBarBase>().Where(bar => !(bar is UnsupportedDevicesBar))
									where bar.BarFocused
									select bar).ToList());
				GroupsBar.AppendSelectedBars(ref selectedBars);

				return selectedBars;
			}
		}

		/// <summary>
		/// Null unless SystemViewIsCurrent is set and a bar is selected.
		/// </summary>
		public cNetNode SelectedNetNode
		{
			get
			{
				if (!SystemViewIsCurrent)
					return null;

				if (_selectedBar == null)
				{
					return null;
				}

				return _selectedBar.NetNodeModule.NetNode;
			}
		}

		/// <summary>
		/// The SelectedBars count, which includes group bars, only gates the query. The nodes come
		/// only from focused bars in the strategy's bar list, so focused group root bars contribute
		/// none.
		/// </summary>
		public List<cNetNode> SelectedNetNodes
		{
			get
			{
				var nodes = new List<cNetNode>();

				if (SelectedBars.Count > 0)
				{
					nodes.AddRange((from bar in SystemViewStrat.SystemViewBars.Where(bar => !(bar is UnsupportedDevicesBar)).Where(bar => bar.BarFocused) select bar.NetNodeModule.NetNode));
				}

				return nodes;
			}
		}

		/// <summary>
		/// Setting either sort order rebuilds the network context menu's sort submenu through
		/// SetupViewMode.
		/// </summary>
		public TreeSortTypes DevicesViewSortOrder
		{
			get
			{
				return _devicesViewSortOrder;
			}

			set
			{
				_devicesViewSortOrder = value;
				SetupViewMode();
			}
		}

		public TreeSortTypes ModulesViewSortOrder
		{
			get
			{
				return _modulesViewSortOrder;
			}

			set
			{
				_modulesViewSortOrder = value;
				SetupViewMode();
			}
		}

		/// <summary>
		/// Clicks on the control, its panels, the groups bar or a bar set this to true.
		/// SelectedNetNode returns null while it is false.
		/// </summary>
		public bool SystemViewIsCurrent { private get; set; }

		public ISystemViewStrat SystemViewStrat
		{
			get
			{
				return _viewStrat;
			}

			set
			{
				_viewStrat = value;
			}
		}

		#endregion Public Properties

		#region Private Properties

		private static SystemView Instance { get; set; }

		private List<String> AlKeys { get; set; }

		/// <summary>
		/// Finds the bar under the current mouse position by descending through child controls.
		/// </summary>
		private SystemViewBarBase BarAtMouse
		{
			get
			{
				return GetBarAtPointEx(this, PointToClient(MousePosition));
			}
		}

		private ToolTip BarTooltip { get; set; }

		private ContextMenu DeviceContextMenu { get; set; }

		private SystemViewBarBase DragOverBar { get; set; }

		/// <summary>
		/// Created on first read when null, so after MnuDeleteNetwork clears it, a later read makes
		/// a fresh Ethernet bar.
		/// </summary>
		private NetworkBar EthernetBar
		{
			get
			{
				return _ethernetBar ?? (_ethernetBar = new NetworkBar(SortSystemViewDelegate, Strings.Ethernet, null));
			}

			set
			{
				_ethernetBar = value;
			}
		}

		private ContextMenu GroupContextMenu { get; set; }

		private Point LastMouseDownPoint { get; set; }

		private Rectangle MouseDownRect { get; set; }

		/// <summary>
		/// Drives press-and-hold on network bars. It is started on mouse-down and stopped on
		/// mouse-up or leave, and its tick opens the context menu of the bar under the mouse.
		/// </summary>
		private Timer MousedownTimer { get; set; }

		private List<NetNodeModule> NetNodeModules
		{
			get
			{
				return (from bar in SystemViewStrat.SystemViewBars.Where(bar => !(bar is UnsupportedDevicesBar))
						select bar.NetNodeModule).ToList();
			}
		}

		private NetworkViewType NetViewType { get; set; }

		private List<NetworkBar> NetworkBars
		{
			get
			{
				return _networkBars ?? (_networkBars = new List<NetworkBar>());
			}
		}

		private ContextMenu NetworkContextMenu { get; set; }

		/// <summary>
		/// AddNetwork sets this when a network bar's virtual network is marked offline.
		/// AddOfflineBars places bars under it.
		/// </summary>
		private NetworkBar OfflineNetworkBar { get; set; }

		/// <summary>
		/// UpdateRackBars rebuilds this on every rack layout.
		/// </summary>
		private List<RackBar> RackBars { get; set; }

		/// <summary>
		/// Same selection rule as SelectedNetNodes, but yields the NetNodeModule of each focused
		/// bar, so module bars keep their input index.
		/// </summary>
		private List<NetNodeModule> SelectedNetNodeModules
		{
			get
			{
				var nodeModules = new List<NetNodeModule>();

				if (SelectedBars.Count > 0)
				{
					nodeModules.AddRange(from bar in SystemViewStrat.SystemViewBars
										.Where(bar => !(bar is UnsupportedDevicesBar)).Where(bar => bar.BarFocused) select bar.NetNodeModule);
				}

				return nodeModules;
			}
		}

		private SystemViewBarBase ShiftSelectAnchorBar
		{
			get
			{
				return _shiftSelectAnchorBar;
			}

			set
			{
				_shiftSelectAnchorBar = value;
			}
		}

		/// <summary>
		/// Callback handed to every container bar. The constructor sets it to RefreshSystemView, so
		/// expanding or contracting a container sorts the view again.
		/// </summary>
		private SystemViewBarContainer.ExpandContractDelegate SortSystemViewDelegate { get; set; }

		#endregion Private Properties

		#region Public Methods and Operators

		/// <summary>
		/// Builds the child controls, then puts a GroupsBar in the place of the hidden _splitPanel,
		/// copying its location, name, colour, cursor and tab order. It then creates the network,
		/// device and group context menus and wires mouse and drag handlers on both panels. The
		/// sort orders are assigned before _miSortDevices exists, so SetupViewMode returns early
		/// during construction.
		/// </summary>
		public SystemView()
		{
			Instance = this;

			InitializeComponent();

			BackColor = PodConstWinForms.PodConstWinForms.ColourSystemViewWindowBackground;
			_scrollablePanel.BackColor = PodConstWinForms.PodConstWinForms.ColourSystemViewWindowBackground;
			_devicesPanel.BackColor = PodConstWinForms.PodConstWinForms.ColourSystemViewWindowBackground;
			_groupsPanel.BackColor = PodConstWinForms.PodConstWinForms.ColourSystemViewWindowBackground;

			// One-second window used to coalesce sorts; see SortSystemView.
			_timerSortDelay = new Timer { Interval = 1000 };
			_timerSortDelay.Tick += OnTimerSortDelayOnTick;

			if (SortSystemViewDelegate == null)
			{
				SortSystemViewDelegate = (o, args) => RefreshSystemView();
			}

			// GroupsBar must exist before SetControls, which sizes the panels from its location
			// and height.
			GroupsBar = GroupsBar.Factory(this, _groupsPanel, SortSystemViewDelegate);
			NetViewType = NetworkViewType.Net;
			IgnorePasswords = false;
			Name = Strings.SysView;
			DevicesViewSortOrder = TreeSortTypes.AlphaNum;
			ModulesViewSortOrder = TreeSortTypes.AlphaNum;
			_selectedBar = null;
			OfflineNetworkBar = null;
			MouseDownRect = Rectangle.Empty;
			DragOverBar = null;
			Online = false;
			IgnorePasswords = false;
			BarTooltip = null;
			AlKeys = new List<string>();

			components = new System.ComponentModel.Container();
			Controls.Add(GroupsBar);
			GroupsBar.BackColor = _splitPanel.BackColor;
			GroupsBar.Cursor = _splitPanel.Cursor;
			GroupsBar.Location = _splitPanel.Location;
			GroupsBar.Name = _splitPanel.Name;
			GroupsBar.TabIndex = _splitPanel.TabIndex;
			GroupsBar.Parent = _splitPanel.Parent;
			GroupsBar.SetBarName();
			GroupsBar.Click += GroupsBar_Click;
			RackBars = new List<RackBar>();
			// Replaces any bar created earlier through the lazy EthernetBar getter.
			EthernetBar = new NetworkBar(SortSystemViewDelegate, Strings.Ethernet, null);

			// Press-and-hold delay before a network bar's context menu opens.
			MousedownTimer = new Timer { Interval = 1000 };

			MousedownTimer.Tick += MousedownTimer_Tick;

			NetworkContextMenu = new ContextMenu();
			components.Add(NetworkContextMenu);
			_miRenameNetwork = new MenuItem(Strings.RenameNetwork, MnuRenameNetwork);
			var miLocateDevices = new MenuItem(Strings.LocateDevicesOnNetwork, MnuNetworkLocateDevices);
			var miOnline = new MenuItem(Strings.GoOnlineOffline, MnuNetworkOnlineOffline);
			var miNetworkProperties = new MenuItem(Strings.NetworkProperties, MnuNetworkProperties);
			_miDeleteNetwork = new MenuItem(Strings.DeleteNetwork, MnuDeleteNetwork);
			_miLaunchPlural = new MenuItem(Strings.LaunchPanels, (o, args) => LaunchPanelsForSelectedBars());
			_miSortDevices = new MenuItem(Strings.Sort);
			NetworkContextMenu.MenuItems.Add(_miRenameNetwork);
			NetworkContextMenu.MenuItems.Add(miLocateDevices);
			NetworkContextMenu.MenuItems.Add(miOnline);
			NetworkContextMenu.MenuItems.Add(_miDeleteNetwork);
			NetworkContextMenu.MenuItems.Add(miNetworkProperties);
			// Launches the panels under the network bar the menu was opened on.
			NetworkContextMenu.MenuItems.Add(new MenuItem(Strings.LaunchPanels, OnNetworkLaunchAllEventHandler));
			NetworkContextMenu.MenuItems.Add(_miSortDevices);
			NetworkContextMenu.Popup += NetworkContextMenu_Popup;

			DeviceContextMenu = new ContextMenu();
			_miProperties = new MenuItem(string.Format("{0}...", Strings.Properties), MnuProperties);
			_miLoadFirmware = new MenuItem(Strings.strStartLoader, MnuLoadFirmware);
			_miRenameDevice = new MenuItem(string.Format("{0}...", Strings.strRenameMenuText), MnuRenameDevice);

			_miEnableDisableAlarms = new MenuItem(Strings.EnableDisableAlarms, MnuEnableDisableAlarms);
			_miLaunch = new MenuItem(Strings.LaunchPanels, MnuLaunch);
			_miWink = new MenuItem(Strings.miWink, MnuWink);
			_miCreateDeviceGroup = new MenuItem(Strings.CreateNewDeviceGroup, MnuNewDevGroup);
			_miApplyHandleName = new MenuItem(Strings.ApplyHandleName, MnuChangeHandleName);
			DeviceContextMenu.MenuItems.Add(_miLoadFirmware);
			DeviceContextMenu.MenuItems.Add(_miRenameDevice);
			DeviceContextMenu.MenuItems.Add(_miProperties);
			DeviceContextMenu.MenuItems.Add(_miEnableDisableAlarms);
			DeviceContextMenu.MenuItems.Add(_miLaunch);
			DeviceContextMenu.MenuItems.Add(_miWink);
			DeviceContextMenu.MenuItems.Add(_miCreateDeviceGroup);
			DeviceContextMenu.MenuItems.Add(_miApplyHandleName);

			SetControls();

			_devicesPanel.MouseMove += GroupsDevicesPanelMouseMove;
			_groupsPanel.MouseMove += GroupsDevicesPanelMouseMove;
			_devicesPanel.MouseDown += GroupsDevicesPanelMouseDown;
			_groupsPanel.MouseDown += GroupsDevicesPanelMouseDown;
			_devicesPanel.DragOver += GroupsDevicesPanelDragOver;
			_groupsPanel.DragOver += GroupsDevicesPanelDragOver;
			_devicesPanel.DragLeave += GroupsDevicesPanelDragLeave;
			_groupsPanel.DragLeave += GroupsDevicesPanelDragLeave;

			GroupContextMenu = new ContextMenu();
			_miDeleteGroup = new MenuItem(Strings.DeleteGroup, MnuDeleteGroup);
			_miDeleteGroupPlural = new MenuItem(Strings.DeleteGroups, MnuDeleteGroup);
			_miRenameGroup = new MenuItem(string.Format("{0}...", Strings.RenameGroup), MnuRenameGroup);
			GroupContextMenu.MenuItems.Add(_miDeleteGroup);
			GroupContextMenu.MenuItems.Add(_miDeleteGroupPlural);
			GroupContextMenu.MenuItems.Add(_miRenameGroup);
			GroupContextMenu.Popup += groupContextMenu_Popup;
			TbNetView.Checked = true;
			TbDevices.Checked = true;
			TbDevNameSort.Checked = true;

			// These do have to be added to the components container
			// so that they get disposed at the right time
			components.Add(GroupContextMenu);

			// Gives checked toggle buttons the framed look drawn by SysButtonRenderer.
			ViewControlBar.Renderer = new SysButtonRenderer();
			GroupsBar.BarFocused = true;

			Load += SystemView_Load;
		}

		private void SystemView_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Creates bars for nodes of vnet's assigned network that have device properties and no bar
		/// yet, then records their group memberships in the groups bar and sorts again. Nodes
		/// without device properties are skipped until a later call. Returns at once when vnet or
		/// its assigned network is null. FindNetworkBar has to find a bar for vnet, so AddNetwork
		/// must run first.
		/// </summary>
		public void AddBars(cVirtualNet vnet)
		{
			if (vnet == null)
			{
				return;
			}

			cNetwork network = vnet.AssignedNetwork;

			if (network == null)
			{
				return;
			}

			NetworkBar nBar = FindNetworkBar(vnet);

			// ************ Create "all" groups when NGIN View mode (user request) ***************
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
			{
				// In module view, every call raises CreateGroupEvent for slots 0 to 11 before any
				// node is handled.
				for (var i = 0; i < 12; i++)
				{
					cGroup newGroup;
					CreateGroupEvent(this, i, out newGroup);
				}
			}

			var unsupportedCount = 0;
			foreach (cNetNode netNode in network.NetNodes)
			{
				bool gotDeviceProperties = netNode.GotDeviceProperties;
				var hasBar = nBar.ContainsNetNode(netNode);

				if (gotDeviceProperties && !hasBar)
				{
					// A node whose device handle is already used by another bar on this network
					// gets no bar; it is only traced.
					if (nBar.ContainsHandle(netNode))
					{
						PodConst.PodConst.TraceWriteLine(string.Format("SystemView.AddBars: Duplicate device handle found, cannot add bar: HA={0}.", netNode.DeviceHandleAsString));
					}
					else if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
					{
						AddSystemViewBar(new DeviceBar(new NetNodeModule(netNode, null)), nBar);
					}
					else
					{
						if (netNode.IsNgin)
						{
							// One ModuleBar per input: a node reporting NumIns = 4 gets bars for
							// module indexes 0 to 3.
							for (uint i = 0; i < netNode.DeviceInfo.NumIns; i++)
							{
								var moduleBar = new ModuleBar(new NetNodeModule(netNode, i));
								AddSystemViewBar(moduleBar, nBar);
								moduleBar.SortRequiredEvent += Bar_SortRequiredEvent;
							}
						}
						else
						{
							// unsupportedCount counts non-NGIN nodes added in this call only. An
							// earlier call's count on the same network is overwritten, not added to.
							unsupportedCount += 1;
							if (nBar.UnsupportedDevicesBar == null)
							{
								nBar.UnsupportedDevicesBar = new UnsupportedDevicesBar();
								AddSystemViewBar(nBar.UnsupportedDevicesBar, nBar);
							}
							nBar.UnsupportedDevicesBar.UnsupportedDevicesCount = unsupportedCount;
						}
					}
					// Cleared for every node handled in this branch, including those skipped for a
					// duplicate handle.
					netNode.NeedsTreeUpdate = false;
				}
				var grpAdded = false;
				cGroup group = null;
				// The slot count is cNetNode.GroupSlots in device view and 12 in module view.
				for (int i = cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView ? cNetNode.GroupSlots : 12, j = 0; j < i; j++)
				{
					if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
					{
						if (netNode.IsNgin)
						{
							group = cGrouping.Groups[j];
							// One flag per input. Each true entry puts that single input's module
							// into group j.
							bool[] modMems = netNode.GetGroupModuleMemberships(j);

							for (int iInput = 0; iInput < modMems.Length; iInput++)
							{
								if (modMems[iInput])
								{
									var nsd = new List<NetNodeModule>{
										new NetNodeModule(netNode, (uint)iInput)};

									GroupsBar.AddNodesToGroup(group, nsd);
									grpAdded = true;
								}
							}
						}
					}
					else
					{
						// In device view a slot counts as a membership when its parameter
						// categories are non-zero, and the host returns the group for slot j.
						if (netNode.GetGroupParamCategories(j) != 0)
						{
							CreateGroupEvent(this, j, out group);

							if (GroupContextMenu != null)
							{
								var nsd = new List<NetNodeModule>
								{
									new NetNodeModule(netNode)
								};

								GroupsBar.AddNodesToGroup(group, nsd);
								grpAdded = true;
							}
						}
					}
					// grpAdded stays true for the rest of this node's slots, so later slots reach
					// AddGroupRootBar again with the last group seen. AddGroupRootBar returns null
					// when that group number already has a root bar.
					if (grpAdded)
					{
						AddGroupRootBar(group);
					}
				}
			}
			GroupsBar.SortGroupRootBars();
			SortSystemView();
		}

		/// <summary>
		/// Module bars raise this when they need a new sort; device view ignores it.
		/// </summary>
		private void Bar_SortRequiredEvent(object sender, EventArgs e)
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
			{
				SortSystemView();
			}
		}

		/// <summary>
		/// Adds the Ethernet bar only once, since NetworkBars is checked for it first.
		/// </summary>
		public void AddEthernetBar()
		{
			if (!NetworkBars.Contains(EthernetBar))
			{
				AddNetwork(EthernetBar);
			}
		}

		public void AddNetwork(cVirtualNet vnet)
		{
			var netbar = new NetworkBar(SortSystemViewDelegate, vnet.Networkname, vnet);
			AddNetwork(netbar);
		}

		/// <summary>
		/// Device view adds a bar only when the strategy has none for this node module; module view
		/// adds one on every call. Both need OfflineNetworkBar to be set.
		/// </summary>
		public void AddOfflineBars(NetNodeModule netNodeModule)
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				if (SystemViewStrat.FindBar(netNodeModule) == null)
				{
					AddSystemViewBar(new DeviceBar(netNodeModule), OfflineNetworkBar);
					SortSystemView();
				}
			}
			else if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
			{
				AddSystemViewBar(new ModuleBar(netNodeModule), OfflineNetworkBar);
				SortSystemView();
			}
		}

		/// <summary>
		/// Removing each handler before adding it keeps a panel that is attached twice from getting
		/// duplicate handlers.
		/// </summary>
		public void AttachPanel(ctlControlPanelBase panel, cNetNode netnode)
		{
			panel.NameEvent -= panel_NameEvent;
			panel.NameEvent += panel_NameEvent;

			panel.AlarmsDisabledEvent -= panel_AlarmsDisabled;
			panel.AlarmsDisabledEvent += panel_AlarmsDisabled;

			InvalidateBars(netnode);
		}

		/// <summary>
		/// Nothing is raised for a group whose panel has not been created.
		/// </summary>
		public void CallChangeGroupEvent(cGroup group, List<NetNodeModule> netNodeModules, bool add)
		{
			if (ChangeGroupEvent != null && group.Panel != null)
			{
				ChangeGroupEvent(group, netNodeModules, add);
			}
		}

		/// <summary>
		/// Asks the host for groups 0 to 11 and shows a root bar for each group number not yet
		/// shown.
		/// </summary>
		public void CreateAllGroups()
		{
			for (int i = 0; i < 12; i++)
			{
				cGroup newGroup;
				CreateGroupEvent(this, i, out newGroup);
				AddGroupRootBar(newGroup);
			}
		}

		public void devbar_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			SystemViewBarBase bar = sender as SystemViewBarBase;
			LaunchPanel(bar, bar.NetNodeModule, true, SyncTypes.NormalPanel);
		}

		/// <summary>
		/// Matches by reference on the virtual network. Returns null when no bar was added for it.
		/// </summary>
		public NetworkBar FindNetworkBar(cVirtualNet vnet)
		{
			return NetworkBars.FirstOrDefault(nBar => nBar.VirtualNetwork == vnet);
		}

		/// <summary>
		/// Linear search over all bars for the node whose view strategy returns this panel.
		/// </summary>
		public cNetNode GetNetNode(ctlControlPanelBase panel)
		{
			foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
			{
				var netNode = bar.NetNodeModule.NetNode;
				if (netNode != null)
				{
					var barPanel = netNode.NetNodeViewStrat.GetPanel(bar.NetNodeModule) as ctlControlPanelBase;
					if (barPanel == panel)
					{
						return netNode;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Launches a panel for every supported child bar of every network bar, showing a
		/// cancellable progress panel whose maximum is the count of non-null child entries across
		/// all network bars. A false result from the launch event skips the rest of that network's
		/// bars, and the loop goes on with the next network. Cancelling returns at once. The
		/// finally block fills and closes the progress panel on every exit where it was created.
		/// </summary>
		public void LaunchAllPanels2()
		{
			ProgressPanel progress = null;
			try
			{
				if (SystemViewStrat.SystemViewBars != null)
				{
					var count = (from netBar in NetworkBars from bar in netBar.ChildBars where bar != null select netBar).Count();
					if (count == 0)
					{
						return;
					}
					progress = ProgressPanel.Factory();
					progress.ProgressShow();
					progress.Title = @"launching all panels";
					progress.ProgressMax = count;
					progress.ProgressValue = 0;

					foreach (NetworkBar bar in NetworkBars)
					{
						for (var index = 0; index < bar.ChildBars.Count; index++)
						{
							SystemViewBarBase deviceBar = bar.ChildBars[index];
							if (deviceBar != null && !(deviceBar is UnsupportedDevicesBar))
							{
								progress.ProgressText = "launching panel";
								// Module bars pass their input index; device bars pass null.
								uint? moduleIndex = GetModuleBarIndex(deviceBar);
								if (!RaiseLaunchPanelEvent(deviceBar.NetNodeModule.NetNode, true, moduleIndex, SyncTypes.NormalPanel))
								{
									break;
								}
								progress.ProgressValue += 1;//do this last
								if (progress.Cancelled)
								{
									return;
								}
							}
						}
					}
				}
			}
			catch (InvalidOperationException ioex)
			{
				Debug.Assert(false, "SystemView.LaunchAllPanels2: -> " + ioex.Message);
			}
			catch (Exception ex)
			{
				PodConst.PodConst.TraceWriteLine(ex);
			}
			finally
			{
				if (progress != null)
				{
					progress.ProgressValue = progress.ProgressMax;
					progress.Close();
				}
			}
		}

		/// <summary>
		/// Returns false without launching when a bar is given and its node is not connected. For a
		/// normal panel, the host creates a missing panel, or one hidden as a group member, through
		/// LaunchPanelEvent; ShowNormalPanel shows an existing panel. Other sync types always go to
		/// the host.
		/// </summary>
		public bool LaunchPanel(SystemViewBarBase bar, NetNodeModule netNodeModule, bool showit, SyncTypes syncType)
		{
			if (bar != null && !bar.NetNodeModule.NetNode.Connected)
			{
				return false;
			}

			if (syncType == SyncTypes.NormalPanel)
			{
				ctlControlPanelBase panel = SystemViewStrat.GetPanelForBar(bar, netNodeModule);

				if (panel == null || (panel != null && panel.IsHiddenGroupMember))
				{
					return RaiseLaunchPanelEvent(netNodeModule.NetNode, showit, netNodeModule.ModuleIndex, syncType);
				}

				return ShowNormalPanel(netNodeModule, showit, syncType, panel);
			}

			return RaiseLaunchPanelEvent(netNodeModule.NetNode, showit, netNodeModule.ModuleIndex, syncType);
		}

		/// <summary>
		/// Returns true only when the panel had been dismissed and the host's launch handler
		/// accepted it. An existing panel that was not dismissed is brought to front with a false
		/// result.
		/// </summary>
		private bool ShowNormalPanel(NetNodeModule netNodeModule, bool showit,
										SyncTypes syncType, ctlControlPanelBase panel)
		{
			var result = false;

			if (!netNodeModule.NetNode.Connected)
			{
				return result;
			}
			
			AttachPanel(panel, netNodeModule.NetNode);

			// While online and once the node has UI data (UiDataVersion non-zero), the panel gets
			// a manual start position. In device view it also gets the node's required location.
			if (Online && netNodeModule.NetNode.UiDataVersion != 0)
			{
				panel.StartPosition = FormStartPosition.Manual;
				if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
				{
					panel.Location = netNodeModule.NetNode.RequiredPanelLocation;
				}
			}

			if (panel.Dismissed)
			{
				result = RaiseLaunchPanelEvent(netNodeModule.NetNode, showit, netNodeModule.ModuleIndex, syncType);
			}

			panel.BringToFront();
			netNodeModule.NetNode.SetPanelLaunched(true, netNodeModule.ModuleIndex);
			return result;
		}

		/// <summary>
		/// Several selected modules go to the host in one LaunchMultiplePanelsEvent. A single one
		/// goes through LaunchPanel with a null bar, which skips the bar's connected check there.
		/// SelectedNetNodeModules is rebuilt on every read.
		/// </summary>
		public void LaunchPanelsForSelectedBars()
		{
			if (SelectedNetNodeModules.Count > 1)
			{
				if (LaunchMultiplePanelsEvent != null)
				{
					var e = new LaunchMultiplePanelEventArgs(SelectedNetNodeModules, true, SyncTypes.NormalPanel);
					LaunchMultiplePanelsEvent(this, e);
				}
			}
			else
			{
				if (SelectedNetNodeModules.Count > 0)
				{
					LaunchPanel(null, SelectedNetNodeModules[0], true, SyncTypes.NormalPanel);
				}
			}
		}

		/// <summary>
		/// Handles a click on any bar. It updates the shift anchor, marks the bar focused and
		/// applies SelectBars to the panel holding it. It then unfocuses every bar in the other
		/// panel and the groups bar and makes the clicked bar the selected bar. The control panel
		/// is focused only when the event came from a click.
		/// </summary>
		public void OnBarFocusedEvent(object sender, SystemViewBarBase.BarFocusedEventArgs e)
		{
			SystemViewBarBase bar = sender as SystemViewBarBase;

			SystemViewIsCurrent = true;

			bool leftClicked = e.MouseEventArgs.Button == MouseButtons.Left;

			bool rightClicked = e.MouseEventArgs.Button == MouseButtons.Right;

			bool ctrlKeyHeld = (ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control;

			bool shiftKeyHeld = (ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift;

			// The anchor moves only on clicks made without Shift, so successive shift-clicks all
			// extend from the same bar.
			if (!shiftKeyHeld)
			{
				ShiftSelectAnchorBar = bar;
			}

			// Captured before the bar is forced focused, so SelectBars can tell a click on an
			// already selected bar from a new one.
			bool currentState = bar.BarFocused;
			Panel thisPanel = null;
			Panel thatPanel = null;

			// A sender found in neither panel leaves both panels null, so no other bars are
			// unfocused.
			if (_devicesPanel.Controls.Contains((Control)sender))
			{
				thisPanel = _devicesPanel;
				thatPanel = _groupsPanel;
			}
			else if (_groupsPanel.Controls.Contains((Control)sender))
			{
				thisPanel = _groupsPanel;
				thatPanel = _devicesPanel;
			}

			bar.BarFocused = true;

			SelectBars(e, leftClicked, rightClicked, currentState, ctrlKeyHeld, shiftKeyHeld, bar, thisPanel, ShiftSelectAnchorBar);

			if (thatPanel != null)
			{
				foreach (SystemViewBarBase barControl in thatPanel.Controls.OfType<SystemViewBarBase>())
				{
					barControl.BarFocused = false;
				}
			}
			GroupsBar.BarFocused = false;
			bool clickFocus = e.MouseEventType == SystemViewBarBase.MouseEventType.Click;

			SelectSingleBarAndNotify(bar, clickFocus);
		}

		/// <summary>
		/// Refreshes the system view and timer delayed sorts the view by calling sortSystemView.
		/// </summary>
		public void RefreshSystemView()
		{
			if (GroupsBar != null)
			{
				GroupsBar.SortGroupRootBars();
			}
			SortSystemView();
		}

		/// <summary>
		/// Called when switching device view type.
		/// </summary>

		public void RemoveAllBars()
		{
			// Network bars stay. Only their children, the unsupported-devices bars and the
			// strategy's bars are torn down.
			_selectedBar = null;

			foreach (NetworkBar netbar in NetworkBars)
			{
				netbar.ChildBars.Clear();
				if (netbar.UnsupportedDevicesBar != null)
				{
					netbar.UnsupportedDevicesBar.Dispose();
					netbar.UnsupportedDevicesBar = null;
				}
			}

			foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
			{
				_devicesPanel.Controls.Remove(bar);
				bar.Dispose();
			}
			// The sweep runs backwards so that removing a control does not shift the indexes still
			// to visit. It catches bar controls left in the panel that were not in the strategy's
			// list.
			for (int i = _devicesPanel.Controls.Count - 1; i >= 0; i--)
			{
				Control ctrl = _devicesPanel.Controls[i];
				if (ctrl is PanelOpenCtl || ctrl is DeviceBarBase || ctrl is ModuleBarBase)
				{
					_devicesPanel.Controls.Remove(ctrl);
				}
			}

			SystemViewStrat.SystemViewBars.Clear();
		}

		/// <summary>
		/// Removes panels and group root bars for each network. In device view the groups bar also
		/// drops all its group bars.
		/// </summary>
		public void RemoveAllGroupBars()
		{
			if (NetworkBars != null)
			{
				foreach (NetworkBar netbar in NetworkBars)
				{
					RemovePanels(netbar);
					GroupsBar.RemoveGroupRootBars(netbar);
				}
			}
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView && GroupsBar != null)
			{
				GroupsBar.RemoveAllGroupBars();
			}
		}

		/// <summary>
		/// Acts only when the selected bar is a network bar. Its device bars, their panels and its
		/// group bars are removed, while the network bar itself stays.
		/// </summary>
		public void RemoveNetworkElements()
		{
			if (GetSelectedBar() is NetworkBar)
			{
				NetworkBar bar = GetSelectedBar() as NetworkBar;
				GroupsBar.RemoveDeviceGroupBarsAndPanels(bar);
				RemovePanels(bar);
				RemoveDeviceBars(bar);
				SortSystemView();
			}
		}
		/// <summary>
		/// Tears down the offline network completely. Its child bars leave the panel and the
		/// strategy, then the network bar is removed and disposed and the reference cleared.
		/// </summary>
		public void RemoveOfflinenetwork()
		{
			if (OfflineNetworkBar != null)
			{
				foreach (SystemViewBarBase bar in OfflineNetworkBar.ChildBars)
				{
					_devicesPanel.Controls.Remove(bar);
					SystemViewStrat.RemoveBar(bar);
					bar.Dispose();
				}
				_devicesPanel.Controls.Remove(OfflineNetworkBar);
				NetworkBars.Remove(OfflineNetworkBar);
				OfflineNetworkBar.Dispose();
				OfflineNetworkBar = null;
			}
		}

		/// <summary>
		/// For a device panel found through the bars, marks the node's panel as not launched and
		/// detaches the handlers AttachPanel added. It then optionally drops the panel from the
		/// node and, when offline, removes the module's bars. A panel with no bar that belongs to a
		/// device group only notifies the groups bar, and only when removing is true.
		/// </summary>
		public void RemovePanel(ctlControlPanelBase panel, bool removeFromNetNode, bool removing)
		{
			var module = GetNetNodeModule(panel);
			if (module != null)
			{
				if (module.NetNode != null)
				{
					// Null for device view bars; the input index for module bars.
					uint? instanceIndex = GetModuleIndex(panel);
					module.NetNode.SetPanelLaunched(false, instanceIndex);
					panel.NameEvent -= panel_NameEvent;

					panel.AlarmsDisabledEvent -= panel_AlarmsDisabled;

					if (removeFromNetNode)
					{
						module.NetNode.NetNodeViewStrat.RemovePanel(module);
					}
					if (!Online)
					{
						SystemViewStrat.RemoveBars(this, module);
					}
				}
				InvalidateBars(module.NetNode);
			}
			else if (panel.GroupType == GroupTypes.DeviceGroup)
			{
				if (removing)
				{
					GroupsBar.GroupsPanelRemoved(panel.Group.GroupNumber);
				}
			}

			ctlControlPanelBase.TracePanelInfo(panel, "Panel hidden");
		}

		public void RenameNetwork(cVirtualNet vnet, string newname)
		{
			if (vnet == null)
			{
				return;
			}
			NetworkBar nBar = FindNetworkBar(vnet);

			if (nBar == null)
			{
				return;
			}
			// Nothing to do when both names already match.
			if (nBar.NetworkName == newname && vnet.Networkname == newname)
			{
				return;
			}

			nBar.NetworkName = newname;
			vnet.Networkname = newname;

			// Ethernet networks report only the new name, and one-wire networks report the port
			// and the name. Other transport types raise nothing.
			switch (vnet.NetTransportType)
			{
				case NetworkTransportTypes.Ethernet:
					if (RenameEtherbridgeNetworkEvent != null)
					{
						RenameEtherbridgeNetworkEvent(newname);
					}
					break;
				case NetworkTransportTypes.OneWire:
					if (RenameNetworkEvent != null)
					{
						RenameNetworkEvent(vnet.Portname, newname);
					}
					break;
			}

			SortSystemView();
		}

		public void RequestBarExpandCollapse()
		{
			GroupsBarExpandedContractedEvent.Raise(this, new EventArgs());
		}

		/// <summary>
		/// Every bar of the active node is marked, so in module view all input bars of that node
		/// light up.
		/// </summary>
		public void SetActiveBar(cNetNode activePanelNetNode)
		{
			foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
			{
				bar.BarActive = (bar.NetNodeModule.NetNode == activePanelNetNode);
				bar.Invalidate();
			}
		}

		/// <summary>
		/// Rebuilds the network menu's sort submenu for the current view mode and checks the entry
		/// that matches the stored order. Device view gets device name and device type; module view
		/// gets device name and input name. It also syncs the devices and modules toolbar buttons.
		/// </summary>
		public void SetupViewMode()
		{
			if (_miSortDevices == null)
			{
				return;
			}
			_miSortDevices.MenuItems.Clear();
			var devName = new MenuItem(Strings.DeviceName, (o, args) => SortByDeviceName());
			_miSortDevices.MenuItems.Add(devName);

			switch (cNetNode.ViewModeNowOrRequested())
			{
				case DevicesViewType.DeviceView:
					devName.Checked = TreeSortTypes.AlphaNum == DevicesViewSortOrder;
					var devType = new MenuItem(Strings.DeviceType, (o, args) => SortByDeviceType());
					_miSortDevices.MenuItems.Add(devType);
					devType.Checked = TreeSortTypes.FimwareModel == DevicesViewSortOrder;
					break;

				case DevicesViewType.ModuleView:
					devName.Checked = TreeSortTypes.AlphaNum == ModulesViewSortOrder;
					var inputName = new MenuItem(Strings.InputName, (o, args) => SortByInputName());
					_miSortDevices.MenuItems.Add(inputName);
					inputName.Checked = TreeSortTypes.BarName == ModulesViewSortOrder;
					break;
			}

			TbDevices.Checked = cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView;
			TbModules.Checked = cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView;
		}

		public void SetNodeConnected(cVirtualNet net, bool connected)
		{
			if (net != null)
			{
				NetworkBar netbar = FindNetworkBar(net);
				
				if (netbar != null)
				{
					netbar.Connected = connected;
				}
			}
		}

		/// <summary>
		/// The strategy is replaced here, before any bars are added, because AddBars and
		/// AddSystemViewBar use its bar list. Device view accepts drops on the groups bar. Module
		/// view creates the fixed 12 groups and stops accepting those drops.
		/// </summary>
		public void SetSystemViewDevView()
		{
			SystemViewStrat = SystemViewStratFactory();

			if (GroupsBar != null)
			{
				GroupsBar.SetBarName();
			}

			RemoveAllGroupBars();
			_selectedBar = null;
			switch (cNetNode.ViewModeNowOrRequested())
			{
				case DevicesViewType.DeviceView:
					if (GroupsBar != null)
					{
						GroupsBar.DragEnter += ProcessDragEnter;
						GroupsBar.DragDrop += UnpackDropObject;
					}
					break;

				case DevicesViewType.ModuleView:
					CreateAllGroups();
					if (GroupsBar != null)
					{
						GroupsBar.DragEnter -= ProcessDragEnter;
						GroupsBar.DragDrop -= UnpackDropObject;
					}
					break;
			}
		}

		/// <summary>
		/// Collects selected nodes, then every node on every network bar's assigned network, and
		/// raises PropertiesViewEvent.
		/// </summary>
		public void ShowDeviceProperties()
		{
			var netnodes = new List<cNetNode>();
			var vnetnodes = new List<cNetNode>();
			var vnets = VirtualNetCollection.Factory();
			foreach (cNetNode n in SelectedBars.Select(vBar => vBar.NetNodeModule.NetNode))
			{
				if (n == null || n.OfflineDevice)
				{
					// break ends collection, so nodes after the first null or offline one in
					// selection order are left out.
					break;
				}
				netnodes.Add(n);
			}
			vnets.AddRange(NetworkBars.Select(networkBar => networkBar.VirtualNetwork));
			foreach (cVirtualNet vnet in vnets.Where(vnet => vnet.AssignedNetwork != null))
			{
				vnetnodes.AddRange(vnet.AssignedNetwork.NetNodes);
			}
			// netnodes => selected netnodes
			// vnets => virtual networks
			// vnetnodes => all netnodes on all networks
			PropertiesViewEvent(vnetnodes, vnets, netnodes);
		}

		public void ShowGroupsBar(bool expanded)
		{
			GroupsBar.BarExpanded = expanded;
		}

		/// <summary>
		/// Sorts at once when the delay timer is idle; otherwise marks a sort as pending.
		/// SortSysView restarts the timer, so three calls within one second give one immediate
		/// layout and one more at the next tick.
		/// </summary>
		public void SortSystemView()
		{
			if (_timerSortDelay != null && _timerSortDelay.Enabled)
			{
				_sortRequired = true;
			}
			else
			{
				SortSysView();
			}
		}

		public void UpdateGroupBars()
		{
			GroupsBar.SortGroupRootBars();
		}

		/// <summary>
		/// The first bar that accepts the message ends the scan. The groups bar gets every message
		/// regardless.
		/// </summary>
		public void UseMsg(sMsg msg)
		{
			foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
			{
				if (bar.UseMsg(msg))
					break;
			}

			GroupsBar.UseMsg(msg);
		}

		/// <summary>
		/// Module view also asks the host to refresh that group's panel.
		/// </summary>
		internal void RemoveNodesFromGroup(cGroup group, List<NetNodeModule> netNodeModules)
		{
			GroupsBar.RemoveNodesFromGroup(group, netNodeModules);
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView && UpdateGroupPanelEvent != null)
			{
				UpdateGroupPanelEvent(group, true, true);
			}
		}

		/// <summary>
		/// The offline network bar lists this bar among its children, so the bar is removed from
		/// the panel, the strategy and that list before disposal.
		/// </summary>
		internal void RemoveOfflineBar(SystemViewBarBase bar)
		{
			_devicesPanel.Controls.Remove(bar);
			SystemViewStrat.RemoveBar(bar);
			OfflineNetworkBar.ChildBars.Remove(bar);
			bar.Dispose();
		}

		/// <summary>
		/// Makes the bar under the mouse the selected bar when it is not selected yet, or when it
		/// is selected but is not the current one. Other focused bars keep their focus.
		/// </summary>
		internal void SelectOnContextPop()
		{
			SystemViewBarBase bar = BarAtMouse;
			if (bar != null)
			{
				if (!SelectedBars.Contains(bar))
				{
					SelectSingleBarAndNotify(bar);
				}
				else if (_selectedBar != bar)
				{
					SelectSingleBarAndNotify(bar);
					Invalidate();
				}
			}
		}

		#endregion Public Methods and Operators

		#region Overrides

		/// <summary>
		/// Detaches every handler the control attached and disposes the timers and components. Any
		/// exception is traced, and the base disposal still runs in finally.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (GroupsBar != null)
					{
						GroupsBar.Click -= GroupsBar_Click;
					}

					if (_timerSortDelay != null)
					{
						_timerSortDelay.Stop();
						_timerSortDelay.Tick -= OnTimerSortDelayOnTick;
						_timerSortDelay.Dispose();
						_timerSortDelay = null;
					}

					if (MousedownTimer != null)
					{
						MousedownTimer.Stop();
						MousedownTimer.Tick -= MousedownTimer_Tick;
						MousedownTimer.Dispose();
						MousedownTimer = null;
					}

					if (NetworkContextMenu != null)
					{
						NetworkContextMenu.Popup -= NetworkContextMenu_Popup;
					}

					if (_devicesPanel != null)
					{
						_devicesPanel.MouseMove -= GroupsDevicesPanelMouseMove;
						_devicesPanel.MouseDown -= GroupsDevicesPanelMouseDown;
						_devicesPanel.DragOver -= GroupsDevicesPanelDragOver;
						_devicesPanel.DragLeave -= GroupsDevicesPanelDragLeave;
					}

					if (_groupsPanel != null)
					{
						_groupsPanel.MouseMove -= GroupsDevicesPanelMouseMove;
						_groupsPanel.MouseDown -= GroupsDevicesPanelMouseDown;
						_groupsPanel.DragOver -= GroupsDevicesPanelDragOver;
						_groupsPanel.DragLeave -= GroupsDevicesPanelDragLeave;
					}

					if (GroupContextMenu != null)
					{
						GroupContextMenu.Popup -= groupContextMenu_Popup;
					}

					if (GroupsBar != null)
					{
						GroupsBar.DragEnter -= ProcessDragEnter;
						GroupsBar.DragDrop -= UnpackDropObject;
					}

					foreach (NetworkBar netbar in NetworkBars)
					{
						netbar.MouseDown -= OnNetBarMouseDown;
						netbar.MouseLeave -= OnNetBarMouseLeave;
						netbar.MouseUp -= OnNetBarMouseUp;
						netbar.BarFocusedEvent -= OnBarFocusedEvent;
						netbar.OnlineOfflineEvent -= OnNetBarOnlineOfflineEvent;
					}

					if (components != null)
					{
						components.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				PodConst.PodConst.TraceWriteLine(ex);
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Clears the drop highlight by repainting a full-width strip at the last highlighted bar.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			if (DragOverBar != null)
			{
				var rect = new Rectangle(0, DragOverBar.Bounds.Y, Width, DragOverBar.Bounds.Height);
				DragOverBar = null;
				Invalidate(rect);
			}
			base.OnDragLeave(e);
		}

		/// <summary>
		/// Gives a drag the Link effect over the groups panel, over a group root bar, or over a
		/// device group bar inside one, when it carries a non-empty List&lt;cNetNode&gt;. Other
		/// cases get None. The bar under the pointer becomes DragOverBar, and full-width strips at
		/// the new and previous highlighted bars are invalidated so only those rows repaint.
		/// </summary>
		protected override void OnDragOver(DragEventArgs dragEventArgs)
		{
			// Drag coordinates arrive in screen space.
			Point clientPoint = PointToClient(new Point(dragEventArgs.X, dragEventArgs.Y));
			var childPanel = GetChildAtPoint(clientPoint) as Panel;
			SystemViewBarBase overBar = GetBarAtPoint(clientPoint);

			if (overBar != null || childPanel == _groupsPanel)
			{
				// A device group bar under the pointer counts through the root bar it belongs to.
				var groupRootBar = overBar as GroupRootBar ?? GroupsBar.FindGroupRootBar(overBar as DeviceGroupBar);

				if (dragEventArgs.Data.GetDataPresent(typeof(List<cNetNode>)))
				{
					if (GetChildAtPoint(clientPoint) == _groupsPanel || groupRootBar != null)
					{
						var nodes = dragEventArgs.Data.GetData(typeof(List<cNetNode>)) as List<cNetNode>;
						if (nodes != null && nodes.Count > 0)
						{
							dragEventArgs.Effect = DragDropEffects.Link;
						}
					}
					else
					{
						dragEventArgs.Effect = DragDropEffects.None;
					}
				}
				else
				{
					dragEventArgs.Effect = DragDropEffects.None;
				}
			}
			else
			{
				dragEventArgs.Effect = DragDropEffects.None;
			}

			if (dragEventArgs.Effect != DragDropEffects.None)
			{
				if (overBar != null && DragOverBar != overBar)
				{
					SystemViewBarBase previousBar = DragOverBar;
					var rect = new Rectangle(0, overBar.Bounds.Y, Width, overBar.Bounds.Height);
					DragOverBar = overBar;
					Invalidate(rect);
					if (previousBar != null)
					{
						rect = new Rectangle(0, previousBar.Bounds.Y, Width, previousBar.Bounds.Height);
						Invalidate(rect);
					}
				}
			}
			else if (DragOverBar != null)
			{
				var rect = new Rectangle(0, DragOverBar.Bounds.Y, Width, DragOverBar.Bounds.Height);
				DragOverBar = null;
				Invalidate(rect);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			SysViewMouseMove(e);
		}

		#endregion Overrides

		#region Private Methods

		/// <summary>
		/// Unfocuses every bar in the given panel except bar; a null panel changes nothing.
		/// </summary>
		private static void DeselectAllOtherBars(SystemViewBarBase bar, Panel thisPanel)
		{
			if (thisPanel != null)
			{
				foreach (SystemViewBarBase ctl in thisPanel.Controls.OfType<SystemViewBarBase>().Where(ctl => ctl != bar))
				{
					ctl.BarFocused = false;
				}
			}
		}

		private static uint? GetModuleBarIndex(SystemViewBarBase bar)
		{
			if (!(bar is ModuleBarBase))
			{
				return null;
			}

			return bar.NetNodeModule.ModuleIndex;
		}

		private uint? GetModuleIndex(ctlControlPanelBase panel)
		{
			var module = GetNetNodeModule(panel);
			if (module == null)
			{
				return null;
			}

			return module.ModuleIndex;
		}

		/// <summary>
		/// Accepts drops on group root bars as Link when the source allows linking.
		/// </summary>
		private static void OnGroupRootBarDragEnter(object sender, DragEventArgs e)
		{
			if ((e.AllowedEffect &
				DragDropEffects.Link) != 0)
			{
				e.Effect = DragDropEffects.Link;
			}
		}

		private static void ProcessDragEnter(object sender, DragEventArgs e)
		{
			if ((e.AllowedEffect &
				DragDropEffects.Link) != 0)
			{
				e.Effect = DragDropEffects.Link;
			}
		}

		/// <summary>
		/// Only the bar whose panel raised the name event is updated. The model name is copied only
		/// when it is non-empty.
		/// </summary>
		private static void SetBarNames(ctlControlPanelBase panel, SystemViewBarBase bar, ctlControlPanelBase barPanel)
		{
			if (barPanel == panel)
			{
				if (panel.ModelName != null & panel.ModelName != "")
				{
					bar.NetNodeModule.NetNode.ModelName = panel.ModelName;
				}
				bar.NetNodeModule.NetNode.DeviceName = panel.DeviceName;
			}
		}

		/// <summary>
		/// Returns the device or module strategy for the current or requested view mode, or null
		/// for any other mode.
		/// </summary>
		private static ISystemViewStrat SystemViewStratFactory()
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				return SystemDeviceViewStrat.Factory();
			}

			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
			{
				return SystemModuleViewStrat.Factory();
			}

			return null;
		}

		/// <summary>
		/// Starting a drag on an unselected bar makes it the selected bar first, so the drag
		/// carries it.
		/// </summary>
		private void AddDraggedBarToSelection(SystemViewBarBase draggedBar)
		{
			if (!SelectedBars.Contains(draggedBar))
			{
				SelectSingleBarAndNotify(draggedBar);
			}
		}

		/// <summary>
		/// Returns null without adding anything when the groups panel already holds a root bar with
		/// this group number. The new bar is wired for drops, the group context menu, double-click
		/// launching and focus handling. Its visibility follows whether the groups bar is expanded.
		/// </summary>
		private GroupRootBar AddGroupRootBar(cGroup group)
		{
			var groupRootBar =
				new GroupRootBar(SortSystemViewDelegate, group, this, GroupsBar) { Visible = GroupsBar.BarExpanded, AllowDrop = true };
			groupRootBar.DragEnter += OnGroupRootBarDragEnter;
			groupRootBar.DragDrop += UnpackDropObject;
			groupRootBar.Size = new Size(groupRootBar.Width + GroupRootBarIndendation, groupRootBar.Height);

			foreach (GroupRootBar item in _groupsPanel.Controls.OfType<GroupRootBar>())
			{
				if (item.Group.GroupNumber == group.GroupNumber)
				{
					return null;
				}
			}
			GroupsBar.AddGroupRootBar(groupRootBar);
			GroupsBar.AddGroupRootBarToPanel(_groupsPanel, groupRootBar);
			groupRootBar.ContextMenu = GroupContextMenu;
			groupRootBar.LaunchPanelEvent += LaunchGroupPanelDblClick;
			groupRootBar.BarFocusedEvent += OnBarFocusedEvent;

			return groupRootBar;
		}

		/// <summary>
		/// Wires the network bar's mouse, focus and online/offline events, adds it to NetworkBars
		/// and the devices panel, and sorts again. A bar whose virtual network is marked offline
		/// becomes OfflineNetworkBar.
		/// </summary>
		private void AddNetwork(NetworkBar netbar)
		{
			netbar.MouseDown += OnNetBarMouseDown;
			netbar.MouseLeave += OnNetBarMouseLeave;
			netbar.MouseUp += OnNetBarMouseUp;
			netbar.BarFocusedEvent += OnBarFocusedEvent;
			netbar.OnlineOfflineEvent += OnNetBarOnlineOfflineEvent;
			NetworkBars.Add(netbar);
			_devicesPanel.Controls.Add(netbar);
			if (netbar.VirtualNetwork != null && netbar.VirtualNetwork.OfflineNetwork)
			{
				OfflineNetworkBar = netbar;
			}
			netbar.ContextMenu = NetworkContextMenu;

			SortSystemView();
		}

		/// <summary>
		/// Places the bar at (BarMargin, BarMargin) until the next sort positions it, and records
		/// it in the panel, the strategy list and its container. The unsupported-devices summary
		/// bar stops here with no handlers or context menu. Other bars get a handle request through
		/// GetNextHandle before CreateAssignments runs.
		/// </summary>
		private void AddSystemViewBar(SystemViewBarBase bar, SystemViewBarContainer netbar)
		{
			bar.Left = BarMargin;
			bar.Top = BarMargin;
			_devicesPanel.Controls.Add(bar);
			SystemViewStrat.SystemViewBars.Add(bar);
			netbar.ChildBars.Add(bar);
            if ( bar is UnsupportedDevicesBar ) return;

			bar.RouteMessageEvent += OnSystemViewBarBaseRouteMessageEvent;
			GetNextHandle.Raise(bar, new EventArgs());
			bar.CreateAssignments();
			bar.ContextMenu = DeviceContextMenu;
			bar.ContextMenuEvent += OnBarContextMenuEvent;
			bar.MouseDoubleClick += OnBarMouseDoubleClick;
			bar.BarFocusedEvent += OnBarFocusedEvent;
			bar.AddDraggedBarToSelectionEvent += OnSystemViewBarBaseAddDraggedBarToSelectionEvent;
		}

		/// <summary>
		/// Shows network bars, rack bars or neither to match the new view, then lays the view out
		/// again.
		/// </summary>
		private void ChangeView(NetworkViewType newView)
		{
			NetViewType = newView;
			if (NetViewType == NetworkViewType.None)
			{
				foreach (NetworkBar netbar in NetworkBars)
				{
					netbar.Visible = false;
				}

				foreach (RackBar rackBar in RackBars)
				{
					rackBar.Visible = false;
				}
			}
			else if (NetViewType == NetworkViewType.Net)
			{
				foreach (NetworkBar netbar in NetworkBars)
				{
					netbar.Visible = true;
				}

				foreach (RackBar rackBar in RackBars)
				{
					rackBar.Visible = false;
				}
			}
			else if (NetViewType == NetworkViewType.Rack)
			{
				foreach (NetworkBar netbar in NetworkBars)
				{
					netbar.Visible = false;
				}

				foreach (RackBar rackBar in RackBars)
				{
					rackBar.Visible = true;
				}
			}

			SortSystemView();
		}

		/// <summary>
		/// A bar in the groups panel drags its groups; any other bar drags its devices. The drop
		/// highlight is cleared afterwards.
		/// </summary>
		private void DeviceBarMouseMove(object dropTarget, SystemViewBarBase draggedDeviceBar)
		{
			if (draggedDeviceBar.Parent == _groupsPanel) // Top level selector is a group
			{
				DragGroupDevices(draggedDeviceBar);
			}
			else
			{
				DragDevices(dropTarget, draggedDeviceBar);
			}
			if (DragOverBar != null)
			{
				var rect = new Rectangle(0, DragOverBar.Bounds.Y, Width, DragOverBar.Bounds.Height);
				DragOverBar = null;
				Invalidate(rect);
			}
		}

		/// <summary>
		/// Called with dropTarget == this from a mouse move, it starts a drag of the selected nodes
		/// and acts on the result after DoDragDrop returns. Move launches the selected panels, and
		/// Link adds them to the group under the mouse. Called from a drop handler, it adds the
		/// selection to the drop target.
		/// </summary>
		private void DragDevices(object dropTarget, SystemViewBarBase draggedDeviceBar)
		{
			AddDraggedBarToSelection(draggedDeviceBar);

			List<cNetNode> selectedNodes = SelectedNetNodes;

			if (selectedNodes.Count > 0)
			{
				if (dropTarget == this)
				{
					DragDropEffects dragDropEffect =
						_groupsPanel.DoDragDrop(selectedNodes, DragDropEffects.Move | DragDropEffects.Link);

					var newParent = GetChildAtPoint(PointToClient(MousePosition)) as Panel;

					if (dragDropEffect == DragDropEffects.Move)
					{
						LaunchPanelsForSelectedBars();
					}

					if (dragDropEffect == DragDropEffects.Link)
					{
						DragDevicesToGroup(newParent);
					}
				}
				else
				{
					DragDevicesToGroupV2(dropTarget);
				}
			}
		}

		/// <summary>
		/// Finds the group bar under the mouse in the groups panel. With none there, a drop on the
		/// groups or scrollable panel creates a new group from the selection.
		/// </summary>
		private void DragDevicesToGroup(Panel dropTargetPanel)
		{
			var deviceGroupBar = _groupsPanel.GetChildAtPoint(_groupsPanel.PointToClient(MousePosition)) as SystemViewBarBase;

			if (deviceGroupBar == null)
			{
				if (dropTargetPanel == _groupsPanel || dropTargetPanel == _scrollablePanel)
				{
					deviceGroupBar = NewDeviceGroup();
				}
			}

			if (deviceGroupBar != null)
			{
				// A child bar resolves to the root bar that is its parent.
				var groupRootBar = deviceGroupBar as GroupRootBar ?? deviceGroupBar.Parent as GroupRootBar;

				if (groupRootBar != null)
				{
					cGroup group = groupRootBar.Group;
					if (group != null)
					{
						GroupsBar.AddNodesToGroup(group, SelectedNetNodeModules);
						foreach (NetNodeModule module in SelectedNetNodeModules)
						{
							module.NetNode.SetGroupPrimary(group.GroupNumber - 1, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// In device view, the user is asked to confirm when GroupsBar.FindDevices returns true for
		/// the selection; Cancel aborts. Progress runs over six steps, three of which advance only
		/// when a group is found.
		/// </summary>
		private void DragDevicesToGroupV2(object dropTarget)
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				if (GroupsBar.FindDevices(SelectedNetNodeModules))
				{
					if (SystemLog.QuestionDialog(ControlPanelLib.Resources.SystemView_DragDevicesToGroupV2_ThisDeviceAlreadyInAGroup, ControlPanelLib.Resources.SystemView_DragDevicesToGroupV2_Add_Device_To_Group) == DialogResult.Cancel)
					{
						return;
					}
				}
			}

			ProgressPanel progress = null;
			try
			{
				progress = ProgressPanel.Factory();
				progress.ProgressShow();
				progress.Title = @"adding to group";
				progress.ProgressMax = 6;
				progress.ProgressValue = 0;

				GroupRootBar groupRootBar = null;
				// The groups bar itself stands for the groups panel and is expanded. A group root
				// bar is used directly. A device bar resolves to its root bar only when it is a
				// DeviceGroupBar; panels, including the substitute for the groups bar, create a
				// new group in device view.
				if (!(dropTarget is Panel))
				{
					if (dropTarget == GroupsBar)
					{
						dropTarget = _groupsPanel;
						GroupsBar.BarExpanded = true;
					}
					else if (dropTarget is GroupRootBar)
					{
						groupRootBar = dropTarget as GroupRootBar;
					}
					else if (dropTarget is DeviceBarBase)
					{
						// Last resort: see if device is in a group bar.
						groupRootBar = GroupsBar.FindGroupRootBar(dropTarget as DeviceGroupBar);
					}
				}
				progress.ProgressValue += 1;//do this last

				if (dropTarget is Panel)
				{
					if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
					{
						// Create a new group...
						groupRootBar = NewDeviceGroup();
					}
				}
				progress.ProgressValue += 1;//do this last

				if (groupRootBar != null)
				{
					var group = groupRootBar.Group;
					if (group != null)
					{
						GroupsBar.AddNodesToGroup(group, SelectedNetNodeModules);
						progress.ProgressValue += 1;//do this last

						foreach (NetNodeModule module in SelectedNetNodeModules)
						{
							module.NetNode.SetGroupPrimary(group.GroupNumber - 1, false);
						}
						progress.ProgressValue += 1;//do this last

						if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView && UpdateGroupPanelEvent != null)
						{
							UpdateGroupPanelEvent(group, true, true);
						}
						progress.ProgressValue += 1;//do this last
					}
				}

				if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
				{
					GroupsBar.SortGroupRootBars();
				}
				progress.ProgressValue += 1;//do this last
			}
			finally 
			{
				if (progress != null)
				{
					progress.Close();
				}
			}

		}

		/// <summary>
		/// Drags the selected group root bars that have a group, as a List&lt;cGroup&gt;. A Move
		/// result launches each group's panel, with the module flag set for NGIN groups.
		/// </summary>
		private void DragGroupDevices(SystemViewBarBase draggedDeviceBar)
		{
			if (!SelectedBars.Contains(draggedDeviceBar))
			{
				SelectSingleBarAndNotify(draggedDeviceBar);
			}

			List<GroupRootBar> groupsBars =
				SelectedBars.OfType<GroupRootBar>().Where(grpBar => grpBar.Group != null).ToList();
			List<cGroup> groups = groupsBars.Select(grpBar => grpBar.Group).ToList();

			DragDropEffects dragDropEffect = DoDragDrop(groups, DragDropEffects.Move);

			if (dragDropEffect == DragDropEffects.Move)
			{
				foreach (cGroup group in groups)
				{
					LaunchGroupPanel(group, group.GroupType == GroupTypes.NGINGroup, true);
				}
			}
		}

		[Conditional("DEBUG")]
		private void DumpPanelDevices()
		{

		}

		/// <summary>
		/// Looks one level down. It finds the panel under p, subtracts only the panel's vertical
		/// offset, and returns the bar at that point.
		/// </summary>
		private SystemViewBarBase GetBarAtPoint(Point p)
		{
			Control child = GetChildAtPoint(p);
			var childPanel = child as Panel;

			if (childPanel == null)
			{
				return null;
			}

			p = new Point(p.X, p.Y - childPanel.Location.Y);
			return childPanel.GetChildAtPoint(p) as SystemViewBarBase;
		}

		/// <summary>
		/// Recursive form of GetBarAtPoint. It descends through nested children, subtracting each
		/// child's Y offset, until it reaches a bar or empty space.
		/// </summary>
		private SystemViewBarBase GetBarAtPointEx(Control ctl, Point p)
		{
			Control child = ctl.GetChildAtPoint(p);

			if (child == null)
			{
				return null;
			}

			if (child is SystemViewBarBase)
			{
				return child as SystemViewBarBase;
			}

			return GetBarAtPointEx(child, new Point(p.X, p.Y - child.Location.Y));
		}

		private NetNodeModule GetNetNodeModule(ctlControlPanelBase panel)
		{
			return (from bar in SystemViewStrat.SystemViewBars
					let netNode = bar.NetNodeModule.NetNode
					where netNode != null
					let barPanel = netNode.NetNodeViewStrat.GetPanel(bar.NetNodeModule) as ctlControlPanelBase
					where barPanel == panel
					select bar.NetNodeModule).FirstOrDefault();
		}

		/// <summary>
		/// Searches network bars first, then group root bars. Returns null when no container lists
		/// the bar.
		/// </summary>
		private SystemViewBarContainer GetContainerForBar(SystemViewBarBase barToFind)
		{
			foreach (NetworkBar netBar in NetworkBars)
			{
				if (netBar.ChildBars.Any(bar => bar == barToFind))
				{
					return netBar;
				}
			}

			foreach (GroupRootBar groupBar in GroupsBar.GroupRootBars)
			{
				if (groupBar.ChildBars.Any(bar => bar == barToFind))
				{
					return groupBar;
				}
			}

			return null;
		}

		private RackBar GetRackBar(string location)
		{
			foreach (RackBar rackBar in RackBars)
			{
				if (rackBar.RackName == location)
				{
					return rackBar;
				}
			}
			return null;
		}

		/// <summary>
		/// Locally created networks are never switched. Others go to the host, then the view
		/// repaints.
		/// </summary>
		private void GoOnlineOfflineSingleNetwork(object sender, NetworkBar bar)
		{
			if (bar.VirtualNetwork.NetworkType != NetworkCreationType.Local)
			{
				GoOnlineOfflinetoNetworkEvent(sender, bar.VirtualNetwork);
				Invalidate();
			}
		}

		/// <summary>
		/// Shows the singular rename and delete items for one selection, and only the plural delete
		/// for several. In module view both delete items are hidden whatever the count.
		/// </summary>
		private void groupContextMenu_Popup(object sender, EventArgs e)
		{
			SelectOnContextPop();
			if (SelectedBars.Count > 1)
			{
				_miRenameGroup.Visible = false;
				_miDeleteGroup.Visible = false;
				_miDeleteGroupPlural.Visible = true;
			}
			else
			{
				_miRenameGroup.Visible = true;
				_miDeleteGroup.Visible = true;
				_miDeleteGroupPlural.Visible = false;
			}
			if (_viewStrat.GetViewType() == DevicesViewType.ModuleView) // NGIN Module View Mode
			{
				// Temporary patch while we're nailing down problems with this!
				_miDeleteGroup.Visible = false;
				_miDeleteGroupPlural.Visible = false;
			}
		}

		private void GroupsBar_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		/// <summary>
		/// Designer-built layout: a hidden view toolbar, the hidden split panel whose place the
		/// groups bar takes, and the devices and groups panels inside an auto-scrolling panel. The
		/// constructor later overrides the panel colours, and SetControls overrides the positions.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemView));
            this._splitPanel = new System.Windows.Forms.Panel();
            this.LblGroup = new System.Windows.Forms.Label();
            this._devicesPanel = new System.Windows.Forms.Panel();
            this._groupsPanel = new System.Windows.Forms.Panel();
            this.ViewControlBar = new System.Windows.Forms.ToolStrip();
            this.TbNetView = new System.Windows.Forms.ToolStripButton();
            this.TbRackView = new System.Windows.Forms.ToolStripButton();
            this.ToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.TbDevices = new System.Windows.Forms.ToolStripButton();
            this.TbModules = new System.Windows.Forms.ToolStripButton();
            this.ToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.TbDevNameSort = new System.Windows.Forms.ToolStripMenuItem();
            this.TbIdSort = new System.Windows.Forms.ToolStripMenuItem();
            this.TbPrstNameSort = new System.Windows.Forms.ToolStripMenuItem();
            this._scrollablePanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this._splitPanel.SuspendLayout();
            this.ViewControlBar.SuspendLayout();
            this._scrollablePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _splitPanel
            // 
            this._splitPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this._splitPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._splitPanel.Controls.Add(this.LblGroup);
            this._splitPanel.Cursor = System.Windows.Forms.Cursors.Default;
            this._splitPanel.Location = new System.Drawing.Point(20, 235);
            this._splitPanel.Name = "_splitPanel";
            this._splitPanel.Size = new System.Drawing.Size(255, 20);
            this._splitPanel.TabIndex = 1;
            this._splitPanel.Visible = false;
            this._splitPanel.Click += new System.EventHandler(this.SplitPanel_Click);
            // 
            // LblGroup
            // 
            this.LblGroup.AutoSize = true;
            this.LblGroup.ForeColor = System.Drawing.Color.White;
            this.LblGroup.Location = new System.Drawing.Point(30, 0);
            this.LblGroup.Name = "LblGroup";
            this.LblGroup.Size = new System.Drawing.Size(39, 13);
            this.LblGroup.TabIndex = 0;
            this.LblGroup.Text = "groups";
            this.LblGroup.Visible = false;
            // 
            // _devicesPanel
            // 
            this._devicesPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
            this._devicesPanel.Location = new System.Drawing.Point(20, 10);
            this._devicesPanel.Name = "_devicesPanel";
            this._devicesPanel.Size = new System.Drawing.Size(255, 220);
            this._devicesPanel.TabIndex = 2;
            this._devicesPanel.Click += new System.EventHandler(this.PanelDevices_Click);
            // 
            // _groupsPanel
            // 
            this._groupsPanel.AllowDrop = true;
            this._groupsPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
            this._groupsPanel.Location = new System.Drawing.Point(20, 270);
            this._groupsPanel.Name = "_groupsPanel";
            this._groupsPanel.Size = new System.Drawing.Size(255, 100);
            this._groupsPanel.TabIndex = 3;
            this._groupsPanel.Click += new System.EventHandler(this.GroupsPanel_Click);
            this._groupsPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.GroupsPanel_DragDrop);
            this._groupsPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.GroupsPanel_DragEnter);
            // 
            // ViewControlBar
            // 
            this.ViewControlBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(74)))), ((int)(((byte)(110)))));
            this.ViewControlBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ViewControlBar.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.ViewControlBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TbNetView,
            this.TbRackView,
            this.ToolStripSeparator1,
            this.TbDevices,
            this.TbModules,
            this.ToolStripSeparator2,
            this.ToolStripDropDownButton1});
            this.ViewControlBar.Location = new System.Drawing.Point(0, 0);
            this.ViewControlBar.Name = "ViewControlBar";
            this.ViewControlBar.Size = new System.Drawing.Size(316, 54);
            this.ViewControlBar.TabIndex = 4;
            this.ViewControlBar.Text = "toolStrip1";
            this.ViewControlBar.Visible = false;
            // 
            // TbNetView
            // 
            this.TbNetView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(74)))), ((int)(((byte)(100)))));
            this.TbNetView.CheckOnClick = true;
            this.TbNetView.ForeColor = System.Drawing.Color.White;
            this.TbNetView.Image = ((System.Drawing.Image)(resources.GetObject("TbNetView.Image")));
            this.TbNetView.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.TbNetView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TbNetView.ImageTransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(9)))), ((int)(((byte)(48)))));
            this.TbNetView.Name = "TbNetView";
            this.TbNetView.Size = new System.Drawing.Size(61, 51);
            this.TbNetView.Text = "Networks";
            this.TbNetView.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TbNetView.ToolTipText = "Show Network view";
            this.TbNetView.Click += new System.EventHandler(this.viewChange_Click);
            // 
            // TbRackView
            // 
            this.TbRackView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(74)))), ((int)(((byte)(110)))));
            this.TbRackView.CheckOnClick = true;
            this.TbRackView.ForeColor = System.Drawing.Color.White;
            this.TbRackView.Image = global::SystemViewLib.Properties.Resources.Rack;
            this.TbRackView.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.TbRackView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TbRackView.ImageTransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(9)))), ((int)(((byte)(48)))));
            this.TbRackView.Name = "TbRackView";
            this.TbRackView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.TbRackView.Size = new System.Drawing.Size(53, 51);
            this.TbRackView.Text = "  Racks  ";
            this.TbRackView.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TbRackView.ToolTipText = "Show Rack view";
            this.TbRackView.Click += new System.EventHandler(this.viewChange_Click);
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new System.Drawing.Size(6, 54);
            this.ToolStripSeparator1.Visible = false;
            // 
            // TbDevices
            // 
            this.TbDevices.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(74)))), ((int)(((byte)(110)))));
            this.TbDevices.CheckOnClick = true;
            this.TbDevices.ForeColor = System.Drawing.Color.White;
            this.TbDevices.Image = ((System.Drawing.Image)(resources.GetObject("TbDevices.Image")));
            this.TbDevices.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.TbDevices.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TbDevices.ImageTransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(9)))), ((int)(((byte)(48)))));
            this.TbDevices.Name = "TbDevices";
            this.TbDevices.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.TbDevices.Size = new System.Drawing.Size(51, 51);
            this.TbDevices.Text = "Devices";
            this.TbDevices.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TbDevices.ToolTipText = "Show as Devices";
            this.TbDevices.Visible = false;
            this.TbDevices.Click += new System.EventHandler(this.tbDevMod_Click);
            // 
            // TbModules
            // 
            this.TbModules.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(74)))), ((int)(((byte)(110)))));
            this.TbModules.CheckOnClick = true;
            this.TbModules.ForeColor = System.Drawing.Color.White;
            this.TbModules.Image = ((System.Drawing.Image)(resources.GetObject("TbModules.Image")));
            this.TbModules.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.TbModules.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TbModules.ImageTransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(9)))), ((int)(((byte)(48)))));
            this.TbModules.Name = "TbModules";
            this.TbModules.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.TbModules.Size = new System.Drawing.Size(57, 51);
            this.TbModules.Text = "Modules";
            this.TbModules.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TbModules.ToolTipText = "Show as Drive Modules";
            this.TbModules.Visible = false;
            this.TbModules.Click += new System.EventHandler(this.tbDevMod_Click);
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new System.Drawing.Size(6, 54);
            // 
            // ToolStripDropDownButton1
            // 
            this.ToolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ToolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TbDevNameSort,
            this.TbIdSort,
            this.TbPrstNameSort});
            this.ToolStripDropDownButton1.ForeColor = System.Drawing.Color.White;
            this.ToolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripDropDownButton1.Image")));
            this.ToolStripDropDownButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ToolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripDropDownButton1.Name = "ToolStripDropDownButton1";
            this.ToolStripDropDownButton1.Size = new System.Drawing.Size(41, 51);
            this.ToolStripDropDownButton1.Text = "Sort";
            this.ToolStripDropDownButton1.ToolTipText = "Sort devices by";
            // 
            // TbDevNameSort
            // 
            this.TbDevNameSort.BackColor = System.Drawing.Color.DimGray;
            this.TbDevNameSort.CheckOnClick = true;
            this.TbDevNameSort.ForeColor = System.Drawing.Color.White;
            this.TbDevNameSort.Name = "TbDevNameSort";
            this.TbDevNameSort.Size = new System.Drawing.Size(152, 22);
            this.TbDevNameSort.Text = "Device Name";
            this.TbDevNameSort.ToolTipText = "Sort by Device Name";
            this.TbDevNameSort.Click += new System.EventHandler(this.SortChange_Click);
            // 
            // TbIdSort
            // 
            this.TbIdSort.BackColor = System.Drawing.Color.DimGray;
            this.TbIdSort.CheckOnClick = true;
            this.TbIdSort.ForeColor = System.Drawing.Color.White;
            this.TbIdSort.Name = "TbIdSort";
            this.TbIdSort.Size = new System.Drawing.Size(152, 22);
            this.TbIdSort.Text = "Device ID";
            this.TbIdSort.ToolTipText = "Sort by Device ID";
            this.TbIdSort.Click += new System.EventHandler(this.SortChange_Click);
            // 
            // TbPrstNameSort
            // 
            this.TbPrstNameSort.BackColor = System.Drawing.Color.DimGray;
            this.TbPrstNameSort.CheckOnClick = true;
            this.TbPrstNameSort.ForeColor = System.Drawing.Color.White;
            this.TbPrstNameSort.Name = "TbPrstNameSort";
            this.TbPrstNameSort.Size = new System.Drawing.Size(152, 22);
            this.TbPrstNameSort.Text = "Preset Name";
            this.TbPrstNameSort.ToolTipText = "Sort by preset name";
            this.TbPrstNameSort.Click += new System.EventHandler(this.SortChange_Click);
            // 
            // _scrollablePanel
            // 
            this._scrollablePanel.AutoScroll = true;
            this._scrollablePanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
            this._scrollablePanel.Controls.Add(this._groupsPanel);
            this._scrollablePanel.Controls.Add(this._devicesPanel);
            this._scrollablePanel.Controls.Add(this._splitPanel);
            this._scrollablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._scrollablePanel.Location = new System.Drawing.Point(0, 1);
            this._scrollablePanel.Name = "_scrollablePanel";
            this._scrollablePanel.Size = new System.Drawing.Size(316, 545);
            this._scrollablePanel.TabIndex = 5;
            this._scrollablePanel.Click += new System.EventHandler(this.ScrollablePanel_Click);
            this._scrollablePanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.scrollablePanel_DragDrop);
            this._scrollablePanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.scrollablePanel_DragEnter);
            // 
            // panel1
            // 
            this.panel1.AllowDrop = true;
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(316, 1);
            this.panel1.TabIndex = 4;
            // 
            // SystemView
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this._scrollablePanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ViewControlBar);
            this.Name = "SystemView";
            this.Size = new System.Drawing.Size(316, 546);
            this.Click += new System.EventHandler(this.SystemView_Click);
            this.Resize += new System.EventHandler(this.SystemView_Resize);
            this._splitPanel.ResumeLayout(false);
            this._splitPanel.PerformLayout();
            this.ViewControlBar.ResumeLayout(false);
            this.ViewControlBar.PerformLayout();
            this._scrollablePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void InvalidateBars(cNetNode netNode)
		{
			InvalidateBarsInPanel(_devicesPanel, netNode);
			InvalidateBarsInPanel(_groupsPanel, netNode);
		}

		/// <summary>
		/// A null node invalidates every bar in the panel.
		/// </summary>
		private void InvalidateBarsInPanel(Panel panel, cNetNode netNode)
		{
			foreach (SystemViewBarBase bar in panel.Controls.OfType<SystemViewBarBase>())
			{
				if (bar.NetNodeModule.NetNode == netNode || netNode == null)
				{
					bar.Invalidate();
				}
			}
		}

		/// <summary>
		/// Launches the children of the network bar the menu was opened on. When there is no such
		/// bar, or it has no children, every supported module in the view is launched instead.
		/// </summary>
		private void LaunchAllPanels(MenuItem menuItem)
		{
			if (LaunchMultiplePanelsEvent == null)
			{
				return;
			}
			var nodeModules = new List<NetNodeModule>();

			ContextMenu cm = menuItem.GetContextMenu();

			if (cm != null)
			{
				Control ctl = cm.SourceControl;

				if (ctl != null && ctl is NetworkBar)
				{
					nodeModules.AddRange((ctl as NetworkBar).ChildBars.Select(deviceBar => deviceBar.NetNodeModule));
				}
			}

			if (nodeModules.Count == 0)
			{
				nodeModules = NetNodeModules;
			}

			var e = new LaunchMultiplePanelEventArgs(nodeModules, true, SyncTypes.NormalPanel);
			LaunchMultiplePanelsEvent(this, e);
		}

		/// <summary>
		/// This method is the callback that responds to the group button's
		/// "Open a device group on-line" secondary action
		/// </summary>
		/// <param name="group">
		/// Which device group to open.
		/// </param>
		/// <param name="showit">
		/// True to show the panel.
		/// </param>
		private void LaunchGroupPanel(cGroup group, bool moduleType, bool showit)
		{
			if (group.Panel == null) // need to create the group 'control box'.
			{
				// reorder the members based on the faceplate capabilities
				// if needed
				group.SortPrimary(false);
				if (UpdateGroupPanelEvent != null)
				{
					UpdateGroupPanelEvent(group, moduleType, showit);
				}
			}
			else
			{
				var panel = group.Panel as ctlControlPanelBase;

				if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
				{
					if (panel != null)
					{
						panel.Dismissed = false;
						group.Panel.BringToFront();
					}
				}
				else
				{
					if (panel != null)
					{
						Control parent = panel.Parent;
						if (parent != null)
						{
							parent.BringToFront();
						}
					}
				}
			}
		}

		private void LaunchGroupPanelDblClick(object sender, EventArgs e)
		{
			var groupRoot = sender as GroupRootBar;

			if (groupRoot != null)
			{
				LaunchGroupPanel(groupRoot.Group, false, true);
			}
		}

		/// <summary>
		/// For each selected node, renames the device to its handle name and updates the node's
		/// DeviceName to match. Nothing happens without a RenameDeviceEvent handler.
		/// </summary>
		private void MnuChangeHandleName(object sender, EventArgs e)
		{
			// Pick out all net nodes from selection.
			var nodes = SelectedNetNodes.ToArray();
			if (RenameDeviceEvent != null)
			{
				foreach (cNetNode node in nodes)
				{
					// Get "handle" of device.
					var s = "H" + cObcom.GetDeviceAddress(node.DeviceHandle).ToString("X4");
					// Convert to char array.
					byte[] nameBytes = new byte[5];
					// Fills at most five ASCII bytes. An "H" prefix with a four-digit hex address uses
					// all five, for example address 0x1A → "H001A". Each selected node gets the name
					// of its own handle.
					Encoding.ASCII.GetBytes(s, 0, Math.Min(5, s.Length), nameBytes, 0);
					RenameDeviceEvent(node, nameBytes);
					node.DeviceName = s;
				}
			}
		}

		private void MnuDeleteGroup(object sender, EventArgs e)
		{
			foreach (SystemViewBarBase bar in SelectedBars)
			{
				GroupsBar.DeleteGroup(bar as GroupRootBar, true);
			}
		}

		/// <summary>
		/// Works on the network bar the context menu was opened on. After confirmation it removes
		/// panels, group bars and device bars, then the network bar, and tells the host. It clears
		/// OfflineNetworkBar or EthernetBar when the deleted bar was one of them.
		/// </summary>
		private void MnuDeleteNetwork(object sender, EventArgs e)
		{
			NetworkBar bar = null;

			ContextMenu cm = ((MenuItem)sender).GetContextMenu();

			if (cm != null)
			{
				bar = (NetworkBar)cm.SourceControl;
			}

			if (bar == null)
			{
				return;
			}

			string s = string.Format(Strings.DeleteTheX0Network, bar.NetworkName);
			DialogResult res = SystemLog.QuestionDialog(s, Strings.strDeleteNetwork);
			if (res == DialogResult.Cancel)
			{
				return;
			}

			RemovePanels(bar);
			GroupsBar.RemoveGroupRootBars(bar);
			RemoveDeviceBars(bar);
			_devicesPanel.Controls.Remove(bar);
			DeleteNetworkEvent(sender, bar.VirtualNetwork);
			NetworkBars.Remove(bar);
			if (bar == OfflineNetworkBar)
			{
				OfflineNetworkBar = null;
			}
			if (bar == EthernetBar)
			{
				EthernetBar = null;
			}
			bar.Dispose();
			SortSystemView();
		}

		private void MnuEnableDisableAlarms(object sender, EventArgs e)
		{
			if (EnableDisableAlarms != null)
			{
				EnableDisableAlarms(sender, e);
				Invalidate();
			}
		}

		private void MnuLaunch(Object sender, EventArgs e)
		{
			LaunchPanelsForSelectedBars();
		}

		private void MnuLoadFirmware(object sender, EventArgs e)
		{
			if (StartLoaderEvent != null)
			{
				StartLoaderEvent(sender, e);
			}
		}

		/// <summary>
		/// Winks every device on the network bar the context menu came from, but only when a
		/// RoutingWinkEvent handler exists.
		/// </summary>
		private void MnuNetworkLocateDevices(object sender, EventArgs e)
		{
			if (RoutingWinkEvent != null)
			{
				if (sender is MenuItem && ((MenuItem)sender).Parent != null && ((MenuItem)sender).Parent is ContextMenu)
				{
					var cm = ((MenuItem)sender).Parent as ContextMenu;

					if (cm != null && cm.SourceControl != null
					    && cm.SourceControl is NetworkBar)
					{
						var netBar = cm.SourceControl as NetworkBar;
						WinkNetworkGroup(sender, netBar);
					}
				}
			}
		}

		private void MnuNetworkOnlineOffline(object sender, EventArgs e)
		{
			var mi = sender as MenuItem;

			if (mi != null && mi.Parent != null && mi.Parent is ContextMenu)
			{
				var cm = mi.Parent as ContextMenu;

				if (cm.SourceControl != null && cm.SourceControl is NetworkBar)
				{
					var netBar = cm.SourceControl as NetworkBar;
					GoOnlineOfflineSingleNetwork(mi, netBar);
				}
			}
		}

		private void MnuNetworkProperties(object sender, EventArgs e)
		{
			NetworkBar bar = null;

			ContextMenu cm = ((MenuItem)sender).GetContextMenu();

			if (cm != null)
			{
				bar = (NetworkBar)cm.SourceControl;
			}

			if (bar == null)
			{
				return;
			}

			if (NetworkPropertiesEvent != null)
			{
				NetworkPropertiesEvent(sender, bar.VirtualNetwork);
			}
		}

		/// <summary>
		/// Device view only: creates a group from the selection, opens its panel, then sorts the
		/// group bars again.
		/// </summary>
		private void MnuNewDevGroup(Object sender, EventArgs e)
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				GroupRootBar grpBar = NewDeviceGroup();

				if (grpBar != null && grpBar.Group != null)
				{
					LaunchGroupPanel(grpBar.Group, false, true);
				}
				GroupsBar.SortGroupRootBars();
			}
		}

		private void MnuProperties(object sender, EventArgs e)
		{
			ShowDeviceProperties();
		}

		/// <summary>
		/// Renames the selected bar's device through a dialog. The name is encoded into twelve
		/// ASCII bytes filled with spaces first, so "Amp1" becomes "Amp1" followed by eight spaces,
		/// and longer names are cut at twelve characters.
		/// </summary>
		private void MnuRenameDevice(object sender, EventArgs e)
		{
			SystemViewBarBase bar = _selectedBar;
			if (bar == null)
			{
				return;
			}

			cNetNode netnode = bar.NetNodeModule.NetNode;
			if (netnode == null)
			{
				return;
			}

			var panel = netnode.NetNodeViewStrat.GetPanel(bar.NetNodeModule) as ctlControlPanelBase;

			using (var frmObj = new FrmRename(netnode.DeviceName, Strings.strRenameMenuText, -1))
			{
				if (frmObj.ShowDialog(this) == DialogResult.OK)
				{
					var bytes = new byte[12];
					for (var i = 0; i < 12; ++i)
					{
						bytes[i] = 0x20;
					}
					Encoding.ASCII.GetBytes(frmObj.NewName, 0, Math.Min(12, frmObj.NewName.Length), bytes, 0);

					if (RenameDeviceEvent != null)
					{
						RenameDeviceEvent(netnode, bytes);
					}

					if (panel != null) // Device is online whit a panel connected
					{
						if (panel.Connected)
						{
							panel.DeviceName = frmObj.NewName;
						}
						else // device online no panel for the device
						{
							panel.SetDeviceName(bytes);
						}
					}
					else // device offline or deliver by a third party
					{
						netnode.DeviceName = frmObj.NewName;

						if (bar is DeviceBarBase)
						{

							(bar as DeviceBarBase).UpdateStripText();
						}
					}
				}
			}

			SortSystemView();
		}

		/// <summary>
		/// Renames the selected group root bar, limiting the dialog to 12 characters, then reports
		/// the new name with the group number.
		/// </summary>
		private void MnuRenameGroup(Object sender, EventArgs e)
		{
			var groupRootBar = GetSelectedBar() as GroupRootBar;

			if (groupRootBar != null && groupRootBar.Group != null)
			{
				const int nameLen = 12;
				using (var frmObj = new FrmRename(groupRootBar.Group.GroupName,
													string.Format("{0} {1}", Strings.strFrmRenameGroupCaption,
																groupRootBar.Group.GroupNumber),
													nameLen))
				{
					if (frmObj.ShowDialog(this) == DialogResult.OK)
					{
						groupRootBar.Group.GroupName = frmObj.NewName;
						if (RenameGroupEvent != null)
						{
							RenameGroupEvent(groupRootBar.Group.GroupNumber, groupRootBar.Group.GroupName);
						}
						groupRootBar.UpdateGroupText();
						groupRootBar.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// IP device networks open the properties view instead of the rename dialog.
		/// </summary>
		private void MnuRenameNetwork(Object sender, EventArgs e)
		{
			NetworkBar bar = _selectedBar as NetworkBar;

			if (bar == null)
			{
				return;
			}

			if (bar.VirtualNetwork.NetTransportType == NetworkTransportTypes.IpDevice)
			{
				if (NetworkPropertiesEvent != null)
				{
					NetworkPropertiesEvent(sender, bar.VirtualNetwork);
				}
			}
			else
			{
				using (var frmObj = new FrmRename(bar.VirtualNetwork.Networkname,
					Strings.strFrmRenameNetworkCaption, -1))
				{
					if (frmObj.ShowDialog(this) == DialogResult.OK)
					{
						RenameNetwork(bar.VirtualNetwork, frmObj.NewName);
					}
				}
			}
		}

		private void MnuWink(Object sender, EventArgs e)
		{
			if (WinkEvent != null)
			{
				WinkEvent(sender, new WinkEventArgs(WinkEventType.SelectedOnly));
			}
		}

		/// <summary>
		/// Fires once per press, because stopping first keeps a long hold from reopening the menu
		/// every second.
		/// </summary>
		private void MousedownTimer_Tick(object sender, EventArgs e)
		{
			MousedownTimer.Stop();
			try
			{
				SystemViewBarBase bar = BarAtMouse;

				if (bar != null)
				{
					if (bar.ContextMenu == null)
					{
						return;
					}

					bar.ContextMenu.Show(bar, bar.PointToClient(MousePosition));
				}
			}
			catch (Exception exc)
			{
				PodConst.PodConst.TraceWriteLine(exc.ToString());
			}
		}

		/// <summary>
		/// Renaming is disabled for the Ethernet bar, and deleting is disabled for IP device
		/// networks.
		/// </summary>
		private void NetworkContextMenu_Popup(Object sender, EventArgs e)
		{
			SelectOnContextPop();
			var menu = sender as ContextMenu;

			if (menu != null)
			{
				var bar = menu.SourceControl as NetworkBar;
				if (bar != null)
				{
					_miRenameNetwork.Enabled = bar != EthernetBar;
					_miDeleteNetwork.Enabled = bar.VirtualNetwork.NetTransportType != NetworkTransportTypes.IpDevice;
				}
			}
		}

		/// <summary>
		/// Needs a CreateGroupEvent handler and a selection. The -1 index asks the host for a new
		/// group. The group then takes the selected modules, orders its members, gets a root bar
		/// and updates its UI data. Returns null when no group is made or its number already has a
		/// root bar.
		/// </summary>
		private GroupRootBar NewDeviceGroup()
		{
			GroupRootBar result = null;
			if (CreateGroupEvent != null && SelectedNetNodes != null && SelectedNetNodes.Count > 0)
			{
				cGroup group;
				CreateGroupEvent(this, -1, out group);

				if (group != null)
				{
					group.AddNetNodes(SelectedNetNodeModules);
					group.SortPrimary(true);
					result = AddGroupRootBar(group);
					group.UpdateUiData(SelectedNetNodeModules, true);
				}
			}

			return result;
		}

		/// <summary>
		/// Ignores the event unless the bar under the mouse raised it. The alarm item shows when
		/// the node supports alarm-level disabling and is not in its normal alarm state, or when
		/// its alarms are already disabled. Its text offers the opposite of the current state.
		/// </summary>
		private void OnBarContextMenuEvent(object sender, ContextMenuEventArgs e)
		{
			SystemViewBarBase bar = BarAtMouse;
			if (bar != e.Bar)
			{
				return;
			}

			SelectOnContextPop();
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				_miCreateDeviceGroup.Text = Strings.CreateNewDeviceGroup;
			}

			SystemViewBarBase b = e.Bar;
			cNetNode n = b.NetNodeModule.NetNode;

			if (n != null)
			{
				if ((n.AlarmLevelDisableSupported && n.WorstAlarmState != cAlarmState.State.Normal)
					|| n.AlarmsLevelDisable)
				{
					_miEnableDisableAlarms.Visible = true;
					_miEnableDisableAlarms.Text =
						n.AlarmsLevelDisable ? Strings.EnableAllIncidents : Strings.IgnoreIncident;
				}
				else
				{
					_miEnableDisableAlarms.Visible = false;
				}
			}
			if (b != null)
			{
				_miProperties.Visible = true;
				if (n != null)
				{
					_miProperties.Enabled = !n.OfflineDevice;
				}

				// Several selected bars hide rename and firmware loading, which act on one device.
				if (SelectedBars.Count > 1)
				{
					_miLaunchPlural.Visible = true;
					_miRenameDevice.Visible = false;
					_miLoadFirmware.Visible = false;
					_miWink.Visible = true;

					_miCreateDeviceGroup.Visible = cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView;
					_miApplyHandleName.Visible = IgnorePasswords && cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView;
				}
				else
				{
					_miLaunch.Visible = true;
					_miLaunchPlural.Visible = false;
					_miRenameDevice.Visible = true;
					_miLoadFirmware.Visible = true;
					_miWink.Visible = true;
					_miCreateDeviceGroup.Visible = false;
					// Enable "Apply Handle Name(s)" if app supports ignoring of passwords.
					_miApplyHandleName.Visible = IgnorePasswords && cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView;
				}
			}
		}

		private void OnBarMouseDoubleClick(object sender, MouseEventArgs e)
		{
			LaunchPanel(sender as SystemViewBarBase, ((SystemViewBarBase)sender).NetNodeModule, true,
						SyncTypes.NormalPanel);
		}

		/// <summary>
		/// Releases the capture the bar took on mouse-down, starts the press-and-hold timer and
		/// passes the press to the view.
		/// </summary>
		private void OnNetBarMouseDown(object sender, MouseEventArgs e)
		{
			var bar = sender as SystemViewBarBase;
			if (bar != null)
			{
				bar.Capture = false;
			}
			MousedownTimer.Start();
			OnMouseDown(e);
		}

		private void OnNetBarMouseLeave(object sender, EventArgs e)
		{
			MousedownTimer.Stop();
		}

		private void OnNetBarMouseUp(object sender, MouseEventArgs e)
		{
			MousedownTimer.Stop();
		}

		/// <summary>
		/// Raised by a network bar's own online/offline control. The view repaints only when a host
		/// handler is attached.
		/// </summary>
		private void OnNetBarOnlineOfflineEvent(object sender, EventArgs e)
		{
			var bar = sender as NetworkBar;

			if (GoOnlineOfflinetoNetworkEvent != null)
			{
				if (bar != null)
				{
					GoOnlineOfflinetoNetworkEvent(this, bar.VirtualNetwork);
				}
				Invalidate();
			}
		}

		private void OnNetworkLaunchAllEventHandler(object sender, EventArgs e)
		{
			if (sender is MenuItem)
			{
				LaunchAllPanels(sender as MenuItem);
			}
		}

		private void OnSystemViewBarBaseAddDraggedBarToSelectionEvent(object sender, EventArgs e)
		{
			if (sender is SystemViewBarBase)
			{
				AddDraggedBarToSelection(sender as SystemViewBarBase);
			}
		}

		/// <summary>
		/// Raises bar routing messages again, with this view as the sender.
		/// </summary>
		private void OnSystemViewBarBaseRouteMessageEvent(object sender, RouteMessageEventArgs e)
		{
			if (RouteMessageEvent != null)
			{
				RouteMessageEvent(this, e);
			}
		}

		private void OnTimerSortDelayOnTick(object sender, EventArgs e)
		{
			SortDelayTick();
		}

		private void PanelDevices_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		private void GroupsPanel_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		private void GroupsPanel_DragDrop(object sender, DragEventArgs e)
		{
			UnpackDropObject(sender, e);
		}

		private void GroupsPanel_DragEnter(object sender, DragEventArgs e)
		{
			if ((e.AllowedEffect &
				 DragDropEffects.Link) != 0)
			{
				e.Effect = DragDropEffects.Link;
			}
		}

		/// <summary>
		/// Sets AlarmsLevelDisable on the node whose panel changed state, and refreshes the strip
		/// text of every device bar.
		/// </summary>
		private void panel_AlarmsDisabled(ctlControlPanelBase panel, bool disabled)
		{
			foreach (SystemViewBarBase barBase in SystemViewStrat.SystemViewBars)
			{
				if (!(barBase is UnsupportedDevicesBar))
				{
					cNetNode netNode = barBase.NetNodeModule.NetNode;
					var barPanel = netNode.NetNodeViewStrat.GetPanel(barBase.NetNodeModule) as ctlControlPanelBase;
					if (barPanel == panel)
					{
						netNode.AlarmsLevelDisable = disabled;
					}

					if (barBase is DeviceBarBase)
					{
						(barBase as DeviceBarBase).UpdateStripText();
					}
				}
			}
		}

		private void GroupsDevicesPanelDragLeave(object sender, EventArgs e)
		{
			OnDragLeave(e);
		}

		private void GroupsDevicesPanelDragOver(object sender, DragEventArgs e)
		{
			OnDragOver(e);
		}

		/// <summary>
		/// Releases the capture the panel took, then records the press for drag detection.
		/// </summary>
		private void GroupsDevicesPanelMouseDown(object sender, MouseEventArgs e)
		{
			var panel = sender as Panel;
			if (panel != null)
			{
				panel.Capture = false;
			}
			SysViewMouseDown(e);
		}

		private void GroupsDevicesPanelMouseMove(object sender, MouseEventArgs e)
		{
			var panel = sender as Panel;
			if (panel != null)
			{
				panel.Capture = false;
			}
			SysViewMouseMove(e);
		}

		/// <summary>
		/// Copies names from the renamed panel to its node, and refreshes the strip text of every
		/// device bar that has a panel.
		/// </summary>
		private void panel_NameEvent(ctlControlPanelBase panel)
		{
			foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
			{
				if (!(bar is UnsupportedDevicesBar))
				{
					cNetNode netNode = bar.NetNodeModule.NetNode;
					var barPanel = netNode.NetNodeViewStrat.GetPanel(bar.NetNodeModule) as ctlControlPanelBase;

					if (barPanel != null)
					{
						SetBarNames(panel, bar, barPanel);

						if (bar is DeviceBarBase)
						{

							(bar as DeviceBarBase).UpdateStripText();
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps the node and input index in a new NetNodeModule for the host. Returns false when
		/// no handler is attached.
		/// </summary>
		private bool RaiseLaunchPanelEvent(cNetNode netnode, bool showit, uint? moduleIndex, SyncTypes syncType)
		{
			if (LaunchPanelEvent != null)
			{
				LaunchPanelEventArgs e = new LaunchPanelEventArgs(new NetNodeModule(netnode, moduleIndex), showit, syncType);
				return LaunchPanelEvent(this, e);
			}
			return false;
		}

		/// <summary>
		/// Walks backwards so RemoveAt leaves the remaining indexes valid.
		/// </summary>
		private void RemoveDeviceBars(NetworkBar netbar)
		{
			for (int i = netbar.ChildBars.Count - 1; i >= 0; i--)
			{
				SystemViewBarBase bar = netbar.ChildBars[i];
				netbar.ChildBars.RemoveAt(i);
				SystemViewStrat.RemoveBar(bar);
				components.Remove(bar);
				bar.Dispose();
			}
		}

		/// <summary>
		/// Panels are marked unedited before removal from their node.
		/// </summary>
		private void RemovePanels(NetworkBar networkBar)
		{
			foreach (SystemViewBarBase bar in networkBar.ChildBars)
			{
				if (bar != null)
				{
					cNetNode netNode = bar.NetNodeModule.NetNode;

					if (netNode != null)
					{
						var panel = netNode.NetNodeViewStrat.GetPanel(bar.NetNodeModule) as ctlControlPanelBase;
						if (panel != null)
						{
							panel.Edited = false;
							netNode.NetNodeViewStrat.RemovePanel(bar.NetNodeModule);
						}
					}
				}
			}
		}

		private void ScrollablePanel_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		private void scrollablePanel_DragDrop(object sender, DragEventArgs e)
		{
			UnpackDropObject(sender, e);
		}

		private void scrollablePanel_DragEnter(object sender, DragEventArgs e)
		{
			if ((e.AllowedEffect &
				DragDropEffects.Link) != 0)
			{
				e.Effect = DragDropEffects.Link;
			}
		}

		private void SelectSingleBarAndNotify(SystemViewBarBase bar, bool setControlPanelFocus = true)
		{
			_selectedBar = bar; // This will bring the device's control panel to the front.
			if (bar != null)
			{
				bar.BarFocused = true;
				if (setControlPanelFocus)
				{
					NotifySelectionChanged(bar);
				}
			}
		}

		/// <summary>
		/// Reads SelectedBars, so bars focused in the groups bar are unfocused too.
		/// </summary>
		private void UnselectAllExcept(SystemViewBarBase bar)
		{
			foreach (SystemViewBarBase vbar in SelectedBars.Where(vbar => vbar != bar))
			{
				vbar.BarFocused = false;
			}
		}

		/// <summary>
		/// Lays out the toolbar, the scrollable panel below it, the devices panel above the groups
		/// bar and the groups panel just under it. For example, a groups bar at Y 120 with height
		/// 20 gives a devices panel 120 high and a groups panel at Y 141.
		/// </summary>
		private void SetControls()
		{
			ViewControlBar.Location = new Point(0, 0);
			ViewControlBar.Width = Width - 3;

			_scrollablePanel.Location = new Point(0, ViewControlBar.Height);
			_scrollablePanel.Size = new Size(Width - 2, Height - ViewControlBar.Height - 1);
			_scrollablePanel.HorizontalScroll.Enabled = false;

			GroupsBar.Width = _scrollablePanel.Width - SystemInformation.VerticalScrollBarWidth - 4;

			LblGroup.Location = new Point(35, LblGroup.Location.Y);

			_devicesPanel.Location = new Point(0, 0);
			_devicesPanel.Width = _scrollablePanel.Width - SystemInformation.VerticalScrollBarWidth;
			_devicesPanel.Height = GroupsBar.Location.Y + _devicesPanel.Location.Y;
			_devicesPanel.HorizontalScroll.Enabled = false;

			_groupsPanel.Location = new Point(0, GroupsBar.Location.Y + 1 + GroupsBar.Height);
			_groupsPanel.Width = _scrollablePanel.Width - SystemInformation.VerticalScrollBarWidth;
			_groupsPanel.HorizontalScroll.Enabled = false;

			GroupsBar.BringToFront();
		}

		/// <summary>
		/// This sets the next available position that the groups bar will occupy, as well as
		/// adjusting the size and location of other child controls.
		/// </summary>
		/// <param name="groupsBarY">
		/// The Y coordinate to use for the location of the groups bar.
		/// </param>
		private void SetGroupsBarLocation(int groupsBarY)
		{
			// No change until the groups bar exists.
			if (GroupsBar != null)
			{
				GroupsBar.Location = new Point(BarMargin, groupsBarY);
				SetControls();
			}
		}

		/// <summary>
		/// Selects the run of bars between anchorBar and selectedBar in their shared container and
		/// unfocuses the rest of that container. Both must be device or module bars, must differ
		/// and must share a container; otherwise nothing changes. With children A, B, C, D, E,
		/// anchor B and a click on D: A is unfocused, B starts the run with D as its end, C and D
		/// are focused, and E is unfocused. The first end met keeps its existing focus.
		/// </summary>
		private void ShiftSelect(SystemViewBarBase selectedBar, Panel thisPanel, SystemViewBarBase anchorBar)
		{
			if ((thisPanel == null) || (selectedBar == null) || (anchorBar == null))
			{
				return;
			}
			if (!(selectedBar is DeviceBarBase) && !(selectedBar is ModuleBarBase))
			{
				return;
			}
			if (!(anchorBar is DeviceBarBase) && !(anchorBar is ModuleBarBase))
			{
				return;
			}
			if (selectedBar == anchorBar)
			{
				return;
			}

			SystemViewBarContainer selectedBarContainer = GetContainerForBar(selectedBar);
			if (selectedBarContainer == null)
			{
				return;
			}
			SystemViewBarContainer anchorBarContainer = GetContainerForBar(anchorBar);
			if (anchorBarContainer == null)
			{
				return;
			}
			// Shift-selection may only take place within a single container
			if (selectedBarContainer != anchorBarContainer)
			{
				return;
			}

			// iterate over all TreeBars in the container bar containing the selectedBar...
			BarListPosition barPosition = BarListPosition.AboveSelection;
			SystemViewBarBase bottomExtreme = null;
			foreach (SystemViewBarBase bar in selectedBarContainer.ChildBars)
			{
				switch (barPosition)
				{
					case BarListPosition.AboveSelection:
						// Look for the selectedBar.
						if ((bar != selectedBar) && (bar != anchorBar))
						{
							bar.BarFocused = false;
						}
						else
						{
							barPosition = BarListPosition.InSelection;
							bottomExtreme = (bar == anchorBar) ? selectedBar : anchorBar;
						}
						break;

					case BarListPosition.InSelection:
						// Set this bar as selected
						bar.BarFocused = true;
						if (bar == bottomExtreme)
						{
							barPosition = BarListPosition.BelowSelection;
						}
						break;

					case BarListPosition.BelowSelection:
						bar.BarFocused = false;
						break;
				}
			}
		}

		/// <summary>
		/// Applies a click to the bars in thisPanel. A left click without modifiers keeps only this
		/// bar, but on an already selected bar only for a Click event type. Ctrl adds the bar,
		/// Shift extends from the anchor, and Ctrl with Shift on an unselected bar also extends. A
		/// right click on a selected bar leaves the selection as it is. On an unselected bar only
		/// Ctrl keeps the other bars.
		/// </summary>
		private void SelectBars(SystemViewBarBase.BarFocusedEventArgs e,
			bool leftClicked, bool rightClicked,
			bool currentIsSelected, bool ctrlKeyHeld, bool shiftKeyHeld,
			SystemViewBarBase bar, Panel thisPanel, SystemViewBarBase shiftSelectAnchorBar)
		{
			bool nothingHeld = !ctrlKeyHeld && !shiftKeyHeld;

			bool ctrlHeld = ctrlKeyHeld && !shiftKeyHeld;

			bool shiftHeld = !ctrlKeyHeld && shiftKeyHeld;

			if (leftClicked)
			{
				if (currentIsSelected)
				{
					if (nothingHeld)
					{
						if (e.MouseEventType == SystemViewBarBase.MouseEventType.Click)
						{
							DeselectAllOtherBars(bar, thisPanel);
						}
						return;
					}

					if (ctrlHeld)
					{
						return;
					}

					if (shiftHeld)
					{
						ShiftSelect(bar, thisPanel, shiftSelectAnchorBar);
						return;
					}
				}
				else
				{
					if (nothingHeld)
					{
						DeselectAllOtherBars(bar, thisPanel);
						return;
					}

					if (ctrlHeld)
					{
						bar.BarFocused = true;
						return;
					}

					if (shiftHeld)
					{
						ShiftSelect(bar, thisPanel, shiftSelectAnchorBar);
						return;
					}

					// we just won't process a shift+ctrl+left-click
					ShiftSelect(bar, thisPanel, shiftSelectAnchorBar);
					return;
				}
			}
			else if (rightClicked)
			{
				if (currentIsSelected)
				{
					if (nothingHeld)
					{
						return;
					}

					if (ctrlHeld)
					{
						return;
					}

					if (shiftHeld)
					{
						return;
					}
				}
				else
				{
					if (nothingHeld)
					{
						DeselectAllOtherBars(bar, thisPanel);
						return;
					}

					if (ctrlHeld)
					{
						bar.BarFocused = true;
						return;
					}

					if (shiftHeld)
					{
						DeselectAllOtherBars(bar, thisPanel);
						return;
					}
					// we just won't process a shift+ctrl+right-click
					DeselectAllOtherBars(bar, thisPanel);
				}
			}
		}

		/// <summary>
		/// Toolbar sort items are checked one at a time, and the order is stored for the current
		/// view mode.
		/// </summary>
		private void SortByDeviceId()
		{
			TbIdSort.Checked = true;
			TbPrstNameSort.Checked = false;
			TbDevNameSort.Checked = false;
			UpdateSortType(TreeSortTypes.Id);
			SortSystemView();
		}

		private void SortByDeviceName()
		{
			TbDevNameSort.Checked = true;
			TbIdSort.Checked = false;
			TbPrstNameSort.Checked = false;
			UpdateSortType(TreeSortTypes.AlphaNum);
			SortSystemView();
		}

		/// <summary>
		/// No toolbar item stands for device type, so all three are unchecked.
		/// </summary>
		private void SortByDeviceType()
		{
			TbDevNameSort.Checked = false;
			TbIdSort.Checked = false;
			TbPrstNameSort.Checked = false;
			UpdateSortType(TreeSortTypes.FimwareModel);
			SortSystemView();
		}

		/// <summary>
		/// Module view's input-name order has no toolbar item.
		/// </summary>
		private void SortByInputName()
		{
			UpdateSortType(TreeSortTypes.BarName);
			SortSystemView();
		}

		private void SortByPresetName()
		{
			TbIdSort.Checked = false;
			TbPrstNameSort.Checked = true;
			TbDevNameSort.Checked = false;
			UpdateSortType(TreeSortTypes.PresetName);
			SortSystemView();
		}

		private void SortChange_Click(object sender, EventArgs e)
		{
			if (sender == TbDevNameSort)
			{
				SortByDeviceName();
			}
			else if (sender == TbIdSort)
			{
				SortByDeviceId();
			}
			else if (sender == TbPrstNameSort)
			{
				SortByPresetName();
			}
		}

		/// <summary>
		/// Stops the timer first. The sort it may run enables the timer again, so pending requests
		/// keep being coalesced into one per second.
		/// </summary>
		private void SortDelayTick()
		{
			_timerSortDelay.Enabled = false;

			if (_sortRequired)
			{
				SortSysView();
			}
		}

		/// <summary>
		/// Lays out all visible bars from top to bottom starting at y = BarMargin, keeps the scroll
		/// position, then puts the groups bar below the last bar. In network view, network bars are
		/// ordered by bar name, by transport type first when GroupNetworksByType is set. Each takes
		/// height - 1 + BarMargin of space, so one 20 pixels high at y 4 moves the cursor to 27.
		/// Errors in network view are traced, and the rest of the method still runs.
		/// </summary>
		private void SortSysView()
		{
			Point position = _scrollablePanel.AutoScrollPosition;
			// Auto-scroll is switched off while bars move and restored at the end.
			_scrollablePanel.AutoScroll = false;

			var locptr = BarMargin;

			if (NetViewType == NetworkViewType.Net)
			{
				try
				{
					var barCmp = new BarComparer { SortType = TreeSortTypes.BarName };
					IOrderedEnumerable<NetworkBar> result = GroupNetworksByType
																? NetworkBars.OrderBy(n1 => n1.VirtualNetwork.NetTransportType).ThenBy(n1 => n1, barCmp)
																: NetworkBars.OrderBy(n1 => n1, barCmp);

					// Device count reported to SetDeviceCountEvent. Module view leaves out the
					// unsupported-devices bar.
					var count = 0;
					foreach (NetworkBar barContainer in result)
					{
						if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
						{
							count += barContainer.ChildBars.Count;
						}
						else
						{
							count += barContainer.ChildBars.Count(bar => !(bar is UnsupportedDevicesBar));
						}

						barContainer.Location = new Point(BarMargin, locptr);
						barContainer.Width = _scrollablePanel.Width - SystemInformation.VerticalScrollBarWidth;
						int height = barContainer.Size.Height;
						locptr += height - 1 + BarMargin;

						// A collapsed network keeps its children in place and unsorted.
						if (!barContainer.BarExpanded)
						{
							continue;
						}

						if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
						{
							List<DeviceBar> deviceBarList =
								barContainer.ChildBars.Select(bar => bar as DeviceBar).ToList();
							if (deviceBarList != null && deviceBarList.Count > 0)
							{
								if (DevicesViewSortOrder == TreeSortTypes.FimwareModel)
								{
									// Keys sort descending, so the bar with the greatest key is
									// laid out first at the top. The child list is then rewritten
									// in this order.
									deviceBarList = deviceBarList.OrderByDescending(n1 => n1.NetNodeModule.NetNode.Model)
										.ThenByDescending(n1 => n1.DeviceName).ToList();
								}
								else if (DevicesViewSortOrder == TreeSortTypes.AlphaNum)
								{
									deviceBarList = deviceBarList.OrderByDescending(n1 => n1.DeviceName)
										.ThenByDescending(n1 => n1.NetNodeModule.NetNode.Model).ToList();
								}
								RepositionBars(BarMargin, ref locptr, ref height, deviceBarList);
							}
							barContainer.ChildBars.Clear();
							barContainer.ChildBars.AddRange(deviceBarList);
						}
						else // NGIN 2.0 Mode
						{
							// In module view the unsupported-devices summary comes first, followed
							// by the sorted module bars.
							List<UnsupportedDevicesBar> unsupportedBarList =
								barContainer.ChildBars.OfType<UnsupportedDevicesBar>().ToList();
							if (unsupportedBarList != null && unsupportedBarList.Count > 0)
							{
								RepositionBars(BarMargin, ref locptr, ref height, unsupportedBarList);
							}

							List<ModuleBar> moduleBarList =
								barContainer.ChildBars.OfType<ModuleBar>().ToList();

							if (moduleBarList != null && moduleBarList.Count > 0)
							{
								if (ModulesViewSortOrder == TreeSortTypes.AlphaNum)
								{
									moduleBarList = moduleBarList.OrderByDescending(n1 => n1.DeviceName)
										.ThenByDescending(n1 => n1.ModuleName)
										.ThenByDescending(n1 => n1.NetNodeModule.ModuleIndex).ToList();
								}
								else if (ModulesViewSortOrder == TreeSortTypes.BarName)
								{
									moduleBarList = moduleBarList.OrderByDescending(n1 => n1.ModuleName)
										.ThenByDescending(n1 => n1.NetNodeModule.ModuleIndex)
										.ThenByDescending(n1 => n1.DeviceName).ToList();
								}

								RepositionBars(BarMargin, ref locptr, ref height, moduleBarList);
							}
							barContainer.ChildBars.Clear();
							barContainer.ChildBars.AddRange(unsupportedBarList);
							barContainer.ChildBars.AddRange(moduleBarList);
						}
						barContainer.Invalidate();
					}

					if (SetDeviceCountEvent != null)
					{
						SetDeviceCountEvent(this, new DeviceCountEventArgs(count));
					}
				}
				catch (Exception ex)
				{
					PodConst.PodConst.TraceWriteLine(@"SystemView.SortSysView: sorting failed.");
					PodConst.PodConst.TraceWriteLine(ex);
				}
			}
			else if (NetViewType == NetworkViewType.None)
			{
				foreach (SystemViewBarBase bar in SystemViewStrat.SystemViewBars)
				{
					bar.Location = new Point(BarMargin + TreeItemIndentation, locptr);
					locptr += bar.Height - 1 + BarMargin;
					bar.Invalidate();
				}
			}
			else if (NetViewType == NetworkViewType.Rack)
			{
				if (RackBars != null)
				{
					UpdateRackBars();
					foreach (RackBar netbar in RackBars)
					{
						netbar.Location = new Point(BarMargin, locptr);
						netbar.Width = Width - 3;
						locptr += netbar.Size.Height - 1 + BarMargin;

						foreach (DeviceBar bar in netbar.ChildBars.OfType<DeviceBar>())
						{
							bar.Location = new Point(BarMargin + TreeItemIndentation, locptr);
							locptr += bar.Height - 1;
							bar.Invalidate();
						}

						netbar.Invalidate();
					}
				}
			}

			SetGroupsBarLocation(locptr);
			// AutoScrollPosition reads back negative offsets but is set with positive ones, hence
			// the negated Y.
			_scrollablePanel.AutoScrollPosition = new Point(position.X, -position.Y);
			_scrollablePanel.AutoScroll = true;
			_sortRequired = false;
			if (_timerSortDelay != null)
			{
				_timerSortDelay.Enabled = true;
			}
		}

		/// <summary>
		/// While online, module bars whose outputs are not routed are hidden and take no space.
		/// itemHeight ends as the height of the last bar placed.
		/// </summary>
		private void RepositionBars(int xloc, ref int yloc, ref int itemHeight, IEnumerable<ItemBar> itemBars)
		{
			foreach (ItemBar bar in itemBars)
			{
				var barBase = bar as ModuleBarBase;
				if (barBase != null && Online)
				{
					barBase.Visible = barBase.HasOutputsRouted == true;
					if (!barBase.Visible)
					{
						continue;
					}
				}

				itemHeight = RepositionBar(xloc, ref yloc, bar);
			}
		}

		/// <summary>
		/// Moves the bar only when its position changed, and returns its height. The cursor
		/// advances by height - 1 + BarMargin.
		/// </summary>
		private static int RepositionBar(int xloc, ref int yloc, ItemBar bar)
		{
			Point oldPoint = bar.Location;
			var newPoint = new Point(xloc + TreeItemIndentation, yloc);

			if (newPoint.X != oldPoint.X || newPoint.Y != oldPoint.Y)
			{
				bar.Location = newPoint;
				bar.Invalidate();
			}
			int itemHeight = bar.Height;
			yloc += itemHeight - 1 + BarMargin;
			bar.Invalidate();

			return itemHeight;
		}

		private void SplitPanel_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		private void SystemView_Click(object sender, EventArgs e)
		{
			SystemViewIsCurrent = true;
		}

		private void SystemView_Resize(object sender, EventArgs e)
		{
			RefreshSystemView();
		}

		/// <summary>
		/// A left press records a drag-threshold rectangle of DragSize centred on the press point,
		/// and the press position in this control's coordinates. With a 4 by 4 drag size, a press
		/// at (100, 50) gives a rectangle starting at (98, 48).
		/// </summary>
		private void SysViewMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				MouseDownRect = new Rectangle(new Point(e.X - (SystemInformation.DragSize.Width / 2),
													e.Y - (SystemInformation.DragSize.Height / 2)),
											SystemInformation.DragSize);
				LastMouseDownPoint = PointToClient(Cursor.Position);
			}
		}

		/// <summary>
		/// Once the left button is held and the pointer leaves that rectangle, the bar under the
		/// recorded press point starts a drag.
		/// </summary>
		private void SysViewMouseMove(MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left
				&& MouseDownRect != Rectangle.Empty)
			{
				if (!MouseDownRect.Contains(e.X, e.Y))
				{
					SystemViewBarBase bar = GetBarAtPoint(LastMouseDownPoint);
					if (bar != null && bar.Parent != null)
					{
						DeviceBarMouseMove(this, bar);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the clicked mode is already current. Otherwise it records the
		/// requested mode in cNetNode and raises DevicesViewTypeChangeEvent.
		/// </summary>
		private void tbDevMod_Click(object sender, EventArgs e)
		{
			if ((sender == TbDevices && cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView) ||
				(sender == TbModules && cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView))
				return;

			if (sender == TbDevices)
			{
				cNetNode.DevicesViewChangeState = DevicesViewChangeState.DeviceView;
			}
			else if (sender == TbModules)
			{
				cNetNode.DevicesViewChangeState = DevicesViewChangeState.ModuleView;
			}

			if (DevicesViewTypeChangeEvent != null)
			{
				DevicesViewTypeChangeEvent(this, new DevicesViewTypeChangeEventArgs(cNetNode.DevicesViewType));
			}
		}

		/// <summary>
		/// Takes the dragged bar from the drop data, a DeviceBar in device view or a ModuleBar
		/// otherwise, and handles it as a drag onto the sender. Data without that type does
		/// nothing.
		/// </summary>
		private void UnpackDropObject(object sender, DragEventArgs e)
		{
			SystemViewBarBase bar;
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				bar = (SystemViewBarBase)e.Data.GetData(typeof(DeviceBar));
			}
			else
			{
				bar = (SystemViewBarBase)e.Data.GetData(typeof(ModuleBar));
			}
			if (bar != null)
			{
				DeviceBarMouseMove(sender, bar);
			}
		}

		/// <summary>
		/// Rebuilds the rack bars from scratch. The old ones leave the panel, and one RackBar is
		/// made per distinct RackLocation, in the order the device bars are met. Module view
		/// produces no rack bars.
		/// </summary>
		private void UpdateRackBars()
		{
			if (RackBars != null)
			{
				foreach (RackBar bar in RackBars)
				{
					_devicesPanel.Controls.Remove(bar);
				}
				RackBars.Clear();

				if (SystemViewStrat.GetViewType() == DevicesViewType.DeviceView)
				{
					foreach (DeviceBar bar in SystemViewStrat.SystemViewBars.OfType<DeviceBar>())
					{
						RackBar rackBar = GetRackBar(bar.RackLocation);
						if (rackBar == null)
						{
							rackBar = new RackBar(bar.RackLocation);
							RackBars.Add(rackBar);
							_devicesPanel.Controls.Add(rackBar);
						}

						rackBar.ChildBars.Add(bar);
					}
				}
			}
		}

		/// <summary>
		/// The sort-order setters rebuild the sort submenu, and the matching event tells the host
		/// about the new order.
		/// </summary>
		private void UpdateSortType(TreeSortTypes type)
		{
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				DevicesViewSortOrder = type;
				if (ChangeDevicesViewSortTypeEvent != null)
					ChangeDevicesViewSortTypeEvent(DevicesViewSortOrder);
			}
			else if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView)
			{
				ModulesViewSortOrder = type;
				if (ChangeModulesViewSortTypeEvent != null)
					ChangeModulesViewSortTypeEvent(ModulesViewSortOrder);
			}
		}

		/// <summary>
		/// Keeps the two toggles exclusive. Since both toggle on click, clicking the checked one
		/// leaves neither checked, and the view then lists bars without containers.
		/// </summary>
		private void viewChange_Click(object sender, EventArgs e)
		{
			if (sender == TbNetView)
			{
				TbRackView.Checked = false;
			}
			else if (sender == TbRackView)
			{
				TbNetView.Checked = false;
			}


			NetworkViewType newView;
			if (TbRackView.Checked)
			{
				newView = NetworkViewType.Rack;
			}
			else if (TbNetView.Checked)
			{
				newView = NetworkViewType.Net;
			}
			else
			{
				newView = NetworkViewType.None;
			}

			ChangeView(newView);
		}

		/// <summary>
		/// Sends one wink request per node. It skips a node only when it repeats the previous bar's
		/// node, as consecutive input bars of one node do. Application.DoEvents lets pending window
		/// messages run between requests.
		/// </summary>
		private void WinkNetworkGroup(object sender, NetworkBar bar)
		{
			cNetNode lastNetnode = null;
			foreach (SystemViewBarBase deviceBar in bar.ChildBars.Where(device => device.NetNodeModule.NetNode != null))
			{
				if (deviceBar.NetNodeModule != null)
				{
					cNetNode n = deviceBar.NetNodeModule.NetNode;
					if (n != null
						&& lastNetnode != n)
					{
						RoutingWinkEvent(sender,
										new RoutingWinkEventArgs(n.DeviceHandle));

						lastNetnode = n;
						Application.DoEvents();
					}
				}
			}
		}

		#endregion Private Methods

		#region Device/Controlpanel Interactions

		/// <summary>
		/// Passes false so selecting the bar does not raise SetPanelFocusEvent for the panel that
		/// triggered it.
		/// </summary>
		public void SetSelectedBarForControlPanel(ctlControlPanelBase deviceControlPanel)
		{
			SystemViewBarBase bar = FindBarForControlPanel(deviceControlPanel);

			if (bar != null)
			{
				ClearSelectionAndSetSelectedBarAndNotify(bar, false);
			}
		}

		/// <summary>
		/// Null when there is no strategy or bar list, or when no bar reports this control panel.
		/// </summary>
		private SystemViewBarBase FindBarForControlPanel(ctlControlPanelBase controlPanel)
		{
			if ((SystemViewStrat == null) || (SystemViewStrat.SystemViewBars == null))
			{
				return null;
			}
			return
				SystemViewStrat.SystemViewBars.FirstOrDefault(bar => bar.ControlPanel == controlPanel);
		}

		#endregion

		public bool HasLaunchedDeviceGroups
		{
			get
			{
				return GroupsBar.HasLaunchedDeviceGroups;
			}
		}

		/// <summary>
		/// Reads the field rather than EthernetBar, so the flag is dropped instead of creating an
		/// Ethernet bar when none exists.
		/// </summary>
		public bool DevicesDiscoveredWithInvalidAddress
		{
			set
			{
				if (_ethernetBar != null)
				{
					_ethernetBar.DevicesDiscoveredWithInvalidAddress = value;
				}
			}
		}

		/// <summary>
		/// Same rule: ignored when no Ethernet bar exists.
		/// </summary>
		public bool DevicesDiscoveredSameIPAddress
		{
			set
			{
				if (_ethernetBar != null)
				{
					_ethernetBar.DevicesDiscoveredSameIpAddress = value;
				}
			}
		}
	}
}

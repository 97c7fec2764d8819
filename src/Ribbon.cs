/*
 * A WPF ribbon control that passes palette check box toggles and layout menu choices to the editor
 * UI through a shared StimulusProfileUIGlobalEvent object, and applies the palette and workspace
 * updates that come back addressed to the ribbon. SetClass must be assigned before any click or
 * toggle handler runs, because every outgoing message is fired through that object. Assigning it
 * again moves the subscription to the new object. A dictionary built in the constructor pairs each
 * view check box with a GlobalCommands value. Toggles use it as a forward lookup, and incoming
 * updates search it in reverse. The quick access toolbar layout is loaded and saved through the
 * QuickAccessToolbar helper.
 */
using NationalInstruments.VeriStand.CommonUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

using System.Xaml;
using System.Windows.Media.Animation;

namespace NationalInstruments.VeriStand.StimulusEditor
{
	/// <summary>
	/// Interaction logic for Ribbon.xaml
	/// </summary>
	#region AssemblySticking

	public partial class Ribbon : UserControl, IContextHelp , INotifyPropertyChanged
	{
		#region Dependency Properties

		/// <summary>
		/// Two-way by default; its change callback relabels the primitives palette check box.
		/// </summary>
		public static readonly DependencyProperty BuiltInPaletteTitleProperty = DependencyProperty.Register("BuiltInPaletteTitle", typeof(string), typeof(Ribbon),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BuiltInPaletteTitleChanged));

		public string BuiltInPaletteTitle
		{
			get { return (string)GetValue(BuiltInPaletteTitleProperty); }
			set { SetValue(BuiltInPaletteTitleProperty, value); }
		}

		static void BuiltInPaletteTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Ribbon sender = d as Ribbon;
			if (sender != null)
			{
				// A null or empty title leaves the label and Uid unchanged. For example,
				// "Primitives" gives Label "Primitives" and Uid "Ribbon Primitives".
				if (!string.IsNullOrEmpty((string)e.NewValue))
				{
					sender.UI_Ribbon_Group_View_ViewPrimitives.Label = (string)e.NewValue;
					sender.UI_Ribbon_Group_View_ViewPrimitives.Uid = "Ribbon " + (string)e.NewValue;
				}
			}
		}


		/// <summary>
		/// RunStatusFlag and PauseStatusFlag are two-way by default; the constructor makes this
		/// control the DataContext of the home, execution and view groups so their bindings can
		/// reach these properties.
		/// </summary>
		public static readonly DependencyProperty RunStatusFlagProperty = DependencyProperty.Register("RunStatusFlag", typeof(Boolean), typeof(Ribbon),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool RunStatusFlag
		{
			get { return (bool)GetValue(RunStatusFlagProperty); }
			set { SetValue(RunStatusFlagProperty, value); }
		}

		public static readonly DependencyProperty PauseStatusFlagProperty = DependencyProperty.Register("PauseStatusFlag", typeof(Boolean), typeof(Ribbon),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool PauseStatusFlag
		{
			get { return (bool)GetValue(PauseStatusFlagProperty); }
			set { SetValue(PauseStatusFlagProperty, value); }
		}
		#endregion

		// Internal Members
		#region InternalMembers

		StimulusProfileUIGlobalEvent stimulusProfileUIGlobalEvent;
		List<MostRecentFile> mostRecentTemplates = new List<MostRecentFile> { };
		/// <summary>
		/// Dictionary Reference to Ribbon Button to GlobalCommands check box and vice versa
		/// </summary>
		Dictionary<RibbonCheckBox, GlobalCommands> _ribbonButtonIdDictionary;
		#endregion
		#region Initialization
		public Ribbon()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because the check box fields used as keys are
			// created there.
			InitializeDictionary();
			// The grid binds to the SPEOptions singleton, while the three groups below override
			// that DataContext with this control.
			UI_Grid.DataContext = SPEOptions.Instance;
			UI_Ribbon_Group_Operate_Home.DataContext = this;
			UI_Ribbon_Group_Operate_Execution.DataContext = this;
			UI_Ribbon_Group_View.DataContext = this;
		}

		public List<MostRecentFile> MostRecentTemplates
		{
			get { return this.mostRecentTemplates; }
			// Only replacing the list raises PropertyChanged; adding items to the existing List
			// raises nothing.
			set
			{
				mostRecentTemplates = value;
				NotifyPropertyChanged("MostRecentTemplates");
			}
		}



		/// <summary>
		/// Setter Function
		/// </summary>
		public object SetClass
		{
			set
			{
				// The previous object is unsubscribed before the new one is stored, so repeated
				// assignment never leaves two subscriptions. Any exception, including a failed
				// cast, is rethrown as a plain Exception with a fixed message, and the original is
				// dropped.
				try
				{
					if (stimulusProfileUIGlobalEvent != null)
					{
						UnregisterRibbonButtonPressedEvents();
					}

					stimulusProfileUIGlobalEvent = (StimulusProfileUIGlobalEvent)value;
					RegisterRibbonButtonPressedEvents();
				}
				catch (Exception)
				{
					throw new Exception("SetClass expects an object of type EventRibbonButton");
				}
			}
		}

		#endregion //Initialization
		#region Internal Methods

		void InitializeDictionary()
		{
			_ribbonButtonIdDictionary = new Dictionary<RibbonCheckBox, GlobalCommands>();

			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewContextHelp, GlobalCommands.Palette_ContextHelp);
			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewPrimitives, GlobalCommands.Palette_Primitives);
			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewProperties, GlobalCommands.Palette_Properties);
			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewSequences, GlobalCommands.Palette_Sequences);
			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewWarnings, GlobalCommands.Palette_WarningError);
			_ribbonButtonIdDictionary.Add(UI_Ribbon_Group_View_ViewGSW, GlobalCommands.Document_GSW);
		}


		internal void RegisterRibbonButtonPressedEvents()
		{
			this.stimulusProfileUIGlobalEvent.GlobalEvent += new EventHandler<GlobalEventArgs>(OnRibbonUpdateAction);
		}


		internal void UnregisterRibbonButtonPressedEvents()
		{
			// Removing a fresh delegate works because C# delegates compare equal when target and
			// method match.
			this.stimulusProfileUIGlobalEvent.GlobalEvent -= new EventHandler<GlobalEventArgs>(OnRibbonUpdateAction);
		}

		private void UI_Ribbon_Group_NewLayout_SaveAsLayout_Click(object sender, RoutedEventArgs e)
		{


			// SaveWorkspace carries an empty name array and is addressed to the editor UI, which
			// decides what to save.
			RibbonDataWorkspace workspace = new RibbonDataWorkspace(GlobalCommands.SaveWorkspace, new string[0]);
			this.stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.Ribbon, Target.StimulusProfileEditorUI, string.Empty, workspace);

		}
		private void UI_Ribbon_Group_Layout_ActiveLayout_Click(object sender, RoutedEventArgs e)
		{
			// Header holds the workspace name string that PopulateWorkspaces assigned to each
			// item.
			RibbonMenuItem layoutItem = e.OriginalSource as RibbonMenuItem;
			if (layoutItem != null)
			{
				ActiveLayoutUpdate((string)layoutItem.Header);
			}
		}
		private void OnRibbonUpdateAction(object sender, GlobalEventArgs e)
		{
			// Only messages whose Receiver is the ribbon are handled; all other targets fall
			// through silently.
			switch (e.Receiver)
			{
				case Target.Ribbon:
					if (e.NewValue is RibbonDataPalette)
					{
						RibbonDataPalette paletteData = (RibbonDataPalette)e.NewValue;
						// Reverse lookup: the command named in the update selects which check box
						// to set.
						FindCheckBoxReferenceInDictionary(paletteData.buttonID).IsChecked = paletteData.value;
					}
					else if (e.NewValue is RibbonDataWorkspace)
					{
						RibbonDataWorkspace ribbonData = (RibbonDataWorkspace)e.NewValue;
						switch (ribbonData.command)
						{
							case GlobalCommands.PopulateWorkspaces:
								// Clearing first means a repeated PopulateWorkspaces replaces the
								// menu instead of appending duplicates.
								UI_Ribbon_Group_Layout_ActiveLayout.Items.Clear();
								foreach (var workspace in ribbonData.workspace)
								{
									RibbonMenuItem item = new RibbonMenuItem();
									// Each generated item shares one click handler, which reads
									// the name back from the item's Header.
									item.Click += new RoutedEventHandler(UI_Ribbon_Group_Layout_ActiveLayout_Click);
									item.Header = workspace;
									UI_Ribbon_Group_Layout_ActiveLayout.Items.Add(item);
								}
								break;
							default:
								break;
						}
					}
					break;
			}
		}

		private void UI_Ribbon_Group_View_ValueChanged(object sender, RoutedEventArgs e)
		{
			RibbonCheckBox ribbonCheckbox = sender as RibbonCheckBox;
			if (ribbonCheckbox != null)
			{
				// Forward lookup: the toggled box yields its command, and the new checked state is
				// sent to the editor UI.
				RibbonDataPalette data = new RibbonDataPalette(_ribbonButtonIdDictionary[ribbonCheckbox], (bool)ribbonCheckbox.IsChecked);
				this.stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.Ribbon, Target.StimulusProfileEditorUI, null, data);
			}
		}

		/// <summary>
		/// A file picked in the recent-files list opens through the editor's Open binding.
		/// </summary>
		private void MostRecentFileSelected(object sender, FileSelectionChangedEventArgs e)
		{
			// The file path is passed as the Open command parameter, routed from this control.
			ApplicationCommands.Open.Execute(e.FilePath, this);
		}

		/// <summary>
		/// Linear search over the dictionary entries; returns the first box whose command matches,
		/// or null when none does.
		/// </summary>
		private RibbonCheckBox FindCheckBoxReferenceInDictionary(GlobalCommands id)
		{
			foreach (var item in _ribbonButtonIdDictionary)
			{
				if (item.Value == id)
				{
					return item.Key;
				}
			}
			return null;
		}


		private void ActiveLayoutUpdate(string layoutName)
		{


			// The chosen layout name travels as a single-element array.
			RibbonDataWorkspace workspace = new RibbonDataWorkspace(GlobalCommands.SetActiveWorkspace, new string[] { layoutName });
			this.stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.Ribbon, Target.StimulusProfileEditorUI, string.Empty, workspace);
		}


		#endregion //Internal Methods

		#region Public Methods
		/// <summary>
		/// To reassemble quick access toolbar from the saved layout.
		/// </summary>
		public void LoadQuickAccessToolbar()
		{
			if (UI_Ribbon_Main.QuickAccessToolBar == null)  // QuickAccessToolbar should never be null.
			{
				RibbonQuickAccessToolBar quickAccessToolBar = new RibbonQuickAccessToolBar();
				QuickAccessToolbar.LoadQatItems(quickAccessToolBar, this.UI_Ribbon_Main);
				UI_Ribbon_Main.QuickAccessToolBar = quickAccessToolBar;
				UI_Ribbon_Main.QuickAccessToolBar.IsOverflowOpen = true;
			}
			else
			{
				QuickAccessToolbar.LoadQatItems(UI_Ribbon_Main.QuickAccessToolBar, this.UI_Ribbon_Main);
			}

			// After loading, the named presenter in the ribbon template gets a 2-unit top margin;
			// if the template has no such part, nothing changes.
			ContentPresenter cp = UI_Ribbon_Main.Template.FindName("QatTopHostContentPresenter", UI_Ribbon_Main) as ContentPresenter;
			if (cp != null)
				cp.Margin = new Thickness(0, 2, 0, 0);
		}
		/// <summary>
		/// To save quick access tool bar layout
		/// </summary>
		public void SavequickAccessToolbar()
		{
			// Saves whatever toolbar the ribbon currently holds.
			QuickAccessToolbar.SaveQatItems(this.UI_Ribbon_Main.QuickAccessToolBar, this.UI_Ribbon_Main);
		}


		#endregion

		#region INotify_PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised only when a listener is attached.
		/// </summary>
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		#endregion

	}
	#endregion AssemblySticking
}

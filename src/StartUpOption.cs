/*
 * A startup dialog that lists two XAML page names and stores the chosen one in the public
 * selection field. Callers read selection after the window closes. It stays an empty string if the
 * window closes with nothing selected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Animation;



namespace NationalInstruments.VeriStand.StimulusEditor
{
	/// <summary>
	/// Interaction logic for StartUpOption.xaml
	/// </summary>
	public partial class StartUpOption : Window
	{

		#region Internal Members

		public string selection = string.Empty;
		ObservableCollection<XAMLData> _xaml = new ObservableCollection<XAMLData>();

		#endregion

		public StartUpOption()
		{
			InitializeComponent();
			// The list is bound before the items are added; the ObservableCollection pushes each
			// addition to the list box.
			UI_Listbox.ItemsSource = _xaml;
			_xaml.Add(new XAMLData("MainWindow.xaml"));
			_xaml.Add(new XAMLData("StimulusProfileEditorUI.xaml"));
			// Index 1 preselects the second entry.
			UI_Listbox.SelectedIndex = 1;
		}

		

		
		private void UI_Listbox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			XAMLData xaml = UI_Listbox.SelectedItem as XAMLData;
			// A double-click with no selection keeps the window open, while OK closes it
			// regardless.
			if (xaml == null)
			{
				return;
			}
			selection = xaml.Name;
			Close();
		}

		private void UI_OkButton_Click(object sender, RoutedEventArgs e)
		{
			XAMLData xaml = UI_Listbox.SelectedItem as XAMLData;
			if (xaml != null)
			{
				selection = xaml.Name;
			}
			Close();
		}

	}
}

/*
 * A list box item holding one Name string, with change notification so bound text follows later
 * edits.
 */
using System;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
	/// <summary>
	/// XAMLData class is used to bind to Listbox
	/// </summary>
	public class XAMLData : INotifyPropertyChanged
	{
		string name = string.Empty;

		public string Name
		{
			get { return name; }
			set { name = value; NotifyPropertyChanged("Name"); }
		}

		#region INotify_PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		#endregion
		/// <summary>
		/// Setting the name goes through the property, which raises PropertyChanged, though no
		/// listener can be attached yet.
		/// </summary>
		public XAMLData(string name)
		{
			Name = name;
		}
	}
}

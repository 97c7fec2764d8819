/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-declared layout, adding
 * no logic or state of its own.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for ImportedChannelPropertiesIndicator.xaml
    /// </summary>
    public partial class ImportedChannelPropertiesIndicator : UserControl
    {
        #region construction

        /// <summary>
        /// Default .ctor
        /// </summary>
        public ImportedChannelPropertiesIndicator()
        {
            // Builds the visual tree defined in the XAML; no other setup follows it.
            InitializeComponent();
        }

        #endregion
    }
}

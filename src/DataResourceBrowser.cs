/*
 * Lets the user set a DataResource either as a constant DataValue or as a system definition
 * channel. The view model keeps the last constant and the last channel apart, so switching modes
 * brings back whatever that mode held before. Each new Value goes to the matching view-model slot
 * and checks the matching radio button. The control follows the PropertyChanged event of whichever
 * resource is current.
 */
#pragma warning disable 1591
namespace NationalInstruments.VeriStand.StimulusEditor {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using NationalInstruments.VeriStand.CommonUI;
    using NationalInstruments.VeriStand.Data;
    using NationalInstruments.VeriStand.SystemDefinitionAPI;
    using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;

    /// <summary>
    /// DataResourceBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class DataResourceBrowser : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Holds the constant and the channel in separate properties, so choosing one mode never
        /// throws away the value kept for the other.
        /// </summary>
        private DataResourceBrowserViewModel viewModel;
        
        /// <summary>
        /// Two-way by default, so edits made here flow back to a bound source without the binding
        /// saying so; ValueValueChanged runs on each change.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DataResource), typeof(DataResourceBrowser), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ValueValueChanged)));

        public DataResourceBrowser() {
            this.viewModel = new DataResourceBrowserViewModel();
            // An empty channel resource is set up at once, so switching to channel mode before any
            // Value arrives still yields a non-null resource.
            this.viewModel.Channel = new SystemDefinitionChannelResource();
            this.InitializeComponent();
            // Only the inner browser gets the view model; the control's own DataContext is left to
            // the host, and SwitchedToConstant reads it as an ObjectPropertyItem.
            this.UI_DataValuesBrowser.DataContext = this.viewModel;
        }

        /// <summary>
        ///Gets or sets a value of <see cref="NationalInstruments.VeriStand.Data.DataValue">DataValue</see> or <see cref="NationalInstruments.VeriStand.Data.SystemDefinitionChannelResource">SystemDefinitionChannelResource</see>.
        ///</summary>
        public DataResource Value
        {
            get { return (DataResource)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Reuses the last constant if one exists; otherwise it picks a type. For example, a
        /// parameter assignment whose parent RealTimeSequenceCallStep has a boolean output
        /// evaluation gets a BooleanValue, and every other case gets a DoubleValue.
        /// </summary>
        private void SwitchedToConstant(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.viewModel.Data == null)
            {
                ObjectPropertyItem item = this.DataContext as ObjectPropertyItem;
                if (item != null)
                {
                    //set the data type based on it's evaluation type
                    RealTimeSequenceCallParameterAssignment rtseqParam = item.owningObject as RealTimeSequenceCallParameterAssignment;
                    if (rtseqParam != null && rtseqParam.Parent is RealTimeSequenceCallStep)
                    {
                        RealTimeSequenceCallStep rtseqCallStep = rtseqParam.Parent as RealTimeSequenceCallStep;
                        if (rtseqCallStep.OutputEvaluationType == EvaluationType.BooleanEvaluation)
                            this.viewModel.Data = new BooleanValue();
                    }
                }
                if (this.viewModel.Data == null)
                    this.viewModel.Data = new DoubleValue();
            }
            // Setting Value runs ValueValueChanged, which writes the same constant back into the
            // view model and checks UI_Constant.
            this.Value = this.viewModel.Data;
        }

        private void SwitchedToChannel(object sender, System.Windows.RoutedEventArgs e)
        {
            // Publishes the channel kept from earlier, or the empty one made in the constructor.
            this.Value = this.viewModel.Channel;
        }

        private static void ValueValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataResource newResource = (DataResource)e.NewValue;
            DataResource oldResource = (DataResource)e.OldValue;
            DataResourceBrowser browser = (DataResourceBrowser)d;

            // A null new value takes the else branch, so it clears Data and checks the constant
            // button.
            if (newResource is SystemDefinitionChannelResource)
            {
                browser.viewModel.Channel = (SystemDefinitionChannelResource)newResource;
                browser.UI_Channel.IsChecked = true;
            }
            else
            {
                browser.viewModel.Data = (DataValue)newResource;
                browser.UI_Constant.IsChecked = true;
            }

            // Moves the PropertyChanged subscription from the old resource to the new one, so only
            // edits inside the current resource reach OnValuePropertyChanged.
            if(oldResource != null)
            {
                oldResource.PropertyChanged -= browser.OnValuePropertyChanged;
            }
            if(newResource != null)
            {
                newResource.PropertyChanged += browser.OnValuePropertyChanged;
            }
        }

        private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // We treat the DataResource as an immutable object,
            // so we simply internally reset the property's value to itself so that
            // the new property value will be propagated to the ViewModel.
            Value = Value;
        }

        private static void DefaultValueValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataValue newValue = (DataValue)e.NewValue;
            DataResourceBrowser browser = (DataResourceBrowser)d;
            // Seeds the constant only when none is held yet; an existing constant is never
            // overwritten.
            if (browser.viewModel.Data == null)
            {
                browser.viewModel.Data = newValue;
            }
        }
    }

    /// <summary>
    /// The view model of DataResourceBrowser.
    /// </summary>
    internal class DataResourceBrowserViewModel : System.ComponentModel.INotifyPropertyChanged {
        
        // <summary>Data backing store</summary>
        private NationalInstruments.VeriStand.Data.DataValue data;
        
        // <summary>Initializes a new instance of the DataResourceBrowserViewModel class</summary>
        public DataResourceBrowserViewModel(){
        }
        
        // <summary>this.Value's Data property</summary>
        public NationalInstruments.VeriStand.Data.DataValue Data{ get{ return this.data; } set { if (this.data != value) { this.data = value; this.NotifyPropertyChanged("Data"); } } }

        /// <summary>
        /// Backing store for the channel; as with Data, the setter raises PropertyChanged only when
        /// the reference differs.
        /// </summary>
        private NationalInstruments.VeriStand.Data.SystemDefinitionChannelResource channel;
        public NationalInstruments.VeriStand.Data.SystemDefinitionChannelResource Channel { get { return this.channel; } set { if (this.channel != value) { this.channel = value; this.NotifyPropertyChanged("Channel"); } } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(String info) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
#pragma warning restore 1591

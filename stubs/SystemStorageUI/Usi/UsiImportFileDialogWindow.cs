// Stand-in for the host platform's channel data import dialog: lists a file's channels to pick, with range and scale.
namespace NationalInstruments.VeriStand.UsiDotNetApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.CBSCommon.UsiDotNetApi;

    /// <summary>The channels picked in a file, the range of values to take and the scale to apply.</summary>
    public class ChannelDataReplayObject
    {
        public IEnumerable<ChannelObject> Channels { get; internal set; }

        public string FilePath { get; internal set; }

        public bool IsSubsetLengthSelected { get; internal set; }

        public int Length { get; internal set; }

        public int Offset { get; internal set; }

        public double LinearScale { get; internal set; }

        public double MultiplicativeScale { get; internal set; }
    }

    public class UsiImportFileDialogWindow : Window, IDisposable
    {
        private readonly ListBox channelList = new ListBox { SelectionMode = SelectionMode.Extended, Height = 200, DisplayMemberPath = "ChannelName" };
        private readonly TextBox offset = new TextBox { Text = "0" };
        private readonly TextBox length = new TextBox();
        private readonly TextBox linearScale = new TextBox { Text = "0" };
        private readonly TextBox multiplicativeScale = new TextBox { Text = "1" };
        private string fileName;

        public UsiImportFileDialogWindow()
        {
            Title = "Import Channel Data";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = "Channels" });
            panel.Children.Add(channelList);
            foreach (Tuple<string, TextBox> field in new[]
            {
                Tuple.Create("First value (offset)", offset),
                Tuple.Create("Number of values (empty: all)", length),
                Tuple.Create("Scale offset", linearScale),
                Tuple.Create("Scale factor", multiplicativeScale)
            })
            {
                panel.Children.Add(new TextBlock { Text = field.Item1, Margin = new Thickness(0, 4, 0, 0) });
                panel.Children.Add(field.Item2);
            }
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(4) };
            ok.Click += OkClicked;
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75, Margin = new Thickness(4) };
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } });
            Content = panel;
        }

        /// <summary>Setting it reads the file's channels; a file that cannot be read sets IsInvalidFile.</summary>
        public string UsiFileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                try
                {
                    channelList.ItemsSource = UsiFile.ReadChannels(value);
                    IsInvalidFile = false;
                }
                catch (Exception)
                {
                    channelList.ItemsSource = null;
                    IsInvalidFile = true;
                }
            }
        }

        public bool IsInvalidFile { get; private set; }

        public ChannelDataReplayObject Result { get; private set; }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            int first, count = 0;
            double add, factor;
            bool subset = length.Text.Trim().Length > 0;
            if (!int.TryParse(offset.Text, out first) || (subset && !int.TryParse(length.Text, out count))
                || !double.TryParse(linearScale.Text, out add) || !double.TryParse(multiplicativeScale.Text, out factor))
            {
                return;
            }
            Result = new ChannelDataReplayObject
            {
                Channels = channelList.SelectedItems.Cast<ChannelObject>().ToArray(),
                FilePath = fileName,
                IsSubsetLengthSelected = subset,
                Length = count,
                Offset = first,
                LinearScale = add,
                MultiplicativeScale = factor
            };
            DialogResult = true;
        }

        /// <summary>The window holds nothing that needs freeing.</summary>
        public void Dispose()
        {
        }
    }
}

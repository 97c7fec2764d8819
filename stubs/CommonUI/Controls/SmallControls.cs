// Stand-in for the host platform's small controls: search box, file path box, formatted text viewer, busy overlay.
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VeriStand.CommonUI
{
    public class TextInputChangedEventArgs : EventArgs
    {
        public string NewValue { get; set; }
    }

    public class SearchInput : UserControl
    {
        public SearchInput()
        {
            TextBox box = new TextBox();
            box.TextChanged += (sender, e) =>
            {
                if (SearchTextHasChanged != null)
                {
                    SearchTextHasChanged(this, new TextInputChangedEventArgs { NewValue = box.Text });
                }
            };
            Content = box;
        }

        public event EventHandler<TextInputChangedEventArgs> SearchTextHasChanged;
    }

    // A path box with a browse button; FilePath binds two-way.
    public class FilePathBrowser : UserControl
    {
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(
            "FilePath", typeof(string), typeof(FilePathBrowser), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public FilePathBrowser()
        {
            TextBox box = new TextBox { MinWidth = 200 };
            box.SetBinding(TextBox.TextProperty, new Binding("FilePath") { Source = this, Mode = BindingMode.TwoWay });
            Button browse = new Button { Content = "...", Margin = new Thickness(2, 0, 0, 0) };
            browse.Click += (sender, e) =>
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { FileName = FilePath ?? string.Empty };
                if (dialog.ShowDialog() == true)
                {
                    FilePath = dialog.FileName;
                }
            };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(browse, Dock.Right);
            panel.Children.Add(browse);
            panel.Children.Add(box);
            Content = panel;
        }

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }
    }

    // Shows text marked with [b], [i], [u] and [br] tags; other tags are dropped.
    public class BBCodeViewer : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(BBCodeViewer), new FrameworkPropertyMetadata(null, (d, e) => ((BBCodeViewer)d).Render((string)e.NewValue)));

        private readonly TextBlock block = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public BBCodeViewer()
        {
            Content = block;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void Render(string text)
        {
            block.Inlines.Clear();
            bool bold = false, italic = false, underline = false;
            foreach (string part in Regex.Split(text ?? string.Empty, @"(\[/?\w+[^\]]*\])"))
            {
                Match tag = Regex.Match(part, @"^\[(/?)(\w+)[^\]]*\]$");
                if (!tag.Success)
                {
                    System.Windows.Documents.Run run = new System.Windows.Documents.Run(part);
                    run.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
                    run.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
                    if (underline)
                    {
                        run.TextDecorations = TextDecorations.Underline;
                    }
                    block.Inlines.Add(run);
                    continue;
                }
                bool open = tag.Groups[1].Value.Length == 0;
                switch (tag.Groups[2].Value.ToLowerInvariant())
                {
                    case "b": bold = open; break;
                    case "i": italic = open; break;
                    case "u": underline = open; break;
                    case "br": block.Inlines.Add(new System.Windows.Documents.LineBreak()); break;
                }
            }
        }
    }

    // A translucent overlay with a wait cursor, shown while IsBusy is true; IsBusy follows the options' BusyCursor.
    public class BusyCursor : UserControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(BusyCursor), new FrameworkPropertyMetadata(false, (d, e) => ((BusyCursor)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public BusyCursor()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            Cursor = Cursors.Wait;
            Visibility = Visibility.Collapsed;
            SetBinding(IsBusyProperty, new Binding("BusyCursor") { Source = SPEOptions.Instance });
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}

// Stand-in for the host platform's message, text input and splash dialogs.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NationalInstruments.VeriStand.ResXResourceManager;

namespace NationalInstruments.VeriStand.CommonUI
{
    public enum IconTypeEnum
    {
        None,
        Exclamation,
        Error
    }

    // A preset button set answers Yes (= Button1) for its first button, No (= Button2) for its second, Cancel for its
    // closing Cancel button and for the window's close box; a set of given labels answers Button1..Button3.
    public enum MsgDialogResults
    {
        Closed,
        Button1,
        Button2,
        Button3,
        Cancel,
        Yes = Button1,
        No = Button2
    }

    // Holds its texts as plain data; a window exists only while Show runs.
    public class MessageDialog
    {
        public const int K_Ok = 1;

        private static readonly Dictionary<int, string[]> Presets = new Dictionary<int, string[]>
        {
            { K_Ok, new[] { "OK" } },
            { UIUtilities.K_YesNoCancel, new[] { "Yes", "No", "Cancel" } },
            { UIUtilities.K_AbortCancel, new[] { "Abort", "Cancel" } },
            { UIUtilities.K_SaveDoNotSaveCancel, new[] { "Save", "Don't Save", "Cancel" } },
            { UIUtilities.K_SaveCancel, new[] { "Save", "Cancel" } },
            { UIUtilities.K_SaveAllDoNotSaveCancel, new[] { "Save All", "Don't Save", "Cancel" } }
        };

        public string WindowTitle { get; set; }
        public string MainText { get; set; }
        public string DetailsText { get; set; }
        public IconTypeEnum IconType { get; set; }

        public MsgDialogResults Show()
        {
            return Show(K_Ok);
        }

        public MsgDialogResults Show(int buttonSet)
        {
            return Show(buttonSet, null);
        }

        public MsgDialogResults Show(int buttonSet, Window owner)
        {
            string[] labels = Presets[buttonSet];
            int pressed = Run(labels, owner);
            if (pressed < 0 || (pressed == labels.Length - 1 && labels[pressed] == "Cancel"))
            {
                return MsgDialogResults.Cancel;
            }
            return MsgDialogResults.Button1 + pressed;
        }

        public MsgDialogResults Show(params string[] buttons)
        {
            return Show(buttons, null);
        }

        public MsgDialogResults Show(string[] buttons, Window owner)
        {
            int pressed = Run(buttons, owner);
            return pressed < 0 ? MsgDialogResults.Cancel : MsgDialogResults.Button1 + pressed;
        }

        // Returns the index of the pressed button, -1 when the window is closed otherwise.
        private int Run(string[] labels, Window owner)
        {
            int pressed = -1;
            Window window = new Window
            {
                Title = WindowTitle ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 600,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = 0; i < labels.Length; i++)
            {
                int index = i;
                Button button = new Button { Content = labels[i], MinWidth = 75, Margin = new Thickness(4), IsDefault = i == 0 };
                button.Click += (sender, e) => { pressed = index; window.Close(); };
                buttons.Children.Add(button);
            }
            StackPanel body = new StackPanel { Margin = new Thickness(12) };
            DockPanel main = new DockPanel();
            main.Children.Add(new TextBlock { Text = IconType == IconTypeEnum.Error ? "\u2716" : IconType == IconTypeEnum.Exclamation ? "\u26A0" : string.Empty, FontSize = 24, Margin = new Thickness(4, 0, 8, 0) });
            main.Children.Add(new TextBlock { Text = MainText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) });
            body.Children.Add(main);
            if (!string.IsNullOrEmpty(DetailsText))
            {
                body.Children.Add(new Expander { Header = "Details", Content = new TextBox { Text = DetailsText, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 200 } });
            }
            body.Children.Add(buttons);
            window.Content = body;
            Window candidate = owner ?? (Application.Current != null ? Application.Current.MainWindow : null);
            if (candidate != null && candidate.IsVisible)
            {
                window.Owner = candidate;
            }
            window.ShowDialog();
            return pressed;
        }
    }

    public class TextInputDialog : Window
    {
        private readonly TextBox input;
        private readonly Button ok;

        public TextInputDialog(string label, string defaultText, bool multiline, bool allowEmpty, bool readOnly)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            input = new TextBox { Text = defaultText ?? string.Empty, MinWidth = 300, Margin = new Thickness(4) };
            ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(4), IsDefault = true };
            Button cancel = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (sender, e) => DialogResult = true;
            input.TextChanged += (sender, e) => Validate();
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel body = new StackPanel { Margin = new Thickness(12) };
            body.Children.Add(new TextBlock { Text = label, Margin = new Thickness(4) });
            body.Children.Add(input);
            body.Children.Add(buttons);
            Content = body;
            Loaded += (sender, e) => { Validate(); input.SelectAll(); input.Focus(); };
        }

        // The OK button is enabled only while the text passes this test.
        public Func<string, bool> InputValidation { get; set; }

        public string Text
        {
            get { return input.Text; }
        }

        private void Validate()
        {
            ok.IsEnabled = InputValidation == null || InputValidation(input.Text);
        }
    }

    // A borderless window shown at the start; its status texts are keys of the splash string table.
    public sealed class SplashScreen : IDisposable
    {
        private static SplashScreen singleton;
        private readonly Window window;
        private readonly TextBlock status = new TextBlock { Margin = new Thickness(12) };
        private readonly ResXResourceManager.ResXResourceManager strings;

        private SplashScreen()
        {
            strings = UIUtilities.CreateResXResourceManager(new List<ResXFileInfo> { new ResXFileInfo("Static_SplashAbout", true) }, true);
            StackPanel body = new StackPanel { Margin = new Thickness(24) };
            body.Children.Add(new TextBlock { Text = "Stimulus Profile Editor", FontSize = 20, Margin = new Thickness(12) });
            body.Children.Add(status);
            window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
                Content = body
            };
            window.Show();
        }

        public static SplashScreen Singleton
        {
            get { return singleton ?? (singleton = new SplashScreen()); }
        }

        public void UpdateStatus(string resxKey)
        {
            status.Text = strings[resxKey];
            window.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }

        public void LoadComplete()
        {
            window.Close();
        }

        public void Dispose()
        {
            window.Close();
            strings.Dispose();
            singleton = null;
        }
    }
}

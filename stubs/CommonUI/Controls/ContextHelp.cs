// Stand-in for the host platform's context help pane and its registration of elements.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public interface IContextHelp
    {
    }

    public interface IContextHelpData
    {
    }

    public class ContextHelpObjectChangedEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    // One shared pane; its owner fills it in answer to ContextHelpRequested.
    public class ContextHelp : UserControl
    {
        private static ContextHelp instance;
        private readonly BBCodeViewer viewer = new BBCodeViewer { Margin = new Thickness(4) };

        private ContextHelp()
        {
            Content = new ScrollViewer { Content = viewer, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            PopulateContextHelpWithDefaultContent();
        }

        public static event EventHandler<ContextHelpObjectChangedEventArgs> ContextHelpRequested;

        public static ContextHelp Instance
        {
            get { return instance ?? (instance = new ContextHelp()); }
        }

        public void PopulateContextHelpWithCustomContent(string text)
        {
            viewer.Text = text;
        }

        public void PopulateContextHelpWithDefaultContent()
        {
            viewer.Text = "Select an item to see its help.";
        }

        internal static void Request(object sender, object item)
        {
            DependencyObject element = item as DependencyObject;
            if (ContextHelpRequested != null && (element == null || VisualTreeHelperUtil.FindVisualParent<ContextHelp>(element) == null))
            {
                ContextHelpRequested(sender, new ContextHelpObjectChangedEventArgs { Item = item });
            }
        }
    }

    public static class ContextHelpUtility
    {
        // Every element under the root asks for help when it is clicked or gets the keyboard focus.
        public static void RegisterUIElementsForContextHelpInLogicalTree(DependencyObject root)
        {
            UIElement element = root as UIElement;
            if (element != null)
            {
                element.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler((sender, e) => ContextHelp.Request(sender, e.OriginalSource)), true);
                element.AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((sender, e) => ContextHelp.Request(sender, e.NewFocus)), true);
            }
        }
    }
}

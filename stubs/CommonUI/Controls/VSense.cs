// Stand-in for the host platform's expression completion list and its data types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public enum Op
    {
        Static,
        Parameter,
        Local,
        Channel,
        Return,
        CallReferencedSequence
    }

    public class ParameterData
    {
        public ParameterData(string name, string description, object[] values)
        {
            Name = name;
            Description = description;
            Values = values;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public object[] Values { get; set; }
    }

    public class VSenseData
    {
        public VSenseData(Op op, string name, string description)
            : this(op, name, description, null, new List<ParameterData>(), null)
        {
        }

        public VSenseData(Op op, string name, string description, List<ParameterData> parameters, object[] returnValues)
            : this(op, name, description, null, parameters, returnValues)
        {
        }

        public VSenseData(Op op, string name, string description, object tag, List<ParameterData> parameters, object[] returnValues)
        {
            Op = op;
            Name = name;
            Description = description;
            Parameters = parameters;
            ReturnValues = returnValues;
        }

        public Op Op { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<ParameterData> Parameters { get; set; }
        public object[] ReturnValues { get; set; }

        // Operators and sequence calls take arguments.
        public bool IsCall
        {
            get { return Op == Op.Static || Op == Op.CallReferencedSequence; }
        }

        public override string ToString()
        {
            return IsCall ? Name + "(" + string.Join(", ", Parameters.Select(p => p.Name)) + ")" : Name;
        }
    }

    public class ExpressionTokenPair
    {
        public ExpressionTokenPair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class VSenseTokenData
    {
        public List<ExpressionTokenPair> Tokens { get; set; }
        public int CursorIndex { get; set; }
    }

    public class VSenseTokenEventArgs : EventArgs
    {
        public VSenseData VSenseData { get; set; }
    }

    public class VSenseVisibilityEventArgs : EventArgs
    {
        public VSenseVisibilityEventArgs(bool show, int cursorIndex)
        {
            ShowVSense = show;
            CursorIndex = cursorIndex;
        }

        public bool ShowVSense { get; set; }
        public int CursorIndex { get; set; }
        public double DesiredWidth { get; set; }
        public double DesiredHeight { get; set; }
    }

    // A list of the given items whose names start with the word being typed; Up/Down move, Return/Tab or a double click choose.
    public class VSense : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable<VSenseData>), typeof(VSense), new FrameworkPropertyMetadata(null));

        private readonly ListBox list = new ListBox { MaxHeight = 200, MinWidth = 200 };
        private VSenseTokenData parsingData;

        public VSense()
        {
            Content = list;
            list.MouseDoubleClick += (sender, e) => Choose();
        }

        public event EventHandler<VSenseTokenEventArgs> TokenChanged;
        public event EventHandler<VSenseVisibilityEventArgs> ShowVSenseHasChanged;

        public IEnumerable<VSenseData> ItemsSource
        {
            get { return (IEnumerable<VSenseData>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public VSenseTokenData ParsingData
        {
            get { return parsingData; }
            set
            {
                parsingData = value;
                ExpressionTokenPair last = value.Tokens == null ? null : value.Tokens.LastOrDefault();
                string prefix = last != null && last.Value != null && last.Value.All(c => char.IsLetterOrDigit(c) || c == '_') ? last.Value : string.Empty;
                list.ItemsSource = (ItemsSource ?? Enumerable.Empty<VSenseData>())
                    .Where(item => item.Name != null && item.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
                list.SelectedIndex = 0;
                list.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (ShowVSenseHasChanged != null)
                {
                    ShowVSenseHasChanged(this, new VSenseVisibilityEventArgs(list.HasItems, value.CursorIndex)
                    {
                        DesiredWidth = list.DesiredSize.Width,
                        DesiredHeight = list.DesiredSize.Height
                    });
                }
            }
        }

        public void ExternalEvent_PreviewOnKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (!IsVisible || !list.HasItems)
            {
                return;
            }
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex + (e.Key == Key.Down ? 1 : -1)));
                list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                Choose();
                e.Handled = true;
            }
        }

        public void ExternalEvent_PreviewOnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsVisible && list.HasItems)
            {
                list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex - Math.Sign(e.Delta)));
                list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
            }
        }

        private void Choose()
        {
            VSenseData chosen = list.SelectedItem as VSenseData;
            if (chosen != null && TokenChanged != null)
            {
                TokenChanged(this, new VSenseTokenEventArgs { VSenseData = chosen });
            }
        }
    }

    public static class VSenseUtility
    {
        // The popup opens below the returned rectangle: the caret widened by the gap.
        public static Rect DetermineThePositionOfTheVSense(Rect caret, double width, double height, System.Drawing.Point origin, int gap)
        {
            return new Rect(caret.X, caret.Y, Math.Max(1, caret.Width), caret.Height + gap);
        }

        // Replaces the typed part of the name before the caret with the chosen name ("name(" for a call);
        // returns whether the list stays open.
        public static bool AddTheVSenseResponseToTheTextBox(object sender, VSenseTokenEventArgs e, TextBox textBox)
        {
            int caret = textBox.CaretIndex;
            int start = caret;
            while (start > 0 && (char.IsLetterOrDigit(textBox.Text[start - 1]) || textBox.Text[start - 1] == '_'))
            {
                start--;
            }
            string insert = e.VSenseData.Name + (e.VSenseData.IsCall ? "(" : string.Empty);
            textBox.Text = textBox.Text.Substring(0, start) + insert + textBox.Text.Substring(caret);
            textBox.CaretIndex = start + insert.Length;
            return false;
        }
    }
}

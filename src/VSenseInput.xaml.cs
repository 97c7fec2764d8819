using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public partial class VSenseInput : INotifyPropertyChanged
    {
        /// <summary>
        /// Two-way by default, so a binding writes typed text back without setting Mode. The
        /// TextBox updates it on every keystroke.
        /// </summary>
        public static readonly DependencyProperty ExpressionTextProperty =
            DependencyProperty.Register("ExpressionText", typeof(string), typeof(VSenseInput), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// This default list is one instance, shared by every VSenseInput that does not set its
        /// own.
        /// </summary>
        public static readonly DependencyProperty VSenseSoureItemsProperty =
            DependencyProperty.Register("VSenseSoureItems", typeof(IEnumerable<VSenseData>), typeof(VSenseInput), new FrameworkPropertyMetadata(new List<VSenseData>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gap handed to DetermineThePositionOfTheVSense when the popup is placed.
        /// </summary>
        private const int K_VisualGap = 15;

        private VSenseData currentTokenData;

        private Rect position;
        private bool escapeActive;

        /// <summary>
        /// The text box grows to at most this many lines of text.
        /// </summary>
        private int maxNumberVisibleLinesInputField = 8;
        private BitmapImage image;
        private VSenseTokenData vSenseTokenData = new VSenseTokenData();

        public VSenseInput()
        {
            InitializeComponent();

            // Only the grid gets this control as DataContext. The TextBox binding finds
            // ExpressionText here, while the control's own DataContext is still inherited.
            UI_Grid.DataContext = this;

            // Add the event handler burring to the input text field.
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(TextBox_PreviewOnKeyDownEvent));
            // Order matters. This handler runs after TextBox_PreviewOnKeyDownEvent on the same
            // element. It is added without handledEventsToo, so it never receives Ctrl+Space or
            // Escape, which that handler marks handled.
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(UI_VSense.ExternalEvent_PreviewOnKeyDownEvent));
            AddHandler(Mouse.PreviewMouseWheelEvent, new MouseWheelEventHandler(UI_VSense.ExternalEvent_PreviewOnMouseWheel));

            // Must follow InitializeComponent, because it reads UI_Keyword's font.
            IdentifyTextHeightAndSetMaxHeightInputField();
        }

        #region DataProperties
        public VSenseData CurrentTokenData
        {
            get
            {
                return currentTokenData;
            }

            set
            {
                currentTokenData = value;
                NotifyPropertyChanged("CurrentTokenData");
            }
        }

        /// <summary>
        /// Setting true closes the popup; setting false leaves the popup as it is.
        /// </summary>
        private bool Escape
        {
            get { return escapeActive; }
            set
            {
                escapeActive = value;
                if (value == true)
                {
                    UI_VSensePopup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// The glyph is updated only when a different instance is assigned.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return image;
            }
            set
            {
                if (image != value)
                {
                    image = value;
                    UI_Glyph.Source = value;
                }
            }
        }

        public string ExpressionText
        {
            get { return (string)GetValue(ExpressionTextProperty); }
            set { SetValue(ExpressionTextProperty, value); }
        }

        public IEnumerable<VSenseData> VSenseSoureItems
        {
            get { return (IEnumerable<VSenseData>)GetValue(VSenseSoureItemsProperty); }
            set { SetValue(VSenseSoureItemsProperty, value); }
        }

        #endregion

        #region NotifyProperties
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
        // EventHandlers
        /// <summary>
        /// Event handler for showing and hiding vsense.
        /// </summary>
        /// <param name="sender">The VSense itself.</param>
        /// <param name="e">Arguments with data for the event from the VSense</param>
        void UI_VSense_ShowVSenseHasChanged(object sender, VSenseVisibilityEventArgs e)
        {
            // The popup is placed from two things: the text box's screen coordinates and the caret
            // rectangle at e.CursorIndex.
            if (e.ShowVSense)
            {
                System.Drawing.Point translatedPoint = new System.Drawing.Point(Convert.ToInt32(UIUtilities.GetAbsoluteCoordinatesVisualScreen(UI_Keyword, position).X),
                                                  Convert.ToInt32(UIUtilities.GetAbsoluteCoordinatesVisualScreen(UI_Keyword, position).Y));

                UI_VSensePopup.PlacementRectangle = VSenseUtility.DetermineThePositionOfTheVSense(GetCursorCoordinates(e.CursorIndex), e.DesiredWidth, e.DesiredHeight, translatedPoint, K_VisualGap);
                UI_VSensePopup.IsOpen = true;
            }
            else
            {
                UI_VSensePopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Event handler for when the user selectes a item in the VSense.
        /// </summary>
        /// <param name="sender">The VSense itself.</param>
        /// <param name="e">Arguments with the data regarding the data selected.</param>
        public void ItemSelectedChanged(object sender, VSenseTokenEventArgs e)
        {
            // The popup stays open only if AddTheVSenseResponseToTheTextBox returns true.
            UI_VSensePopup.IsOpen = VSenseUtility.AddTheVSenseResponseToTheTextBox(sender, e, UI_Keyword);
            CurrentTokenData = e.VSenseData;
        }

        /// <summary>
        /// Event handler for when the text in the textfield is changed.
        /// </summary>
        /// <param name="sender">The textfield where the text is typed.</param>
        /// <param name="e">TextChanged args.</param>
        void TextBox_TextInput(object sender, TextChangedEventArgs e)
        {
            // Only the last change decides. A deletion closes the popup. Inserted text ending in
            // ")" also closes it. Any other insertion reparses the text at the caret.
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            if (changes[e.Changes.Count - 1].AddedLength > 0)
            {
                if (UI_Keyword.Text.Substring(changes[e.Changes.Count - 1].Offset, changes[e.Changes.Count - 1].AddedLength).EndsWith(")"))
                {
                    UI_VSensePopup.IsOpen = false;
                    return;
                }
                UpdateParsingData(false);
                return;
            }
            UI_VSensePopup.IsOpen = false;
        }

        /// <summary>
        /// Event handler for ctrl space to fire the VSense and escape to
        /// remove the VSense.
        /// </summary>
        /// <param name="sender">The VSenseInput.</param>
        /// <param name="e">Key used and if ctrl is pressed.</param>
        void TextBox_PreviewOnKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Ctrl+Space opens the list with no tokens and cursor index 0.
            if ((e.Key == Key.Space) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                UpdateParsingData(true);
                UI_VSensePopup.IsOpen = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Escape = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Up ||
                    e.Key == Key.Down ||
                    e.Key == Key.Tab ||
                    e.Key == Key.Return)
            {
                // Left unhandled so the VSense handler also receives these keys.
                e.Handled = false; // Allow the VSense to handle these keys also
            }
            else if ((e.Key == Key.Left) || (e.Key == Key.Right) || (e.Key == Key.Back))
            {
                // Caret moves and Backspace close the popup but stay unhandled, so the text box
                // still applies them.
                UI_VSensePopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Event handler when the focus is on the text field.
        /// </summary>
        /// <param name="sender">The text field.</param>
        /// <param name="e">Focus event.</param>
        private void UI_Keyword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opens on focus only when the option is on and the box is empty.
            if (SPEOptions.Instance.ShowVSenseOnFocus && string.IsNullOrEmpty(UI_Keyword.Text))
            {
                UpdateParsingData(true);
                UI_VSense_ShowVSenseHasChanged(sender, new VSenseVisibilityEventArgs(true, 0));
            }
        }

        /// <summary>
        /// Event handler when the focus is removed from the text field.
        /// </summary>
        /// <param name="sender">The text field.</param>
        /// <param name="e">Focus removed event.</param>
        private void UI_Keyword_LostFocus(object sender, RoutedEventArgs e)
        {
            UI_VSense_ShowVSenseHasChanged(sender, new VSenseVisibilityEventArgs(false, 0));
        }

        /// <summary>
        /// Identify the height of the text on the screen and set the max.
        /// height of the text field based on that size.
        /// </summary>
        private void IdentifyTextHeightAndSetMaxHeightInputField()
        {
            // A System.Drawing font is built from the WPF font to measure one line. It is disposed
            // right after.
            using (Font keywordFont = new Font(UI_Keyword.FontFamily.Source, (float)UI_Keyword.FontSize))
            {
                UI_Keyword.MaxHeight = UIUtilities.IdentifyTextHeight(keywordFont) * maxNumberVisibleLinesInputField;
            }
        }

        /// <summary>
        /// Method to update the VSense with a new set of parsing data.
        /// </summary>
        void UpdateParsingData(bool reset)
        {
            // The same vSenseTokenData object is refilled and reassigned each time. A reset gives
            // empty tokens at index 0; otherwise the whole text is reparsed.
            if (reset)
            {
                vSenseTokenData.Tokens = new List<ExpressionTokenPair>();
                vSenseTokenData.CursorIndex = 0;
            }
            else
            {
                vSenseTokenData.Tokens = ParseExpression();
                vSenseTokenData.CursorIndex = UI_Keyword.SelectionStart;
            }

            UI_VSense.ParsingData = vSenseTokenData;
        }

        /// <summary>
        /// Key/value pairs from Utilities.ParseExpression are kept in the same order.
        /// </summary>
        List<ExpressionTokenPair> ParseExpression()
        {
            List<KeyValuePair<string, string>> tokens = Utility.ParseExpression(UI_Keyword.Text);
            List<ExpressionTokenPair> result = new List<ExpressionTokenPair>();

            foreach (KeyValuePair<string, string> token in tokens)
            {
                result.Add(new ExpressionTokenPair(token.Key, token.Value));
            }

            return result;
        }

        Rect GetCursorCoordinates(int characterIndex)
        {
            return UI_Keyword.GetRectFromCharacterIndex(characterIndex);
        }
    }
}

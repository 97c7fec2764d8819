using Divelements.SandDock;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// A SandDock document window whose DataContext is always its Content.
    /// </summary>
    public class ListDocumentWindow : DocumentWindow
    {
        #region Dependency Properties

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content",
            typeof(object), typeof(ListDocumentWindow),
            new UIPropertyMetadata(null, ContentReplacedHandler));

        public static readonly DependencyProperty TitlePropertyNameProperty =
            DependencyProperty.Register("TitlePropertyName",
            typeof(string), typeof(ListDocumentWindow),
            new UIPropertyMetadata(KDefaultTitlePropertyName, TitlePropertyNameChangedHandler));

        #endregion

        #region Private members

        // Default value for the title property name (to bind to in the content)
        private const string KDefaultTitlePropertyName = "Title";

        ContentControl contentControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new document window
        /// </summary>
        /// <param name="docksite">Docksite this window belongs to</param>
        /// <param name="document">The document model (typically docking view model)</param>
        public ListDocumentWindow(DockSite docksite, object document)
        {
            // DockSite must be set before the window is opened or docked.
            DockSite = docksite;

            contentControl = new ContentControl();
            Child = contentControl;
            // Setting Content also sets DataContext, and both bindings below resolve against it.
            Content = document;

            // Binds Title to the document's "Title" property. TitlePropertyName replaces this
            // binding when it changes.
            Binding titleBinding = new Binding(KDefaultTitlePropertyName);
            SetBinding(DockableWindow.TitleProperty, titleBinding);

            // An empty path binds the content control to the whole document.
            Binding contentBinding = new Binding(string.Empty);
            contentControl.SetBinding(ContentControl.ContentProperty, contentBinding);

            CloseMethod = WindowCloseMethod.OnClearText;
            DockingRules = new DockingRules(false, false, false);
            ShowOptionsButton = false;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Content of the document (typically the docking view model)
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Property name within (the custom property name bound to the Title property of the window)
        /// </summary>
        public string TitlePropertyName
        {
            get { return (string)GetValue(TitlePropertyNameProperty); }
            set { SetValue(TitlePropertyNameProperty, value); }
        }

        #endregion

        private static void ContentReplacedHandler(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Allow data context to reflect the new content
            (d as ListDocumentWindow).DataContext = e.NewValue;
        }

        /// <summary>
        /// Rebinds Title to the named property of the current document.
        /// </summary>
        private static void TitlePropertyNameChangedHandler(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            Binding binding = new Binding((string)e.NewValue);
            (d as ListDocumentWindow).SetBinding(DockableWindow.TitleProperty, binding);
        }
    }
}

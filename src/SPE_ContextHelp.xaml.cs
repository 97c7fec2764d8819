/*
 * Shows the application's single shared ContextHelp panel inside this control and decides what it
 * displays whenever help is requested. For each request, the handler finds the IContextHelpData
 * object behind the requested element. A node view model that owns a Reference gets help built
 * from a RealTimeSequence loaded from that reference's path. A palette entry whose Item is a
 * string gets help built from the cached stimulus document for that string. Anything else, and any
 * exception, shows the default content.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for SPE_ContextHelp.xaml.
    /// </summary>
    public partial class SPE_ContextHelp : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPE_ContextHelp" /> class.
        /// </summary>
        public SPE_ContextHelp()
        {
            this.InitializeComponent();

            // The panel is one shared instance, so placing it in this grid is what makes it
            // visible in this control.
            this.UI_Grid.Children.Add(ContextHelp.Instance);

            // ContextHelpRequested is static, so the subscription holds a reference to this
            // control for as long as the handler stays attached.
            ContextHelp.ContextHelpRequested += this.ContextHelp_ContextHelpRequested;
        }

        /// <summary>
        /// Handles the ContextHelpRequested event of the ContextHelp control.
        /// </summary>
        /// <param name="sender">they sender.</param>
        /// <param name="e">The <see cref="ContextHelpObjectChangedEventArgs" /> instance containing the event data.</param>
        private void ContextHelp_ContextHelpRequested(object sender, ContextHelpObjectChangedEventArgs e)
        {
            try
            {
                // Stays true unless one of the two recognised branches fills the panel with custom
                // content.
                bool genericError = true;
                IContextHelpData itemContextHelp = null;
                // The cast throws if e.Item is not a DependencyObject. The catch below turns that
                // into default content.
                VisualTreeHelperUtil.IdentifyObjectOfSpecificType((DependencyObject)e.Item, ref itemContextHelp);

                if (itemContextHelp != null)
                {
                    if (itemContextHelp is BaseNodeViewModel)
                    {
                        BaseNodeViewModel baseNodeViewModel = (BaseNodeViewModel)itemContextHelp;
                        // A node view model whose owned node is anything other than a Reference
                        // leaves genericError true.
                        if (baseNodeViewModel.OwnedBaseNode is Reference)
                        {
                            Reference reference = (Reference)baseNodeViewModel.OwnedBaseNode;
                            RealTimeSequence sequence = new RealTimeSequence(reference.Path, false);

                            ContextHelp.Instance.PopulateContextHelpWithCustomContent(SPEResXUtilities.GetPrettySequenceContextHelp(sequence));
                            genericError = false;
                        }
                    }
                    else if ((itemContextHelp is AbstractPaletteBase) && (((AbstractPaletteBase)itemContextHelp).Item != null) && (((AbstractPaletteBase)itemContextHelp).Item is string))
                    {
                        AbstractPaletteBase palette = (AbstractPaletteBase)itemContextHelp;
                        StimulusDocumentViewModel document = Caches.Instance.Stimulus.GetDocument(palette.Item as string);
                        ContextHelp.Instance.PopulateContextHelpWithCustomContent(
                            SPEResXUtilities.GetPrettySequenceContextHelp(document));
                        // Returns the document taken from the cache by GetDocument just above,
                        // after its help text has been built.
                        Caches.Instance.Stimulus.ReleaseDocument(document);
                        genericError = false;
                    }
                }
                
                if (genericError)
                {
                    ContextHelp.Instance.PopulateContextHelpWithDefaultContent();
                }
            }
            catch
            {
                // Any failure, such as a null item, a failed cast or a failed sequence load, still
                // leaves the panel showing default help.
                ContextHelp.Instance.PopulateContextHelpWithDefaultContent();
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq;

using System.Windows;

using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View model for an FTP upload step.
    /// </summary>
    internal class FTPUploadStepViewModel : ActionStepViewModel
    {
        #region Fields

        FTPUpload ownedFTPUploadStep;
        ObjectPropertyList list;

        #endregion

        #region Constructors
        /// <summary>
        /// Always call this constructor first to initialize the document model.
        /// </summary>
        /// <param name="owningDocument">The document that owns this node</param>
        /// <param name="node">An instance of the FTPUpload object from the stimuls profile definition API that is being represented in the viewmodel.</param>
        protected FTPUploadStepViewModel(DocumentViewModel owningDocument, FTPUpload node)
            : base(owningDocument, node)
        {
            this.ownedFTPUploadStep = node;
            this.ChildOwningNode = null;


            // Changes on the node must reach this view model so the row visibility and Source
            // notifications follow it. Dispose removes the handler again.
            this.ownedFTPUploadStep.PropertyChanged += FTPUploadStepViewModel_PropertyChanged;
        }


        #endregion





        #region Properties

        /// <summary>
        /// Gets or sets the source file to upload to the FTP server
        /// </summary>
        [PropertyUIDisplay("FTPUpload.SourceFile"), PathStringAttribute("", "")]
        public string SourceFile
        {
            get
            {
                // SourceFile and SourceFolder both read and write the same Source value. Only one
                // of them is shown, chosen by SourceIsFolder.
                return ownedFTPUploadStep.Source;
            }
            set
            {
                // Writes of an unchanged value are skipped, so a no-op edit raises no
                // notification.
                if (ownedFTPUploadStep.Source != value)
                {
                    this.ownedFTPUploadStep.Source = value;
                    NotifyPropertyChanged("SourceFile");
                }
            }
        }


        /// <summary>
        /// Gets or sets the source directory to upload to the FTP server
        /// </summary>
        [PropertyUIDisplay("FTPUpload.SourceFolder"), DirectoryPath("")]
        public string SourceFolder
        {
            get
            {
                return ownedFTPUploadStep.Source;
            }
            set
            {
                if (ownedFTPUploadStep.Source != value)
                {
                    this.ownedFTPUploadStep.Source = value;
                    NotifyPropertyChanged("SourceFolder");
                }
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Creates a FTPUploadStepViewModel.
        /// </summary>
        /// <param name="owningDocument">The document that owns this node</param>
        /// <param name="node">An instance of the FTPUpload object from the stimuls profile definition API that is being represented in the viewmodel.</param>
        /// <returns>An initialized instance of FTPUploadStepViewModel</returns>
        public static FTPUploadStepViewModel CreateViewModel(DocumentViewModel owningDocument, FTPUpload node)
        {
            return new FTPUploadStepViewModel(owningDocument, node);
        }


        /// <summary>
        /// Disposes the view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Removes the handler added in the constructor. Without this the node would keep this
            // view model alive and keep driving its property rows.
            this.ownedFTPUploadStep.PropertyChanged -= FTPUploadStepViewModel_PropertyChanged;
        }

        #endregion

        #region Override of ActionStepViewModel
        #region Other Methods
        internal override ObjectPropertyList CreatePropertyList()
        {
            // Both source rows are always added. Exactly one starts collapsed, according to
            // SourceIsFolder, and the handler below swaps them later.
            ObjectPropertyList list = base.CreatePropertyList();

            //source file
            PropertyDescription prop = new PropertyDescription(
                "Source File",
                "FTP Transfer",
                "Source to upload",
                200,
                this.Description,
                this.Uid);
            using (ObjectPropertyItem item =
                new ObjectPropertyItem(typeof(FTPUploadStepViewModel).GetProperty("SourceFile"), this, prop))
            {
                if (this.ownedFTPUploadStep.SourceIsFolder)
                {
                    item.Visible = Visibility.Collapsed;
                }
                list.Add(item);
            }

            //source folder
            prop = new PropertyDescription(
                "Source Folder",
                "FTP Transfer",
                "Source to upload",
                200,
                this.Description,
                this.Uid);
            using (ObjectPropertyItem item =
                new ObjectPropertyItem(typeof(FTPUploadStepViewModel).GetProperty("SourceFolder"), this, prop))
            {
                if (!ownedFTPUploadStep.SourceIsFolder)
                {
                    item.Visible = Visibility.Collapsed;
                }
                list.Add(item);
            }

            // Kept so the SourceIsFolder handler can toggle these rows. That handler walks this
            // list, so it relies on CreatePropertyList having run first.
            this.list = list;
            return list;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Event handler for if the underlying node changes.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void FTPUploadStepViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Swaps which source row is visible. Items are matched by property name.
                case "SourceIsFolder":
                    if (ownedFTPUploadStep.SourceIsFolder)
                    {
                        foreach (ObjectPropertyItem item in list)
                        {
                            if (item.PropertyName == "SourceFile")
                            {
                                item.Visible = Visibility.Collapsed;
                            }
                            else if (item.PropertyName == "SourceFolder")
                            {
                                item.Visible = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        foreach (ObjectPropertyItem item in list)
                        {
                            if (item.PropertyName == "SourceFile")
                            {
                                item.Visible = Visibility.Visible;
                            }
                            else if (item.PropertyName == "SourceFolder")
                            {
                                item.Visible = Visibility.Collapsed;
                            }
                        }
                    }
                    break;
                // Both view-model properties map to Source, so a change to it is raised under both
                // names.
                case "Source":
                    NotifyPropertyChanged("SourceFile");   // Object property editors are listening to these changes
                    NotifyPropertyChanged("SourceFolder"); // and should redraw.
                    break;

                default:
                    break;
            }
        }

        #endregion
        #endregion
    }
}

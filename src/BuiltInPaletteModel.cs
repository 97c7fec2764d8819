/*
 * Keeps two palette trees, one for sequences and one for stimulus profiles, both limited to one
 * array of allowed types found by reflection when the model is built. ReloadPalettes reads each
 * tree from a per-base-name file in the palettes directory. It then replaces every item's glyph
 * with one derived from the item's node type, and throws if a file is missing or cannot be loaded.
 * LoadAllAvailableObjects instead rebuilds a tree from nothing, with one "Primitives" folder
 * holding a fresh instance of each concrete BaseNode subclass among the allowed types. The root
 * setters raise PropertyChanged only when the reference changes.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class BuiltInPaletteModel : INotifyPropertyChanged
    {
        private const string KSaveDotDefaultExtension = ".nivspal";
        /// <summary>
        /// Format pattern for the current palette file name; with base name "Sequence" it yields
        /// "Sequence_Current_Palette.nivspal".
        /// </summary>
        private const string KCurrentPaletteFilename = "{0}_Current_Palette.nivspal";
        private const string KSequenceBaseName = "Sequence";
        private const string KStimulusProfileBaseName = "StimulusProfile";

        /// <summary>
        /// The constructor writes this field directly, so no change notification is raised at
        /// construction.
        /// </summary>
        private PaletteRoot sequenceRootFolder;
        internal PaletteRoot SequenceRootFolder
        {
            get { return sequenceRootFolder; }
            set
            {
                // Reference comparison: assigning the same root again raises no event.
                if (sequenceRootFolder != value)
                {
                    sequenceRootFolder = value;
                    NotifyPropertyChanged("SequenceRootFolder");
                }
            }
        }

        private PaletteRoot profileRootFolder;
        internal PaletteRoot StimulusProfileRootFolder
        {
            get { return profileRootFolder; }
            set
            {
                if (profileRootFolder != value)
                {
                    profileRootFolder = value;
                    NotifyPropertyChanged("StimulusProfileRootFolder");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BuiltInPaletteModel()
        {
            // The same array reference is handed to both roots.
            var types = FindAllBaseNodeTypes();

            this.profileRootFolder = new PaletteRoot();
            this.profileRootFolder.AllowedPaletteTypes = types;

            this.sequenceRootFolder = new PaletteRoot();
            this.sequenceRootFolder.AllowedPaletteTypes = types;
        }

        public string GetCurrentPaletteFilePath(string baseName)
        {
            // Plain concatenation with no separator inserted, so the result is a proper path only
            // if the directory value already ends with one.
            return UIUtilities.StimulusProfileEditorUI_PalettesDirectory +
                string.Format(KCurrentPaletteFilename, baseName);
        }

        public void ReloadPalettes()
        {
            // Sequences load first; if that file fails, ReloadPalette throws and the profile
            // palette is not reloaded.
            ReloadPalette(this.sequenceRootFolder, KSequenceBaseName);
            ReloadPalette(this.profileRootFolder, KStimulusProfileBaseName);
        }

        public void LoadAllAvailableObjects(PaletteRoot rootFolder)
        {
            // Clearing happens before the try, so a later failure leaves the tree empty or only
            // partly filled.
            rootFolder.Clear();
            try
            {
                PaletteFolder primitivesFolder = rootFolder.AddFolder(
                    "Primitives", "All primitives");
                // The allowed types also hold DataResource and its subclasses; the
                // IsSubclassOf(BaseNode) test drops those, and it drops BaseNode itself because a
                // type is not a subclass of itself.
                foreach (Type type in rootFolder.AllowedPaletteTypes)
                {
                    if (!type.IsAbstract && type.IsSubclassOf(typeof(BaseNode)))
                    {
                        // Per-type handler: a type whose instance cannot be created is logged and
                        // skipped while the rest still load.
                        try
                        {
                            Uri myGlyph = UIUtilities.Uri_Glyph_DocumentTreeItem(type.Name);
                            // The type name is passed for both of the first two arguments, and the
                            // item wraps a new instance of the type.
                            primitivesFolder.AddItem(
                                type.Name,
                                type.Name,
                                Activator.CreateInstance(type), myGlyph);
                        }
                        catch (Exception ex)
                        {
                            Debugging.Print2Screen("Failed to add type: "
                                + type.Name + "\n" + ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-type handler, such as creating the
                // folder.
                System.Windows.Forms.MessageBox.Show("Failed to load palette" + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Collects BaseNode plus its concrete, non-generic subclasses, then DataResource plus its
        /// own. Each scan covers only the assembly that declares the root type, so subclasses
        /// declared elsewhere are not listed.
        /// </summary>
        private static Type[] FindAllBaseNodeTypes()
        {
            List<Type> types = new List<Type>();

            types.Add(typeof(BaseNode));
            AddDerivedTypesToTypeList(types, typeof(BaseNode));

            // add in some non-load objects as well.
            types.Add(typeof(NationalInstruments.VeriStand.Data.DataResource));
            AddDerivedTypesToTypeList(types, typeof(NationalInstruments.VeriStand.Data.DataResource));

            return types.ToArray();
        }

        private static void AddDerivedTypesToTypeList(List<Type> typeList, Type rootType)
        {
            foreach (Type type in rootType.Assembly.GetTypes())
            {
                // need checks for .IsGenericType to make sure we dont
                // add certain things
                if (!type.IsAbstract && !type.IsGenericType
                    && type.IsSubclassOf(rootType))
                {
                    typeList.Add(type);
                }
            }
        }

        private void ReloadPalette(PaletteRoot rootFolder, string baseName)
        {
            // A missing file skips the try and goes straight to the throw below.
            if (File.Exists(GetCurrentPaletteFilePath(baseName)))
            {
                try
                {
                    // Each loaded top-level element is walked recursively so its glyph is replaced
                    // with one computed from its node type.
                    IList<AbstractPaletteBase> paletteList = rootFolder.Load(GetCurrentPaletteFilePath(baseName));
                    foreach (var element in paletteList)
                    {
                        UpdateGlyphs(element);
                    }

                    // Returning here is the only success path; every other path ends in the throw.
                    return;
                }
                catch (Exception ex)
                {
                    // The load error is only logged and then replaced by the generic exception
                    // below, so callers see the file path but not the original cause.
                    Debugging.Print2Screen("Failed to load Current Palette file: " + ex);
                }
            }

            throw new Exception(string.Format(CultureInfo.InvariantCulture,
                "Failed to load Palette file: {0}",
                this.GetCurrentPaletteFilePath(baseName)));
        }

        private void UpdateGlyphs(AbstractPaletteBase item)
        {
            // Items get a glyph; folders recurse into their children; any other kind of element is
            // left as it is.
            PaletteItem paletteItem = item as PaletteItem;
            if (paletteItem != null)
            {
                // determine type
                BaseNode myNode = paletteItem.Item as BaseNode;
                string typeString = myNode.GetType().Name;

                // A declaration is shown with the glyph named after the runtime type of its
                // DefaultValue, not after the declaration class.
                if (myNode is AbstractDeclaration)
                {
                    typeString = (myNode as AbstractDeclaration).DefaultValue.GetType().Name;
                }

                paletteItem.Glyph = UIUtilities.Uri_Glyph_DocumentTreeItem(typeString);
            }
            else
            {
                PaletteFolder folder = item as PaletteFolder;
                if (folder != null)
                {
                    foreach (AbstractPaletteBase child in folder.Children)
                    {
                        UpdateGlyphs(child);
                    }
                }
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

// Stand-in for the host platform's UI utility class: directories, string-table helpers, glyph locations, button sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NationalInstruments.VeriStand.ResXResourceManager;

namespace NationalInstruments.VeriStand.CommonUI
{
    public static partial class UIUtilities
    {
        public const int K_YesNoCancel = 2;
        public const int K_AbortCancel = 3;
        public const int K_SaveDoNotSaveCancel = 4;
        public const int K_SaveCancel = 5;
        public const int K_SaveAllDoNotSaveCancel = 6;
        public const string PngExtension = ".png";

        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();
        private static readonly string Base = AppContext.BaseDirectory;

        /// <summary>The user's settings folder, where everything written goes; created when missing.</summary>
        internal static string SettingsDirectory
        {
            get { return Created(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "StimulusProfileEditor") + Sep); }
        }

        public static string StimulusProfileEditorUI_LayoutsDirectory
        {
            get { return Created(SettingsDirectory + "Layouts" + Sep); }
        }

        public static string StimulusProfileDocuments_CommonDocLibraryDirectory
        {
            get { return Created(SettingsDirectory + "Library" + Sep); }
        }

        public static string ResX_Directory { get { return Base + "ResX" + Sep; } }
        public static string StimulusProfileEditorUI_PalettesDirectory { get { return Base + "Palettes" + Sep; } }
        public static string StimulusProfileEditorUI_GlyphsDirectory { get { return Base + "Glyphs"; } }
        public static string StimulusProfileEditorUI_Glyphs_DocumentTreeDirectory { get { return Base + "Glyphs" + Sep + "DocumentTree" + Sep; } }
        public static string StimulusProfileEditorExamples_Directory { get { return Base + "Examples"; } }
        public static string StimulusProfileDocuments_ProgramFilesLibraryDirectory { get { return Base + "Examples" + Sep; } }

        public static readonly Uri Uri_Ribbon_NewSequence = Glyph("Ribbon", "NewSequence");
        public static readonly Uri Uri_Ribbon_Open = Glyph("Ribbon", "Open");
        public static readonly Uri Uri_Ribbon_Save = Glyph("Ribbon", "Save");
        public static readonly Uri Uri_Ribbon_SaveAll = Glyph("Ribbon", "SaveAll");
        public static readonly Uri Uri_Ribbon_Help = Glyph("Ribbon", "Help");
        public static readonly Uri Uri_Ribbon_Run = Glyph("Ribbon", "Run");
        public static readonly Uri Uri_Ribbon_RunSingleStep = Glyph("Ribbon", "RunSingleStep");
        public static readonly Uri Uri_Ribbon_Pause = Glyph("Ribbon", "Pause");
        public static readonly Uri Uri_Ribbon_Stop = Glyph("Ribbon", "Stop");
        public static readonly Uri Uri_Ribbon_Compile = Glyph("Ribbon", "Compile");
        public static readonly Uri Uri_Ribbon_AddReference = Glyph("Ribbon", "AddReference");
        public static readonly Uri Uri_Ribbon_Delete = Glyph("Ribbon", "Delete");
        public static readonly Uri Uri_ContextMenu_AddReference = Glyph("ContextMenu", "AddReference");
        public static readonly Uri Uri_ContextMenu_ImportFromFile = Glyph("ContextMenu", "ImportFromFile");
        public static readonly Uri Uri_Glyph_ContextMenu_ExpandAll = Glyph("ContextMenu", "ExpandAll");
        public static readonly Uri Uri_Glyph_ContextMenu_CollapseAll = Glyph("ContextMenu", "CollapseAll");
        public static readonly Uri Uri_Glyph_ContextMenu_Copy = Glyph("ContextMenu", "Copy");
        public static readonly Uri Uri_Glyph_ContextMenu_Cut = Glyph("ContextMenu", "Cut");
        public static readonly Uri Uri_Glyph_ContextMenu_Paste = Glyph("ContextMenu", "Paste");
        public static readonly Uri Uri_Glyph_ContextMenu_Delete = Glyph("ContextMenu", "Delete");
        public static readonly Uri Uri_Glyph_CVSFile = Glyph("Palette", "CSVFile");
        public static readonly Uri Uri_Glyph_Palette_Library = Glyph("Palette", "Library");
        public static readonly Uri Uri_Glyph_SPESequence = Glyph("Palette", "Sequence");
        public static readonly Uri Uri_Glyph_SPEStimulusProfile = Glyph("Palette", "StimulusProfile");
        public static readonly Uri Uri_Glyph_InvalidFile = Glyph("Palette", "InvalidFile");
        public static readonly Uri Uri_Glyph_ChannelReference = Glyph("DocumentTree", "ChannelReference");
        public static readonly Uri Uri_Glyph_Message = Glyph("Errors", "Message");
        public static readonly Uri Uri_Glyph_Warning = Glyph("Errors", "Warning");
        public static readonly Uri Uri_Glyph_Error = Glyph("Errors", "Error");

        public static Uri Uri_Glyph_DocumentTreeItem(string typeName)
        {
            return Glyph("DocumentTree", typeName);
        }

        /// <summary>An image for a menu icon; missing art shows nothing.</summary>
        public static object GetImageFromUri(Uri uri)
        {
            return new Image { Source = File.Exists(uri.LocalPath) ? new BitmapImage(uri) : null };
        }

        public static ResXResourceManager.ResXResourceManager CreateResXResourceManager(IEnumerable<ResXFileInfo> files, bool flag)
        {
            var manager = new ResXResourceManager.ResXResourceManager(flag);
            foreach (ResXFileInfo file in files)
            {
                manager.AddResXFile(file, flag);
            }
            return manager;
        }

        public static string ResolveResXPath(string resxName, bool flag)
        {
            return ResX_Directory + resxName + ".resx";
        }

        /// <summary>The common string table in the culture when it is on disk, else the neutral one.</summary>
        public static ResXFileInfo GetStaticCommonResXFile(CultureInfo[] available, CultureInfo culture)
        {
            bool specific = culture.Name.Length > 0 && Array.IndexOf(available, culture) >= 0;
            return new ResXFileInfo("Static_Common" + (specific ? "." + culture.Name : string.Empty), true);
        }

        /// <summary>The current UI culture, or its parent, when its string tables are on disk; else the neutral culture.</summary>
        public static CultureInfo INI_GetUICulture(List<CultureInfo> available)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            return available.Contains(culture) ? culture : available.Contains(culture.Parent) ? culture.Parent : CultureInfo.InvariantCulture;
        }

        /// <summary>A zero size means maximized; an empty rectangle (never saved) keeps the window's own placement.</summary>
        public static void RestoreWindowSizeAndPosition(Rect bounds, Window window)
        {
            if (bounds.IsEmpty)
            {
                return;
            }
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            if (bounds.Width == 0 || bounds.Height == 0)
            {
                window.WindowState = WindowState.Maximized;
                return;
            }
            window.Width = bounds.Width;
            window.Height = bounds.Height;
        }

        public static void MoveDownByOne(ListBox list)
        {
            list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
        }

        public static void MoveUpByOne(ListBox list)
        {
            list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
        }

        /// <summary>Scrolls the viewer while a drag nears one of its edges.</summary>
        public static void AutoScrollScrollViewer(ScrollViewer viewer, Control control, double y, double x)
        {
            const double Margin = 20;
            const double Step = 10;
            if (viewer == null)
            {
                return;
            }
            if (y < Margin)
            {
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset - Step);
            }
            else if (y > control.ActualHeight - Margin)
            {
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + Step);
            }
            if (x < Margin)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - Step);
            }
            else if (x > control.ActualWidth - Margin)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + Step);
            }
        }

        /// <summary>The screen position of the rectangle's top-left corner inside the visual.</summary>
        public static Point GetAbsoluteCoordinatesVisualScreen(Visual visual, Rect rect)
        {
            return visual.PointToScreen(rect.TopLeft);
        }

        public static double IdentifyTextHeight(System.Drawing.Font font)
        {
            return font.GetHeight(96);
        }

        private static Uri Glyph(string folder, string name)
        {
            return new Uri(StimulusProfileEditorUI_GlyphsDirectory + Sep + folder + Sep + name + PngExtension);
        }

        private static string Created(string directory)
        {
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}

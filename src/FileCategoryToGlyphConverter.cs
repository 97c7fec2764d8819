/*
 * WPF converter that picks a glyph image from a file path's extension: stimulus profile and
 * sequence files get their own glyph, and anything else gets an empty BitmapImage. Converting back
 * throws.
 */
using System;
using System.Windows.Data;
using NationalInstruments.VeriStand.CommonUI;
using System.IO;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    [ValueConversion(typeof(Error), typeof(String))]
    public class FileCategoryToGlyphConverter : BaseValueConverter, System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires a string. The extension keeps its dot and is matched
            // case-sensitively, so ".NIVSSEQ" falls to the default; a null path yields a null
            // extension, which also falls to the default.
            string extension = Path.GetExtension((string)value);

            BitmapImage result = null;

            switch(extension)
            {
                case ".nivsstimprof":
                    result = new BitmapImage(UIUtilities.Uri_Glyph_SPEStimulusProfile);
                    break;
                case ".nivsseq":
                    result = new BitmapImage(UIUtilities.Uri_Glyph_SPESequence);
                    break;
                default:
                    result = new BitmapImage();
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

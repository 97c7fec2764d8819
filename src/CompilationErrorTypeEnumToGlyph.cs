/*
 * Converts a compilation event type into the glyph image shown beside each entry in a list.
 * Message and Warning get their own icons. Error and any unlisted value share the error icon.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Converts a compile error type to a glyph
    /// </summary>
    [ValueConversion(typeof(Error), typeof(string))]
    public class CompilationErrorTypeEnumToGlyph : BaseValueConverter, IValueConverter
    {
        /// <summary>
        /// The value must be a boxed CompilationEventType, otherwise the cast throws. A new
        /// BitmapImage is built from the UIUtilities URI on every call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CompilationEventType compilationEventType = (CompilationEventType)value;
            BitmapImage glyph = null;
            switch (compilationEventType)
            {
                case CompilationEventType.Message:
                    {
                        glyph = new BitmapImage(UIUtilities.Uri_Glyph_Message);
                    }
                    break;
                case CompilationEventType.Warning:
                    {
                        glyph = new BitmapImage(UIUtilities.Uri_Glyph_Warning);
                    }
                    break;
                // Error shares the default branch, so unknown enum values are still shown with the
                // error glyph.
                case CompilationEventType.Error:
                default:
                    {
                        glyph = new BitmapImage(UIUtilities.Uri_Glyph_Error);
                    }
                    break;

            }
            return glyph;
        }

        /// <summary>
        /// Conversion is one-way and runs only from event type to image.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

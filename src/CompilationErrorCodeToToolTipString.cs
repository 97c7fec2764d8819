using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Animation;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.ResXResourceManager;
using SeqAPI = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Compilation Error codes have a user friendly tooltip based upon the compilation error type and a string converter will convert from the error type to the tool tip
    /// </summary>
    [ValueConversion(typeof(SeqAPI.CompilationEventType), typeof(string))]
    public class CompilationErrorCodeToToolTipString : BaseValueConverter, IValueConverter
    {
        /// <summary>
        /// Created lazily on first read unless a manager is assigned first through the setter.
        /// </summary>
        private ResXResourceManager.ResXResourceManager resXResourceManager;

        public ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                if (resXResourceManager == null)
                {
                    var resxFiles = new List<ResXFileInfo>() { new ResXFileInfo("Static_Common", true) };
                    resXResourceManager = UIUtilities.CreateResXResourceManager(resxFiles, true);
                }
                return resXResourceManager;
            }
            set
            {
                resXResourceManager = value;
            }
        }

        /// <summary>
        /// Convert an error code and produce a user friendly tool tip
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SeqAPI.CompilationEventCode compilationEventCode = (SeqAPI.CompilationEventCode)value;
            int numericalErrorCode = (int)compilationEventCode;
            return string.Format(ResXResourceManager[ResXKeys.ErrorCodeToolTip],numericalErrorCode );
        }

        /// <summary>
        /// Convert Back is invalid
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}

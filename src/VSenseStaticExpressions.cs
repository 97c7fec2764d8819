/*
 * Builds the list of static single-expression operators offered by VSense when Instance or Load is
 * first read. The private constructor runs PopulateVSenseContent, which walks every keyword from
 * Utility.KeywordList, asks Expression.GetOperatorSignatures for the argument type names and a
 * table of values, and turns each operator into a VSenseData holding one ParameterData per
 * argument. Localized text comes from the "Static_Expressions" resource file through a lazily
 * created resource manager, looked up by operator name and by "operator_argument".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// This class contains all the static single expression operators such as (sin, cos, trig ...)
    /// </summary>
    public class VSenseStaticExpressions : INotifyPropertyChanged
    {
        private List<VSenseData> staticVSenseItems = new List<VSenseData>();
        private ResXResourceManager.ResXResourceManager resXResourceManager;
        private static VSenseStaticExpressions instance;

        public List<VSenseData> StaticVSenseItems
        {
            get { return staticVSenseItems; }
        }

        public ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                if (resXResourceManager == null)
                {
                    List<ResXFileInfo> resxDetails = new List<ResXFileInfo>();
                    resxDetails.Add(new ResXFileInfo("Static_Expressions", false));
                    resXResourceManager = UIUtilities.CreateResXResourceManager(resxDetails, true);   
                }
                return resXResourceManager;
            }
            // Assigning a new manager disposes the previous one; text already stored in
            // StaticVSenseItems is not rebuilt, since population runs only in the constructor.
            set
            {
                if (resXResourceManager != null)
                {
                    resXResourceManager.Dispose(); // We can now safely dispose off the old Resource Manager..
                }

                resXResourceManager = value;
            }
        }

        public static VSenseStaticExpressions Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VSenseStaticExpressions();
                }
                return instance;
            }
        }

        private VSenseStaticExpressions()
        {
            PopulateVSenseContent();
        }

        private void PopulateVSenseContent()
        {
            foreach (string opName in Utility.KeywordList())
            {
                string[] argTypes;
                // argRange holds one row per entry, each row giving one value per argument and,
                // when longer than the argument count, a trailing value for the return type.
                DataValue[][] argRange;
                Expression.GetOperatorSignatures(opName, out argTypes, out argRange);

                List<ParameterData> parameter = new List<ParameterData>();
                DataValue[] returnTypeArg = null;

                int i = 0;
                int j = 0;
                foreach (string paramString in argTypes)
                {
                    // Collects column i across all rows: with 2 rows and 3 columns, argument 0
                    // gets {row0[0], row1[0]}, argument 1 gets {row0[1], row1[1]}.
                    DataValue[] arguments = new DataValue[argRange.GetLength(0)];
                    foreach (DataValue[] range in argRange)
                    {
                        arguments[j] = range[i];
                        j++;
                    }
                    parameter.Add(new ParameterData(paramString, ResXResourceManager[opName + "_" + paramString], arguments));
                    i++;
                    // Reset so the next argument's column again fills from row 0.
                    j = 0;
                }

                // After the loop i equals the argument count, so a first row with two arguments
                // and length 3 supplies column 2 as the return values; only the first row's length
                // is checked.
                if (argRange[0].Length > i)
                {
                    returnTypeArg = new DataValue[argRange.GetLength(0)];
                    foreach (DataValue[] range in argRange)
                    {
                        returnTypeArg[j] = range[i];
                        j++;
                    }
                }

                // The description is the resource text under the bare operator name, while each
                // parameter used the "operator_argument" key.
                staticVSenseItems.Add(new VSenseData(Op.Static, opName, ResXResourceManager[opName], null, parameter, returnTypeArg));
            }
            // Raised during construction, before Instance returns the object, so no outside
            // handler can be subscribed yet.
            NotifyPropertyChanged("StaticVSenseItems");
        }

        /// <summary>
        /// Can be used to ensure that the VSenseStaticExpressions class is loaded.
        /// </summary>
        public static VSenseStaticExpressions Load()
        {
            // Reading Instance builds and populates the singleton on the first call and returns
            // the same object afterwards.
            return Instance;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}

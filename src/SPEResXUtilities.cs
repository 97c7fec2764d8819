/*
 * Resolves localized description text for sequence nodes and builds a rich-text context-help
 * string for real-time sequences. Keys take the form "ResourceName\TextKey": ResolveResXKey splits
 * them at the first backslash, registers the named resource file on a lazily created shared
 * resource manager, and looks up the text key. The public methods wrap this lookup in try/catch
 * and fall back to the node's Description or an empty string, so lookup failures do not reach the
 * caller. GetPrettySequenceContextHelp assembles the sequence description, a parameter list and
 * the return declaration, each entry formatted by FormatAbstractDeclarationContextHelp with <b>
 * and <i> tags.
 */
using System.Windows;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System.Globalization;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public static class SPEResXUtilities
    {
        private static ResXResourceManager.ResXResourceManager resXResourceManager;

        /// <summary>
        /// Created on first access; every ResolveResXKey call adds its resource file to this one
        /// shared instance.
        /// </summary>
        private static ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                if (resXResourceManager == null)
                {
                    resXResourceManager = new ResXResourceManager.ResXResourceManager(true);
                }

                return resXResourceManager;
            }
        }

        /// <summary>
        /// Prefers the localized text when the node has a ResX key; if the key is null or empty, or
        /// the lookup throws, returns node.Description. A key with no backslash resolves to an
        /// empty string rather than falling back.
        /// </summary>
        public static string GetDescription(BaseNode node)
        {
            try
            {
                if (!string.IsNullOrEmpty(node.ResXKey))
                {
                    return ResolveResXKey(node.ResXKey);
                }
                return node.Description;
            }
            catch
            {
                return node.Description;
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty key and for a lookup that throws.
        /// </summary>
        public static string GetDescription(string resXKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(resXKey))
                {
                    return ResolveResXKey(resXKey);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Output shape: description, blank line, parameters label and one line per parameter,
        /// blank line, return label and its line. The outer catch returns whatever text was built
        /// so far, so a failure midway yields a partial help string.
        /// </summary>
        public static string GetPrettySequenceContextHelp(RealTimeSequence sequence)
        {
            string result = string.Empty;
            try
            {
                string seqDescription = string.Empty;
                try
                {
                    // A null ResXKey makes ResolveResXKey throw, which falls back to the sequence
                    // Description.
                    seqDescription = ResolveResXKey(sequence.ResXKey);
                }
                catch
                {
                    seqDescription = sequence.Description;
                }

                // Covers both an empty resolved text and an empty Description by substituting the
                // localized no-description text.
                if (string.IsNullOrEmpty(seqDescription))
                {
                    seqDescription = ResolveResXKey(@"Static_StimulusUI\" + ResXKeys.NoDescriptionAvailable);
                }

                result = seqDescription;

                if (!string.IsNullOrEmpty(result))
                    result += "\n\n";

                // Each parameter adds one line ending in a newline; the extra newline after the
                // loop leaves a blank line before the return section.
                if (sequence.Variables.Parameters.Children.Count > 0)
                {
                    result += ResolveResXKey(@"Static_StimulusUI\" + ResXKeys.Parameters_Pretty) + ":\n";
                    foreach (AbstractDeclaration node in sequence.Variables.Parameters.Children)
                    {
                        string nodeDescription = FormatAbstractDeclarationContextHelp(node);
                        if (string.IsNullOrEmpty(nodeDescription))
                        {
                            nodeDescription = ResolveResXKey(@"Static_StimulusUI\" + ResXKeys.NoDescriptionAvailable);
                        }
                        result += nodeDescription;
                    }
                    result += "\n";
                }

                // A missing or Void return type adds no return section.
                if (sequence.Variables.ReturnType != null && sequence.Variables.ReturnType.DataType != Data.DataType.Void)
                {
                    result += ResolveResXKey(@"Static_StimulusUI\" + ResXKeys.ReturnDeclaration_Pretty) + ":\n";
                    result += FormatAbstractDeclarationContextHelp(sequence.Variables.ReturnType);
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// An owned node that is not a RealTimeSequence becomes null; the inner call then throws
        /// inside its own try blocks and returns an empty string.
        /// </summary>
        public static string GetPrettySequenceContextHelp(DocumentViewModel model)
        {

            return GetPrettySequenceContextHelp(model.OwnedBaseNode as RealTimeSequence);
        }

        /// <summary>
        /// Produces one help line: value type name, bold identifier, optional italic units in
        /// brackets, then the description. For example, identifier "Gain", units "V" and a default
        /// value whose type name ends in "DoubleValue" give "Double &lt;b&gt;Gain&lt;/b&gt;
        /// &lt;i&gt;[V]&lt;/i&gt;&lt;b&gt;:&lt;/b&gt; text\n".
        /// </summary>
        private static string FormatAbstractDeclarationContextHelp(AbstractDeclaration node)
        {
            string identifier = null;
            string resultString = null;
            try
            {
                resultString = ResolveResXKey(node.ResXKey);
            }
            catch
            {
                resultString = node.Description;
            }

            if (string.IsNullOrEmpty(resultString))
            {
                resultString = ResolveResXKey(@"Static_StimulusUI\" + ResXKeys.NoDescriptionAvailable);
            }

            // Keeps the text between the last '.' of the runtime type name and the first "Value":
            // a type named X.Y.DoubleValue yields "Double".
            string valueTypeStr = node.DefaultValue.GetType().ToString();
            valueTypeStr = valueTypeStr.Substring(valueTypeStr.LastIndexOf(".") + 1);
            valueTypeStr = valueTypeStr.Substring(0, valueTypeStr.IndexOf("Value"));

            identifier = node.Identifier;

            if (string.IsNullOrEmpty(node.Units))
            {
                return string.Format(CultureInfo.InvariantCulture, "{2} <b>{0}:</b> {1}\n", identifier, resultString, valueTypeStr);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "{2} <b>{0}</b> <i>[{3}]</i><b>:</b> {1}\n", identifier, resultString, valueTypeStr, node.Units);
            }
        }

        /// <summary>
        /// Splits at the first backslash only, so "Static_StimulusUI\A\B" uses resource
        /// "Static_StimulusUI" and text key "A\B". A key without a backslash yields an empty
        /// string; a null key throws, which callers catch.
        /// </summary>
        private static string ResolveResXKey(string key)
        {
            int index = key.IndexOf(@"\");
            if (index == -1)
            {
                return string.Empty;
            }
            string resourceName = key.Substring(0, index);
            string textKey = key.Substring(index + 1);
            // The file is registered before the indexer is read, so its text is available to the
            // lookup on the same call.
            ResXResourceManager.AddResXFile(UIUtilities.ResolveResXPath(resourceName, true));
            return ResXResourceManager[textKey];
        }
    }
}

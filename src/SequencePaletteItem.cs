/*
 * A palette item for sequences, built with null as the second argument to the base constructor.
 */
using System;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class SequencePaletteItem : PaletteItem
    {
        public SequencePaletteItem(string name, object item, Uri uriGlyph)
            : base(name, null, item, uriGlyph)
        {
        }
        public override string Uid
        {
            get
            {
                // Valid items return null, so only invalid items expose a Uid, and it is a fixed
                // text, not one taken from the item's name.
                if (!this.IsValid) return "Invalid File";
                else return null;
            }
        }
    }
}

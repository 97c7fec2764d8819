/*
 * Raises GlobalEvent with this object as sender and a GlobalEventArgs payload; FireGlobalEvent
 * maps an empty GUID to null first, so handlers receive null rather than an empty string.
 */
using System;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class StimulusProfileUIGlobalEvent
    {
        public event EventHandler<GlobalEventArgs> GlobalEvent;

        protected virtual void OnGlobalEvent(GlobalEventArgs e)
        {
            EventHandler<GlobalEventArgs> handler = GlobalEvent;
            if (handler != null) handler(this, e);
        }

        public void FireGlobalEvent(Target sender, Target receiver, string guid, object newValue)
        {
            if(guid==string.Empty)
                guid = null;
            OnGlobalEvent(new GlobalEventArgs(sender, receiver, guid, newValue));
        }

    }
}

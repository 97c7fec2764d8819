/*
 * Immutable event payload carrying a sender Target, a receiver Target, a string identifier and an
 * arbitrary new value, all set once in the constructor and exposed read-only. When built by
 * StimulusProfileUIGlobalEvent.FireGlobalEvent, CustomGUID is null rather than an empty string.
 */
using System;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class GlobalEventArgs : EventArgs
    {
        private readonly Target m_Sender;
        private readonly Target m_Receiver;
        private readonly string m_CustomGUID;
        private readonly object m_NewValue;

        public GlobalEventArgs(Target sender, Target receiver, string customGUID, object newValue)
        {
            m_CustomGUID = customGUID;
            m_Receiver = receiver;
            m_Sender = sender;
            m_NewValue = newValue;
        }

        public string CustomGUID
        {
            get { return m_CustomGUID; }
        }

        public Target Receiver
        {
            get { return m_Receiver; }
        }

        public Target Sender
        {
            get { return m_Sender; }
        }

        public object NewValue
        {
            get { return m_NewValue; }
        }
    }
}

// Stand-in for the host platform's data resources: values and channel references a declaration holds.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.VeriStand.Data
{
    public abstract class DataResource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // The resource's own text form; Format/Parse prefix it with the type name for files.
        internal abstract string Text { get; set; }

        internal string Format() => GetType().Name + ":" + Text;

        internal static DataResource Parse(string text)
        {
            int colon = text.IndexOf(':');
            DataResource resource = (DataResource)Activator.CreateInstance(Type.GetType(typeof(DataResource).Namespace + "." + text.Substring(0, colon)), true);
            resource.Text = text.Substring(colon + 1);
            return resource;
        }

        internal DataResource Clone() => Parse(Format());

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    // A channel of the system definition, named by its node path.
    public class SystemDefinitionChannelResource : DataResource
    {
        private string channel = string.Empty;

        public SystemDefinitionChannelResource()
        {
        }

        public SystemDefinitionChannelResource(string nodePath)
        {
            channel = nodePath;
        }

        public string Channel
        {
            get => channel;
            set => Set(ref channel, value);
        }

        internal override string Text
        {
            get => Channel;
            set => Channel = value;
        }

        public override string ToString() => Channel;
    }
}

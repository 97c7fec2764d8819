// Stand-in for the host platform's typed data values (scalars, arrays, imported file channels).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NationalInstruments.VeriStand.Data
{
    // Void is None: a void value has no data type, so only the return value's menus offer it.
    public enum DataType
    {
        None,
        Void = None,
        Empty,
        Boolean,
        Double,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Array,
        Cluster
    }

    public abstract class DataValue : DataResource
    {
        public abstract DataType Type { get; }

        public static DataValue GetDataValueOfType(DataType type)
        {
            switch (type)
            {
                case DataType.Boolean: return new BooleanValue();
                case DataType.Double: return new DoubleValue();
                case DataType.Int32: return new I32Value();
                case DataType.UInt32: return new U32Value();
                case DataType.Int64: return new I64Value();
                case DataType.UInt64: return new U64Value();
                default: return new VoidValue();
            }
        }

        public override string ToString() => Text;
    }

    public class VoidValue : DataValue
    {
        public override DataType Type => DataType.Void;

        internal override string Text
        {
            get => string.Empty;
            set { }
        }
    }

    public abstract class ScalarValue<T> : DataValue
    {
        private T value;

        protected ScalarValue()
        {
        }

        protected ScalarValue(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set => Set(ref this.value, value);
        }

        internal override string Text
        {
            get => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class BooleanValue : ScalarValue<bool>
    {
        public BooleanValue()
        {
        }

        public BooleanValue(bool value) : base(value)
        {
        }

        public override DataType Type => DataType.Boolean;
    }

    public class DoubleValue : ScalarValue<double>
    {
        public DoubleValue()
        {
        }

        public DoubleValue(double value) : base(value)
        {
        }

        public override DataType Type => DataType.Double;
    }

    public class I32Value : ScalarValue<int>
    {
        public I32Value()
        {
        }

        public I32Value(int value) : base(value)
        {
        }

        public override DataType Type => DataType.Int32;
    }

    public class U32Value : ScalarValue<uint>
    {
        public U32Value()
        {
        }

        public U32Value(uint value) : base(value)
        {
        }

        public override DataType Type => DataType.UInt32;
    }

    public class I64Value : ScalarValue<long>
    {
        public I64Value()
        {
        }

        public I64Value(long value) : base(value)
        {
        }

        public override DataType Type => DataType.Int64;
    }

    public class U64Value : ScalarValue<ulong>
    {
        public U64Value()
        {
        }

        public U64Value(ulong value) : base(value)
        {
        }

        public override DataType Type => DataType.UInt64;
    }

    public abstract class DataValueArray : DataValue
    {
        public override DataType Type => DataType.Array;

        public abstract int Length { get; }

        public abstract DataType ChildType { get; }
    }

    public abstract class DataValueArray<T> : DataValueArray where T : DataValue, new()
    {
        private List<T> items = new List<T>();

        public override int Length => items.Count;

        public override DataType ChildType => new T().Type;

        public T[] Value
        {
            get => items.ToArray();
            set
            {
                items = value.ToList();
                OnValueChanged();
            }
        }

        // The elements as text, separated by commas.
        public string ValueAsString
        {
            get => string.Join(", ", items.Select(item => item.Text));
            set
            {
                items = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(text => { T item = new T(); item.Text = text; return item; }).ToList();
                OnValueChanged();
            }
        }

        internal override string Text
        {
            get => ValueAsString;
            set => ValueAsString = value;
        }

        private void OnValueChanged()
        {
            string unused = null;
            Set(ref unused, ValueAsString, nameof(Value));
        }
    }

    public class BooleanValueArray : DataValueArray<BooleanValue>
    {
    }

    public class DoubleValueArray : DataValueArray<DoubleValue>
    {
    }

    public class I32ValueArray : DataValueArray<I32Value>
    {
    }

    public class U32ValueArray : DataValueArray<U32Value>
    {
    }

    public class I64ValueArray : DataValueArray<I64Value>
    {
    }

    public class U64ValueArray : DataValueArray<U64Value>
    {
    }

    // Where an imported array's values come from: a channel of a data file; no DataResource, so the
    // property grid's data resource rows (call step parameters) do not take the imported-channel indicator.
    public class FileChannelValueSettings : INotifyPropertyChanged
    {
        private string filePath, groupName, channelName;
        private long length, startIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FilePath { get => filePath; set => Set(ref filePath, value); }

        public string GroupName { get => groupName; set => Set(ref groupName, value); }

        public string ChannelName { get => channelName; set => Set(ref channelName, value); }

        public long Length { get => length; set => Set(ref length, value); }

        public long StartIndex { get => startIndex; set => Set(ref startIndex, value); }

        internal string Text
        {
            get => string.Join("|", FilePath, GroupName, ChannelName, Length, StartIndex);
            set
            {
                string[] parts = value.Split('|');
                (FilePath, GroupName, ChannelName, Length, StartIndex) = (parts[0], parts[1], parts[2], long.Parse(parts[3]), long.Parse(parts[4]));
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    // A double array read from a data file channel, scaled as value * Scale + Offset.
    public class ImportedDoubleValueArray : DataValueArray
    {
        private double offset, scale = 1;
        private string units = string.Empty;

        private ImportedDoubleValueArray()
        {
        }

        public ImportedDoubleValueArray(string filePath, string groupName, string channelName, long length, long startIndex)
        {
            Value = new FileChannelValueSettings { FilePath = filePath, GroupName = groupName, ChannelName = channelName, Length = length, StartIndex = startIndex };
        }

        public FileChannelValueSettings Value { get; private set; } = new FileChannelValueSettings();

        public double Offset { get => offset; set => Set(ref offset, value); }

        public double Scale { get => scale; set => Set(ref scale, value); }

        public string Units { get => units; set => Set(ref units, value); }

        public override int Length => (int)Value.Length;

        public override DataType ChildType => DataType.Double;

        internal override string Text
        {
            get => string.Join("|", Value.Text, Offset.ToString(CultureInfo.InvariantCulture), Scale.ToString(CultureInfo.InvariantCulture), Units);
            set
            {
                string[] parts = value.Split('|');
                Value.Text = string.Join("|", parts.Take(5));
                (Offset, Scale, Units) = (double.Parse(parts[5], CultureInfo.InvariantCulture), double.Parse(parts[6], CultureInfo.InvariantCulture), parts[7]);
            }
        }
    }
}

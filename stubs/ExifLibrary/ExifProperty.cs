// Stand-in for ExifLibNet's ExifLibrary.ExifProperty and ExifPropertyCollection: one EXIF entry
// and the entries of an image, decoded from and encoded to the TIFF field types.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExifLibrary
{
    /// <summary>
    /// TIFF field types.
    /// </summary>
    public enum ExifType : ushort
    {
        Byte = 1,
        Ascii = 2,
        Short = 3,
        Long = 4,
        Rational = 5,
        SByte = 6,
        Undefined = 7,
        SShort = 8,
        SLong = 9,
        SRational = 10,
        Float = 11,
        Double = 12
    }

    /// <summary>
    /// One entry. Value is a string (Ascii), byte[] (Byte, Undefined), ushort, uint, int, short,
    /// float or double, or an array of these when the entry holds several; rationals are doubles.
    /// A new entry takes its field type from the value given.
    /// </summary>
    public class ExifProperty
    {
        public ExifProperty(ExifTag tag, object value)
            : this(tag, TypeOf(value), value)
        {
        }

        internal ExifProperty(ExifTag tag, ExifType type, object value)
        {
            Tag = tag;
            Type = type;
            Value = value;
        }

        public ExifTag Tag { get; }

        public IFD IFD => (IFD)((int)Tag >> 16);

        public ExifType Type { get; private set; }

        public object Value { get; set; }

        public override string ToString() => Value is Array array
            ? string.Join(" ", array.Cast<object>())
            : Value?.ToString() ?? string.Empty;

        internal static ExifType TypeOf(object value)
        {
            switch (value)
            {
                case string _: return ExifType.Ascii;
                case byte _:
                case byte[] _: return ExifType.Byte;
                case ushort _:
                case ushort[] _: return ExifType.Short;
                case short _:
                case short[] _: return ExifType.SShort;
                case uint _:
                case uint[] _: return ExifType.Long;
                case int _:
                case int[] _: return ExifType.SLong;
                case float _:
                case float[] _: return ExifType.Float;
                case double d: return d < 0 ? ExifType.SRational : ExifType.Rational;
                case double[] ds: return ds.Any(x => x < 0) ? ExifType.SRational : ExifType.Rational;
                default: throw new ArgumentException("Unsupported EXIF value type " + value?.GetType().Name);
            }
        }
    }

    /// <summary>
    /// The entries of an image, at most one per tag through Set.
    /// </summary>
    public class ExifPropertyCollection : ICollection<ExifProperty>
    {
        private readonly List<ExifProperty> _items = new List<ExifProperty>();

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public ExifProperty Get(ExifTag tag) => _items.FirstOrDefault(x => x.Tag == tag);

        /// <summary>
        /// Replaces the entry of this tag, or adds one.
        /// </summary>
        public void Set(ExifTag tag, object value)
        {
            Remove(tag);
            _items.Add(new ExifProperty(tag, value));
        }

        public bool Remove(ExifTag tag) => _items.RemoveAll(x => x.Tag == tag) > 0;

        public void Add(ExifProperty item) => _items.Add(item);

        public void Clear() => _items.Clear();

        public bool Contains(ExifProperty item) => _items.Contains(item);

        public void CopyTo(ExifProperty[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public bool Remove(ExifProperty item) => _items.Remove(item);

        public IEnumerator<ExifProperty> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// Stand-in for the application-server framework (Telvovio.General): the nullable database value
// types that the module passes around, with their null, comparison, concatenation and conversion rules.
using System;
using System.Globalization;
using System.Linq;

namespace Telvovio.General
{
    public interface IGDbType
    {
        object DbValue { get; set; }
        bool IsNull { get; }
        string SourceColumn { get; set; }
    }

    public abstract class GDbType : IGDbType
    {
        protected object m_value;

        /// <summary>The stored value; null and DBNull both make the value null.</summary>
        public object DbValue
        {
            get { return m_value; }
            set { m_value = value == null || value is DBNull ? null : Convert(value); }
        }

        public bool IsNull { get { return m_value == null; } }

        public string SourceColumn { get; set; }

        protected abstract object Convert(object value);

        public override string ToString()
        {
            return m_value == null ? string.Empty : System.Convert.ToString(m_value, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is GDbType other && other.GetType() == GetType() && Equals(m_value, other.m_value);
        }

        public override int GetHashCode()
        {
            return m_value == null ? 0 : m_value.GetHashCode();
        }

        /// <summary>
        /// A null reference equals only a null reference; two values are equal when both hold null or
        /// both hold equal values.
        /// </summary>
        protected static bool AreEqual(GDbType a, GDbType b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return Equals(a.m_value, b.m_value);
        }
    }

    public class GString : GDbType
    {
        public GString() { }
        public GString(int size) { Size = size; }
        public GString(string value) { m_value = value; }
        public GString(GString value) { m_value = ReferenceEquals(value, null) ? null : value.m_value; }

        /// <summary>A fresh value holding null.</summary>
        public static GString Null { get { return new GString(); } }

        public int Size { get; private set; }
        public string Value { get { return (string)m_value; } }
        public bool IsNullOrEmpty { get { return string.IsNullOrEmpty(Value); } }

        protected override object Convert(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public GString[] Split(params char[] separator)
        {
            return Value.Split(separator).Select(s => new GString(s)).ToArray();
        }

        public bool Contains(string value)
        {
            return Value != null && Value.Contains(value);
        }

        public GString Left(int length)
        {
            return Value == null || Value.Length <= length ? new GString(this) : new GString(Value.Substring(0, length));
        }

        public static implicit operator GString(string value) { return new GString(value); }
        public static implicit operator string(GString value) { return ReferenceEquals(value, null) ? null : value.Value; }

        public static bool operator ==(GString a, GString b) { return AreEqual(a, b); }
        public static bool operator !=(GString a, GString b) { return !AreEqual(a, b); }

        /// <summary>Concatenation treats a null value as empty.</summary>
        public static GString operator +(GString a, GString b) { return new GString(Text(a) + Text(b)); }

        private static string Text(GString value)
        {
            return ReferenceEquals(value, null) ? string.Empty : value.Value;
        }

        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class GInt16 : GDbType
    {
        public GInt16() { }
        public GInt16(short value) { m_value = value; }

        protected override object Convert(object value) { return System.Convert.ToInt16(value, CultureInfo.InvariantCulture); }

        public static implicit operator GInt16(short value) { return new GInt16(value); }
        public static bool operator ==(GInt16 a, GInt16 b) { return AreEqual(a, b); }
        public static bool operator !=(GInt16 a, GInt16 b) { return !AreEqual(a, b); }

        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class GInt32 : GDbType
    {
        public GInt32() { }

        public static GInt32 Null { get { return new GInt32(); } }

        protected override object Convert(object value) { return System.Convert.ToInt32(value, CultureInfo.InvariantCulture); }

    }

    public class GDateTime : GDbType
    {
        public GDateTime() { }
        public GDateTime(DateTime value) { m_value = value; }

        public DateTime Value { get { return (DateTime)m_value; } }

        protected override object Convert(object value) { return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture); }

        /// <summary>A null value compares as earlier than any date.</summary>
        public static bool operator <(GDateTime a, GDateTime b) { return Ticks(a) < Ticks(b); }
        public static bool operator >(GDateTime a, GDateTime b) { return Ticks(a) > Ticks(b); }

        private static long Ticks(GDateTime value)
        {
            return ReferenceEquals(value, null) || value.IsNull ? long.MinValue : value.Value.Ticks;
        }
    }
}

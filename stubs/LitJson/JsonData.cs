// Stand-in for LitJson's JsonData (a JSON value tree), keeping LitJson's typing rules (ints stay Int).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public partial class JsonData : IList, IOrderedDictionary, IEquatable<JsonData>
    {
        JsonType type;
        string strVal;
        long longVal;
        double dblVal;
        bool boolVal;
        List<JsonData> list;
        Dictionary<string, JsonData> dict;
        List<string> keyOrder;

        public JsonData() { }
        public JsonData(bool v) { type = JsonType.Boolean; boolVal = v; }
        public JsonData(double v) { type = JsonType.Double; dblVal = v; }
        public JsonData(int v) { type = JsonType.Int; longVal = v; }
        public JsonData(long v) { type = JsonType.Long; longVal = v; }
        public JsonData(string v) { type = JsonType.String; strVal = v; }
        public JsonData(object obj)
        {
            switch (obj)
            {
                case bool b: type = JsonType.Boolean; boolVal = b; break;
                case double d: type = JsonType.Double; dblVal = d; break;
                case float f: type = JsonType.Double; dblVal = f; break;
                case int i: type = JsonType.Int; longVal = i; break;
                case long l: type = JsonType.Long; longVal = l; break;
                case string s: type = JsonType.String; strVal = s; break;
                default: throw new ArgumentException("Unable to wrap the given object with JsonData");
            }
        }

        public static implicit operator JsonData(bool v) { return new JsonData(v); }
        public static implicit operator JsonData(double v) { return new JsonData(v); }
        public static implicit operator JsonData(int v) { return new JsonData(v); }
        public static implicit operator JsonData(long v) { return new JsonData(v); }
        public static implicit operator JsonData(string v) { return new JsonData(v); }

        public static explicit operator bool(JsonData d)
        {
            if (d.type != JsonType.Boolean) throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
            return d.boolVal;
        }
        /// <summary>
        /// Int and Long values convert to double here; LitJson's own cast throws
        /// InvalidCastException for anything but Double.
        /// </summary>
        public static explicit operator double(JsonData d)
        {
            if (d.type == JsonType.Double) return d.dblVal;
            if (d.type == JsonType.Int || d.type == JsonType.Long) return d.longVal;
            throw new InvalidCastException("Instance of JsonData doesn't hold a double");
        }
        public static explicit operator int(JsonData d)
        {
            if (d.type != JsonType.Int && d.type != JsonType.Long) throw new InvalidCastException("Instance of JsonData doesn't hold an int");
            // The cast is checked, so a Long outside the int range throws OverflowException here,
            // whereas LitJson's cast truncates it.
            return checked((int)d.longVal);
        }
        public static explicit operator long(JsonData d)
        {
            if (d.type != JsonType.Int && d.type != JsonType.Long) throw new InvalidCastException("Instance of JsonData doesn't hold a long");
            return d.longVal;
        }
        public static explicit operator string(JsonData d)
        {
            // A null JsonData gives a null string here, whereas LitJson's cast throws on null.
            if (d == null) return null;
            if (d.type != JsonType.String) throw new InvalidCastException("Instance of JsonData doesn't hold a string");
            return d.strVal;
        }

        public bool IsArray => type == JsonType.Array;
        public bool IsObject => type == JsonType.Object;
        public bool IsString => type == JsonType.String;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsDouble => type == JsonType.Double;
        public bool IsBoolean => type == JsonType.Boolean;

        public JsonType GetJsonType() { return type; }

        public void SetJsonType(JsonType t)
        {
            if (type == t) return;
            type = t; strVal = null; longVal = 0; dblVal = 0; boolVal = false; list = null; dict = null; keyOrder = null;
            if (t == JsonType.Array) list = new List<JsonData>();
            else if (t == JsonType.Object) { dict = new Dictionary<string, JsonData>(); keyOrder = new List<string>(); }
        }

        Dictionary<string, JsonData> EnsureDictionary()
        {
            if (type == JsonType.Object) return dict;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            SetJsonType(JsonType.Object);
            return dict;
        }

        List<JsonData> EnsureList()
        {
            if (type == JsonType.Array) return list;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a list");
            SetJsonType(JsonType.Array);
            return list;
        }

        ICollection EnsureCollection()
        {
            if (type == JsonType.Array) return list;
            if (type == JsonType.Object) return dict;
            throw new InvalidOperationException("The JsonData instance has to be initialized first");
        }

        static JsonData Wrap(object obj)
        {
            if (obj == null) return null;
            if (obj is JsonData jd) return jd;
            return new JsonData(obj);
        }

        public int Count => EnsureCollection().Count;

        public ICollection<string> Keys { get { EnsureDictionary(); return keyOrder; } }

        public JsonData this[string name]
        {
            get { return EnsureDictionary()[name]; }
            set
            {
                var d = EnsureDictionary();
                if (!d.ContainsKey(name)) keyOrder.Add(name);
                d[name] = value;
            }
        }

        public JsonData this[int index]
        {
            get
            {
                EnsureCollection();
                if (type == JsonType.Array) return list[index];
                return dict[keyOrder[index]];
            }
            set
            {
                EnsureCollection();
                if (type == JsonType.Array) list[index] = value;
                else dict[keyOrder[index]] = value;
            }
        }

        public int Add(object value)
        {
            EnsureList().Add(Wrap(value));
            return list.Count - 1;
        }

        public bool Contains(object keyOrValue)
        {
            if (type == JsonType.Array) return list.Contains(Wrap(keyOrValue));
            return EnsureDictionary().ContainsKey((string)keyOrValue);
        }

        public bool Remove(object obj)
        {
            if (type == JsonType.Object && obj is string key)
            {
                keyOrder.Remove(key);
                return dict.Remove(key);
            }
            return EnsureList().Remove(Wrap(obj));
        }

        public void Clear()
        {
            if (type == JsonType.Object) { dict.Clear(); keyOrder.Clear(); }
            else if (type == JsonType.Array) list.Clear();
        }

        public bool Equals(JsonData x)
        {
            if (x == null || x.type != type) return false;
            switch (type)
            {
                case JsonType.None: return true;
                case JsonType.Object: return dict.Equals(x.dict);
                case JsonType.Array: return list.Equals(x.list);
                case JsonType.String: return strVal.Equals(x.strVal);
                case JsonType.Int:
                case JsonType.Long: return longVal == x.longVal;
                case JsonType.Double: return dblVal.Equals(x.dblVal);
                default: return boolVal == x.boolVal;
            }
        }

        public string ToJson()
        {
            var w = new JsonWriter();
            WriteTo(w);
            return w.ToString();
        }

        public void ToJson(JsonWriter writer) { WriteTo(writer); }

        internal static void Write(JsonData d, JsonWriter w)
        {
            if (d == null) { w.Write((string)null); return; }
            d.WriteTo(w);
        }

        void WriteTo(JsonWriter w)
        {
            switch (type)
            {
                case JsonType.Object:
                    w.WriteObjectStart();
                    foreach (var k in keyOrder) { w.WritePropertyName(k); Write(dict[k], w); }
                    w.WriteObjectEnd();
                    break;
                case JsonType.Array:
                    w.WriteArrayStart();
                    foreach (var e in list) Write(e, w);
                    w.WriteArrayEnd();
                    break;
                case JsonType.String: w.Write(strVal); break;
                case JsonType.Int: w.Write((int)longVal); break;
                case JsonType.Long: w.Write(longVal); break;
                case JsonType.Double: w.Write(dblVal); break;
                case JsonType.Boolean: w.Write(boolVal); break;
                default: w.Write((string)null); break;
            }
        }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.Array: return "JsonData array";
                case JsonType.Object: return "JsonData object";
                case JsonType.Boolean: return boolVal.ToString();
                case JsonType.Double: return dblVal.ToString();
                case JsonType.Int:
                case JsonType.Long: return longVal.ToString();
                case JsonType.String: return strVal;
                default: return "Uninitialized JsonData";
            }
        }

        internal object ScalarValue()
        {
            switch (type)
            {
                case JsonType.String: return strVal;
                case JsonType.Int: return (int)longVal;
                case JsonType.Long: return longVal;
                case JsonType.Double: return dblVal;
                case JsonType.Boolean: return boolVal;
                default: return null;
            }
        }

        // Parsing (tokens from Newtonsoft.Json; numbers without fraction/exponent become Int when they fit, else Long).
        internal static JsonData Parse(TextReader text)
        {
            // Tokens come from Newtonsoft.Json's reader, not LitJson's own JsonReader, so parse
            // errors carry Newtonsoft's messages wrapped in JsonException.
            var r = new Newtonsoft.Json.JsonTextReader(text)
            {
                DateParseHandling = Newtonsoft.Json.DateParseHandling.None,
                FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Double,
            };
            try
            {
                if (!r.Read()) return new JsonData();
                return ReadValue(r);
            }
            catch (Newtonsoft.Json.JsonException e) { throw new JsonException(e.Message, e); }
        }

        static JsonData ReadValue(Newtonsoft.Json.JsonTextReader r)
        {
            while (r.TokenType == Newtonsoft.Json.JsonToken.Comment) r.Read();
            switch (r.TokenType)
            {
                case Newtonsoft.Json.JsonToken.StartObject:
                    {
                        var d = new JsonData();
                        d.SetJsonType(JsonType.Object);
                        while (r.Read() && r.TokenType != Newtonsoft.Json.JsonToken.EndObject)
                        {
                            if (r.TokenType == Newtonsoft.Json.JsonToken.Comment) continue;
                            string name = (string)r.Value;
                            r.Read();
                            d[name] = ReadValue(r);
                        }
                        return d;
                    }
                case Newtonsoft.Json.JsonToken.StartArray:
                    {
                        var d = new JsonData();
                        d.SetJsonType(JsonType.Array);
                        while (r.Read() && r.TokenType != Newtonsoft.Json.JsonToken.EndArray)
                        {
                            if (r.TokenType == Newtonsoft.Json.JsonToken.Comment) continue;
                            d.list.Add(ReadValue(r));
                        }
                        return d;
                    }
                case Newtonsoft.Json.JsonToken.Integer:
                    if (r.Value is long l) return (l >= int.MinValue && l <= int.MaxValue) ? new JsonData((int)l) : new JsonData(l);
                    return new JsonData(Convert.ToDouble(r.Value, CultureInfo.InvariantCulture));
                case Newtonsoft.Json.JsonToken.Float: return new JsonData(Convert.ToDouble(r.Value, CultureInfo.InvariantCulture));
                case Newtonsoft.Json.JsonToken.String: return new JsonData((string)r.Value);
                case Newtonsoft.Json.JsonToken.Boolean: return new JsonData((bool)r.Value);
                case Newtonsoft.Json.JsonToken.Null:
                case Newtonsoft.Json.JsonToken.Undefined: return null;
                default: throw new JsonException("Invalid token '" + r.TokenType + "' in input string");
            }
        }

        // Collection interfaces as LitJson offers them.
        int ICollection.Count => Count;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array array, int index) { EnsureCollection().CopyTo(array, index); }
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (type == JsonType.Object)
            {
                var pairs = new List<KeyValuePair<string, JsonData>>();
                foreach (var k in keyOrder) pairs.Add(new KeyValuePair<string, JsonData>(k, dict[k]));
                return pairs.GetEnumerator();
            }
            return EnsureCollection().GetEnumerator();
        }
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        object IList.this[int index] { get => this[index]; set => this[index] = Wrap(value); }
        int IList.Add(object value) { return Add(value); }
        void IList.Clear() { Clear(); }
        bool IList.Contains(object value) { return EnsureList().Contains(Wrap(value)); }
        int IList.IndexOf(object value) { return EnsureList().IndexOf(Wrap(value)); }
        void IList.Insert(int index, object value) { EnsureList().Insert(index, Wrap(value)); }
        void IList.Remove(object value) { EnsureList().Remove(Wrap(value)); }
        void IList.RemoveAt(int index)
        {
            EnsureCollection();
            if (type == JsonType.Array) list.RemoveAt(index);
            else { dict.Remove(keyOrder[index]); keyOrder.RemoveAt(index); }
        }
        bool IDictionary.IsFixedSize => false;
        bool IDictionary.IsReadOnly => false;
        ICollection IDictionary.Keys { get { EnsureDictionary(); return keyOrder.ToArray(); } }
        ICollection IDictionary.Values
        {
            get { EnsureDictionary(); var v = new List<JsonData>(); foreach (var k in keyOrder) v.Add(dict[k]); return v; }
        }
        object IDictionary.this[object key] { get => this[(string)key]; set => this[(string)key] = Wrap(value); }
        void IDictionary.Add(object key, object value)
        {
            var d = EnsureDictionary();
            d.Add((string)key, Wrap(value));
            keyOrder.Add((string)key);
        }
        void IDictionary.Clear() { Clear(); }
        bool IDictionary.Contains(object key) { return EnsureDictionary().ContainsKey((string)key); }
        void IDictionary.Remove(object key) { Remove(key); }
        IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IOrderedDictionary)this).GetEnumerator(); }
        IDictionaryEnumerator IOrderedDictionary.GetEnumerator()
        {
            EnsureDictionary();
            var h = new List<DictionaryEntry>();
            foreach (var k in keyOrder) h.Add(new DictionaryEntry(k, dict[k]));
            return new EntryEnumerator(h);
        }
        object IOrderedDictionary.this[int idx] { get => this[idx]; set => this[idx] = Wrap(value); }
        void IOrderedDictionary.Insert(int idx, object key, object value)
        {
            var d = EnsureDictionary();
            d[(string)key] = Wrap(value);
            keyOrder.Insert(idx, (string)key);
        }
        void IOrderedDictionary.RemoveAt(int idx) { ((IList)this).RemoveAt(idx); }

        class EntryEnumerator : IDictionaryEnumerator
        {
            readonly List<DictionaryEntry> items;
            int pos = -1;
            public EntryEnumerator(List<DictionaryEntry> items) { this.items = items; }
            public DictionaryEntry Entry => items[pos];
            public object Key => items[pos].Key;
            public object Value => items[pos].Value;
            public object Current => items[pos];
            public bool MoveNext() { return ++pos < items.Count; }
            public void Reset() { pos = -1; }
        }
    }
}

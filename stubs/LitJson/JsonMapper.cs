// Stand-in for LitJson's JsonMapper: objects to JSON and back by public fields and properties, as LitJson does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace LitJson
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    public static partial class JsonMapper
    {
        const int MaxNesting = 100;
        static readonly Dictionary<Type, Action<object, JsonWriter>> exporters = new Dictionary<Type, Action<object, JsonWriter>>();
        static readonly Dictionary<Type, Dictionary<Type, Func<object, object>>> importers = new Dictionary<Type, Dictionary<Type, Func<object, object>>>();

        public static void RegisterExporter<T>(ExporterFunc<T> exporter)
        {
            lock (exporters) exporters[typeof(T)] = (o, w) => exporter((T)o, w);
        }

        public static string ToJson(object obj)
        {
            var w = new JsonWriter();
            WriteValue(obj, w, 0);
            return w.ToString();
        }

        public static void ToJson(object obj, JsonWriter writer) { WriteValue(obj, writer, 0); }

        /// <summary>
        /// A null json reads here as empty text; LitJson's reader throws ArgumentNullException for
        /// a null string.
        /// </summary>
        public static JsonData ToObject(string json) { return JsonData.Parse(new StringReader(json ?? "")); }
        public static JsonData ToObject(TextReader reader) { return JsonData.Parse(reader); }
        public static JsonData ToObject(JsonReader reader) { return JsonData.Parse(reader.Reader); }
        public static T ToObject<T>(string json) { return (T)Convert(ToObject(json), typeof(T)); }
        public static T ToObject<T>(TextReader reader) { return (T)Convert(ToObject(reader), typeof(T)); }
        public static T ToObject<T>(JsonReader reader) { return (T)Convert(ToObject(reader), typeof(T)); }
        public static object ToObject(string json, Type type) { return Convert(ToObject(json), type); }

        static void WriteValue(object obj, JsonWriter w, int depth)
        {
            if (depth > MaxNesting) throw new JsonException("Max allowed object depth reached while trying to export from type " + obj.GetType());
            if (obj == null) { w.Write((string)null); return; }
            if (obj is JsonData jd) { jd.ToJson(w); return; }
            Type t = obj.GetType();
            Action<object, JsonWriter> ex;
            // Registered exporters are looked up before the built-in cases here, so one for
            // string, int, a list or a dictionary is used; LitJson tests those kinds first and
            // never reaches such an exporter.
            lock (exporters) exporters.TryGetValue(t, out ex);
            if (ex != null) { ex(obj, w); return; }
            switch (obj)
            {
                case string s: w.Write(s); return;
                case double d: w.Write(d); return;
                case float f: w.Write(f); return;
                case int i: w.Write(i); return;
                case bool b: w.Write(b); return;
                case long l: w.Write(l); return;
                case decimal m: w.Write(m); return;
                case ulong ul: w.Write(ul); return;
                case uint ui: w.Write((ulong)ui); return;
                case short sh: w.Write(sh); return;
                case ushort us: w.Write(us); return;
                case byte by: w.Write(by); return;
                case sbyte sb: w.Write(sb); return;
                case char c: w.Write(c.ToString()); return;
                case DateTime dt: w.Write(dt.ToString(CultureInfo.InvariantCulture)); return;
                case DateTimeOffset dto: w.Write(dto.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture)); return;
                case Enum e:
                    {
                        Type u = Enum.GetUnderlyingType(t);
                        if (u == typeof(long) || u == typeof(ulong) || u == typeof(uint)) w.Write(System.Convert.ToUInt64(e));
                        else w.Write(System.Convert.ToInt32(e));
                        return;
                    }
                case IDictionary dict:
                    w.WriteObjectStart();
                    foreach (DictionaryEntry entry in dict)
                    {
                        w.WritePropertyName(entry.Key is string ks ? ks : System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        WriteValue(entry.Value, w, depth + 1);
                    }
                    w.WriteObjectEnd();
                    return;
                // Every other IEnumerable becomes an array here; LitJson does that only for arrays
                // and IList and writes other collections by their public members.
                case IEnumerable list:
                    w.WriteArrayStart();
                    foreach (object e in list) WriteValue(e, w, depth + 1);
                    w.WriteArrayEnd();
                    return;
            }
            w.WriteObjectStart();
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null) continue;
                w.WritePropertyName(p.Name);
                WriteValue(p.GetValue(obj, null), w, depth + 1);
            }
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                w.WritePropertyName(f.Name);
                WriteValue(f.GetValue(obj), w, depth + 1);
            }
            w.WriteObjectEnd();
        }

        static object Convert(JsonData data, Type t)
        {
            if (data == null)
            {
                if (t.IsValueType && Nullable.GetUnderlyingType(t) == null) throw new JsonException("Can't assign null to an instance of type " + t);
                return null;
            }
            if (t == typeof(JsonData)) return data;
            if (t == typeof(object)) return data.IsObject || data.IsArray ? data : data.ScalarValue();
            Type nt = Nullable.GetUnderlyingType(t);
            if (nt != null) t = nt;

            if (data.IsArray)
            {
                if (t.IsArray)
                {
                    Type et = t.GetElementType();
                    var arr = Array.CreateInstance(et, data.Count);
                    for (int i = 0; i < data.Count; i++) arr.SetValue(Convert(data[i], et), i);
                    return arr;
                }
                if (typeof(IList).IsAssignableFrom(t))
                {
                    var l = (IList)Activator.CreateInstance(t);
                    Type et = ElementType(t);
                    for (int i = 0; i < data.Count; i++) l.Add(Convert(data[i], et));
                    return l;
                }
                throw new JsonException("Type " + t + " can't act as an array");
            }
            if (data.IsObject)
            {
                if (typeof(IDictionary).IsAssignableFrom(t))
                {
                    var d = (IDictionary)Activator.CreateInstance(t);
                    Type[] ga = t.IsGenericType ? t.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                    foreach (var k in data.Keys)
                    {
                        object key = ga[0] == typeof(string) ? k : ga[0].IsEnum ? Enum.Parse(ga[0], k) : System.Convert.ChangeType(k, ga[0], CultureInfo.InvariantCulture);
                        d[key] = Convert(data[k], ga[1]);
                    }
                    return d;
                }
                object inst = Activator.CreateInstance(t);
                foreach (var k in data.Keys)
                {
                    var p = t.GetProperty(k, BindingFlags.Public | BindingFlags.Instance);
                    if (p != null && p.GetIndexParameters().Length == 0)
                    {
                        if (p.CanWrite && p.GetSetMethod() != null) p.SetValue(inst, Convert(data[k], p.PropertyType), null);
                        continue;
                    }
                    var f = t.GetField(k, BindingFlags.Public | BindingFlags.Instance);
                    if (f != null && !f.IsInitOnly && !f.IsLiteral) f.SetValue(inst, Convert(data[k], f.FieldType));
                }
                return inst;
            }

            object v = data.ScalarValue();
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            Type vt = v.GetType();
            if (t.IsAssignableFrom(vt)) return v;
            Func<object, object> imp = null;
            lock (importers) if (importers.TryGetValue(vt, out var tt)) tt.TryGetValue(t, out imp);
            if (imp != null) return imp(v);
            try
            {
                // A string enum name is parsed here; LitJson hands the value to Enum.ToObject,
                // which throws ArgumentException for a string.
                if (t.IsEnum) return v is string es ? Enum.Parse(t, es) : Enum.ToObject(t, v);
                if (t == typeof(DateTime) && v is string ds) return DateTime.Parse(ds, CultureInfo.InvariantCulture);
                if (t == typeof(DateTimeOffset) && v is string dos) return DateTimeOffset.Parse(dos, CultureInfo.InvariantCulture);
                if (t == typeof(char) && v is string cs && cs.Length == 1) return cs[0];
                // Numbers and booleans become text here, where LitJson has no importer for that
                // and throws JsonException.
                if (t == typeof(string)) return System.Convert.ToString(v, CultureInfo.InvariantCulture);
                if (t.IsPrimitive || t == typeof(decimal))
                {
                    if (v is string || v is bool != (t == typeof(bool))) throw new InvalidCastException();
                    // Any number converts to any numeric type here, rounding halves to even (1.5
                    // into int gives 2); LitJson imports only fixed pairs such as int to long or
                    // double to decimal and throws JsonException on others, double to int among
                    // them.
                    return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (!(e is JsonException))
            {
                throw new JsonException("Can't assign value '" + v + "' (type " + vt + ") to type " + t, e);
            }
            throw new JsonException("Can't assign value '" + v + "' (type " + vt + ") to type " + t);
        }

        static Type ElementType(Type listType)
        {
            for (Type b = listType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(List<>)) return b.GetGenericArguments()[0];
            foreach (var i in listType.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)) return i.GetGenericArguments()[0];
            return typeof(object);
        }
    }
}

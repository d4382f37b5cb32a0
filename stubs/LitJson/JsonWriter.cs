// Stand-in for LitJson's JsonWriter, JsonReader and JsonException (writing through Newtonsoft.Json).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
    public partial class JsonException : Exception
    {
        public JsonException() { }
        public JsonException(string message) : base(message) { }
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }

    public partial class JsonReader
    {
        internal readonly TextReader Reader;
        public JsonReader(string json) { Reader = new StringReader(json ?? ""); }
        public JsonReader(TextReader reader) { Reader = reader; }
    }

    public partial class JsonWriter
    {
        readonly StringBuilder sb;
        readonly TextWriter target;
        Newtonsoft.Json.JsonTextWriter w;
        bool pretty;
        int indent = 4;

        public JsonWriter() : this(new StringBuilder()) { }
        public JsonWriter(StringBuilder sb) { this.sb = sb; target = new StringWriter(sb, CultureInfo.InvariantCulture); Reset(); }
        public JsonWriter(TextWriter writer) { target = writer; Reset(); }

        void Apply()
        {
            w.Formatting = pretty ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            w.Indentation = indent;
        }

        public void Reset()
        {
            if (sb != null) sb.Length = 0;
            w = new Newtonsoft.Json.JsonTextWriter(target)
            {
                StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeNonAscii,
                Culture = CultureInfo.InvariantCulture,
                CloseOutput = false,
            };
            Apply();
        }

        void Do(Action a)
        {
            try { a(); }
            catch (Newtonsoft.Json.JsonWriterException e) { throw new JsonException(e.Message, e); }
            w.Flush();
        }

        public void WriteObjectStart() { Do(() => w.WriteStartObject()); }
        public void WriteObjectEnd() { Do(() => w.WriteEndObject()); }
        public void WriteArrayStart() { Do(() => w.WriteStartArray()); }
        public void WriteArrayEnd() { Do(() => w.WriteEndArray()); }
        public void WritePropertyName(string name) { Do(() => w.WritePropertyName(name)); }
        public void Write(bool v) { Do(() => w.WriteValue(v)); }
        public void Write(decimal v) { Do(() => w.WriteValue(v)); }
        public void Write(double v) { Do(() => w.WriteValue(v)); }
        public void Write(float v) { Do(() => w.WriteValue(v)); }
        public void Write(int v) { Do(() => w.WriteValue(v)); }
        public void Write(long v) { Do(() => w.WriteValue(v)); }
        public void Write(ulong v) { Do(() => w.WriteValue(v)); }
        public void Write(string v) { Do(() => { if (v == null) w.WriteNull(); else w.WriteValue(v); }); }

        public override string ToString()
        {
            w.Flush();
            // A writer made over a TextWriter returns that writer's ToString here; LitJson returns
            // an empty string when it has no StringBuilder.
            return sb != null ? sb.ToString() : target.ToString();
        }
    }
}

/*
 * Builds JSON text token by token on a TextWriter, using one flag to decide whether the next value
 * or name needs a leading comma. The caller must call these methods in a valid JSON order, because
 * nothing here checks nesting or whether a name comes before a value. Opening brackets and names
 * clear the flag, and finished values set it.
 */
using System.Globalization;
using System.IO;

namespace DebuggerShim.SerializeIntoJson
{
    /// <summary>
    /// Writes JSON tokens to the file as the serializer walks the graph (the debuggee has no JSON library),
    /// flushing each finished object so that the debugger reads while the debuggee writes.
    /// </summary>
    internal class JsonOutput
    {
        private readonly TextWriter _writer;
        /// <summary>
        /// True after a complete value or closing bracket; false at the start, after an opening
        /// bracket and after a name's colon.
        /// </summary>
        private bool _needsComma;

        public JsonOutput(TextWriter writer)
        {
            _writer = writer;
        }

        public void StartObject()
        {
            Start('{');
        }

        public void EndObject()
        {
            End('}');
            // Only objects flush; arrays and bare values stay buffered until the enclosing object
            // ends.
            _writer.Flush();
        }

        public void StartArray()
        {
            Start('[');
        }

        public void EndArray()
        {
            End(']');
        }

        /// <summary>
        /// Goes through String so that a preceding sibling member gets its comma; clearing the flag
        /// keeps a comma from appearing between the colon and the value.
        /// </summary>
        public void Name(string name)
        {
            String(name);
            _writer.Write(':');
            _needsComma = false;
        }

        public void Null()
        {
            Token("null");
        }

        public void Boolean(bool value)
        {
            Token(value ? "true" : "false");
        }

        /// <summary>
        /// Written unquoted and unchecked, so the caller must pass valid JSON number text.
        /// </summary>
        public void Number(string value)
        {
            Token(value);
        }

        public void String(string value)
        {
            WriteComma();
            _writer.Write('"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"':
                        _writer.Write("\\\"");
                        break;
                    case '\\':
                        _writer.Write("\\\\");
                        break;
                    default:
                        if (c < ' ')
                        {
                            _writer.Write("\\u" + ((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            _writer.Write(c);
                        }
                        break;
                }
            }
            _writer.Write('"');
            _needsComma = true;
        }

        private void Token(string token)
        {
            WriteComma();
            _writer.Write(token);
            _needsComma = true;
        }

        private void Start(char bracket)
        {
            WriteComma();
            _writer.Write(bracket);
            _needsComma = false;
        }

        /// <summary>
        /// No comma check, because a closing bracket never follows a separator. For example,
        /// StartArray, Number("1"), Number("2"), EndArray writes [1,2].
        /// </summary>
        private void End(char bracket)
        {
            _writer.Write(bracket);
            _needsComma = true;
        }

        private void WriteComma()
        {
            if (_needsComma)
            {
                _writer.Write(',');
            }
        }
    }
}

/*
 * Rebuilds a tree of JsonDebugProperty nodes from a JSON stream by recursive descent. ReadJson
 * starts at the root, and ReadValue dispatches on the current token to ReadObject, ReadList or the
 * primitive path, adding each child to its parent as soon as it is read. Objects carry marker
 * properties ($type, $tostring, $id, $values, $HasMembers) that set the object's own type, value
 * or flags rather than becoming children. Types are resolved through Roslyn, either by binding a
 * node's internal name as an expression or through the members of its parent's type, and both
 * lookups are cached for the whole read. Every finished node goes to the optional indexer, which
 * is closed once after the root is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using Newtonsoft.Json;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class JsonDebugPropertyConverter : JsonConverter
    {
        /// <summary>
        /// Location of the root node; each descendant appends ",index", so the second member of the
        /// root gets "0,1" and its first child gets "0,1,0".
        /// </summary>
        private const string rootLocation = "0";

        /// <summary>
        /// The converter is stateful, because its caches and the $id map fill up during a read, so
        /// one instance serves one deserialization; indexer and progressReport may be null and are
        /// then skipped.
        /// </summary>
        public JsonDebugPropertyConverter(
            string rootName,
            StringInternPool stringInternPool,
            SemanticPosition semanticPosition,
            LuceneIndexer indexer,
            Commands.Export.ExportProgressReport progressReport = null)
        {
            _rootName = rootName;
            _stringPool = stringInternPool;
            _semanticPosition = semanticPosition;
            _indexer = indexer;
            _progressReport = progressReport;
        }

        /// <summary>
        /// Json.NET checks CanWrite, which is false, before calling this, so the serializer never
        /// writes through this converter.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not supported
        }

        /// <summary>
        /// The reader must already be positioned on the root value token. After the whole tree is
        /// read, the indexer is told to end indexing exactly once, which is why that call sits here
        /// and not in the recursive readers.
        /// </summary>
        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            string topLevelName = _rootName.ShortenStringByRemovingDebuggerTypeProxy();
            JsonDebugProperty result = ReadValue(
                reader,
                displayName: topLevelName,
                parent: null,
                location: rootLocation,
                internalName: topLevelName);

            _indexer?.EndIndexing();
            return result;
        }

        /// <summary>
        /// Central dispatch for one JSON value at the reader's current token. Objects and arrays
        /// consume tokens up to their matching end token, while primitives consume nothing beyond
        /// the current token, so callers advance the reader themselves.
        /// </summary>
        private JsonDebugProperty ReadValue(
            JsonReader reader,
            string displayName,
            JsonDebugProperty parent,
            string location = "",
            string internalName = null)
        {
            // Leading comment tokens are skipped; if the stream ends while skipping, there is no
            // value to return, so reading fails.
            while (reader.TokenType == JsonToken.Comment)
            {
                if (!reader.Read())
                {
                    throw new Exception("Unexpected end when reading ExpandoObject.");
                }
            }

            // Progress is the fraction of the underlying stream consumed, scaled by 0.9: halfway
            // through a 1000-byte file (position 500) reports 0.45, so reading alone never reports
            // more than 0.9.
            if (reader is SolvaVexJsonTextReader jsonReader && _progressReport != null)
            {
                Stream stream = ((StreamReader)jsonReader.Reader).BaseStream;
                double position = 0.9 * stream.Position / stream.Length;
                _progressReport.ReportNewPercentageIfNecessary(position);
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader, displayName, internalName, parent, location);

                case JsonToken.StartArray:
                    // An array does not get a node of its own: its elements are added directly to
                    // the parent passed in here, which becomes the collection.
                    return ReadList(reader, parent, location);

                default:

                    // A JSON null becomes a node typed System.Object whose value is the text
                    // "null"; it skips the semantic lookup and the string pool but is still
                    // indexed.
                    if (IsPrimitiveToken(reader.TokenType))
                    {
                        if (reader.Value != null)
                        {
                            return CreatePropFromPrimitiveValue(displayName, reader.Value, parent, internalName, location);
                        }
                        else
                        {
                            // Handle null value
                            return CreateAndIndexJsonDebugProperty(displayName, "null", typeof(object).FullName, internalName, location);
                        }
                    }
                    else
                    {
                        // Tokens such as PropertyName or EndObject here mean the stream does not
                        // match the expected layout.
                        throw new Exception($"Unexpected token when converting ExpandoObject: {reader.TokenType}");
                    }
            }
        }

        /// <summary>
        /// Builds a leaf node for a non-null primitive. Its type comes from binding the internal
        /// name at the root, or from the parent's member type otherwise, and falls back to the CLR
        /// type of the parsed value, such as System.Int64 for a JSON integer, when Roslyn cannot
        /// resolve it.
        /// </summary>
        private JsonDebugProperty CreatePropFromPrimitiveValue(string name, object value, JsonDebugProperty parent, string internalName, string location)
        {
            // Marker values are stored as plain strings without type lookup, interning or
            // indexing, because ReadObject only copies them onto the owning object.
            if (name == JsonTypeMarker || name == JsonToStringMarker)
            {
                // Special types are artificial and do not require mapping:
                return new JsonDebugProperty(name, Convert.ToString(value, CultureInfo.InvariantCulture), typeof(string).FullName, internalName, location);
            }

            // do the rest:
            ITypeSymbol type = parent == null
                ? GetTypeSymbolByInternalName(internalName)
                : GetMemberType(parent, name);

            // Type text shown to the user; when Roslyn resolved nothing, it is the CLR type name
            // Json.NET produced, not a C# name.
            string typeDisplayString = type != null
                ? GetTypeDisplayString(type)
                : value.GetType().FullName;

            // Formatting depends on the Roslyn type, so a JSON string bound to a char member is
            // shown quoted as a char, not as a string.
            var primitiveValue = FormatPrimitiveValue(value, type);
            var prop = new JsonDebugProperty(name, _stringPool.Intern(primitiveValue), typeDisplayString, internalName, location);
            
            if (_indexer != null)
            {
                _indexer.IndexDataInBackground(prop);
            }

            return prop;
        }

        /// <summary>
        /// Maps the common special types to their C# keywords, but prints DateTime in full. Every
        /// other type uses _symbolDisplayFormat, which is fully qualified without the global::
        /// prefix.
        /// </summary>
        private string GetTypeDisplayString(ITypeSymbol type)
        {
            switch (type.SpecialType)
            {
                case SpecialType.System_Boolean:
                    return "bool";
                case SpecialType.System_Char:
                    return "char";
                case SpecialType.System_SByte:
                    return "sbyte";
                case SpecialType.System_Byte:
                    return "byte";
                case SpecialType.System_Int16:
                    return "short";
                case SpecialType.System_UInt16:
                    return "ushort";
                case SpecialType.System_Int32:
                    return "int";
                case SpecialType.System_UInt32:
                    return "uint";
                case SpecialType.System_Int64:
                    return "long";
                case SpecialType.System_UInt64:
                    return "ulong";
                case SpecialType.System_Decimal:
                    return "decimal";
                case SpecialType.System_Single:
                    return "float";
                case SpecialType.System_Double:
                    return "double";
                case SpecialType.System_String:
                    return "string";
                case SpecialType.System_DateTime:
                    return "System.DateTime";
                default:
                    return type.ToDisplayString(_symbolDisplayFormat);
            }
        }

        /// <summary>
        /// Starts from the invariant-culture text, so numbers keep '.' as the decimal separator
        /// whatever the current culture. With no resolved type, that text is returned unchanged.
        /// </summary>
        private string FormatPrimitiveValue(object value, ITypeSymbol type)
        {
            var result = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (type == null)
            {
                return result;
            }

            if (type.SpecialType == SpecialType.System_String)
            {
                // Strings are wrapped in double quotes without escaping, so an embedded quote
                // appears as is.
                result = "\"" + value + "\"";
            }
            else if (type.SpecialType == SpecialType.System_Char)
            {
                result = $"'{value}'";
            }
            else if (type.IsEnum())
            {
                // Enum values saved as flag names, such as "Read, Write", are split into
                // ["Read","Write"] and rejoined as "Read|Write", but only if every part names a
                // member of the enum. A numeric value such as "5" matches no member name and is
                // left as it is.
                var flags = result.Replace(" ", string.Empty).Split(",".ToCharArray());
                if (flags.All(v => type.GetMembers().Any(m => m.Name == v)))
                {
                    result = flags.ToDelimitedString("|");
                }
            }

            return result;
        }

        /// <summary>
        /// Reads array elements until EndArray. Each element is named "[i]" and its internal name
        /// is the collection's internal name plus "[i]", so "list" yields "list[0]", "list[1]" and
        /// so on, which later binds as an indexer expression.
        /// </summary>
        private JsonDebugProperty ReadList(JsonReader reader, JsonDebugProperty collection, string location)
        {
            int step = 0;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.EndArray:
                        return collection;

                    // Comments are skipped without using up an index, so element numbering stays
                    // dense.
                    case JsonToken.Comment:
                        break;

                    default:

                        string fullName = $"{collection.InternalName}[{step}]";
                        string name = $"[{step}]";
                        var newMember = ReadValue(
                            reader,
                            displayName: name,
                            parent: collection,
                            location: $"{location},{step}",
                            internalName: fullName);

                        collection.AddDataMember(newMember);

                        step++;
                        break;
                }
            }

            // Reaching the end of the stream before EndArray means the JSON is truncated.
            throw new Exception("Unexpected end when reading ExpandoObject.");
        }

        /// <summary>
        /// Builds the C# expression that reaches a member from its parent, for binding later. Names
        /// starting with '$' are markers and get an empty name. Index names such as "[2]" are
        /// appended directly, giving "items[2]", and ordinary members use dot access, giving
        /// "order.Total".
        /// </summary>
        private static string GetInternalName(
            string name,
            string parentName,
            string parentType)
        {
            if (string.IsNullOrEmpty(name) || name[0] == '$')
            {
                return string.Empty;
            }

            // Leaves the name unchanged except for the prefix, so index forms follow the parent
            // name with no dot.
            if (DebuggerNameAndValueStringParser.IsCollectionIndex(name))
            {
                return parentName + name;
            }

            // Special handling for anonymous types
            if (parentType.IsAnonymousType())
            {
                // Anonymous type members are wrapped in a dynamic access through
                // DebuggerShim.DynamicUtil, so the expression binds as dynamic rather than against
                // the anonymous type's members.
                return $"(DebuggerShim.DynamicUtil.AsDynamic({parentName}).{name})";
            }

            return $"{parentName}.{name}";
        }

        /// <summary>
        /// Return the symbol of the type of the expression given by the internal name,
        /// for example TestObject.BaseProp
        /// </summary>
        /// <param name="internalName"></param>
        /// <returns>The type symbol, or null when the type cannot be resolved</returns>
        public ITypeSymbol GetTypeSymbolByInternalName(string internalName)
        {
            // Use speculative type info: roslynized debugger strings will throw when stepping through
            // 'iteratorVariable' local members of iterators when semantic model is queried during exceptions. 
            // So we do it speculatively:
           
            var typeInfo = _semanticPosition.SemanticModel.GetSpeculativeTypeInfo(_semanticPosition.DebuggerPosition, SyntaxFactory.ParseExpression(internalName), SpeculativeBindingOption.BindAsExpression);
            // Both an unbound expression (null Type) and one that binds only to an error type give
            // null, so callers can chain a fallback with ??.
            if (typeInfo.Type?.IsErrorType() == false)
            {
                return typeInfo.Type;
            }

            return null;
        }

        /// <summary>
        /// Records the symbol for a type name the first time that name is seen; later objects with
        /// the same $type reuse the entry. The root binds its internal name, a child asks its
        /// parent's member types, and both fall back to looking the type up by name.
        /// </summary>
        private void FindConcreteType(JsonDebugProperty parent, JsonDebugProperty value)
        {
            if (parent == null)
            {
                _typeNameToTypeSymbol.GetOrCreateValue(value.Type, _ => GetTypeSymbolByInternalName(value.InternalName) ?? DebuggerShared.Package.VisualizerShared.TypeFinder.GetTypeInfo(value.Type).Symbol);

            }
            else
            {
                _typeNameToTypeSymbol.GetOrCreateValue(value.Type, _ => GetMemberType(parent, value.DisplayName) ?? DebuggerShared.Package.VisualizerShared.TypeFinder.GetTypeInfo(value.Type).Symbol);
            }
        }

        [CanBeNull]
        private ITypeSymbol GetMemberType(JsonDebugProperty parent, string memberName)
        {
            // The cache key is the parent's type name plus the member name, so a member is
            // resolved once per type, not once per instance. Null results are cached too.
            var key = new MemberInfo(parent.Type, memberName);
            if (_getMemberTypeCache.TryGetValue(key, out ITypeSymbol result))
            {
                return result;
            }

            return _getMemberTypeCache[key] = GetMemberTypeInternal(parent, memberName);
        }

        private ITypeSymbol GetMemberTypeInternal(JsonDebugProperty parent, string memberName)
        {
            // Only parents whose $type was already read and registered by FindConcreteType have an
            // entry, so a member read before its parent's $type gets null, and that null stays in
            // the cache for the key.
            if (!_typeNameToTypeSymbol.TryGetValue(parent.Type, out var type))
            {
                return null;
            }

            if (type == null)
            {
                return null;
            }

            // For any enumerable parent, each child is an element, so the item type is returned
            // whatever the member name is, for example int for a List<int> entry named "[0]".
            if (type.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
            {
                return type.GetTypesOfItemsInIEnumerable();
            }
            else if (type.IsGenericIEnumerable())
            {
                return type.GetTypeArguments().First();
            }
            else if (type.IsNullableType())
            {
                // A Nullable<T> parent is unwrapped so that members are looked up on T.
                type = type.GetTypeArguments().First();
            }

            // Only properties and fields count; a method or nested type with the same name, or no
            // match at all, gives null.
            return new SwitchOnType<ISymbol, ITypeSymbol>(type.GetMembers().FirstOrDefault(m => (m.IsKind(SymbolKind.Property) || m.IsKind(SymbolKind.Field)) && m.Name == memberName))
                .Case<IPropertySymbol>(m => m.Type)
                .Case<IFieldSymbol>(m => m.Type)
                .Default(m => (ITypeSymbol)null);
        }

        /// <summary>
        /// Adds the origin's existing members to the target in index order; the same node objects
        /// are shared, not copied.
        /// </summary>
        private static void CopyMembers(JsonDebugProperty origin, JsonDebugProperty target)
        {
            IExpressionsCollection members = origin.GetDataMembersCollection(false);
          
            for (int i = 0; i < members.Count; i++)
            {
                target.AddDataMember((JsonDebugProperty)members.GetExpressionByIndex(i));
            }
        }

        /// <summary>
        /// Value key for _getMemberTypeCache; equality and hash both use the type name and the
        /// member name, and either may be null.
        /// </summary>
        public struct MemberInfo : IEquatable<MemberInfo>
        {
            public MemberInfo(string typeName, string memberName)
            {
                TypeName = typeName;
                MemberName = memberName;
            }

            public bool Equals(MemberInfo other)
            {
                return string.Equals(TypeName, other.TypeName) && string.Equals(MemberName, other.MemberName);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                return obj is MemberInfo && Equals((MemberInfo)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplying by the odd constant 397 before the XOR keeps ("A","B") and
                    // ("B","A") from always hashing alike.
                    return ((TypeName != null ? TypeName.GetHashCode() : 0) * 397) ^ (MemberName != null ? MemberName.GetHashCode() : 0);
                }
            }

            public string TypeName { get; private set; }

            public string MemberName { get; private set; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(JsonDebugProperty);
        }

        public override bool CanWrite => false;

        private const string JsonTypeMarker = "$type";
        private const string JsonToStringMarker = "$tostring";
        private const string JsonIDMarker = "$id";
        private const string JsonValuesMarker = "$values";

        private readonly string _rootName;
        private readonly StringInternPool _stringPool;
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// Maps the value of each object's $id marker to that object; a repeated id replaces the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, JsonDebugProperty> _objects = new Dictionary<string, JsonDebugProperty>();
        private readonly SymbolDisplayFormat _symbolDisplayFormat = SymbolDisplayFormat.FullyQualifiedFormat.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted);
        /// <summary>
        /// Type name to symbol, filled by FindConcreteType and read by GetMemberTypeInternal; a
        /// null value marks a type that could not be resolved.
        /// </summary>
        private readonly Dictionary<string, ITypeSymbol> _typeNameToTypeSymbol = new Dictionary<string, ITypeSymbol>();
        private readonly Dictionary<MemberInfo, ITypeSymbol> _getMemberTypeCache = new Dictionary<MemberInfo, ITypeSymbol>();

        private readonly LuceneIndexer _indexer;
        private readonly Commands.Export.ExportProgressReport _progressReport;

        /// <summary>
        /// Used for null values, which bypass the primitive path's type lookup but are still
        /// indexed.
        /// </summary>
        JsonDebugProperty CreateAndIndexJsonDebugProperty(string displayName, string value, string type, string internalName, string location)
        {
            var prop = new JsonDebugProperty(displayName, value, type, internalName, location);
            _indexer?.IndexDataInBackground(prop);
            return prop;
        }

        /// <summary>
        /// Builds a node for one JSON object, starting with empty value and type, which the
        /// $tostring and $type markers may fill in later. Marker properties change the node itself,
        /// and other properties become children in reading order.
        /// </summary>
        private JsonDebugProperty ReadObject(JsonReader reader,
            string name,
            string fullName,
            JsonDebugProperty parent,
            string location)
        {
            JsonDebugProperty expando = new JsonDebugProperty(name, string.Empty, string.Empty, fullName, location);

            int step = 0;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        // Property names are interned because the same member names repeat across
                        // many objects in a snapshot.
                        var propertyName = _stringPool.Intern(reader.Value.ToString());
                        if (!reader.Read())
                        {
                            throw new Exception("Unexpected end when reading object.");
                        }

                        if (propertyName == "$HasMembers")
                        {
                            // The $HasMembers value is the single token the reader now sits on,
                            // and it is not indexed; its presence alone marks the node for lazy
                            // member loading.
                            expando.HasLazyLoadMembers = true;
                            break;
                        }

                        switch (propertyName)
                        {
                            case JsonToStringMarker:
                                var toStringValue = ReadValue(reader, propertyName, expando, location, propertyName);
                                expando.Value = toStringValue.Value;
                                break;

                            case JsonTypeMarker:
                                var typeValue = ReadValue(reader, propertyName, expando, location, propertyName);
                                // After a primitive ReadValue the reader still sits on the value
                                // token, so reader.Value here is the type name text. Setting Type
                                // before later members are read lets their internal names and
                                // member types use it.
                                expando.Type = _stringPool.Intern(reader.Value.ToString());

                                FindConcreteType(parent, expando);
                                break;

                            case JsonIDMarker:
                                var idValue = ReadValue(reader, propertyName, expando, location, propertyName);
                                // The id value is the text stored by the primitive path, so it is
                                // keyed the same way whatever its JSON type.
                                _objects[idValue.Value] = expando;
                                break;

                            case JsonValuesMarker:
                                // The $values content, usually an array, is read with this object
                                // as the parent, so its elements become this object's own children
                                // named "[0]", "[1]" and so on.
                                ReadValue(reader, propertyName, expando, location, internalName: null);
                                break;

                            default:
                                {
                                    // The internal name uses the type known so far; if $type
                                    // appears after this member, the anonymous-type form is not
                                    // applied.
                                    var internalName = GetInternalName(name: propertyName, parentName: expando.InternalName, parentType: expando.Type);
                                    var newMember = ReadValue(
                                        reader,
                                        displayName: propertyName,
                                        parent: expando,
                                        location: $"{location},{step}",
                                        internalName: internalName);


                                    expando.AddDataMember(newMember);
                                }

                                // Only ordinary members advance the index, so locations stay dense
                                // even when markers are mixed in.
                                step++;
                                break;
                        }

                        break;

                    case JsonToken.EndObject:
                        // Objects are indexed only when complete, after their value and type have
                        // been set from the markers.
                        _indexer?.IndexDataInBackground(expando);
                        return expando;

                    case JsonToken.Comment:
                        break;
                }
            }

            // The stream ended before the object's closing brace, so the JSON is truncated.
            throw new Exception("Unexpected end when reading ExpandoObject.");
        }

        /// <summary>
        /// The tokens that carry a value of their own (Json.NET's reader keeps its test for them internal).
        /// </summary>
        private static bool IsPrimitiveToken(JsonToken token)
        {
            switch (token)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Undefined:
                case JsonToken.Null:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return true;
                default:
                    return false;
            }
        }
    }
}

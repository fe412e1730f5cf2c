/*
 * Wraps a value the extension computed itself as a debugger property with no members, no errors,
 * no object id and no visualizers. Value and Type are derived from the stored object on each read.
 * DisplayName is fixed when the object is built and defaults to the same C# literal.
 * ToCSharpLiteral chooses the text by the runtime type. Subclasses such as EnumDebugProperty
 * override Value and Type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using DebuggerShared.Helpers;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared
{
    /// <summary>
    /// A value the extension computed itself (an operator's result, a literal), shown as the
    /// debugger would show it: Value is its C# literal and Type its C# type name.
    /// </summary>
    internal class PrimitiveDebugProperty : IVsDebugPropertyAbstraction
    {
        /// <summary>
        /// Maps runtime types to their C# keywords. A type not listed here is shown by its full CLR
        /// name, for example System.DateTime.
        /// </summary>
        private static readonly Dictionary<Type, string> TypeNames = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" }, { typeof(char), "char" }, { typeof(string), "string" },
            { typeof(sbyte), "sbyte" }, { typeof(byte), "byte" }, { typeof(short), "short" }, { typeof(ushort), "ushort" },
            { typeof(int), "int" }, { typeof(uint), "uint" }, { typeof(long), "long" }, { typeof(ulong), "ulong" },
            { typeof(float), "float" }, { typeof(double), "double" }, { typeof(decimal), "decimal" }
        };

        private readonly object _value;

        public PrimitiveDebugProperty(object value, string displayName = null)
        {
            _value = value;
            // Without an explicit name, the literal is the display name. For example, 5L shows as
            // 5L.
            DisplayName = displayName ?? ToCSharpLiteral(value);
        }

        public string DisplayName { get; }

        public virtual string Value
        {
            get { return ToCSharpLiteral(_value); }
            // The value is read-only to the debugger UI, so assigning throws.
            set { throw new NotSupportedException("A computed value can't be assigned."); }
        }

        /// <summary>
        /// A null value has no runtime type, so it reports object.
        /// </summary>
        public virtual string Type => _value == null ? "object" : TypeNames.TryGetValue(_value.GetType(), out var name) ? name : _value.GetType().FullName;

        /// <summary>
        /// The members below are fixed answers for a value that has no children, no memory
        /// identity, no icon and no visualizers.
        /// </summary>
        public bool HasError => false;
        public bool HasTimedOut => false;
        public bool RequiresAllThreadsToRun => false;
        public string GetMemoryAddress() => null;
        public bool HasDataMembers => false;
        public IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false) => EmptyExpressionsCollection.Instance;
        public bool HasLazyLoadMembers { get; set; }
        public bool RepresentsStaticType => false;
        public bool RepresentsThrowingException => false;
        public Image GetGlyph() => null;
        public string InternalName => DisplayName;
        public string GetRawString() => Value;

        public string MakeObjectId() => null;
        public void DeleteObjectId() { }
        public bool HasObjectId() => false;
        public bool CanHaveObjectId() => false;
        public string GetObjectIdAsText() => null;

        public IEnumerable<DebuggerVisualization> GetVisualizerInfos() => Enumerable.Empty<DebuggerVisualization>();

        /// <summary>
        /// The value written as C# code: null, true, 'c', "text" (escaped), and numbers with the
        /// suffix that keeps their type (5U, 5L, 5UL, 1.5F, 1D, 1.5M).
        /// </summary>
        public static string ToCSharpLiteral(object value)
        {
            // The typed cases must come before IFormattable, because uint, long, ulong, float,
            // double and decimal also implement it and would lose their suffix.
            switch (value)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case string s:
                    // FormatLiteral with quoting adds the quotes and escapes. For example, the
                    // text a"b becomes "a\"b".
                    return SymbolDisplay.FormatLiteral(s, true);
                case char c:
                    return SymbolDisplay.FormatLiteral(c, true);
                case uint u:
                    return u.ToString(CultureInfo.InvariantCulture) + "U";
                case long l:
                    return l.ToString(CultureInfo.InvariantCulture) + "L";
                case ulong ul:
                    return ul.ToString(CultureInfo.InvariantCulture) + "UL";
                case float f:
                    return FloatingPointLiteral(f, f.ToString("R", CultureInfo.InvariantCulture), "float", "F");
                case double d:
                    return FloatingPointLiteral(d, d.ToString("R", CultureInfo.InvariantCulture), "double", "D");
                case decimal m:
                    return m.ToString(CultureInfo.InvariantCulture) + "M";
                // int, short, ushort, byte and sbyte need no suffix and land here. For example,
                // (short)-3 becomes -3 in invariant culture. Other formattable types also use the
                // invariant format.
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// A float is widened to double to reach this method. Widening keeps NaN and the
        /// infinities, so float.NaN still gives float.NaN. Otherwise the round-trip text gets the
        /// suffix, so 1.5f gives 1.5F and 1.0 gives 1D.
        /// </summary>
        private static string FloatingPointLiteral(double value, string text, string typeName, string suffix)
        {
            if (double.IsNaN(value)) return typeName + ".NaN";
            if (double.IsPositiveInfinity(value)) return typeName + ".PositiveInfinity";
            if (double.IsNegativeInfinity(value)) return typeName + ".NegativeInfinity";
            return text + suffix;
        }
    }
}

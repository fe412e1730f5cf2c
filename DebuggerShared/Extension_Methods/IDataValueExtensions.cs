/*
 * Extension methods that classify a debugger IDataValue by its Roslyn type symbol and turn it into
 * display text. Both type symbols come from TypeFinder. The declared type is the type of the
 * reference and the concrete type is the type of the runtime object. Most predicates use the
 * declared type, while GetDeterminingType, IsCollection and GetBooleanValue use the concrete one.
 * The predicates build on one another: IsStringOrPrimitiveOrDecimalOrEnum calls
 * IsStringOrPrimitiveOrEnum, which calls IsStringOrPrimitive, IsEnum and IsNullableEnum. The text
 * helpers strip outer braces or enum qualifiers from the value's ToString text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;

namespace DebuggerShared.Extension_Methods
{
	public static class IDataValueExtensions
	{
		public static DebuggerShared.Visualizer.DebugTypeInfo GetTypeInfo(this IDataValue value)
		{
			return TypeFinder.GetTypeInfo(value);
		}

		[CanBeNull]
		public static ITypeSymbol GetDeclaredType(this IDataValue value)
		{
			return value.GetTypeInfo().DeclaredType.Symbol;
		}

		// May be null if it can't figure out a concrete type
		public static ITypeSymbol GetDeterminingType(this IDataValue value)
		{
			var declaredType = value.GetDeclaredType();
			// The concrete type is used only when the declared type is object. For example, a
			// variable declared as object that holds a List<int> yields List<int>, but a variable
			// declared as a base class keeps that base class even if the runtime object is more
			// derived.
			return !declaredType.Is(typeof(object)) ?
				declaredType :
				value.GetConcreteType();
		}

		/// <summary>
		/// Returns the concrete type of the given value itself, whereas <see cref="GetDeclaredType"/> returns the declared type of the reference to the object.
		/// e.g.:
		/// ComplexClass myClass = new SimpleClass();
		/// when querying myClass here, GetDeclaredType will return ComplexClass, where GetConcreteType will return SimpleClass. The difference is subtle, but crucial.
		/// </summary>
		/// <param name="value">The value to query</param>
		[CanBeNull]
		public static ITypeSymbol GetConcreteType(this IDataValue value)
		{
			// Primitive types can be null.
			return value == null ? null : value.GetTypeInfo().ConcreteType.Symbol;
		}

		/// <summary>Warning: consider using <seealso cref="GetConcreteType"/>.CollectionInfo.IsCollection and requesting the data members of the collection instead.</summary>
		public static bool IsCollection(this IDataValue value)
		{
			var classSet = value.GetConcreteType();
			// Strings are excluded even though they are enumerable, and so are values that
			// represent a type. An array counts even when no IEnumerable item type is found.
			return classSet != null
				&& !value.RepresentsType
				&& !classSet.Is(typeof(string))
				&& (classSet.GetTypesOfItemsInIEnumerable() != null || classSet.TypeKind == TypeKind.Array);
		}

		public static bool IsEnum(this IDataValue dataValue)
		{
			return dataValue.GetDeclaredType().IsEnum();
		}

		public static string PrettyPrint(this IDataValue dataValue, bool includeCustomExpressions = false)
		{
			return StarredValuesObtainer.GetObjectValuePrettyText(dataValue, includeCustomExpressions);
		}

		public static IDataValue GetArrayElement(this IDataValue value, IDataValue[] indices)
		{
			// Only a single int index into an array is resolved, so several indices or a non-int
			// index give null. For example, index 2 returns DataMembers[2] when there are at least
			// 3 members.
			if (value.GetDeclaredType().TypeKind == TypeKind.Array &&
				indices.Length == 1 &&
				indices.First().GetDeclaredType().Is(typeof(int)))
			{
				int i = (int)indices.First().PrimitiveValue;
				if (i < value.DataMembers.Count)
					return value.DataMembers[i];
			}

			return null;
		}

		public static bool IsNullablePrimitive(this IDataValue value)
		{
			// Passes only when the unwrapped type is non-null and its SpecialType is in
			// RoslynConsts.PrimitiveTypes.
			var type = value.GetDeclaredType().GetUnderlyingTypeIfNullable();
			return type != null && type.SpecialType.In(RoslynConsts.PrimitiveTypes);
		}

		public static bool IsNullableEnum(this IDataValue value)
		{
			// value.Type being null means it's the null reference
			var type = value.GetDeclaredType().GetUnderlyingTypeIfNullable();
			return type != null && type.IsEnum();
		}

		public static bool IsStringOrPrimitiveOrEnum(this IDataValue v)
		{
			// A value that represents a thrown exception is never treated as a simple value,
			// whatever its type.
			if (v.RepresentsThrownException)
				return false;

			return v.IsStringOrPrimitive() || v.IsEnum() || v.IsNullableEnum();
		}

		public static bool IsStringOrPrimitive(this IDataValue v)
		{
			return v.GetDeclaredType().Is(typeof(string)) || v.IsPrimitive || v.IsNullablePrimitive();
		}

		public static bool IsStringOrPrimitiveOrDecimalOrEnum(this IDataValue v)
		{
			if (v.IsStringOrPrimitiveOrEnum())
				return true;

			return v.IsDecimal();
		}

		public static bool IsDecimal(this IDataValue v)
		{
			var type = v.GetDeclaredType();
			// A value without a declared type gives false here instead of throwing.
			if (type == null)
				return false;

			return type.SpecialType == SpecialType.System_Decimal;
		}

		public static string GetToString(this IDataValue dataValue)
		{
			// Types that carry or inherit DebuggerDisplayAttribute are rejected before any text is
			// read.
			if (dataValue.GetConcreteType().HasOrInheritsAttribute<DebuggerDisplayAttribute>())
				throw new ArgumentException("Cannot obtain the ToString() text for an object that implements a debugger display changing attribute", nameof(dataValue));

			// The regex removes one leading "{" and one trailing "}", so "{Point 1,2}" becomes
			// "Point 1,2" before Utils.ToLiteral runs.
			return Utils.ToLiteral(Regex.Replace(dataValue.ToString(), "(^{|}$)", string.Empty));
		}

		public static string RenderValueForDisplay(this IDataValue value)
		{
			var valueString = value.ToString();

			// When expressions can't be evaluated right now, the raw text is returned untouched.
			if (!DebugController.CanEvaluateExpressionsNow())
				return valueString;

			// The enum check covers declared enums, nullable enums and concrete enums, which
			// catches an enum held by an object-typed reference.
			if (!value.IsEnum() && !value.IsNullableEnum() && !value.GetConcreteType().IsEnum())
				return valueString;

			return TrimEnumNames(valueString);
		}

		public static string TrimEnumNames(string valueAsText)
		{
			// Every run of dotted identifiers is cut down to its last segment, so "MyNs.Color.Red
			// | MyNs.Color.Blue" becomes "Red | Blue". This applies to any dotted name in the
			// text.
			return Regex.Replace(valueAsText, @"(\w+\.)+(?<EnumMember>\w+)",
				match => 
					match.Groups["EnumMember"].Value
			);
		}

		public static bool? GetBooleanValue(this IDataValue value)
		{
			// Returns null unless the concrete type is bool, and only then unboxes PrimitiveValue.
			return value.GetConcreteType().Is(typeof(bool)) ? (bool)value.PrimitiveValue : new bool?();
		}
	}
}

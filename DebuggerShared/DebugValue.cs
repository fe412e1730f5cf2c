/*
 * Wraps a debugger property as a node of a value tree, holding its value text, its declared and
 * concrete type names (parsed from the debugger's type string) and a collection of child members.
 * A live value fetches children on demand through LiveDataMembersCollection, which builds and
 * caches one DebugValue per index and can fetch runs of missing children in batches. Every
 * non-stale value is recorded weakly in DebugValueRegistry, and when the debugger enters run or
 * design mode each still-reachable value goes stale, swapping its live collection for a
 * SavedDataMembersCollection snapshot of the children already created. Lookups by member name go
 * through MemberFinder, which shares name-to-index maps between values of the same type shape in a
 * 15-entry LRU cache that is cleared on design mode. The private copy constructors produce
 * renamed, respecialized or snapshot copies that reuse the same underlying property.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Caching;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared
{

	/// <summary>
	/// A debugger value node. Equality and hashing use only ExpressionName, so two values for the
	/// same expression compare equal even if their contents or staleness differ.
	/// </summary>
	public class DebugValue : IDataValue, IEquatable<DebugValue>, ISupportsObjectId, ISupportsVisualizers, IDataValueGlyphProvider
	{
		/// <summary>
		/// Raw value text from the property, captured once. IsNull, ToString and the primitive
		/// conversion all read it.
		/// </summary>
		private readonly string _expressionValue;
		private readonly string _expressionType;
		private readonly string _expressionName;
		/// <summary>
		/// Not readonly because GoStale replaces the live collection with a snapshot.
		/// </summary>
		private DataMembersCollection _dataMembersCollection;
		/// <summary>
		/// Left at the enum default unless the expression name is non-empty, in which case
		/// DebugNodeClassifier sets it in the main constructor.
		/// </summary>
		private readonly SpecialNodeType _memberType;
		private readonly string _displayName;
		private bool _isStale;
		private bool _representsThrownException;
		/// <summary>
		/// Filled lazily by InternalName, so the format-specifier stripping runs at most once per
		/// instance.
		/// </summary>
		private string _internalName;
		private readonly IVsDebugPropertyAbstraction _vsDebugProperty;
		/// <summary>
		/// The copy constructors pass this reference on, so copies share the dictionary only if it
		/// already existed when the copy was made.
		/// </summary>
		private Dictionary<string, IDataValue> _savedCustomExpressions;
		private readonly string _concreteTypeReference;
		private readonly string _declaredTypeReference;
		/// <summary>
		/// Shared by every value without data members. Its MakeSnapshotCopy returns itself, so
		/// going stale allocates nothing for such values.
		/// </summary>
		private static readonly SavedDataMembersCollection EmptyCollection = new SavedDataMembersCollection(new IDataValue[0]);
		/// <summary>
		/// Suffixes that RemoveFormatSpecifiers drops when they follow the first comma of a name.
		/// </summary>
		private static readonly string[] _csharpFormatSpecifiers = { "ac", "d", "dynamic", "h", "nq", "hidden", "raw", "results" };

		/// <summary>
		/// Resolves a member name to a child value by way of a cached name-to-index map, so
		/// repeated lookups on values of the same type do not rebuild the map.
		/// </summary>
		private static class MemberFinder
		{
			/// <summary>
			/// Map each debug value instance to a map of the value's member indexes by their name.
			/// all values created by the same type (or the same proxy type) will share the same map.
			/// </summary>
			private static readonly LRUCache<CacheKey, Dictionary<string, int>> _mappingCache = new LRUCache<CacheKey, Dictionary<string, int>>(15, EqualityComparer<CacheKey>.Default);

			/// <summary>
			/// Subscribes once, on first use of MemberFinder, so maps built while debugging are
			/// discarded when the debugger returns to design mode.
			/// </summary>
			static MemberFinder()
			{
				VisualStudioEvents.DebuggerEnterDesignMode += VisualStudioEventsOnDebuggerEnterDesignMode;
			}

			private static void VisualStudioEventsOnDebuggerEnterDesignMode(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
			{
				_mappingCache.Clear();
			}

			/// <summary>
			/// Uses the shared map to guess an index, then confirms that the child there really has
			/// the requested DisplayName. A map built for another value with the same key can point
			/// at a different child; in that case the entry is evicted and the children are scanned
			/// linearly. A name missing from the map gets no scan: names that look like a
			/// collection index yield MissingDataValue, all others null.
			/// </summary>
			public static IDataValue GetMemberByName(DebugValue parent, string nameToFind)
			{
				DataMembersCollection membersCollection = (DataMembersCollection) parent.DataMembers;

				int index;
				if (TryFindMember(parent, nameToFind, membersCollection, out index))
				{
					// Reading membersCollection[index] on a live collection creates that child if
					// it was not created yet.
					if (membersCollection[index].DisplayName == nameToFind)
					{
						return membersCollection[index];
					}

					// If it wasn't found using index, it could be because we validated that the collection works using the type proxy
					// Invalidate the cache which will cause a rebuild of the mapping
					_mappingCache.Remove(GenerateCacheKey(parent));

					// then search for it again
					foreach (IDataValue dataValue in membersCollection)
					{
						if (dataValue.DisplayName == nameToFind)
						{
							return dataValue;
						}
					}
				}
				// if its an index, return an empty value
				if (DebuggerNameAndValueStringParser.IsCollectionIndex(nameToFind))
				{
					return MissingDataValue.Instance;
				}
				return null;
			}

			/// <summary>
			/// True with the mapped index when the name appears in this type shape's map. The index
			/// has not been checked against the actual child yet.
			/// </summary>
			private static bool TryFindMember(DebugValue parent, string nameToFind, DataMembersCollection members, out int idx)
			{
				var mappingCache = GetNameToIndexMapping(members, parent);
				return mappingCache.TryGetValue(nameToFind, out idx);
			}
			
			/// <summary>
			/// Returns the cached map for the parent's key, or builds one from GetMemberNames. For
			/// duplicate names the later index overwrites the earlier one, so the last occurrence
			/// wins.
			/// </summary>
			private static Dictionary<string, int> GetNameToIndexMapping(DataMembersCollection members,
				DebugValue parent)
			{
				var cacheKey = GenerateCacheKey(parent);
				Dictionary<string, int> cachedData;
				if (_mappingCache.TryGetValue(cacheKey, out cachedData))
				{
					return cachedData;
				}
				var memberNames = members.GetMemberNames();
				cachedData = new Dictionary<string, int>(memberNames.Length);
				for (int i = 0; i < memberNames.Length; i++)
				{
					cachedData[memberNames[i]] = i;
				}
				_mappingCache.Add(cacheKey, cachedData);
				return cachedData;
			}

			/// <summary>
			/// Values share a map only when node kind, both type references, child count and
			/// whether the property is JSON-backed all match. For example, two lists of the same
			/// type with 3 and 5 children get separate maps.
			/// </summary>
			private static CacheKey GenerateCacheKey(DebugValue parent) =>
				new CacheKey
				{
#pragma warning disable 612
					NodeKind = parent.MemberType,
#pragma warning restore 612
					ConcreteType = parent.ConcreteTypeReference,
					DeclaredType = parent.DeclaredTypeReference,
					MembersCount = parent.DataMembers.Count,
					IsSerializedValue = parent._vsDebugProperty is JsonDebugProperty
				};

			/// <summary>
			/// Value-equality key for the mapping cache, comparing all five properties.
			/// </summary>
			private class CacheKey : IEquatable<CacheKey>
			{
#pragma warning disable 612
				public SpecialNodeType NodeKind { get; set; }
#pragma warning restore 612
				public string ConcreteType { get; set; }
				public string DeclaredType { get; set; }
				public int MembersCount { get; set; }
				public bool IsSerializedValue { get; set; }

				#region Equality members

				public bool Equals(CacheKey other)
				{
					if (ReferenceEquals(null, other)) return false;
					if (ReferenceEquals(this, other)) return true;
					return NodeKind == other.NodeKind && string.Equals(ConcreteType, other.ConcreteType) && string.Equals(DeclaredType, other.DeclaredType) && MembersCount == other.MembersCount && IsSerializedValue == other.IsSerializedValue;
				}

				public override bool Equals(object obj)
				{
					if (ReferenceEquals(null, obj)) return false;
					if (ReferenceEquals(this, obj)) return true;
					// Requires the exact same runtime type, not just a compatible one.
					if (obj.GetType() != GetType()) return false;
					return Equals((CacheKey)obj);
				}

				/// <summary>
				/// Combines the five fields by repeated multiply-by-397 and xor. The unchecked
				/// block lets the multiplication wrap on overflow instead of throwing.
				/// </summary>
				public override int GetHashCode()
				{
					unchecked
					{
						var hashCode = (int)NodeKind;
						hashCode = (hashCode * 397) ^ (ConcreteType != null ? ConcreteType.GetHashCode() : 0);
						hashCode = (hashCode * 397) ^ (DeclaredType != null ? DeclaredType.GetHashCode() : 0);
						hashCode = (hashCode * 397) ^ MembersCount;
						hashCode = (hashCode * 397) ^ IsSerializedValue.GetHashCode();
						return hashCode;
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Set only by the main constructor. Root values built through the public constructor have
		/// none, which ends the walk in IsMethodReturnValue.
		/// </summary>
		public DebugValue Parent { get; private set; }

		/// <summary>
		/// For example, an internal name of "items, results" becomes "items".
		/// </summary>
		public string InternalName => _internalName ??
																	(_internalName = RemoveFormatSpecifiers(CreateInternalName()));
#pragma warning disable 612
		public SpecialNodeType MemberType => _memberType;
#pragma warning restore 612

		#region Constructors

		#region Copy Constructor methods
		/// <summary>
		/// Copy that keeps the source's SpecializedDataValue.
		/// </summary>
		private DebugValue(DebugValue other, string userSelectedNameForValue, DataMembersCollection dataMembersCollection, bool isStale) : this(other, userSelectedNameForValue, dataMembersCollection, isStale, other.SpecializedDataValue)
		{
		}

		/// <summary>
		/// Builds a copy that reuses the source's property, value text, types and custom-expression
		/// dictionary, with the given members collection and staleness. A null or empty name keeps
		/// the source's display name.
		/// </summary>
		private DebugValue(DebugValue other, string userSelectedNameForValue, DataMembersCollection dataMembersCollection, bool isStale, SpecializedDataValue specializedDataValue)
		{
			SpecializedDataValue = specializedDataValue;
			_isStale = isStale;
			_displayName = string.IsNullOrEmpty(userSelectedNameForValue) ? other._displayName : userSelectedNameForValue;
			_vsDebugProperty = other._vsDebugProperty;
			_expressionValue = other._expressionValue;
			_expressionType = other._expressionType;
			_expressionName = other.ExpressionName;
			_dataMembersCollection = dataMembersCollection;
			_memberType = other.MemberType;
			_declaredTypeReference = other._declaredTypeReference;
			_concreteTypeReference = other.ConcreteTypeReference;
			_savedCustomExpressions = other._savedCustomExpressions;
			// The registry ignores the copy when isStale is true, so snapshot copies are never
			// made stale a second time.
			DebugValueRegistry.EnqueueForGoingStale(this);
		}

		#endregion
		/// <summary>
		/// Matches the null literal as rendered for C# ("null") and for Visual Basic ("Nothing").
		/// </summary>
		public bool IsNull => _expressionValue == "null" || _expressionValue == "Nothing";

		public bool RepresentsThrownException
		{
			get { return _representsThrownException; }
			set { _representsThrownException = value; }
		}

		/// <summary>
		/// False when the declared type cannot be resolved, because the null-propagated result is
		/// compared with true.
		/// </summary>
		public bool IsPrimitive =>
			this.GetDeclaredType()?.SpecialType.In(RoslynConsts.PrimitiveTypes) ==
			true;

		public object PrimitiveValue
		{
			get
			{
				// Enum properties carry their own primitive value, so text parsing is skipped for
				// them.
				var prop = _vsDebugProperty as EnumDebugProperty;
				if (prop != null)
					{
					return prop.PrimitiveValue;
				}
				return GetPrimitiveValue(_expressionValue);
			}
		}

		/// <summary>
		/// Prefers the underlying type of a nullable declared type, otherwise uses the concrete
		/// type. It resolves a CLR Type by metadata name and converts the unescaped text; for a
		/// declared type "int?" the conversion targets Int32.
		/// </summary>
		private object GetPrimitiveValue(string expressionValue)
		{
			var nonNullableType = this.GetDeclaredType().GetUnderlyingTypeIfNullable();
			var concreteType = System.Type.GetType((nonNullableType ?? this.GetConcreteType()).GetFullyQualifiedMetadataName());
			return DebuggerNameAndValueStringParser.ConvertTo(concreteType, UnescapeDebuggerString(expressionValue));
		}

		public string GetRawString() =>
			_vsDebugProperty.GetRawString();
			


		/// <summary>
		/// Spaces are removed first, so "x, nse" and "x,nse" both count.
		/// </summary>
		public bool IsFake => InternalName.Replace(" ", string.Empty).EndsWith(",nse");

		/// <summary>
		/// Strips the debugger's literal decoration by concrete type: "1.5M" becomes "1.5", "'a'"
		/// becomes "a", and "\"hi\"" becomes "hi". Other text is returned unchanged.
		/// </summary>
		private string UnescapeDebuggerString(string value)
		{
			if (this.GetConcreteType().Is(typeof(decimal))) return value.TrimEnd('M');
			if (this.GetConcreteType().Is(typeof(char))) return value.Trim('\'');
			if (this.GetConcreteType().Is(typeof(string))) return value.Trim('"');
			return value;
		}

		/// <summary>
		/// Returns this for System.Object or the exact declared type. Otherwise it starts from the
		/// Derived node if one exists, wraps a string, primitive, decimal or enum value of the
		/// requested type as a new primitive value, and else walks the Base chain for the first
		/// level whose type name matches. Returns null when nothing matches within 200 levels.
		/// </summary>
		[CanBeNull]
		public IDataValue CastTo(string classFullyQualifiedName)
		{
			if (classFullyQualifiedName == "System.Object" || classFullyQualifiedName == this.GetDeclaredType().GetFullyQualifiedMetadataName())
			{
				return this;
			}	
			var mostDerived = FindSpecialDataMemberAtBeginning(SpecialNodeType.Derived) ?? this;
			if (AreCompatible(mostDerived, classFullyQualifiedName) && mostDerived.IsStringOrPrimitiveOrDecimalOrEnum())
			{
				return CreateValue(mostDerived);
			}
			return GetClassHierarchy(mostDerived)
				.Take(200) // don't search more than 200 levels deep (protection against compiler-generated code using T0,T1,T2.... naming convention)
				.FirstOrDefault(val => AreCompatible(val, classFullyQualifiedName));
		}

		/// <summary>
		/// Matches on the metadata name of the determining type. Any array type also matches
		/// "System.Array".
		/// </summary>
		private static bool AreCompatible(DebugValue val, string fqn)
		{
			var determiningType = val.GetDeterminingType();
			if (determiningType.TypeKind == TypeKind.Array && fqn == "System.Array")
			{
				return true;
			}
			return determiningType.GetFullyQualifiedMetadataName() == fqn;
			
		}

		/// <summary>
		/// Yields the value itself, then each Base special node reached from the previous one.
		/// </summary>
		private static IEnumerable<DebugValue> GetClassHierarchy(DebugValue mostDerived) => 
			mostDerived.Generate(v => v.FindSpecialDataMemberAtBeginning(SpecialNodeType.Base));

		[CanBeNull]
		public DebugValue GetResultsViewNode()
		{
			return FindSpecialDataMemberAtEnd(SpecialNodeType.ResultsView);
		}

		/// <summary>
		/// Only the live collection fetches anything; the snapshot collection inherits the empty
		/// default.
		/// </summary>
		public void BatchLoadDataMembers(int start, int length)
		{
			_dataMembersCollection.LoadRangeOfDataMembers(start, length);
		}

		[CanBeNull]
		private DebugValue GetNonPublicMembersNode()
		{
			return FindSpecialDataMemberAtEnd(SpecialNodeType.NonPublicMembers);
		}

		[CanBeNull]
		private DebugValue GetRawViewNode()
		{
			return FindSpecialDataMemberAtEnd(SpecialNodeType.RawView);
		}

		[CanBeNull]
		private DebugValue GetConcreteTypeNode()
		{
			return FindSpecialDataMemberAtBeginning(SpecialNodeType.Derived);
		}

		/// <summary>
		/// Searches the leading run of special nodes, where Derived and Base nodes sit.
		/// </summary>
		[CanBeNull]
		private DebugValue FindSpecialDataMemberAtBeginning(SpecialNodeType specialNodeType)
		{
			return FindSpecialMemberInList(_dataMembersCollection.OfType<DebugValue>(), specialNodeType);
		}

		/// <summary>
		/// Searches the trailing run of special nodes, where Results View, Raw View and Non-Public
		/// members sit.
		/// </summary>
		[CanBeNull]
		private DebugValue FindSpecialDataMemberAtEnd(SpecialNodeType specialNodeType)
		{
			return FindSpecialMemberInList(_dataMembersCollection.GetReverseEnumerable().OfType<DebugValue>(), specialNodeType);
		}

		/// <summary>
		/// TakeWhile stops at the first ordinary member, so only the contiguous special nodes at
		/// that end are examined. For children [Derived, Base, a, b, RawView], a search from the
		/// start sees Derived and Base, and a search from the end sees only RawView. Members that
		/// are not DebugValue instances are skipped by OfType before the run is measured.
		/// </summary>
		[CanBeNull]
		private static DebugValue FindSpecialMemberInList(IEnumerable<DebugValue> debugValues, SpecialNodeType specialNodeType)
		{
			return debugValues.TakeWhile(m => m.MemberType != SpecialNodeType.NotSpecial).FirstOrDefault(m => m.MemberType == specialNodeType);
		}

		public string DeclaredTypeReference => _declaredTypeReference;
		public string ConcreteTypeReference => _concreteTypeReference;

		public string DisplayName => _displayName;

		public bool IsStale => _isStale;

		public IReadOnlyListBackPort<IDataValue> DataMembers => _dataMembersCollection;
		public bool RepresentsType => _vsDebugProperty.RepresentsStaticType;

		#region Constructor methods
		/// <summary>
		/// The type string is parsed before the members collection is created, and the value
		/// registers with the registry last, once it is fully built.
		/// </summary>
		private DebugValue(IVsDebugPropertyAbstraction vsDebugProperty, DebugValue parent, string expressionName, string expressionType)
		{
			_expressionType = expressionType;
			_expressionName = expressionName;
			_vsDebugProperty = vsDebugProperty;
			_expressionValue = vsDebugProperty.Value;
			Parent = parent;

			// Unnamed properties are not classified and keep the default member type.
			if (!_expressionName.IsEmpty())
			{
#pragma warning disable 612
				_memberType = DebugNodeClassifier.GetSpecialMemberType(_expressionName);
#pragma warning restore 612
			}
			_displayName = _expressionName;
			ParseDebuggerTypeString(_expressionType, out _concreteTypeReference, out _declaredTypeReference);
			_dataMembersCollection = CreateLiveDataMembersCollection();
			DebugValueRegistry.EnqueueForGoingStale(this);
		}

		/// <summary>
		/// Returns the current parse data, or throws InvalidOperationException when it is null.
		/// </summary>
		private static DebuggerBreakParseData GetParseDataSafe()
		{
			var parseData = DebugController.GetUpdatedParseData();
			if (parseData == null)
			{
				throw new InvalidOperationException("Cannot create a DebugValue when ParseData is null.");
			}
			return parseData;
		}

		/// <summary>
		/// Asks the property whether it has members. Values without any share EmptyCollection
		/// instead of allocating a live collection.
		/// </summary>
		private DataMembersCollection CreateLiveDataMembersCollection()
		{
			if (!HasDataMembers)
			{
				return EmptyCollection;
			}
			return new LiveDataMembersCollection(this);
		}

		/// <summary>
		/// Constructor for child values, which take their staleness from the parent.
		/// </summary>
		private DebugValue(DebugValue parent, string expressionName, string expressionType, IVsDebugPropertyAbstraction debugProperty) : this(debugProperty,parent, expressionName, expressionType)
		{
			_isStale = parent.IsStale;
		}

		/// <summary>
		/// Stale VS SDK properties use the stored expression name instead of asking the property.
		/// Other properties use their own InternalName, falling back to the expression name when it
		/// is null.
		/// </summary>
		private string CreateInternalName()
		{
			if(_vsDebugProperty is VsSdkDebugProperty && IsStale)
			{
				return _expressionName;
			}
			return _vsDebugProperty.InternalName ?? _expressionName;
		}

		

		/// <summary>
		/// Only the text after the first comma is checked, with surrounding whitespace trimmed. "x,
		/// nq" becomes "x", while "x, 5" is returned unchanged because "5" is not in the list.
		/// </summary>
		public static string RemoveFormatSpecifiers(string expressionName)
		{
			var indexOfComma = expressionName.IndexOf(',');
			if (indexOfComma != -1)
			{
				var suffix = expressionName.Substring(indexOfComma + 1).TrimStart().TrimEnd();
				if (_csharpFormatSpecifiers.Contains(suffix))
				{
					return expressionName.Substring(0, indexOfComma);
				}
			}
			return expressionName;
		}

		/// <summary>
		/// Public entry point for root values: name and type come from the property, along with
		/// whether it represents a thrown exception.
		/// </summary>
		public DebugValue(IVsDebugPropertyAbstraction debugProperty, bool isStale = false) : this(debugProperty, null, debugProperty.DisplayName, debugProperty.Type)
		{
			_representsThrownException = debugProperty.RepresentsThrowingException;
			_isStale = isStale;
		}
		#endregion
		#endregion //constructors
		/// <summary>
		/// A null value yields MissingDataValue. Otherwise it finds the first level of the Roslyn
		/// inheritance hierarchy that declares a member of that name and moves to the matching Base
		/// node; for example, a member declared two levels up selects the second Base node. It then
		/// searches that node, its non-public node and its raw view node in turn, falling back to
		/// MissingDataValue.
		/// </summary>
		public IDataValue GetMemberForComparison(string memberName)
		{
			if (IsNull)
			{
				return MissingDataValue.Instance;
			}
			DebugValue subnode = null;
			var determiningType = this.GetDeterminingType();
			if (determiningType != null)
			{
				var hierarchyLevel = determiningType.GetInheritanceHierarchy()
					.FirstIndexWhere((t, index) => t.GetMembers().Any(m => m.Name == memberName));
				// Level 0 is the value's own type and -1 means not found; both keep the search on
				// this value.
				if (hierarchyLevel > 0)
				{
					subnode = GetClassHierarchy(this).ElementAtOrDefault(hierarchyLevel);
				}
			}

			subnode = subnode ?? this;
			return FindMember(subnode, memberName) ??
				   FindMember(subnode.GetNonPublicMembersNode(), memberName) ??
				   FindMember(subnode.GetRawViewNode(), memberName) ??
				   MissingDataValue.Instance;
		}

		/// <summary>
		/// A null node yields null, which lets the caller's ?? chain move on to the next candidate.
		/// </summary>
		private static IDataValue FindMember(DebugValue value, string memberName)
		{
			return value?._dataMembersCollection.GetMemberByName(memberName);
		}

		/// <summary>
		/// True for the debugger's literal anonymous-type text, or for a concrete type name that
		/// follows the generated anonymous-type naming pattern.
		/// </summary>
		public bool IsInstanceOfAnonymousType => _expressionType == "<Anonymous Type>" ||
		SatisfyAnonymousTypePattern();

		/// <summary>
		/// Matches "&lt;&gt;f__AnonymousType", optional digits, then a section wrapped in angle
		/// brackets.
		/// </summary>
		private bool SatisfyAnonymousTypePattern()
		{
		// try to locate anonymous type naming pattern
		return Regex.IsMatch(ConcreteTypeReference, @"^(<>f__AnonymousType)(\d)*((\<).*(\>))$");
		}

		public string DebuggerTypeString => _expressionType;
		public string ExpressionName => _expressionName;

		/// <summary>
		/// Stale copy with frozen members. Because it is stale, the registry does not track it.
		/// </summary>
		public IDataValue MakeSnapshotCopy(string snapshotName) => new DebugValue(this, snapshotName, _dataMembersCollection.MakeSnapshotCopy(), true);

		public bool HasDataMembers => _vsDebugProperty.HasDataMembers;

		/// <summary>
		/// Non-stale copy that shares this value's current members collection.
		/// </summary>
		[Pure]
		public IDataValue ChangeDisplayName(string newName) => new DebugValue(this, newName, _dataMembersCollection, false);

		public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue) => new DebugValue(this,_displayName,_dataMembersCollection,false, specializedDataValue);

		/// <summary>
		/// Called by DebugValueRegistry on a debugger mode change. Only children created so far are
		/// captured; uncreated slots read back as MissingDataValue from the snapshot.
		/// </summary>
		public void GoStale()
		{
			_isStale = true;
			_dataMembersCollection = _dataMembersCollection.MakeSnapshotCopy();
		}

		/// <summary>
		/// Stale values refuse edits. Every failure, including that refusal, is logged with the old
		/// and new values and then rethrown.
		/// </summary>
		public void ChangeValueAtRuntime(string newValueExpression)
		{
			try
			{
				if (IsStale)
				{
					throw new InvalidOperationException("Cannot modify contents of a value that is stale!");
				}
				_vsDebugProperty.Value = newValueExpression;
			}
			catch (Exception ex)
			{
				Logger.SolvaVex.InfoFormat("User tried to change value of variable {0} from {1} to {2}, which failed with the following exception: {3} ", ExpressionName, _expressionValue, newValueExpression, ex);
				throw;
			}
		}

		/// <summary>
		/// A stale value whose text is the implicit-evaluation-disabled message is shown as the
		/// not-available placeholder.
		/// </summary>
		public override string ToString()
		{
			if (_expressionValue == "Implicit function evaluation is turned off by user." && IsStale)
			{
				return BlankDataValue.NotAvailableText;
			}
			return AugmentEnumValue();
		}

		/// <summary>
		/// Prefixes enum values with their type name. For concrete type Colors, "2" becomes
		/// "(Colors)2" and "Red | Blue" becomes "Colors.Red | Colors.Blue". A nullable enum is
		/// handled only when it is not null and its text has no dot, and the trailing "?" is
		/// trimmed from the type name.
		/// </summary>
		private string AugmentEnumValue()
		{
			//enum is the case we are looking for! lets search for actual value if there is one
			var concreteType = this.GetConcreteType();
			if (concreteType != null)
			{
				if (concreteType.TypeKind == TypeKind.Enum ||
					(concreteType.IsNullableEnum() && !IsNull && !_expressionValue.Contains(".")))
				{
					var enumTypeName = ConcreteTypeReference.Trim('?');
					decimal dec;
					if (decimal.TryParse(_expressionValue, out dec))
					{
						return "(" + enumTypeName + ")" + _expressionValue;
					}
					var enumString = _expressionValue.Split('|')
						.Select(value => enumTypeName + "." + value.Trim());
					return String.Join(" | ", enumString);
				}
			}
			return _expressionValue;
		}

		/// <summary>
		/// Equality uses only ExpressionName, which keeps it consistent with GetHashCode.
		/// </summary>
		public bool Equals(DebugValue other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return ExpressionName == other.ExpressionName;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (!(obj is DebugValue)) return false;
			return Equals((DebugValue)obj);
		}

		/// <summary>
		/// object.Equals handles nulls on either side before calling the overridden Equals.
		/// </summary>
		public static bool operator ==(DebugValue left, DebugValue right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(DebugValue left, DebugValue right)
		{
			return !object.Equals(left, right);
		}

		public override int GetHashCode()
		{
			return ExpressionName.GetHashCode();
		}

		/// <summary>
		/// The property's own glyph wins; the provider is asked only when the property has none.
		/// </summary>
		public Image GetGlyph(IGlyphProvider glyphProvider) => _vsDebugProperty.GetGlyph()
		                                                       ?? glyphProvider.GetGlyph(this);

		/// <summary>
		/// A stale value can no longer reach the debugger, so only a non-null string gets text
		/// visualizers built from its captured text. Live values ask the property.
		/// </summary>
		public IEnumerable<DebuggerVisualization> GetVisualizerInfos()
		{
			if (IsStale)
			{
				if (!IsNull && this.GetDeclaredType().Is(typeof(string)))
				{
					return TextVisualizers.GetLooseTextVisualizers(_displayName, _expressionValue);
				}
				return Enumerable.Empty<DebuggerVisualization>();
			}
			return _vsDebugProperty.GetVisualizerInfos();
		}

		/// <summary>
		/// Returns the Derived special node when present, unless its concrete type is the generic
		/// COM wrapper, in which case this value is returned.
		/// </summary>
		public IDataValue CastToConcreteType()
		{
			var match = GetConcreteTypeNode();
			if (match != null && match.ConcreteTypeReference != "System.__ComObject")
			{
				return match;
			}
			return this;
		}

		/// <summary>
		/// Created on first access. Copies made before then each create their own dictionary.
		/// </summary>
		public Dictionary<string, IDataValue> SavedCustomExpressions => _savedCustomExpressions ?? (_savedCustomExpressions = new Dictionary<string, IDataValue>());

		public bool HasLazyLoadMembers
		{
			get { return _vsDebugProperty.HasLazyLoadMembers; }
			set { _vsDebugProperty.HasLazyLoadMembers = value; }
		}

		public SpecializedDataValue SpecializedDataValue { get; set; }

		/// <summary>
		/// Scans children from the end and returns the first index parsed from a display name, or
		/// null. On a live collection each child visited is created on the way.
		/// </summary>
		public uint? GetIndexOfOfLastIndexMember()
		{
			foreach (var member in _dataMembersCollection.GetReverseEnumerable())
			{
				var index = DebuggerNameAndValueStringParser.GetIndexFromIndexString(member.DisplayName);
				if (index != null)
				{
					return index;
				}
			}
			return null;
		}
		public string MakeObjectId() => _vsDebugProperty.MakeObjectId();
		
		public void DeleteObjectId() => _vsDebugProperty.DeleteObjectId();
		
		public bool HasObjectId() => _vsDebugProperty.HasObjectId();

		/// <summary>
		/// Stale values cannot get an object id, whatever the property reports.
		/// </summary>
		public bool CanHaveObjectId() => !IsStale && _vsDebugProperty.CanHaveObjectId();
		
		public string GetObjectIdAsText() => _vsDebugProperty.GetObjectIdAsText();

		internal bool CheckIsUsingTypeProxy()
		{
			return _dataMembersCollection.CheckIsUsingTypeProxy();
		}

		public IEnumerable<string> GetMembersNames()
		{
			return _dataMembersCollection.GetMemberNames();
		}

		/// <summary>
		/// Walks the Parent chain to the root and checks whether the root's internal name begins
		/// with "$ReturnValue".
		/// </summary>
		public bool IsMethodReturnValue()
		{
			// sometimes VS simplifies the chain of results when a property is requested: instead of value.Property.$ReturnValue, it shows us value.Property
			return this.Generate(v => v.Parent)
					.Last().InternalName.StartsWith("$ReturnValue");
		}
		/// <summary>
		/// Wraps any object in a primitive property as a non-stale root value.
		/// </summary>
		public static DebugValue CreateValue(object val)
		{
			return new DebugValue(new PrimitiveDebugProperty(val, null), false);
		}

		/// <summary>
		/// For a string ending in "}", the text before the first "{" is the declared type and the
		/// braced text, with braces and trailing dots removed, is the concrete type; "object
		/// {System.String}" gives concrete "System.String". A COM wrapper concrete type is replaced
		/// by the declared type. Any other string is used for both. A string ending in "}" that has
		/// no "{" makes Substring throw.
		/// </summary>
		public static void ParseDebuggerTypeString(string type, out string concreteTypeStr, out string declaredTypeStr)
		{
			if (type.EndsWith("}"))
			{
				// statically declared using type is b and the object can be type is c : {c}
				declaredTypeStr = type.Substring(0, type.IndexOf("{"));
				concreteTypeStr = type.Substring(type.IndexOf('{')).Trim('{', '}').TrimEnd('.');
				// if we get the __ComObject the stuff really gets complicated
				if (concreteTypeStr == "System.__ComObject")
				{
					concreteTypeStr = declaredTypeStr;
				}
			}
			else
			{
				concreteTypeStr = declaredTypeStr = type;
			}
		}

		[CanBeNull]
		public string GetMemoryAddress() => _vsDebugProperty.GetMemoryAddress();
		
		#region CollectionClasses
		/// <summary>
		/// Base for members collections. Enumeration goes through the indexer, so each subclass
		/// decides how a slot is filled, and Count is the length of WrappedMembers.
		/// </summary>
		public abstract class DataMembersCollection : IReadOnlyListBackPort<IDataValue>
		{
			[CanBeNull]
			public abstract IDataValue GetMemberByName(string nameToFind);
			public abstract SavedDataMembersCollection MakeSnapshotCopy();
			public abstract IDataValue this[int i] { get; }

			public IEnumerator<IDataValue> GetEnumerator()
			{
				for (var i = 0; i < Count; i++)
				{
					yield return this[i];
				}
			}

			public IEnumerable<IDataValue> GetReverseEnumerable()
			{
				for (int index = Count - 1; index >= 0; index--)
				{
					yield return this[index];
				}
			}

			public int Count => WrappedMembers.Length;
			protected abstract IDataValue[] WrappedMembers { get; }
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			public abstract bool CheckIsUsingTypeProxy();

			/// <summary>
			/// No-op by default; only the live collection batches fetches.
			/// </summary>
			public virtual void LoadRangeOfDataMembers(int start, int length)
			{
			}

			public abstract string[] GetMemberNames();
		}

		/// <summary>
		/// Immutable snapshot of members captured when a value goes stale.
		/// </summary>
		public class SavedDataMembersCollection : DataMembersCollection
		{
			private readonly IDataValue[] _capturedValues;

			internal SavedDataMembersCollection(IDataValue[] capturedValues)
			{
				// Each captured member is itself snapshot-copied with an empty name, so the copy
				// keeps its own display name; null slots stay null.
				_capturedValues = capturedValues.Select(member => member?.MakeSnapshotCopy(string.Empty)).ToArray();
			}

			/// <summary>
			/// Never returns null for a non-negative index: slots past the end or left null read as
			/// MissingDataValue.
			/// </summary>
			public override IDataValue this[int i]
			{
				get
				{
					if (WrappedMembers.Count() <= i)
					{
						return MissingDataValue.Instance;
					}
					return WrappedMembers[i] ?? MissingDataValue.Instance;
				}
			}

			public override bool CheckIsUsingTypeProxy()
			{
				// Treats the presence of a member named with the localized raw-view label as proof
				// that a type proxy produced the members.
				return WrappedMembers.Any(w => w != null && w.DisplayName == VisualStudioLocalizedStrings.RawView);
			}

        protected override IDataValue[] WrappedMembers => _capturedValues;

			public override string[] GetMemberNames() => WrappedMembers.WhereNotNull().Select(d => d.DisplayName).ToArray();

			public override IDataValue GetMemberByName(string nameToFind)
			{
				// Unlike the live collection, returns MissingDataValue instead of null when the
				// name is absent.
				return WrappedMembers.FirstOrDefault(m => m?.DisplayName == nameToFind) ?? MissingDataValue.Instance;
			}

			public override SavedDataMembersCollection MakeSnapshotCopy()
			{
				// Already a snapshot, so it returns itself rather than copying again.
				return this;
			}
		}

		/// <summary>
		/// Members collection backed by the debugger's expressions, creating each child DebugValue
		/// on first access and caching it.
		/// </summary>
		private class LiveDataMembersCollection : DataMembersCollection
		{
			private static readonly IDataValue[] _empty = new IDataValue[0];

			private readonly DebugValue _parent;
			private readonly IExpressionsCollection _dataMembers;
			private bool? _isUsingTypeProxy;

			public LiveDataMembersCollection(DebugValue parent, bool getEvenIfNotExpandable = false)
			{
				_parent = parent;
				_dataMembers = parent._vsDebugProperty.GetDataMembersCollection(getEvenIfNotExpandable);
			}

			/// <summary>
			/// The first read of an index asks the debugger for that single expression and stores
			/// the created value; later reads reuse it.
			/// </summary>
			public override IDataValue this[int i]
			{
				get
				{
					if (WrappedMembers[i] == null)
					{
						var expression = _dataMembers.GetExpressionByIndex(i);
						WrappedMembers[i] = CreateValue(expression);
					}
					return WrappedMembers[i];
				}
			}

			/// <summary>
			/// Does nothing unless the underlying collection supports range fetches. It bounds the
			/// range by Math.Min(start + length, Count - start - 1) and returns when that is 1 or
			/// less. It then fetches each gap of at least two uncreated slots in one call, filling
			/// only slots that are still empty, and leaves single gaps to the indexer.
			/// </summary>
			public override void LoadRangeOfDataMembers(int start, int length)
			{
				var fetchRangeCollection = _dataMembers as IFetchExpressionsCollectionRange;
				if (fetchRangeCollection != null)
				{
					var actualLength = Math.Min(start + length, _dataMembers.Count - start - 1);
					if (actualLength <= 1)
					{
						return;
					}
					foreach (var rangeTuple in FindCollectionOfContinuesRanges(start, actualLength))
					{
						var index = rangeTuple.Index;
						var expressionLength = rangeTuple.Length;
						if (expressionLength < 2)
						{
							continue;
						}
						var expressionsRange = fetchRangeCollection.GetExpressionsRange(index, (uint)expressionLength);
						for (int i = 0; i < expressionsRange.Length; i++)
						{
							if (WrappedMembers[index + i] == null)
							{
								WrappedMembers[index + i] = CreateValue(expressionsRange[i]);
							}
						}
					}
				}
			}

			/// <summary>
			/// Scans slots start through start + actualLength inclusive and returns each run of
			/// uncreated slots as (index, length). For start 0, actualLength 4 and slots [empty,
			/// empty, set, empty, empty], it returns (0,2) and (3,2).
			/// </summary>
			private List<RangeTuple> FindCollectionOfContinuesRanges(int start, int actualLength)
			{
				var rangesToFetch = new List<RangeTuple>();
				int? rangeStart = null;
				int rangeLength = 0;
				for (int i = 0; i <= actualLength; i++)
				{
					if (WrappedMembers[start + i] == null)
					{
						if (rangeStart == null)
						{
							rangeStart = start + i;
							rangeLength++;
						}
						else
						{
							rangeLength++;
						}
					}
					else if (rangeStart != null)
					{
						rangesToFetch.Add(new RangeTuple(rangeStart.Value, rangeLength));
						rangeStart = null;
						rangeLength = 0;
					}
				}
				// if an unfinished range left, end it and add the range
				if (rangeStart != null)
				{
					rangesToFetch.Add(new RangeTuple(rangeStart.Value, rangeLength));
				}
				return rangesToFetch;
			}

			/// <summary>
			/// Expressions that need all threads to run are checked first, then errors; only a
			/// successful expression becomes a child DebugValue, with its type string adjusted for
			/// special nodes.
			/// </summary>
			private IDataValue CreateValue(IVsDebugPropertyAbstraction expression)
			{
				// Non-SDK expressions report "n/a" as their internal name.
				var fp = expression as VsSdkDebugProperty;
				var internalName = fp != null ? fp.InternalName : "n/a";
				if (expression.RequiresAllThreadsToRun)
				{
					return new RequiresAllThreadsToRunValue(expression.DisplayName, internalName);
				}
				if (expression.HasError)
				{
					return new InvalidDataValue(expression.DisplayName, expression.Value, internalName, expression.HasTimedOut, expression.RequiresAllThreadsToRun, false);
				}
				var typeFixed = FixTypeStringForMember(expression.DisplayName, expression.Type);
				return new DebugValue(_parent, expression.DisplayName, typeFixed, expression);
			}

			/// <summary>
			/// Ordinary, Base and Derived nodes keep their own type. Raw View takes the parent's
			/// concrete type, Non-Public, Static and Results View take the parent's debugger type
			/// string, and Dynamic View is typed as System.Object. Any other classification throws.
			/// </summary>
			private string FixTypeStringForMember(string expressionName, string expressionString)
			{
				if (expressionName.IsEmpty())
				{
					return expressionString;
				}
				switch (DebugNodeClassifier.GetSpecialMemberType(expressionName))
				{
#pragma warning disable 612
					case SpecialNodeType.NotSpecial:
					case SpecialNodeType.Base:
					case SpecialNodeType.Derived:
#pragma warning restore 612
						// NotSpecial are all regular members of type, Base is a member that its type is actually the base class, Derived is similar for derived class (e.g. return values)
						return expressionString;
#pragma warning disable 612
					case SpecialNodeType.RawView:
#pragma warning restore 612
						return _parent.ConcreteTypeReference;
#pragma warning disable 612
					case SpecialNodeType.NonPublicMembers:
#pragma warning restore 612
#pragma warning disable 612
					case SpecialNodeType.StaticMembers:
#pragma warning restore 612
#pragma warning disable 612
					case SpecialNodeType.ResultsView:
#pragma warning restore 612
						return _parent.DebuggerTypeString;
#pragma warning disable 612
					case SpecialNodeType.DynamicView:
#pragma warning restore 612
						return typeof(object).FullName;
#pragma warning disable 612
					default:
#pragma warning restore 612
						throw new InvalidOperationException("Unrecognized Member Type: " + expressionName);
				}
			}

			/// <summary>
			/// Asks the debugger once and caches the answer for the lifetime of the collection.
			/// </summary>
			public override bool CheckIsUsingTypeProxy()
			{
				if (_isUsingTypeProxy == null)
				{
					_isUsingTypeProxy = _dataMembers.IsGeneratedViaTypeProxy();
				}
				return _isUsingTypeProxy.Value;
			}

			public override string[] GetMemberNames() => _dataMembers.GetMemberNames();

			/// <summary>
			/// Sized to the debugger's member count on first use; each slot stays null until its
			/// child is created.
			/// </summary>
			protected override IDataValue[] WrappedMembers => _wrappedMembers ?? (_wrappedMembers = new IDataValue[_dataMembers.Count]);
			private IDataValue[] _wrappedMembers;

			[CanBeNull]
			public override IDataValue GetMemberByName(string nameToFind)
			{
				// Delegates to MemberFinder, which may return null for names that are not found.
				return MemberFinder.GetMemberByName(_parent, nameToFind);
			}

			public override SavedDataMembersCollection MakeSnapshotCopy()
			{
				// Captures only the children created so far, or an empty snapshot when none have
				// been accessed.
				return new SavedDataMembersCollection(_wrappedMembers ?? _empty);
			}

			/// <summary>
			/// A start index and length describing one run of uncreated slots to fetch in a single
			/// call.
			/// </summary>
			private struct RangeTuple
			{
				public int Index;
				public int Length;

				public RangeTuple(int index, int length)
				{
					Index = index;
					Length = length;
				}
			}
		}
		/// <summary>
		/// Saves all the existing <see cref="DebugValue"/> instances so when execution resumes and some stale values are created, the earlier values will be marked as stale
		/// </summary>
		private static class DebugValueRegistry
		{
			/// <summary>
			/// Weak references, so registration does not keep values alive after their tree has
			/// been released.
			/// </summary>
			private static readonly ConcurrentBag<WeakReference<DebugValue>> _storedValues = new ConcurrentBag<WeakReference<DebugValue>>();

			/// <summary>
			/// Both leaving break mode and ending the session make every registered value stale.
			/// </summary>
			static DebugValueRegistry()
			{
				VisualStudioEvents.DebuggerEnterRunMode += OnDebugModeChanged;
				VisualStudioEvents.DebuggerEnterDesignMode += OnDebugModeChanged;
			}

			public static void EnqueueForGoingStale(DebugValue value)
			{
				// Already-stale values are never registered, since they cannot go stale again.
				if (!value.IsStale)
				{
					_storedValues.Add(new WeakReference<DebugValue>(value));
				}
			}

			/// <summary>
			/// Drains the bag, so each registered value goes stale at most once. Collected values
			/// are dropped, and values registered after draining wait for the next mode change.
			/// </summary>
			private static void OnDebugModeChanged(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
			{
				WeakReference<DebugValue> wref;
				while (_storedValues.TryTake(out wref))
				{
					DebugValue debugValue;
					if (wref.TryGetTarget(out debugValue))
					{
						debugValue.GoStale();
					}
				}
			}
		}
		#endregion
	}

}

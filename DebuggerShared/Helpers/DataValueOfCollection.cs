/*
 * Presents a list of debugger values as a single IDataValue whose only content is its members.
 * Every other member gives a fixed answer: the type is System.Object, and the value is never null
 * or primitive. Casts, snapshots and member lookups return MissingDataValue.Instance, while
 * renaming and specialisation changes return this same instance unchanged.
 */
using System;
using System.Collections.Generic;
using ProfilingServerShared;
using System.Linq;

namespace DebuggerShared.Helpers
{
	public class DataValueOfCollection: IDataValue 
	{
		private readonly ReadOnlyDataValueList _readOnlyDataValueList;

		public bool HasLazyLoadMembers
		{
			get { return false; }
			set
			{
				// Lazy loading is never on: reading always gives false, and any assignment throws.
				throw new NotSupportedException();
			}
		}

		public DataValueOfCollection( IList<IDataValue> list )
		{
			_readOnlyDataValueList = new ReadOnlyDataValueList( list );
		}

		public bool IsNull { get { return false; } }
		public bool RepresentsThrownException { get { return false; } }

		public bool IsPrimitive { get { return false; } }

		/// <summary>
		/// The list is wrapped rather than copied, so later changes to it show through here.
		/// </summary>
		public IReadOnlyListBackPort<IDataValue> DataMembers { get { return _readOnlyDataValueList; } }

		public object PrimitiveValue { get { return null; } }

		public string DeclaredTypeReference { get { return @"System.Object"; } }

		public string InternalName { get { return string.Empty; } }

		public string ConcreteTypeReference { get { return @"System.Object"; } }

		public static string NotAvailableText { get { return @"Alex"; } }

		public string DisplayName { get { return "IEnumerable"; } }

		public IDataValue CastTo( string classFullyQualifiedName )
		{
			return MissingDataValue.Instance;
		}

		public IDataValue MakeSnapshotCopy( string snapshotName )
		{
			return MissingDataValue.Instance;
		}

		public IDataValue GetMemberForComparison( string memberName )
		{
			return MissingDataValue.Instance;
		}

		public bool IsInstanceOfAnonymousType { get { return false; } }
		public IDataValue CastToConcreteType()
		{
			return this;
		}
		public Dictionary<string, IDataValue> SavedCustomExpressions
		{
			// A new empty dictionary is built on every read, so entries added to it are not kept.
			get { return new Dictionary<string, IDataValue>(); }
		}

		public bool HasDataMembers { get { return false; } }

		public bool RepresentsType { get { return false; } }

		public SpecializedDataValue SpecializedDataValue { get { return SpecializedDataValue.Normal; } }

		public override string ToString()
		{
			return this.DisplayName;
		}

		public IDataValue ChangeDisplayName( string newName )
		{
			return this;
		}

		public IEnumerable<string> GetMembersNames()
		{
			return Enumerable.Empty<string>();
		}

		public IDataValue ChangeSpecializedDataValue( SpecializedDataValue specializedDataValue )
		{
			return this;
		}
	}
	/// <summary>
	/// Read-only view over the given IList; the indexer and Count pass straight through, so an
	/// out-of-range index throws just as the list does.
	/// </summary>
	public class ReadOnlyDataValueList : IReadOnlyListBackPort<IDataValue>
	{
		private readonly IList<IDataValue> _list;

		public ReadOnlyDataValueList( IList<IDataValue> list )
		{
			// Stores the reference as given; a null list is accepted here but fails on first use.
			_list = list;
		}

		public IEnumerator<IDataValue> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IDataValue this[int i] { get { return _list[i]; } }

		public int Count { get { return _list.Count; } }
	}
}

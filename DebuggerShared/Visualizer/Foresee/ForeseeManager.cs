/*
 * Works out, at a debugger break, which iteration each foreach loop around the current position is
 * on and how many items its collection holds. EnumerateLocals takes the foreach statements of the
 * stopped method's body from the parse data and pairs them, in order, with the frame's locals
 * whose names start with "CS$5", "CS$6" or "CS$7". Array loops read a position local and the array
 * Length. Enumerator loops read the index and collection fields named in _collectionList and
 * evaluate ICollection.Count through an object ID. Results land in the shared _statements list,
 * which GetIteration rebuilds once its version and bitness checks pass and GetCollection later
 * reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Runtime.InteropServices;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Identifier.Foresee;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Controller.DebugLaunchers;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Diagnostics.Runtime;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Interop;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.Foresee {
	/// <summary>
	/// A single shared MEF instance, so _statements and CodeFileName hold the result of the most
	/// recent enumeration for every caller.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ForeseeManager {
		readonly DebugController _debugController;
		readonly IExpressionEvaluator _evaluator;

		[ImportingConstructor]
		public ForeseeManager(IExpressionEvaluator evaluator, DebugController debugController) {
			// Any exception here is logged without UI and the instance is still created, with
			// fields possibly left unset.
			try {
				_evaluator = evaluator;
				_debugController = debugController;
			} catch(Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		/// <summary>
		/// Set only when break-state and parse data are both present; otherwise it keeps its
		/// previous value.
		/// </summary>
		public string CodeFileName { get; private set; }

		// USED BY RUNTIME VIEWER SERVICE. DO NOT DELETE!
		static private bool IsWithin(Microsoft.CodeAnalysis.SyntaxNode node, int position) => node.SpanStart < position && node.Span.End > position;

		// USED BY RUNTIME VIEWER SERVICE. DO NOT DELETE!
		void EnumerateLocals() {
			// With either value null, _statements becomes empty, so GetIteration then reports
			// EnumerableTypeNotSupported.
			var breakStateData = _debugController.BreakStateData;
			var parseData = _debugController.GetUpdatedParseData();
			if(breakStateData == null || parseData == null) {
				_statements = new List<ForEachInfo>();
				return;
			}
			CodeFileName = breakStateData.CodeFileName;
			var position = parseData.DebuggerPostion;
			// Searches the first BlockSyntax child without entering lambdas or anonymous methods,
			// so their foreaches never take a local. DescendantNodes is pre-order, so an outer
			// loop comes before the loops nested in it.
			var foreaches = (parseData.DebuggedCodeContext.ChildNodes().First(node => node is Microsoft.CodeAnalysis.CSharp.Syntax.BlockSyntax).
				DescendantNodes(node => !(node is Microsoft.CodeAnalysis.CSharp.Syntax.SimpleLambdaExpressionSyntax) &&
				!(node is Microsoft.CodeAnalysis.CSharp.Syntax.ParenthesizedLambdaExpressionSyntax) &&
				!(node is Microsoft.CodeAnalysis.CSharp.Syntax.AnonymousMethodExpressionSyntax)).
				OfType<ForEachStatementSyntax>()).ToArray();
			// Locals are sorted by the last four characters of their name, for example "0001" from
			// "CS$6$0001". Loops and locals are then matched purely by position in these two
			// sequences.
			var locals = GetSpecialVariables(breakStateData);

			// CS$6$0000: list    CS$6$0001: int32
			// CS$5$0000: <>c__DisplayClass2    CS$5$0001: Microsoft.CodeAnalysis.SemanticModel
			int currentLocalIndex = 0;

			_statements = new List<ForEachInfo>(foreaches.Length);
			// Stops when either loops or locals run out, so trailing loops without a local get no
			// entry.
			for(int i = 0; i < foreaches.Length && currentLocalIndex < locals.Length; ++i) {
				var foreachStatement = foreaches[i];
				var local = locals[currentLocalIndex];
				// A loop that ended before the break position still owns locals, so they are
				// skipped: two for a "CS$6" pair (collection and position), otherwise one.
				if(foreachStatement.Span.End < position) {
					// For example, a finished array loop holding "CS$6$0000" and "CS$6$0001" moves
					// the cursor from 0 to 2.
					currentLocalIndex += local.bstrName.StartsWith("CS$6") ? 2 : 1;
				} else if(local.bstrValue == "In-Memory Query") {
					// foreach over memiory which we optimised away.
					if(IsWithin(foreachStatement, position))
						_statements.Add(new ForEachInfo(foreachStatement, -1, -1, null, false));
					currentLocalIndex++;
				} else if(local.bstrName.StartsWith("CS$6$")) {
					// foreach over array
					if(IsWithin(foreachStatement, position)) {
						var collectionObjID = MakeObjectID((IDebugProperty3)local.pProperty);
						var total = EvalUsingObjectId("((System.Array){0}).Length", collectionObjID);
						// The local right after the "CS$6$" collection local holds the current
						// position, so this relies on the pair being adjacent after sorting.
						var index = Convert.ToInt32(locals[currentLocalIndex + 1].bstrValue);
						var fi = new ForEachInfo(foreachStatement, index, Convert.ToInt32(total.PrimitiveValue), collectionObjID, true);
						_statements.Add(fi);
					}
					currentLocalIndex += 2;
				} else if(local.bstrName.StartsWith("CS$5$")) {
					// foreach over enumerator
					if(IsWithin(foreachStatement, position)) {
						IDebugProperty3 enumeratorProperty = (IDebugProperty3)local.pProperty;
						IDebugProperty2 ignored; // see https://msdn.microsoft.com/en-us/library/bb145717.aspx
						// Called only for its effect on the property; the derived property it
						// returns is not used.
						enumeratorProperty.GetDerivedMostProperty(out ignored);
						VsSdkDebugProperty debugProp = new VsSdkDebugProperty(enumeratorProperty, 100);

						// Captured before any fallback so the normalization below uses the
						// enumerator's own type unless the first-member path succeeds.
						var collectionType = debugProp.Type; // will be set the collection type in case of generic enumerator
						var fi = GetForeachInfoFromEnumerator(debugProp, foreachStatement);
						if(fi == null) {
							// foreach are primarily 2003, so, code might be debug and optimized, which means all these temp variables
							// are collected into a class with all of these promoted to fields, and actual local variable named CS$5$0000
							// is some generated class.
							var props = debugProp.GetDataMembersCollection();
							// Only the first data member is tried; if it is not a known enumerator
							// either, the loop gets no entry.
							if(props.Count > 0) {
								var firstMember = props.GetExpressionByIndex(0);
								fi = GetForeachInfoFromEnumerator((VsSdkDebugProperty)firstMember, foreachStatement);
								if(fi != null)
									collectionType = firstMember.Type;
							}
						}
						if(fi != null) {
							// An index of -1 on a non-generic Queue is replaced by the last
							// position, for example Total 5 gives 4.
							if(fi.Index == -1 && collectionType.StartsWith("System.Collections.Queue")) {
								fi.Index = fi.Total - 1; // known issues with Queue<T>: we dont get a correct Index for it.
							} else {
								// First throws if the type matches no entry, though a non-null fi
								// means a prefix matched earlier. Example: a List enumerator index
								// 3 with offset 1 becomes 2, while index 0 clamps to 0.
								var coll = _collectionList.First(item => collectionType.StartsWith(item.PartialTypeName));
								fi.Index = Math.Max(0, fi.Index - coll.ZeroBasedOffset); // none of the .NET collections have 1-based indices, so we normalize it
							}
							_statements.Add(fi);
						}
					}
					currentLocalIndex++;
				} else {
					// A local that matches no branch is consumed and i is decremented, so the same
					// loop is retried against the next local.
					currentLocalIndex++;
					--i;
				}
			}
		}

		/// <summary>
		/// Returns null when the enumerator type starts with no known prefix, which the caller
		/// treats as unsupported.
		/// </summary>
		ForEachInfo GetForeachInfoFromEnumerator(VsSdkDebugProperty prop, ForEachStatementSyntax fe) {
			var props = prop.GetDataMembersCollection();
			var names = props.GetMemberNames();
			var knownCollectionKind = _collectionList.FirstOrDefault(item => prop.Type.StartsWith(item.PartialTypeName));
			if(knownCollectionKind == null)
				return null;

			// If a member name is missing, IndexOf yields -1 and that index is passed straight to
			// GetExpressionByIndex.
			IVsDebugPropertyAbstraction index = props.GetExpressionByIndex(names.IndexOf(knownCollectionKind.IndexProperty));
			string collectionObjectID = MakeObjectID((props.GetExpressionByIndex(names.IndexOf(knownCollectionKind.CollectionProperty)) as VsSdkDebugProperty).GetPropertyObject());
			// Total comes from evaluating the collection's ICollection.Count through its object
			// ID, not from the enumerator.
			var total = Convert.ToInt32(EvalUsingObjectId("((System.Collections.ICollection){0}).Count", collectionObjectID).PrimitiveValue);
			return new ForEachInfo(fe, Convert.ToInt32(index.Value), total, collectionObjectID);
		}

		static DEBUG_PROPERTY_INFO[] GetSpecialVariables(DebuggerBreakStateData breakStateData) {
			// First throws if no debugged process has the break-state process ID.
			DkmProcess processWithDebugging =
			DkmProcess.GetProcesses().First(p => p.LivePart.Id == breakStateData.ProcessID);

			// The switcher is disposed when the block ends, after all locals have been read.
			using (CreateLanguageSwitcher(processWithDebugging)) {
				IDebugProperty2 prpLocal;
				Marshal.ThrowExceptionForHR(VisualStudioServices.DebuggerInternal.CurrentStackFrame.GetDebugProperty(out prpLocal));
				IEnumDebugPropertyInfo2 propEnumThis;
				Guid memberTypeID = SolvaVex.Infrastructure.Common.Consts.MemberTypeGuids.AllLocals;
				Marshal.ThrowExceptionForHR(prpLocal.EnumChildren(unchecked((enum_DEBUGPROP_INFO_FLAGS)uint.MaxValue),
				10, // i.e., how far are you willing to go...
				ref memberTypeID, // locals
				(enum_DBG_ATTRIB_FLAGS)2031616,
				null, SolvaVex.Infrastructure.Common.Consts.DEBUGGER_TIMEOUT_MILISEC, out propEnumThis));
				uint localsCount;
				propEnumThis.GetCount(out localsCount);
				uint ignored;
				DEBUG_PROPERTY_INFO[] locals = new DEBUG_PROPERTY_INFO[localsCount];
				// The count actually fetched is ignored, so unfilled slots stay default.
				propEnumThis.Next(localsCount, locals, out ignored);
				// OrderBy is stable, so names sharing a suffix such as "0000" keep their
				// enumeration order.
				return locals.Select(local => new { local, name = local.bstrName })
						.Where(a => a.name.StartsWith("CS$5") || a.name.StartsWith("CS$6") || a.name.StartsWith("CS$7")).
						OrderBy(a => a.name.Substring(a.name.Length - 4)).
						Select(a => a.local).ToArray();
			}
		}

		/// <summary>
		/// Only major versions 12 and 14 get a switcher; any other version throws
		/// InvalidOperationException.
		/// </summary>
		static LanguageServiceSwitcher CreateLanguageSwitcher(DkmProcess activeProcess) {
			var visualStudioVersion = VisualStudioServices.GetVisualStudioVersion().Major;
			switch(visualStudioVersion) {
			case 12: // 2013
				return new LanguageServiceSwitcher2013(activeProcess);
			case 14:
				return new LanguageServiceSwitcher2015(activeProcess);
			default:
				throw new InvalidOperationException($"Cannot create language switcher for Visual Studio version {visualStudioVersion}");
			}
		}

		public void GetIteration(ForEachStatementSyntax fe, out ForeseeResult result) {
			result = new ForeseeResult();

			var process = ProcessUtils.TryGetProcess(VisualStudioServices.DteDebugger.CurrentProcess.ProcessID);

			// The checks run in order: a version other than 12 returns first, then a 64-bit
			// process, and only then are locals enumerated.
			if(VisualStudioServices.GetVisualStudioVersion().Major != 12) {
				result.CurrIteration = -1;
				result.Result = ForeseeAnalisysResult.VisualStudio2010And2012And2015NotSupported;
				result.TotalIterations = -1;
				return;
			}

			if(process != null && process.Is64BitProcess()) {
				result.CurrIteration = -1;
				result.Result = ForeseeAnalisysResult.Procces64BitNotSupported;
				result.TotalIterations = -1;
				return;
			}
			EnumerateLocals();
			var forEachInfo = _statements.FirstOrDefault(stmt => stmt.Statement == fe);
			if(forEachInfo == null || forEachInfo.Statement == null) {
				result.CurrIteration = -1;
				result.Result = ForeseeAnalisysResult.EnumerableTypeNotSupported;
				result.TotalIterations = -1;
			} else {
				// Clamped to the last position, for example Index 5 with Total 5 gives
				// CurrIteration 4 and TotalIterations 4.
				result.CurrIteration = Math.Min(forEachInfo.Index, forEachInfo.Total - 1);
				result.TotalIterations = forEachInfo.Total - 1;
				result.IsArray = forEachInfo.IsArray;
			}
		}


		/// <summary>
		/// The object ID replaces "{0}" in the expression, and the Guard requires a non-null
		/// primitive value.
		/// </summary>
		IDataValue EvalUsingObjectId(string expression, string collectionObjectId) {
			var result = _evaluator.EvaluateExpression(string.Format(expression, collectionObjectId));
			Guard.Assert(result.PrimitiveValue != null);
			return result;
		}

		/// <summary>
		/// A returned ID starting with "ObjID" loses that prefix and gets "#" appended, so "ObjID7"
		/// becomes "7#". Any other ID is returned unchanged.
		/// </summary>
		static string MakeObjectID(IDebugProperty3 prop3) {
			string objId = ObjectIDManufacturer.MakeObjectID(prop3);
			if(!objId.StartsWith("ObjID"))
				return objId;
			return objId.Substring(5) + "#";
		}

		// USED BY RUNTIME VIEWER SERVICE. DO NOT DELETE!
		public IDataValue GetCollection(ForEachStatementSyntax stmt) {
			// Requires an earlier enumeration that produced an entry for this statement; First
			// throws when none matches.
			return _statements.First(s => s.Statement == stmt).GetCollection();
		}

		/// <summary>
		/// Index stays writable because the caller normalizes it after construction. Total is never
		/// changed.
		/// </summary>
		class ForEachInfo {
			public readonly ForEachStatementSyntax Statement;
			public int Index;
			public readonly int Total;
			private readonly string _collectionObjectId;
			public readonly bool IsArray;

			public ForEachInfo(ForEachStatementSyntax statement, int index, int total, string collectionObjectID, bool isArray = false) {
				Statement = statement;
				Index = index;
				Total = total;
				_collectionObjectId = collectionObjectID;
				IsArray = isArray;
			}

			/// <summary>
			/// Evaluates the stored object ID string as an expression; entries for in-memory
			/// queries hold a null ID.
			/// </summary>
			public IDataValue GetCollection() => new VsSDKExpressionEvaluator().EvaluateExpression(_collectionObjectId);
		}

		/// <summary>
		/// Matched by StartsWith against the debugger's type string, in this order, so the first
		/// matching prefix wins.
		/// </summary>
		static readonly CollectionInfo[] _collectionList = new[]
		{
			new CollectionInfo("System.Collections.Generic.List(Of", "index", "list", zeroBasedOffset: 1),
			new CollectionInfo("System.Collections.Generic.Dictionary(Of", "index", "dictionary", zeroBasedOffset: 1),

			new CollectionInfo("System.Collections.Generic.Stack(Of", "_index", "_stack", zeroBasedOffset: 0), // _index == Count
			new CollectionInfo("System.Collections.Generic.Queue(Of", "_index", "_q", zeroBasedOffset: 0), // _index == next location to write to
			new CollectionInfo("System.Collections.Generic.LinkedList(Of", "index", "list", zeroBasedOffset: 1),

			new CollectionInfo("System.Collections.ArrayList", "index", "list", zeroBasedOffset: 0),
			new CollectionInfo("System.Collections.Stack", "_index", "_stack", zeroBasedOffset: 0), // _index == Count
			new CollectionInfo("System.Collections.Queue", "_index", "_q", zeroBasedOffset: 1), // _index == next location to write to
			new CollectionInfo("System.Collections.BitArray", "index", "bitarray", zeroBasedOffset: 0),

			new CollectionInfo("System.SZArrayHelper.SZGenericArrayEnumerator", "_index", "_array", zeroBasedOffset: 0),
		};

		/// <summary>
		/// IndexProperty and CollectionProperty are member names looked up on the enumerator.
		/// ZeroBasedOffset is subtracted from the read index.
		/// </summary>
		class CollectionInfo {
			public readonly string PartialTypeName;
			public readonly string IndexProperty;
			public readonly string CollectionProperty;
			public readonly int ZeroBasedOffset;

			public CollectionInfo(string typename, string index, string collection, int zeroBasedOffset = 0) {
				PartialTypeName = typename;
				IndexProperty = index;
				CollectionProperty = collection;
				ZeroBasedOffset = zeroBasedOffset;
			}
		}

		List<ForEachInfo> _statements;

		const string ArrayEnumeratorPrefix = "System.SZArrayHelper.SZGenericArrayEnumerator";
	}
}

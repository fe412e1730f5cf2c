/*
 * Builds the flow graph of a debugged LINQ expression: BuildGraph resets the static build state,
 * enumerates the wrapped source so each wrapped operator runs and adds nodes and edges to
 * _flowGraphBeingBuilt, then caches the finished graph by its Id. While the expression runs,
 * _lastSourceWrapper and _currentOperatorLambdaMetaData track the latest node's wrapper and the
 * current operator, and TryAddExceptionAsNode uses them to decide where an exception node hangs.
 * Node and edge indices come from two shared counters, so one build must finish before another
 * starts. The custom operator wrappers unwrap each Part, run the supplied function and wrap what
 * it returns.
 */
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA.Debugger.Probe;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALTEZA {

	public static partial class EnumerableWrapperExtensions {
		/// <summary>
		/// Lazy iterator: the parts are unwrapped and operatorFunc runs only when the result is
		/// enumerated, and each result gets a fresh wrapper with no node or operator representation
		/// recorded here.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TResult>> WrapCustomOperator<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> sources, Func<IEnumerable<TSource>, IEnumerable<TResult>> operatorFunc, OperatorLambdaMetaData lambdaMetaData) {
			foreach (var item in operatorFunc(sources.Select(w => w.Part))) {
				var wrapper = Wrap(item);
				yield return wrapper;
			}
		}

		/// <summary>
		/// Runs eagerly at call time, unlike WrapCustomOperator; the single result becomes one node
		/// with no edges from the source nodes, and CanNavigateBack is set false.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TResult>> WrapCustomOperatorThatReturnOneItem<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> sources, Func<IEnumerable<TSource>, TResult> operatorFunc, OperatorLambdaMetaData lambdaMetaData) {
			// Registering the operator also resets _lastSourceWrapper and records this metadata,
			// so an exception thrown by operatorFunc is attributed to this operator.
			var operatorBehavior = AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
			operatorBehavior.CanNavigateBack = false;

			var items = sources.Select(w => w.Part);
			var wrapper = Wrap(operatorFunc(items));
			// AddNode also makes this wrapper the last source wrapper, so a later exception can be
			// attached to it.
			AddNode(wrapper, lambdaMetaData, isReal: true);

			return new[] { wrapper };
		}

		/// <summary>
		/// Runs the action over all parts immediately and returns an empty sequence, so nothing
		/// flows to later operators.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TSource>> WrapCustomOperatorWithAction<TSource>(this IEnumerable<IWrapperWithPart<TSource>> sources, Action<IEnumerable<TSource>> operatorAction, OperatorLambdaMetaData lambdaMetaData) {
			var operatorBehavior = AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
			operatorBehavior.CanNavigateBack = false;

			var items = sources.Select(w => w.Part);
			operatorAction(items);

			return Enumerable.Empty<IWrapperWithPart<TSource>>();
		}

		/// <summary>
		/// Returns null for an unknown Guid, including after ClearGraphCache.
		/// </summary>
		public static FlowGraph GetExistingFlowGraph(Guid flowGraphGuid) {
			FlowGraph possibleGraph = null;
			if (_existingFlowGraphs.TryGetValue(flowGraphGuid, out possibleGraph)) {
				return possibleGraph;
			}

			return null;
		}

		/// <summary>
		/// Drops every cached graph and resets the in-progress build state and counters.
		/// </summary>
		public static void ClearGraphCache() {
			_existingFlowGraphs.Clear();
			Clear();
		}

		/// <summary>
		/// The main method for creating the flow graph from the debugged expressions.
		/// Just enumerated to create the graph and enumerating is done in an internal manner, so 
		/// no one is affected by this enumeration, only the graph is created.
		/// </summary>
		/// <typeparam name="TSource">The wrapped type of the first source in the expression</typeparam>
		/// <param name="getSource">Returns the source to start the enumeration</param>
		/// <returns>The flow graph matching the debugged expression</returns>
		public static FlowGraph BuildGraph<TSource>(Func<IEnumerable<IWrapperWithPart<TSource>>> getSource) {
			// Must run before enumeration: it starts node and edge indices at zero and creates the
			// graph that the wrapped operators write into.
			InitializeForBuildGraph();

			try {
				foreach (var source in getSource()) {
					//Just iterating over the ienumerable to run the graph algo
				}

				// Captured before Clear, because Clear sets _flowGraphBeingBuilt to null.
				var graph = _flowGraphBeingBuilt;
				Clear();
				
				// Dictionary.Add throws if a graph with the same Id is already cached.
				_existingFlowGraphs.Add(graph.Id, graph);
				return graph;
			} catch (HandledOperatorWrapperException) {
				var graph = _flowGraphBeingBuilt;
				Clear();
				if (graph == null) {
					return null;
				}

				_existingFlowGraphs.Add(graph.Id, graph);
				return graph;
			} catch (Exception ex) {
				// Must run before Clear, because it reads the graph and the current operator
				// metadata that Clear resets.
				TryAddExceptionAsNode(ex);
				var graph = _flowGraphBeingBuilt;
				Clear();
				if (graph == null) {
					return null;
				}

				_existingFlowGraphs.Add(graph.Id, graph);
				return graph;
			}
		}

		/// <summary>
		/// Records the exception on the current operator's behaviour and adds an exception node,
		/// drawing an edge from the last node only when that node comes from the previous lambda of
		/// the same multi-lambda operator or from an earlier operator.
		/// </summary>
		internal static FlowNode TryAddExceptionAsNode(Exception exp) {
			if (!_currentOperatorLambdaMetaData.HasValue) {
				//If we don't have an operator lambda metadata, we just swallow this exception.
				//Most probably it's because of SolvaVex internal code.
				return null;
			}

			var operatorBehavior = _flowGraphBeingBuilt.GetOperatorBehavior(_currentOperatorLambdaMetaData.Value.OperationIndex);
			operatorBehavior.ExceptionThrown = true;
			var encapsulationException = exp as ExceptionWrapper;
			// An ExceptionWrapper supplies its own display name; any other exception is named by
			// its runtime type's full name.
			operatorBehavior.ExceptionFullName = encapsulationException != null ? encapsulationException.DisplayFullName : exp.GetType().FullName;
			operatorBehavior.ExceptionThrownLambdaIndex = _currentOperatorLambdaMetaData.Value.LambdaIndex;
			var exceptionWrapper = CreateNewExceptionWrapper(exp);
			// _lastSourceWrapper is nulled whenever an operator is registered, so null means no
			// node was added since the current operator started.
			if (_lastSourceWrapper == null) {
				//This means this exception is thrown on the first lambda
				return AddExceptionNode(exceptionWrapper, _currentOperatorLambdaMetaData.Value);
			}

			var sourceWrapperNode = GetWrapperNode(_lastSourceWrapper);
			// Example: operator 3 has two lambdas, the last node came from lambda 0 of operator 3,
			// and lambda 1 threw, so an edge labelled with the exception name joins that node to
			// the exception node.
			if (sourceWrapperNode != null
				//The node we get represent another lambda on the same operator, which means it is an operator that can have several lambdas
						&& operatorBehavior.NumberOfLambdas > 1
						&& sourceWrapperNode.OperatorIndex == operatorBehavior.OperationIndex
						&& sourceWrapperNode.LambdaIndex + 1 == _currentOperatorLambdaMetaData.Value.LambdaIndex
					) {
				var targetWrapper = Wrap(exceptionWrapper);
				var edge = AddRealTarget(sourceWrapperNode, targetWrapper, _currentOperatorLambdaMetaData.Value, operatorBehavior.ExceptionFullName);
				operatorBehavior.ExceptionNodeIndex = edge.Target.Index;
				return edge.Target;
			}

			// Same operator but not the directly preceding lambda, or a single-lambda operator:
			// the exception node stays unconnected.
			if (sourceWrapperNode?.OperatorIndex == operatorBehavior.OperationIndex) {
				//The node we get represent another lambda on the same operator, so we don't draw the edge
				//But we mark that the lambda has exception
				return AddExceptionNode(exceptionWrapper, _currentOperatorLambdaMetaData.Value);
			}

			// For example, a last node from operator 5 and an exception from operator 2 get no
			// edge between them.
			if (sourceWrapperNode == null || operatorBehavior.OperationIndex < sourceWrapperNode.OperatorIndex) {
				//The operator that throwed the exception does not belong to the hierarchy of the new node
				return AddExceptionNode(exceptionWrapper, _currentOperatorLambdaMetaData.Value);
			}

			//The node we get represent an operator from another hierarchy
			//We add edge and mark the lambda as having an exception
			var exceptionTargetWrapper = Wrap(exceptionWrapper);
			// The last node comes from an earlier operator, so a real edge runs from it to the
			// exception node.
			var exceptionEdge = AddRealTarget(sourceWrapperNode, exceptionTargetWrapper, _currentOperatorLambdaMetaData.Value, operatorBehavior.ExceptionFullName);
			operatorBehavior.ExceptionNodeIndex = exceptionEdge.Target.Index;
			return exceptionEdge.Target;
		}

		private static ExceptionWrapper CreateNewExceptionWrapper(this Exception exp) {
			// Drops empty lines and every stack frame containing " GALTEZA.", so the displayed
			// trace shows only frames outside that namespace.
			var stackTrace = string.Join(Environment.NewLine, exp.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(line => !line.Contains(" GALTEZA.")));
			return new ExceptionWrapper(exp, stackTrace);
		}

		private static FlowNode AddExceptionEdge<TSource>(IWrapperWithPart<TSource> sourceWrapper, OperatorLambdaMetaData lambdaMetaData, Exception exception) {
			// Adding the node first sets ExceptionFullName on the operator behaviour, which then
			// labels the edge.
			var exceptionNode = AddExceptionNode(CreateNewExceptionWrapper(exception), lambdaMetaData);
			var sourceWrapperNode = GetWrapperNode(sourceWrapper);
			if (sourceWrapperNode != null) {
				var operatorBehavior = _flowGraphBeingBuilt.GetOperatorBehavior(lambdaMetaData.OperationIndex);
				AddEdge(sourceWrapperNode, exceptionNode, operatorBehavior.ExceptionFullName, isReal: true);
			}

			return exceptionNode;
		}

		/// <summary>
		/// Returns null when the operator index has no registered behaviour; otherwise it marks
		/// that operator as throwing and stores the exception node's index.
		/// </summary>
		private static FlowNode AddExceptionNode(ExceptionWrapper exception, OperatorLambdaMetaData operatorLambdaMetaData) {
			var operatorDescription = _flowGraphBeingBuilt.GetOperatorBehavior(operatorLambdaMetaData.OperationIndex);
			if (operatorDescription == null) {
				return null;
			}

			var node = AddOrGetNode(Wrap(exception), operatorLambdaMetaData, isReal: true);
			operatorDescription.ExceptionThrown = true;
			operatorDescription.ExceptionFullName = exception.DisplayFullName;
			operatorDescription.ExceptionNodeIndex = node.Index;

			return node;
		}

		#region Graph gathering methods
		private static void InitializeForBuildGraph() {
			// Clears the interceptor's dynamic methods cache before the counters and graph are
			// reset.
			GALTEZA.Debugger.Probe.Interception.SolvaVexInteceptor.ClearDynamicMethodsCache();

			Clear();
			_flowGraphBeingBuilt = new FlowGraph();
		}

		/// <summary>
		/// Resets everything, including the graph reference; callers needing the graph must read it
		/// first.
		/// </summary>
		private static void Clear() {
			_nodeIndex = 0;
			_edgeIndex = 0;
			_lastSourceWrapper = null;
			_currentOperatorLambdaMetaData = null;
			_flowGraphBeingBuilt = null;
		}

		private static FlowNode GetWrapperNode(this IWrapper wrapper) {
			return wrapper.FlowNode;
		}

		private static FlowEdge AddRealTarget(this FlowNode sourceNode, IWrapper targetWrapper, OperatorLambdaMetaData lambdaMetaData, object edgeData = null) {
			// Reuses the wrapper's existing node when it has one, so the edge can point at a node
			// added earlier.
			var targetNode = AddOrGetNode(targetWrapper, lambdaMetaData, isReal: true);
			if (targetNode != null) {
				return AddEdge(sourceNode, targetNode, edgeData, isReal: true);
			}

			return null;
		}

		private static FlowEdge AddFakeTarget(this FlowNode sourceNode, IWrapper targetWrapper, OperatorLambdaMetaData lambdaMetaData, object edgeData = null) {
			// Same as AddRealTarget, but both a newly created node and the edge are flagged as not
			// real.
			var targetNode = AddOrGetNode(targetWrapper, lambdaMetaData, isReal: false);
			if (targetNode != null) {
				return AddEdge(sourceNode, targetNode, edgeData, isReal: false);
			}

			return null;
		}

		/// <summary>
		/// Node indices follow creation order; each new node becomes the last source wrapper for
		/// exception placement.
		/// </summary>
		private static FlowNode AddNode(IWrapper wrapper, OperatorLambdaMetaData lambdaMetaData, bool isReal) {
			var node = new FlowNode(_nodeIndex, lambdaMetaData.OperatorName, lambdaMetaData.OperationIndex, lambdaMetaData.LambdaIndex, wrapper, isReal);
			_flowGraphBeingBuilt.AddVertex(node);
			_nodeIndex++;

			AuditLastSourceWrapper(lambdaMetaData, wrapper);

			return node;
		}

		private static FlowNode GetNode(IWrapper wrapper, OperatorLambdaMetaData lambdaMetaData, bool isReal) {
			return wrapper.FlowNode;
		}

		/// <summary>
		/// isReal only affects a node created here; an existing node is returned unchanged.
		/// </summary>
		private static FlowNode AddOrGetNode(IWrapper wrapper, OperatorLambdaMetaData lambdaMetaData, bool isReal) {
			var existingNode = wrapper.FlowNode;
			if (existingNode != null) {
				return existingNode;
			}

			return AddNode(wrapper, lambdaMetaData, isReal);
		}

		private static FlowEdge AddEdge(FlowNode sourceNode, FlowNode targetNode, object edgeData, bool isReal) {
			// Edge indices follow creation order from the shared counter that Clear resets.
			FlowEdge edge = new FlowEdge(_edgeIndex, sourceNode, targetNode, edgeData, isReal);
			_flowGraphBeingBuilt.AddEdge(edge);
			_edgeIndex++;

			return edge;
		}

		private static IWrapperWithPart<TPart> Wrap<TPart>(this TPart part) {
			return new ConcreteWrapper<TPart>(part);
		}

		private static IWrapperWithPart<TPart> Wrap<TPart>(TPart part, IWrapper wrapper) {
			return new ConcreteWrapper<TPart>(part, wrapper);
		}

		private static IWrapperWithPart<TPart> Wrap<TPart>(TPart part, IEnumerable<IWrapper> wrappers) {
			return new ConcreteWrapper<TPart>(part, wrappers);
		}

		private static IWrapperWithPart<TPart> Wrap<TPart>(TPart part, IWrapper[] wrappers) {
			return new ConcreteWrapper<TPart>(part, wrappers);
		}

		private static IWrapperWithPart<TPart> Wrap<TPart>(this IWrapperWithPart<TPart> partWrapper) {
			// The new wrapper carries the same Part and is linked to the wrapper it came from.
			return new ConcreteWrapper<TPart>(partWrapper.Part, partWrapper);
		}

		/// <summary>
		/// Registers the operator's representation in the graph and clears the last source wrapper,
		/// so an exception thrown before this operator adds a node is not linked to an earlier
		/// node.
		/// </summary>
		private static OperationBehavior AuditOperationRepresentation(OperatorLambdaMetaData lambdaMetaData, ExtensionRepresentationType extensionRepresentationType, int numberOfLambdas = 0, OperationConnectionType operationConnectionType = OperationConnectionType.None) {
			var operatorDescription = _flowGraphBeingBuilt.AddOperatorRepresentation(lambdaMetaData.OperationIndex, extensionRepresentationType, numberOfLambdas);
			operatorDescription.OperationConnection = operationConnectionType;
			AuditLastLambdaMetaData(lambdaMetaData);

			return operatorDescription;
		}

		private static void AuditLastSourceWrapper(OperatorLambdaMetaData lambdaMetaData, IWrapper originalWrapper) {
			// Called after each node is added, so _lastSourceWrapper always points at the most
			// recently created node's wrapper.
			_lastSourceWrapper = originalWrapper;
			_currentOperatorLambdaMetaData = lambdaMetaData;
		}

		private static void AuditLastLambdaMetaData(OperatorLambdaMetaData lambdaMetaData) {
			_lastSourceWrapper = null;
			_currentOperatorLambdaMetaData = lambdaMetaData;
		}


		#endregion //Graph gathering methods
	}
}

/*
 * Tracks which syntax nodes each visualization controller type currently shows, and applies rules
 * under which one controller type (the source) can block and reset another (the dependent).
 * Initialize must run first: it gives each controller an empty node set and registers the rules
 * through the chain Configure, DependOn, InCase or Always, then OnDependency. CanVisualize refuses
 * a node when a source node's span overlaps it and that pair's predicate holds. MarkAsVisualized
 * records a node, runs the reset action for each dependent that now has a blocked node, and
 * returns a disposable that removes the node again.
 */
namespace DebuggerShared.Visualizer.Suspendables
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using Microsoft.CodeAnalysis;
	using global::DebuggerShared.Services;
	using global::DebuggerShared.Extension_Methods;

	[Export(typeof (IVisualizationCoordinatorInitializer))]
	[FeatureExport(typeof (IVisualizationCoordinator))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class VisualizationCoordinator : IVisualizationCoordinator, IVisualizationCoordinatorInitializer
	{
		/// <summary>
		/// Nodes currently shown, per controller type. CanVisualize and
		/// AllDependentTypeNodesCanVisualized index this directly, so a type never added here
		/// throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<Type, HashSet<SyntaxNode>> _visualizedNodes =
			new Dictionary<Type, HashSet<SyntaxNode>>();

		/// <summary>
		/// Maps a dependent controller type to the set of source types whose shown nodes can block
		/// it.
		/// </summary>
		private readonly Dictionary<Type, HashSet<Type>> _dependentableToSourceMapping =
			new Dictionary<Type, HashSet<Type>>();

		/// <summary>
		/// Keyed (dependent, source): the reaction run on the dependent controller when a new node
		/// of that source blocks one of its nodes.
		/// </summary>
		private readonly Dictionary<Tuple<Type, Type>, Action> _dependentableUpdateActions =
			new Dictionary<Tuple<Type, Type>, Action>();

		/// <summary>
		/// Keyed (source, dependent), the reverse order of _dependentableUpdateActions; the
		/// predicate receives the dependent's node and decides whether an overlapping source node
		/// blocks it.
		/// </summary>
		private readonly Dictionary<Tuple<Type, Type>, Func<SyntaxNode, bool>> _affectedBySourcePredicate =
			new Dictionary<Tuple<Type, Type>, Func<SyntaxNode, bool>>();

		[ImportingConstructor]
		public VisualizationCoordinator()
		{
		}

		/// <summary>
		/// Calling this a second time would repeat Dictionary.Add on keys that already exist and
		/// throw ArgumentException.
		/// </summary>
		public void Initialize(IEnumerable<IVisualizationController> visualizationControllerCollection)
		{
			new VisualizationControllerDependencyObjectHelper(this, visualizationControllerCollection.ToList())
				.ConfigureVisualizationControllerDependencies();
		}

		/// <summary>
		/// Example: the joystick depends on fluent expression parts, with the predicate f.Active. A
		/// fluent node spanning 10..20 and a joystick node spanning 15..25 intersect, so the result
		/// is false only while the fluent controller is Active. A type with no rules always gets
		/// true.
		/// </summary>
		public bool CanVisualize(Type visualizationType, SyntaxNode nodeToVisualize)
		{
			HashSet<Type> dependencyTypes;
			if (_dependentableToSourceMapping.TryGetValue(visualizationType, out dependencyTypes))
			{
				foreach (var dependencyType in dependencyTypes)
				{
					var dependencyNodes = _visualizedNodes[dependencyType];
					if (IntersectWithSource(nodeToVisualize, dependencyNodes))
					{
						var key = Tuple.Create(dependencyType, visualizationType);
						Func<SyntaxNode, bool> func;
						if (_affectedBySourcePredicate.TryGetValue(key, out func) && func(nodeToVisualize))
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		private bool IntersectWithSource(SyntaxNode nodeToVisualize,
			IEnumerable<SyntaxNode> sourceNodes)
		{
			try
			{
				// An exception while reading spans counts as no overlap, so the node is allowed.
				return sourceNodes.Any(n => n.Span.IntersectsWith(nodeToVisualize.Span));
			}
			catch (Exception)
			{
				return false;
			}
		}

		public IDisposable MarkAsVisualized(Type visualizationType, SyntaxNode nodeToVisualize)
		{
			HashSet<SyntaxNode> visualizedNodes;
			if (!_visualizedNodes.TryGetValue(visualizationType, out visualizedNodes))
			{
				visualizedNodes = new HashSet<SyntaxNode>();
				_visualizedNodes.Add(visualizationType, visualizedNodes);
			}

			// Adding the same node twice leaves the set unchanged, yet each call returns its own
			// disposer, and disposing either one removes the node.
			visualizedNodes.Add(nodeToVisualize);

			// Runs after the add, so dependents are checked against the new source node.
			UpdateDependents(visualizationType);

			// The closure holds this set instance; dependents are not re-checked when the node is
			// removed.
			return new ActionExecuterOnDispose(() => { visualizedNodes.Remove(nodeToVisualize); });
		}

		private void UpdateDependents(Type sourceType)
		{
			// For each type that lists sourceType as a source, re-checks every node it currently
			// shows with CanVisualize; if any node is now blocked, it looks up and runs the
			// (dependent, source) action, for example ClearAll. A pair with no registered action
			// throws KeyNotFoundException.
			GetDependentTypes(sourceType)
				.Where(dependentType => !AllDependentTypeNodesCanVisualized(dependentType))
				.Select(dependentType => _dependentableUpdateActions[Tuple.Create(dependentType, sourceType)])
				.ForEach(a => a());
		}

		private IEnumerable<Type> GetDependentTypes(Type sourceType)
		{
			return
				_dependentableToSourceMapping.Where(p => p.Value.Contains(sourceType)).Select(p => p.Key).Distinct();
		}

		private bool AllDependentTypeNodesCanVisualized(Type dependentType)
		{
			// All on an empty set is true, so a dependent that shows no nodes is never reset.
			return _visualizedNodes[dependentType].All(n => CanVisualize(dependentType, n));
		}

		private class VisualizationControllerDependencyObjectHelper
		{
			private readonly VisualizationCoordinator _visualizationCoordinator;
			private readonly IList<IVisualizationController> _visualizationControllerCollection;

			public VisualizationControllerDependencyObjectHelper(VisualizationCoordinator visualizationCoordinator,
				IList<IVisualizationController> visualizationControllerCollection)
			{
				_visualizationCoordinator = visualizationCoordinator;
				_visualizationControllerCollection = visualizationControllerCollection;

				// Keys are exact runtime types, so later lookups by typeof(T) match only a
				// controller whose exact type is T, not a subclass.
				foreach (var controller in visualizationControllerCollection)
				{
					_visualizationCoordinator._visualizedNodes.Add(controller.GetType(),
						new HashSet<SyntaxNode>());
				}
			}

			public void ConfigureVisualizationControllerDependencies()
			{
				// Each chain adds one (dependent, source) rule. Here the joystick is blocked by
				// fluent expression parts only while the fluent controller is Active, and it is
				// cleared when that happens.
				this
					.Configure<Hud.Implementation.Simplify.Joystick.SimplifyJoystickController>()
					.DependOn<Hud.Implementation.FluentAnalysis.FluentExpressionPartController>()
					.InCase((f, s, n) => f.Active)
					.OnDependency(joystick => { joystick.ClearAll(); });

				this
					.Configure<Hud.Implementation.Precognition.ExceptionPrecognition.ExceptionPrecognitionHudController>()
					.DependOn<Hud.Implementation.FluentAnalysis.FluentExpressionPartController>()
					.Always().OnDependency(precognition => { precognition.ClearAll(); });

				this
					.Configure<Hud.Implementation.Simplify.Interline.SimplifyInterlineController>()
					.DependOn<Hud.Implementation.FluentAnalysis.FluentExceptionHudController>()
					.Always().OnDependency(classifier => { classifier.Reevaluate(); });

				this
					.Configure<Hud.Implementation.FluentAnalysis.FluentExceptionHudController>()
					.DependOn<Hud.Implementation.PostException.PostExceptionHudController>()
					.Always().OnDependency(fluentException => { fluentException.ClearAll(); });

				this
					.Configure<Hud.Implementation.Precognition.ExceptionPrecognition.ExceptionPrecognitionClassifierHudController>()
					.DependOn<Hud.Implementation.FluentAnalysis.FluentExpressionPartController>()
					.Always().OnDependency(classifier => { classifier.ClearAll(); });
			}

			private DependOnHelper<TDependable> Configure<TDependable>()
				where TDependable : class, IVisualizationController
			{
				return new DependOnHelper<TDependable>(_visualizationCoordinator,
					_visualizationControllerCollection);
			}
		}

		private struct DependOnHelper<TDependable> where TDependable : class, IVisualizationController
		{
			private readonly VisualizationCoordinator _visualizationCoordinator;
			private readonly IList<IVisualizationController> _visualizationControllerCollection;

			public DependOnHelper(VisualizationCoordinator visualizationCoordinator,
				IList<IVisualizationController> visualizationControllerCollection)
			{
				_visualizationCoordinator = visualizationCoordinator;
				_visualizationControllerCollection = visualizationControllerCollection;
			}

			public InCaseHelper<TDependable, TSource> DependOn<TSource>()
				where TSource : class, IVisualizationController
			{
				HashSet<Type> dependencyTypes;
				if (!_visualizationCoordinator._dependentableToSourceMapping.TryGetValue(typeof (TDependable),
					out dependencyTypes))
				{
					dependencyTypes = new HashSet<Type>();
					_visualizationCoordinator._dependentableToSourceMapping.Add(typeof (TDependable),
						dependencyTypes);
				}

				// Repeating DependOn for the same pair leaves this set unchanged, but the
				// following InCase or Always throws on the duplicate predicate key.
				dependencyTypes.Add(typeof (TSource));

				return new InCaseHelper<TDependable, TSource>(_visualizationCoordinator,
					_visualizationControllerCollection);
			}
		}

		private class InCaseHelper<TDependable, TSource>
			where TDependable : class, IVisualizationController
			where TSource : class, IVisualizationController
		{
			private readonly VisualizationCoordinator _visualizationCoordinator;
			private readonly IList<IVisualizationController> _visualizationControllerCollection;

			public InCaseHelper(VisualizationCoordinator visualizationCoordinator,
				IList<IVisualizationController> visualizationControllerCollection)
			{
				_visualizationCoordinator = visualizationCoordinator;
				_visualizationControllerCollection = visualizationControllerCollection;
			}

			public DependencyHelper<TDependable, TSource> InCase(
				Func<TSource, TDependable, SyntaxNode, bool> hasDependencyFunc)
			{
				// Controllers are looked up when the predicate runs, not when it is built. First
				// throws InvalidOperationException if no controller has the exact type; otherwise
				// the as cast cannot yield null, because the type matches exactly.
				Func<SyntaxNode, bool> func = node =>
				{
					var source =
						_visualizationControllerCollection.First(c => c.GetType() == typeof (TSource)) as TSource;
					var dependentable =
						_visualizationControllerCollection.First(c => c.GetType() == typeof (TDependable)) as TDependable;
					return hasDependencyFunc(source, dependentable, node);
				};
				Tuple<Type, Type> key = Tuple.Create(typeof (TSource), typeof (TDependable));
				_visualizationCoordinator._affectedBySourcePredicate.Add(key, func);

				return new DependencyHelper<TDependable, TSource>(_visualizationCoordinator,
					_visualizationControllerCollection);
			}

			public DependencyHelper<TDependable, TSource> Always()
			{
				// The source blocks any overlapping dependent node, whatever the state of either
				// controller.
				Func<SyntaxNode, bool> func = node => true;
				Tuple<Type, Type> key = Tuple.Create(typeof (TSource), typeof (TDependable));
				_visualizationCoordinator._affectedBySourcePredicate.Add(key, func);

				return new DependencyHelper<TDependable, TSource>(_visualizationCoordinator,
					_visualizationControllerCollection);
			}
		}

		private class DependencyHelper<TDependable, TSource>
			where TDependable : class, IVisualizationController
			where TSource : class, IVisualizationController
		{
			private readonly VisualizationCoordinator _visualizationCoordinator;
			private readonly IList<IVisualizationController> _visualizationControllerCollection;

			public DependencyHelper(VisualizationCoordinator visualizationCoordinator,
				IList<IVisualizationController> visualizationControllerCollection)
			{
				_visualizationCoordinator = visualizationCoordinator;
				_visualizationControllerCollection = visualizationControllerCollection;
			}

			public void OnDependency(Action<TDependable> onContentionAction)
			{
				// The dependent controller is looked up on each run, with the same exact-type
				// match and the same exception when none exists.
				Action func = () =>
				{
					var dependentable =
						_visualizationControllerCollection.First(c => c.GetType() == typeof (TDependable)) as TDependable;
					onContentionAction(dependentable);
				};
				_visualizationCoordinator._dependentableUpdateActions.Add(
					Tuple.Create(typeof (TDependable), typeof (TSource)), func);
			}
		}

		private class ActionExecuterOnDispose : IDisposable
		{
			private bool _disposed;
			private readonly Action _action;

			public ActionExecuterOnDispose(Action action)
			{
				_action = action;
			}

			/// <summary>
			/// Runs the action once; later calls return early. If the action throws, _disposed
			/// stays false, so a later Dispose tries again.
			/// </summary>
			public void Dispose()
			{
				if (_disposed)
				{
					return;
				}

				_action();

				_disposed = true;
			}
		}
	}
}

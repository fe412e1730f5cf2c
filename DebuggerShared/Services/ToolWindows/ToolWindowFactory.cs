/*
 * Static lookup that turns a content control type into its tool window pane. The static
 * constructor fixes the content-to-pane table, and Initialize must store the package once before
 * any lookup. GetToolWindow resolves the pane type from the table and hands it to
 * FindOrCreateToolWindow, which asks the package for instance 0 and checks the result. Every
 * caller shares the one stored package.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;
using DebuggerShared.Visualizer.ForEach.Control;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Services.ToolWindows
{
	public static class ToolWindowFactory
	{
		static ToolWindowFactory()
		{
			// Keys are content control types and values are pane types. Requesting a content type
			// that is missing here makes GetToolWindow throw.
			_creators = new Dictionary<Type, Type>
			{
				{typeof (ForEachControl), typeof (ForEachToolWindow)},
				{typeof (TracepointsControl), typeof (TracepointsViewerWindow)},
				{typeof (ExceptionsControl), typeof(ExceptionViewerWindow)},
				{typeof(FluentExpressionResultsView), typeof(FluentExpressionResultsToolWindow)}
			};
		}
		public static void Initialize(Microsoft.VisualStudio.Shell.Package package)
		{
			// A second call throws instead of replacing the stored package.
			if (_package != null)
			{
				throw new InvalidOperationException("ToolWindowFactory was already initialized - You may not initialize it twice");
			}
			_package = package;

		}

		public static IToolWindowPane<TContentType> GetToolWindow<TContentType>()
		{
			Type toolWindowType;
			if (!_creators.TryGetValue(typeof(TContentType), out toolWindowType))
			{
				throw new InvalidOperationException(
					$"Unable to find the Tool Window for requested content {typeof (TContentType)}");
			}
			return FindOrCreateToolWindow<TContentType>(toolWindowType);

		}

		public static IToolWindowPane<ContentType> FindOrCreateToolWindow<ContentType>(Type toolWindowType)
		{
			if (toolWindowType == null)
			{
				throw new ArgumentNullException("toolWindowType");
			}

			// Instance id 0 with create set to true returns the single existing pane or makes it.
			var window = _package.FindToolWindow(toolWindowType, 0, true);

			if (window == null)
			{
				throw new ApplicationException($"FindToolWindow type {toolWindowType} return null");
			}

			// The pane must implement IToolWindowPane for the same content type the caller asked
			// for, so the final cast holds.
			if (!(window is IToolWindowPane<ContentType>))
			{
				throw new InvalidOperationException(
					$"toolWindowType must be of interface IToolWindowPane. The following type isn't: {window.GetType().Name}");
			}

			if (window == null || window.Frame == null)
			{
				throw new NotSupportedException($"Can not create Toolwindow: {toolWindowType.Name}");
			}

			return (IToolWindowPane<ContentType>)window;
		}

		/// <summary>
		/// Create is false here, so this only looks for the pane and never makes it.
		/// </summary>
		internal static bool ToolWindowExists<T>()
		{
			return _package.FindToolWindow(typeof(T), 0, false) != null;
		}

		private static Microsoft.VisualStudio.Shell.Package _package;
		private static readonly Dictionary<Type, Type> _creators;
	}
}

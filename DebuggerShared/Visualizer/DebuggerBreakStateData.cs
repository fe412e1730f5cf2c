using System;
using EnvDTE;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Package;

namespace DebuggerShared.Visualizer
{
    public class DebuggerBreakStateData
    {
        public string CodeFileName { get; set; }
        public ulong StackPointer { get; set; }
        public uint Win32ThreadId { get; set; }
        public StackFrame2 StackFrame { get; set; }
        public IDebugStackFrame2 VsStackFrame { get; set; }

        public uint ProcessID { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// In IL/Assembly, when an inner function is called, the caller's stack frame is still on the stack,
        /// and below it. So when we are inside an inner func, the stack pointer is smaller than the caller's one by the size
        /// of the inner method's stack frame. In order to get some meaningful value, we should take the deepest stack pointer and take that instead for the outer caller.
        /// So the amount of pointers is irelevant. What we need is to know which is the smallest pointer in any given moment, not how many methods.
        /// </summary>
        public ulong MostNestedStackPointer { get; set; }

        /// <summary>
        /// We expose the parse data in the break state data about to be removed. It serves no purpose and causes side effects.
        /// </summary>
        [CanBeNull]
        [System.Obsolete]
        public DebuggerBreakParseData GetUpdatedParseData()
        {
            return VisualizerShared.DebugController.GetUpdatedParseData();
        }

        public static bool IsNewStateReachedByCompletingStepOver(DebuggerBreakStateData previousBreakState, DebuggerBreakStateData currentBreakState, dbgEventReason breakReason, SyntaxNode steppedOver)
        {
            if (IsStepOnSameThread(previousBreakState, currentBreakState, breakReason))
            {
                return IsInLambdaOrAnonMethod(steppedOver)
                    ? previousBreakState.StackPointer < currentBreakState.StackPointer
                    : previousBreakState.StackPointer <= currentBreakState.StackPointer;
            }

            return false;
        }

        private static bool IsInLambdaOrAnonMethod(SyntaxNode steppedOverNode)
        {
            if (steppedOverNode == null)
            {
                return false;
            }

            // check if the node stepped over is contained in any of the following lambda expressions
            var queryExpressionSyntax = steppedOverNode.FirstAncestorOrSelf<QueryExpressionSyntax>();
            var parenthesizedLambdaExpressionSyntax = steppedOverNode.FirstAncestorOrSelf<ParenthesizedLambdaExpressionSyntax>();
            var simpleLambdaExpressionSyntax = steppedOverNode.FirstAncestorOrSelf<SimpleLambdaExpressionSyntax>();
            return queryExpressionSyntax != null || 
                (parenthesizedLambdaExpressionSyntax != null && !(parenthesizedLambdaExpressionSyntax.Body is BlockSyntax)) || 
                (simpleLambdaExpressionSyntax != null && !(simpleLambdaExpressionSyntax.Body is BlockSyntax));
        }

        public static bool IsNewStateReachedBySteppingOut(DebuggerBreakStateData previousBreakState, DebuggerBreakStateData currentBreakState, dbgEventReason breakReason)
        {
            return IsStepOnSameThread(previousBreakState, currentBreakState, breakReason) &&
                previousBreakState.StackPointer < currentBreakState.StackPointer;
        }

        public static bool IsNewStateReachedBySteppingIn(DebuggerBreakStateData previousBreakState, DebuggerBreakStateData currentBreakState, dbgEventReason breakReason)
        {
            return IsStepOnSameThread(previousBreakState, currentBreakState, breakReason) &&
                previousBreakState.StackPointer > currentBreakState.StackPointer;
        }

        private static bool IsStepOnSameThread(DebuggerBreakStateData previousBreakState, DebuggerBreakStateData currentBreakState, dbgEventReason breakReason)
        {
            return previousBreakState != null && currentBreakState != null &&
                previousBreakState.Win32ThreadId == currentBreakState.Win32ThreadId &&
                breakReason == dbgEventReason.dbgEventReasonStep;
        }
    }
}

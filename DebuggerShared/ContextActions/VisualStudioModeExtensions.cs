/*
 * Maps the debugger mode from the automation model to the extension's VisualStudioMode values.
 */
using System;
using EnvDTE;

namespace DebuggerShared.ContextActions
{
    internal class VisualStudioModeExtensions
    {
        public static VisualStudioMode Convert(dbgDebugMode mode)
        {
            switch (mode)
            {
                case dbgDebugMode.dbgBreakMode:
                    return VisualStudioMode.Break;
                case dbgDebugMode.dbgDesignMode:
                    return VisualStudioMode.Design;
                case dbgDebugMode.dbgRunMode:
                    return VisualStudioMode.Run;
                default:
                    // Only break, design and run modes are mapped; any other value throws, and
                    // VisualStudioMode.All is never returned from here.
                    throw new ArgumentException("invalid debug mode", "mode");
            }
        }
    }
}

/*
 * Defines the command identifiers for the package's menu items. Each is built from the shared
 * command-set GUID and the integer value of one SolvaVexCommandsEnum member. Menu builders pass
 * these IDs to the base class factory methods. DebuggerShared.Package.SolvaVexCommands filters on
 * the same GUID when it looks commands up in the DTE by numeric ID.
 */
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package.Menus
{
    public static class SolvaVexCommands
    {
        /// <summary>
        /// The enum value becomes the command's numeric ID within the command set, so two entries
        /// with the same enum value would address the same command.
        /// </summary>
        private static CommandID CreateCommand(Commands.SolvaVexCommandsEnum commandEnum)
        {
            return new CommandID(Services.ToolWindows.GuidList.guidVisualizerCmdSet, (int) commandEnum);
        }

        /// <summary>
        /// These static fields are initialized once, the first time the class is used.
        /// </summary>
        public static readonly CommandID QuickAttach = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidQuickAttach);
        public static readonly CommandID ShowAllInstances = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidShowAllInstances);
        public static readonly CommandID TracepointsViewer = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidTracepointsViewer);
        public static readonly CommandID ExceptionsViewer = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidExceptionViewer);
        public static readonly CommandID About = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidAbout);
        public static readonly CommandID Options = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidOptions);
        public static readonly CommandID ContextActions = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidShowQuickActions);
        public static readonly CommandID CreateDumpFile = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidCreateDumpFile);
        public static readonly CommandID SimplifyCurrentLine = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidSimplifyCurrentLine);

        public static readonly CommandID BreakOnExceptions = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidBreakOnAllClrExceptions);
        public static readonly CommandID BreakOnExceptionsNone = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidBreakOnAllClrExceptionsNone);
        public static readonly CommandID BreakOnExceptionsSome = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidBreakOnAllClrExceptionsSome);

        public static readonly CommandID SolvaVexFeedback = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidSolvaVexFeedback);
        public static readonly CommandID ShowShortcutsWindow = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidShowShortcutsWindow);
        public static readonly CommandID GlanceMode = CreateCommand(Commands.SolvaVexCommandsEnum.cmdidGlanceMode);
    }
}

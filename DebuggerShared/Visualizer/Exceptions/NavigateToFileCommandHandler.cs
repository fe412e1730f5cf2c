/*
 * Opens a source file in the Visual Studio text view through the DTE automation object and moves
 * the caret to the requested line. A path that does not exist throws FileNotFoundException before
 * anything is opened.
 */
using System.IO;
using EnvDTE;
using EnvDTE80;
using DebuggerShared.Extension_Methods.Helpers;

namespace DebuggerShared.Visualizer.Exceptions
{
    public class NavigateToFileCommandHandler : ICommandHandler<NavigateToFileCommand>
    {
        private readonly DTE2 _dte;

        public NavigateToFileCommandHandler(DTE2 dte)
        {
            _dte = dte;
        }

        public void Handle(NavigateToFileCommand command)
        {
            if (!File.Exists(command.FileName))
                throw new FileNotFoundException("The specified file was not found", command.FileName);

            _dte.ItemOperations.OpenFile(command.FileName, Constants.vsViewKindTextView);

            // The line jump runs only if some document is active after the open call.
            if (_dte.ActiveDocument != null)
                ((TextSelection)_dte.ActiveDocument.Selection).GotoLine(command.LineNumber, false);

        }
    }
}

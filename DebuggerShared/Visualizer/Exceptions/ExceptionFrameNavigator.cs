/*
 * Turns a stack trace frame into a NavigateToFileCommand carrying the frame's source file and
 * line, and passes it to the injected handler.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Exceptions
{
    [Export]
    public class ExceptionFrameNavigator
    {
        private readonly ICommandHandler<NavigateToFileCommand> _navigateCommand;

        [ImportingConstructor]
        public ExceptionFrameNavigator() : this(new NavigateToFileCommandHandler(VisualStudioServices.Dte))
        {
        }

        public ExceptionFrameNavigator(ICommandHandler<NavigateToFileCommand> navigateCommand)
        {
            _navigateCommand = navigateCommand;
        }

        public void NavigateToFrame(StackTraceElement frame)
        {
            if (frame == null)
                throw new ArgumentNullException("frame");

            _navigateCommand.Handle(new NavigateToFileCommand
            {
                FileName = frame.SourceFile,
                LineNumber = frame.LineNumber??0
            });
        }
    }
}

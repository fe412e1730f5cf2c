using System;

namespace DebuggerShared.Visualizer.Exceptions
{
    public class ExceptionFrameNavigator
    {
        private readonly ICommandHandler<NavigateToFileCommand> _navigateCommand;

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

/*
 * Base types for actions that just run a Visual Studio command. VsCommand executes the identifier
 * a subclass supplies and rethrows failures for OzCommand.Execute to log. VsDesignCommand adds
 * enablement tied to the debugger being in design mode. VsCommandContextData only passes its
 * context to the base.
 */
using SolvaVex.Infrastructure.Common;
using System;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using EnvDTE;
using System.ComponentModel.Composition;
using EnvDTE90a;

namespace DebuggerShared.Commands
{
    public class VsCommandContextData : ContextData
    {
        public VsCommandContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }
    }

    public abstract class VsCommand : OzCommand<VsCommandContextData>
    {
        /// <summary>
        /// Subclasses return a fixed identifier; it is read once to execute and again if building
        /// an error message.
        /// </summary>
        protected abstract VsCommandIdentifier Command { get; }

        protected override void ExecuteImpl(VsCommandContextData context)
        {
            try
            {
                VisualStudioServices.ExecuteCommand(Command);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Failed to run Visual Studio command: " + Command, exc);
            }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public abstract class VsDesignCommand : VsCommand
    {
        private readonly Debugger4 _debugger;

        protected VsDesignCommand(Debugger4 debugger)
        {
            _debugger = debugger;
        }

        /// <summary>
        /// The mode is read from the debugger on every query, so enablement follows sessions
        /// starting and stopping.
        /// </summary>
        protected override bool CanExecuteImpl(VsCommandContextData context)
        {
            return _debugger.CurrentMode == dbgDebugMode.dbgDesignMode;
        }
    }
}

/*
 * Builds the composite context command for setter breakpoints from four commands supplied by MEF
 * (delete, enable, disable and edit) and registers them in that order. The part is shared, so one
 * instance serves every importer.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    public class SetterBreakpointCompositeContextCommand : CompositeContextCommand
    {
        [ImportingConstructor]
        public SetterBreakpointCompositeContextCommand([NotNull] DeleteSetterBreakpointContextCommand deleteSetterBreakpointContextCommand , 
                                                       [NotNull] EnableSetterBreakpointContextCommand enableSetterBreakpointContextCommand,
                                                       [NotNull] DisableSetterBreakpointContextCommand disableSetterBreakpointContextCommand,
                                                       [NotNull] EditSetterBreakpointContextCommand editSetterBreakpointContextCommand)
        {
            // All four null checks run before any registration, so a null argument throws and is
            // logged without the error UI. The composite is then left with none of the four
            // commands registered. Because the exception is caught here it does not escape the
            // constructor, and composition of parts that import this one still goes ahead.
            try
            {
                if ( deleteSetterBreakpointContextCommand == null )
                {
                    throw new ArgumentNullException( "deleteSetterBreakpointContextCommand" );
                }

                if ( enableSetterBreakpointContextCommand == null )
                {
                    throw new ArgumentNullException( "enableSetterBreakpointContextCommand" );
                }

                if ( disableSetterBreakpointContextCommand == null )
                {
                    throw new ArgumentNullException( "disableSetterBreakpointContextCommand" );
                }

                if ( editSetterBreakpointContextCommand == null )
                {
                    throw new ArgumentNullException( "editSetterBreakpointContextCommand" );
                }

                RegisterCommand( deleteSetterBreakpointContextCommand );
                RegisterCommand( enableSetterBreakpointContextCommand );
                RegisterCommand( disableSetterBreakpointContextCommand );
                RegisterCommand( editSetterBreakpointContextCommand );
            }
            catch ( Exception ex )
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor" , ex );
            }
        }
    }
}

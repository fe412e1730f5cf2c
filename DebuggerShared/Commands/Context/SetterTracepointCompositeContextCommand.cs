/*
 * Builds the composite context command for setter tracepoints from four commands supplied by MEF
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
    public class SetterTracepointCompositeContextCommand : CompositeContextCommand
    {
        [ImportingConstructor]
        public SetterTracepointCompositeContextCommand([NotNull] DeleteSetterTracepointContextCommand deleteSetterTracepointContextCommand , 
                                                       [NotNull] EnableSetterTracepointContextCommand enableSetterTracepointContextCommand,
                                                       [NotNull] DisableSetterTracepointContextCommand disableSetterTracepointContextCommand,
                                                       [NotNull] EditSetterTracepointContextCommand editSetterTracepointContextCommand)
        {
            // Every null check comes before the first RegisterCommand, so one null argument means
            // no command is registered at all. The ArgumentNullException is caught and logged
            // without showing the error UI, which lets the constructor finish and MEF composition
            // continue with an empty composite.
            try
            {
                if ( deleteSetterTracepointContextCommand == null )
                {
                    throw new ArgumentNullException( "deleteSetterTracepointContextCommand" );
                }

                if ( enableSetterTracepointContextCommand == null )
                {
                    throw new ArgumentNullException( "enableSetterTracepointContextCommand" );
                }

                if ( disableSetterTracepointContextCommand == null )
                {
                    throw new ArgumentNullException( "disableSetterTracepointContextCommand" );
                }

                if ( editSetterTracepointContextCommand == null )
                {
                    throw new ArgumentNullException( "editSetterTracepointContextCommand" );
                }

                RegisterCommand( deleteSetterTracepointContextCommand );
                RegisterCommand( enableSetterTracepointContextCommand );
                RegisterCommand( disableSetterTracepointContextCommand );
                RegisterCommand( editSetterTracepointContextCommand );
            }
            catch ( Exception ex )
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor" , ex );
            }
        }
    }
}

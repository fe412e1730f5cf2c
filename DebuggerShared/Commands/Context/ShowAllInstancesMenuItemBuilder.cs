/*
 * Builds the context menu item for ShowAllInstancesContextCommand, with the ShowAllInstances icon
 * and a header that names the value's concrete type.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Commands.Context
{
	[ PartCreationPolicy( CreationPolicy.Shared ) ]
	[ Export ]
	public class ShowAllInstancesMenuItemBuilder : OzCommandMenuItemBuilder< ExpressionTextAndValue >
	{
		[ ImportingConstructor ]
		public ShowAllInstancesMenuItemBuilder( ShowAllInstancesContextCommand command ) : base( command )
		{
		}

		protected override string GetIcon( ExpressionTextAndValue context )
		{
			return "ShowAllInstances";
		}

		protected override RichText GetHeader( ExpressionTextAndValue context )
		{
			// The minimally qualified format gives the short type name, for example List<int>
			// rather than System.Collections.Generic.List<int>, and that name fills the {0} slot
			// of the header.
			var typeName = context.Value.GetConcreteType().ToDisplayString( SymbolDisplayFormat.MinimallyQualifiedFormat );
			if ( typeName != null )
			{
				return MakeHeader( "Show All Instances of {0}" , false , typeName );
			}
			else
			{
				return MakeHeader( "Show all _instances of " , false );
			}
		}
	}
}

/*
 * Builds the menu entry for the show-all-instances command on a declaration. Its header draws the
 * declaration name in the theme's emphasis brush, and the entry uses the instance-diagnostics
 * priority.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Dbg = EnvDTE.Debugger;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Themes;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class ShowAllInstancesDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public ShowAllInstancesDeclarationMenuItemBuilder(ShowAllInstancesDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "ShowAllInstances";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // Structs get the "boxed" wording, since a value-type instance exists as a separate
            // heap object only once boxed; every other declaration gets the plain wording.
            return new RichText(
                new RichTextFragment(context.Declaration is StructDeclarationSyntax ? "Show all boxed _instances of " : "Show all _instances of "),
                new RichTextFragment(context.Name, (Brush) Application.Current.Resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey]));
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.Diag_Instances;
        }
    }
}

/*
 * Integer priorities spaced ten apart, from Default 0 up to Contextual 40 (VeryHigh 50 above all).
 * The members after Contextual name the menu items that use them and share those levels.
 */
namespace DebuggerShared.Commands.Menus
{
    public enum MenuItemPriority : int
    {
        Default = 0,
        Normal = 10,
        Break = 20,
        Analysis = 30,
        Contextual = 40,
        ContextMenuLevel1 = Normal,
        BreakpointConditionTemplate = Analysis,
        AddTracepointToEditorQuickAction = Analysis,
        AddToTracepointQuickAction = Contextual,
        HoverableBasicOperatorAppliedOnCaret = Contextual,
        HoverableFunctionCallOnCaret = Contextual,
        Diag_logging = Analysis,
        Diag_Instances = Analysis,
        VeryHigh = 50,
    }
}

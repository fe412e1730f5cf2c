/*
 * Holds icon resource names as string constants, grouped into quick action, margin, watch menu,
 * glance option, language and animated tip images. Because they are const, each value is copied
 * into every caller at compile time, so changing a value means rebuilding every assembly that uses
 * it. A constant's name and its value do not always match, so look up icons by value.
 */
namespace DebuggerShared.Resources {
    public class Icons {
        /// <summary>
        /// Most quick action values keep the QuickActions_ prefix, but the exception and exception
        /// details entries use bare names.
        /// </summary>
        public const string QuickActions = "QuickActions";
        public const string QuickActions_AddBreakpoint = "QuickActionsAddBreakpoint";
        /// <summary>
        /// Reuses the add breakpoint name with a Condition suffix and no underscore.
        /// </summary>
        public const string ConditionalBreakpoint = "QuickActionsAddBreakpointCondition";
        public const string QuickActions_AdvancedDebugging = "QuickActions_AdvancedDebugging";
        public const string QuickActions_Breakpoint = "QuickActions_Breakpoint";
        /// <summary>
        /// Points to a name with a Flat suffix rather than the constant's own name.
        /// </summary>
        public const string QuickActions_Debugging = "QuickActions_DebuggingFlat";
        public const string QuickActions_Dump = "QuickActions_Dump";
        public const string QuickActions_Exception = "Exception";
        public const string QuickActions_QuickAttach = "QuickActions_QuickAttach";
        public const string QuickActions_RemoveBreakpoint = "QuickActions_RemoveBreakpoint";
        public const string QuickActions_RunToThisLine = "QuickActions_RunToThisLine";
        public const string ShowAllInstances = "ShowAllInstances";
        public const string QuickActions_ShowValueInAllInstances = "QuickActions_ShowValueInAllInstances";
        public const string QuickActions_ShowExceptionDetails = "ExceptionTrail";
        public const string QuickActions_ViewTracepoints = "QuickActions_ViewTracepoints";
        public const string QuickActions_StartDebugging = "QuickActions_StartDebugging";
        public const string QuickActions_AddBreakpointToFunction = "QuickActions_AddBreakpointToFunction";
        public const string QuickActions_StepIntoSpecific = "QuickActions_StepIntoSpecific";
        public const string QuickActions_EditStartupProps = "QuickActions_EditStartupProps";
        public const string QuickActions_RemoveTracepoint = "QuickActions_RemoveTracepoint";
        public const string Tracepoint = "QuickActions_Tracepoint";
        public const string QuickActions_ShowNextStatement = "QuickActions_ShowNextStatement";
        public const string QuickActions_CompareWithLeftSide = "QuickActions_CompareWithLeftSide";
        /// <summary>
        /// The when-set action uses the tracepoint-with-breakpoint icon.
        /// </summary>
        public const string QuickActions_WhenSet = "QuickActions_TracepointWithBP";

        /// <summary>
        /// Of the margin declaration tag icons, only the class entry drops the underscores.
        /// </summary>
        public const string Margin_DeclarationTag_Class = @"MarginDeclarationTagClass";
        public const string Margin_DeclarationTag_Field = @"Margin_DeclarationTag_Field";
        public const string Margin_DeclarationTag_Method = @"Margin_DeclarationTag_Method";
        public const string Margin_DeclarationTag_Property = @"Margin_DeclarationTag_Property";

        /// <summary>
        /// In the watch menu group, copy and add watch use plain names, and the Excel export uses a
        /// lowercase ic_ prefix.
        /// </summary>
        public const string COPY_BITMAP_FILE = @"Copy";
        public const string WatchMenu_AddGoToDefinition = "WatchMenu_GoToDefinition";
        public const string WatchMenu_AddWatch = "Glasses";
        public const string WatchMenu_AddCustomExpression = "WatchMenu_AddCustomExpression";
        /// <summary>
        /// Shares its value with the compare with left side quick action, so both show one icon.
        /// </summary>
        public const string WatchMenu_CompareWithLocal = "QuickActions_CompareWithLeftSide";
        public const string WatchMenu_CompareWithSaved = "WatchMenu_CompareWithSaved";
        public const string WatchMenu_DeleteObjectID = "WatchMenu_DeleteObjectID";
        public const string WatchMenu_MakeObjectID = "WatchMenu_MakeObjectID";
        public const string WatchMenu_RemoveCustomExpression = "WatchMenu_RemoveCustomExpression";
        public const string WatchMenu_AddFilter = "WatchMenu_AddFilter";
        public const string WatchMenu_RemoveFilter = "WatchMenu_RemoveFilter";
        public const string SaveValue = "WatchMenu_SaveValue";
        public const string SelectLeftSideForCompare = "WatchMenu_SelectLeftSideForCompare";
        public const string WatchMenu_SkipToItem = "WatchMenu_SkipToItem";
        public const string AddToTracepoint = "WatchMenu_AddToTracepoint";
        public const string WatchMenu_Export = "WatchMenu_ExportIcon";
        public const string WatchMenu_ExportExcel = "ic_excel";

        /// <summary>
        /// Icons for the glance display choices, each valued the same as its constant's name.
        /// </summary>
        public const string ShowAllInMagicGlanceMode = "ShowAllInMagicGlanceMode";
        public const string DontShow = "DontShow";
        public const string AlwaysShowALocalGlance = "AlwaysShowALocalGlance";
        public const string MagicGlancePreferences = "MagicGlancePreferences";

        /// <summary>
        /// Unlike the names above, these values include the file extension.
        /// </summary>
        public const string CSharp = "csharp.png";
        public const string Json = "JSON.png";
        public const string Xml = "XML.png";

        /// <summary>
        /// The animated tips come in white and dark forms that differ only in their final word.
        /// </summary>
        public const string LinqDataTipDiscovreabilityWhite = @"LinqDataTipDiscovreabilityWhite.gif";
        public const string LinqDataTipDiscovreabilityDark = @"LinqDataTipDiscovreabilityDark.gif";
        public const string LinqDataTipIqueryablePartialResults = @"LinqDataTipIqueryablePartialResults.gif";

    }
}

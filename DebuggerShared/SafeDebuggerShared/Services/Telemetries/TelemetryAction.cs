/*
 * Lists the user actions and events reported through ITelemetryService.TrackAction. Values are
 * implicit and sequential, with Startup as 0 and Shutdown as 1. Inserting a member anywhere but
 * the end therefore shifts every later value wherever the number, rather than the name, is stored.
 * Some members carry a DescriptionAttribute with a readable label, read through reflection, and
 * that label can differ from the member name.
 */
using System.ComponentModel;

namespace SafeDebuggerShared.Services.Telemetries
{
    public enum TelemetryAction
    {
        Startup,
        Shutdown,
        Update,
        LicenseAccepted,
        /// <summary>
        /// Members without a Description, such as FeatureSaveSnapshot, have no label to read.
        /// </summary>
        [Description("Search")]
        FeatureSearch,
        [Description("Custom Expressions")]
        FeatureCustomExpression,
        [Description("Compare")]
        FeatureCompare,
        FeatureSaveSnapshot,
        /// <summary>
        /// This label differs from the member name: FeatureStar reads as Reveal, and FeatureForEach
        /// below reads as Foresee.
        /// </summary>
        [Description("Reveal")]
        FeatureStar,
        [Description("QuickAttach")]
        FeatureQuickAttach,
        FeatureQuickAttachAttemptToAttachtoForbiddenNumberOfProcesses,
        /// <summary>
        /// Labeled Simplify. Keep the identifier spelling as it stands, because renaming it breaks
        /// every reference by name.
        /// </summary>
        [Description("Simplify")]
        FeatureStatementVisualizaion,
        [Description("Foresee")]
        FeatureForEach,
        [Description("Filter")]
        FeatureFilter,
        [Description("Exception Trail")]
        FeatureExceptionTrail,
        FeatureTracepointsViewer,
        [Description("Trace")]
        FeatureCreateTracepointHere,
        FeatureCreateTracepointOnMethodEntry,
        FeatureCreateTracepointOnValue,
        FeatureDeleteTracepoint,
        [Description("Show All Instances")]
        FeatureShowAllInstances,
        FeatureAddBreakpointToEveryMethodInClass,
        FeatureAddConditionalBreakpoint,
        FeatureRemoveAllBreakpointsInClass,
        FeatureStartDebuggingThisProject,
        FeatureStartDebuggingStartupProjects,
        FeatureEditStartupProjectProperties,
        FeatureRunToThisLine,
        FeatureShowNextStatement,
        FeatureStepIntoSpecific,
        FeatureToggleBreakOnAllExceptions,
        FeatureCreateDump,
        FeatureEnhancedMode,
        FeatureStandardMode,
        /// <summary>
        /// From here on the members carry no labels and include events that are not user features,
        /// such as timeouts, cancellations and terminations.
        /// </summary>
        SearchTimedOut,
        SearchCancelled,
        FeatureGoToDefinition,
        TerminatedDueToStackOverflow,
        TerminatedDuringEvaluation,
        FeatureCopy,
        FeatureAddToWatch,
        FeatureSelectLeftSideForCompare,
        FeatureCopyExpression,
        FeatureCopyValue,
        FeatureShowSaveValueDialog,
        FeatureHexadecimalDisplay,
        FeatureAddToCurrentlyEditedTracepoint,
        FeatureAddToCurrentlyEditedConditionalBreakpoint,
        ShowQuickAttachDialog,
        FeatureCreateTracepointOnPropertySet,
        FeatureShowValueInAllInstances,
        FeatureSkipToIteration,
        FeatureEditTracepoint,
        FeatureClearFilter,
        FeatureDeleteCustomExpression,
        FeatureDeleteObjectId,
        FeatureMakeObjectId,
        FeatureGoogleSearch,
        FeatureStackOverflowSearch,
        FeaturePinOrUnpin,
        FeatureOpenDiffCompareWindow,
        FeatureAddSetterBreakpoint,
        /// <summary>
        /// These two labels are sentences describing the button press that triggers them, not
        /// feature names.
        /// </summary>
        [Description("User pressed 'OK' on Tracepoint Editor window")]
        FeatureApprovedTracepoint,
        FeatureGoToType,
        [Description("User pressed 'OK' on Breakpoint Editor window")]
        FeatureApprovedBreakpoint,
        FeatureEditBreakpoint,
        FeatureDeleteBreakpoint,
        FeatureEnableBreakpoint,
        FeatureDisableBreakpoint,
        FeatureEnableTracepoint,
        FeatureDisableTracepoint,
        FailedToAttachDueToAdminPermissions,
        FeatureMsdnSearch,
        FeatureBingSearch,
        EvaluateWithSideEffects,
        MarkMethodAsPure,
        EvaluateSideEffectOnce,
        Export,
        FeatureActivateFluentFeature,
        FeatureExploreFluentStatement,
        JsonSerializationTerminatedWithStackOverflowException,
        JsonSerializationTerminatedWithError,
        JsonSerializationCanceled,
        JsonSerializationTimedOut,
        SetFilterExpressionForCollection
    }
}

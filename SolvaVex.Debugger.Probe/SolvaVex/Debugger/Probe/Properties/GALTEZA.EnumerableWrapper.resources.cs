namespace SolvaVex.Debugger.Probe.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class GALTEZA_EnumerableWrapper_resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal GALTEZA_EnumerableWrapper_resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("SolvaVex.Debugger.Probe.Properties.GALTEZA.EnumerableWrapper.resources", typeof(GALTEZA_EnumerableWrapper_resources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Argument_AdjustmentRulesAmbiguousOverlap
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesAmbiguousOverlap", resourceCulture); }
        }

        internal static string Argument_AdjustmentRulesInvalidOverlap
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesInvalidOverlap", resourceCulture); }
        }

        internal static string Argument_AdjustmentRulesNoNulls
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesNoNulls", resourceCulture); }
        }

        internal static string Argument_AdjustmentRulesOutOfOrder
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesOutOfOrder", resourceCulture); }
        }

        internal static string Argument_AdjustmentRulesrDaylightSavingTimeOverlap
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesrDaylightSavingTimeOverlap", resourceCulture); }
        }

        internal static string Argument_AdjustmentRulesrDaylightSavingTimeOverlapNonRuleRange
        {
            get { return ResourceManager.GetString("Argument_AdjustmentRulesrDaylightSavingTimeOverlapNonRuleRange", resourceCulture); }
        }

        internal static string Argument_ConvertMismatch
        {
            get { return ResourceManager.GetString("Argument_ConvertMismatch", resourceCulture); }
        }

        internal static string Argument_DateTimeHasTicks
        {
            get { return ResourceManager.GetString("Argument_DateTimeHasTicks", resourceCulture); }
        }

        internal static string Argument_DateTimeHasTimeOfDay
        {
            get { return ResourceManager.GetString("Argument_DateTimeHasTimeOfDay", resourceCulture); }
        }

        internal static string Argument_DateTimeIsInvalid
        {
            get { return ResourceManager.GetString("Argument_DateTimeIsInvalid", resourceCulture); }
        }

        internal static string Argument_DateTimeIsNotAmbiguous
        {
            get { return ResourceManager.GetString("Argument_DateTimeIsNotAmbiguous", resourceCulture); }
        }

        internal static string Argument_DateTimeKindMustBeUnspecified
        {
            get { return ResourceManager.GetString("Argument_DateTimeKindMustBeUnspecified", resourceCulture); }
        }

        internal static string Argument_DateTimeOffsetIsNotAmbiguous
        {
            get { return ResourceManager.GetString("Argument_DateTimeOffsetIsNotAmbiguous", resourceCulture); }
        }

        internal static string Argument_InvalidId
        {
            get { return ResourceManager.GetString("Argument_InvalidId", resourceCulture); }
        }

        internal static string Argument_InvalidREG_TZI_FORMAT
        {
            get { return ResourceManager.GetString("Argument_InvalidREG_TZI_FORMAT", resourceCulture); }
        }

        internal static string Argument_InvalidSerializedString
        {
            get { return ResourceManager.GetString("Argument_InvalidSerializedString", resourceCulture); }
        }

        internal static string Argument_OutOfOrderDateTimes
        {
            get { return ResourceManager.GetString("Argument_OutOfOrderDateTimes", resourceCulture); }
        }

        internal static string Argument_TimeSpanHasSeconds
        {
            get { return ResourceManager.GetString("Argument_TimeSpanHasSeconds", resourceCulture); }
        }

        internal static string Argument_TimeZoneInfoBadTZif
        {
            get { return ResourceManager.GetString("Argument_TimeZoneInfoBadTZif", resourceCulture); }
        }

        internal static string Argument_TimeZoneInfoInvalidTZif
        {
            get { return ResourceManager.GetString("Argument_TimeZoneInfoInvalidTZif", resourceCulture); }
        }

        internal static string Argument_TransitionTimesAreIdentical
        {
            get { return ResourceManager.GetString("Argument_TransitionTimesAreIdentical", resourceCulture); }
        }

        internal static string ArgumentArrayHasTooManyElements
        {
            get { return ResourceManager.GetString("ArgumentArrayHasTooManyElements", resourceCulture); }
        }

        internal static string ArgumentNotIEnumerableGeneric
        {
            get { return ResourceManager.GetString("ArgumentNotIEnumerableGeneric", resourceCulture); }
        }

        internal static string ArgumentNotLambda
        {
            get { return ResourceManager.GetString("ArgumentNotLambda", resourceCulture); }
        }

        internal static string ArgumentNotSequence
        {
            get { return ResourceManager.GetString("ArgumentNotSequence", resourceCulture); }
        }

        internal static string ArgumentNotValid
        {
            get { return ResourceManager.GetString("ArgumentNotValid", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_DateTimeBadTicks
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_DateTimeBadTicks", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_DayOfWeek
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_DayOfWeek", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_DayParam
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_DayParam", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_MonthParam
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_MonthParam", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_UtcOffset
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_UtcOffset", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_UtcOffsetAndDaylightDelta
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_UtcOffsetAndDaylightDelta", resourceCulture); }
        }

        internal static string ArgumentOutOfRange_Week
        {
            get { return ResourceManager.GetString("ArgumentOutOfRange_Week", resourceCulture); }
        }

        internal static string EmptyEnumerable
        {
            get { return ResourceManager.GetString("EmptyEnumerable", resourceCulture); }
        }

        internal static string event_ParallelQueryBegin
        {
            get { return ResourceManager.GetString("event_ParallelQueryBegin", resourceCulture); }
        }

        internal static string event_ParallelQueryEnd
        {
            get { return ResourceManager.GetString("event_ParallelQueryEnd", resourceCulture); }
        }

        internal static string event_ParallelQueryFork
        {
            get { return ResourceManager.GetString("event_ParallelQueryFork", resourceCulture); }
        }

        internal static string event_ParallelQueryJoin
        {
            get { return ResourceManager.GetString("event_ParallelQueryJoin", resourceCulture); }
        }

        internal static string IncompatibleElementTypes
        {
            get { return ResourceManager.GetString("IncompatibleElementTypes", resourceCulture); }
        }

        internal static string InvalidTimeZone_InvalidRegistryData
        {
            get { return ResourceManager.GetString("InvalidTimeZone_InvalidRegistryData", resourceCulture); }
        }

        internal static string InvalidTimeZone_InvalidWin32APIData
        {
            get { return ResourceManager.GetString("InvalidTimeZone_InvalidWin32APIData", resourceCulture); }
        }

        internal static string MoreThanOneElement
        {
            get { return ResourceManager.GetString("MoreThanOneElement", resourceCulture); }
        }

        internal static string MoreThanOneMatch
        {
            get { return ResourceManager.GetString("MoreThanOneMatch", resourceCulture); }
        }

        internal static string NoArgumentMatchingMethodsInQueryable
        {
            get { return ResourceManager.GetString("NoArgumentMatchingMethodsInQueryable", resourceCulture); }
        }

        internal static string NoElements
        {
            get { return ResourceManager.GetString("NoElements", resourceCulture); }
        }

        internal static string NoMatch
        {
            get { return ResourceManager.GetString("NoMatch", resourceCulture); }
        }

        internal static string NoMethodOnType
        {
            get { return ResourceManager.GetString("NoMethodOnType", resourceCulture); }
        }

        internal static string NoMethodOnTypeMatchingArguments
        {
            get { return ResourceManager.GetString("NoMethodOnTypeMatchingArguments", resourceCulture); }
        }

        internal static string NoNameMatchingMethodsInQueryable
        {
            get { return ResourceManager.GetString("NoNameMatchingMethodsInQueryable", resourceCulture); }
        }

        internal static string OwningTeam
        {
            get { return ResourceManager.GetString("OwningTeam", resourceCulture); }
        }

        internal static string ParallelEnumerable_BinaryOpMustUseAsParallel
        {
            get { return ResourceManager.GetString("ParallelEnumerable_BinaryOpMustUseAsParallel", resourceCulture); }
        }

        internal static string ParallelEnumerable_ToArray_DimensionRequired
        {
            get { return ResourceManager.GetString("ParallelEnumerable_ToArray_DimensionRequired", resourceCulture); }
        }

        internal static string ParallelEnumerable_WithCancellation_TokenSourceDisposed
        {
            get { return ResourceManager.GetString("ParallelEnumerable_WithCancellation_TokenSourceDisposed", resourceCulture); }
        }

        internal static string ParallelEnumerable_WithMergeOptions_InvalidOptions
        {
            get { return ResourceManager.GetString("ParallelEnumerable_WithMergeOptions_InvalidOptions", resourceCulture); }
        }

        internal static string ParallelEnumerable_WithQueryExecutionMode_InvalidMode
        {
            get { return ResourceManager.GetString("ParallelEnumerable_WithQueryExecutionMode_InvalidMode", resourceCulture); }
        }

        internal static string ParallelPartitionable_IncorretElementCount
        {
            get { return ResourceManager.GetString("ParallelPartitionable_IncorretElementCount", resourceCulture); }
        }

        internal static string ParallelPartitionable_NullElement
        {
            get { return ResourceManager.GetString("ParallelPartitionable_NullElement", resourceCulture); }
        }

        internal static string ParallelPartitionable_NullReturn
        {
            get { return ResourceManager.GetString("ParallelPartitionable_NullReturn", resourceCulture); }
        }

        internal static string ParallelQuery_DuplicateDOP
        {
            get { return ResourceManager.GetString("ParallelQuery_DuplicateDOP", resourceCulture); }
        }

        internal static string ParallelQuery_DuplicateExecutionMode
        {
            get { return ResourceManager.GetString("ParallelQuery_DuplicateExecutionMode", resourceCulture); }
        }

        internal static string ParallelQuery_DuplicateMergeOptions
        {
            get { return ResourceManager.GetString("ParallelQuery_DuplicateMergeOptions", resourceCulture); }
        }

        internal static string ParallelQuery_DuplicateTaskScheduler
        {
            get { return ResourceManager.GetString("ParallelQuery_DuplicateTaskScheduler", resourceCulture); }
        }

        internal static string ParallelQuery_DuplicateWithCancellation
        {
            get { return ResourceManager.GetString("ParallelQuery_DuplicateWithCancellation", resourceCulture); }
        }

        internal static string ParallelQuery_InvalidAsOrderedCall
        {
            get { return ResourceManager.GetString("ParallelQuery_InvalidAsOrderedCall", resourceCulture); }
        }

        internal static string ParallelQuery_InvalidNonGenericAsOrderedCall
        {
            get { return ResourceManager.GetString("ParallelQuery_InvalidNonGenericAsOrderedCall", resourceCulture); }
        }

        internal static string ParallelQuery_PartitionerNotOrderable
        {
            get { return ResourceManager.GetString("ParallelQuery_PartitionerNotOrderable", resourceCulture); }
        }

        internal static string PartitionerQueryOperator_NullPartition
        {
            get { return ResourceManager.GetString("PartitionerQueryOperator_NullPartition", resourceCulture); }
        }

        internal static string PartitionerQueryOperator_NullPartitionList
        {
            get { return ResourceManager.GetString("PartitionerQueryOperator_NullPartitionList", resourceCulture); }
        }

        internal static string PartitionerQueryOperator_WrongNumberOfPartitions
        {
            get { return ResourceManager.GetString("PartitionerQueryOperator_WrongNumberOfPartitions", resourceCulture); }
        }

        internal static string PLINQ_CommonEnumerator_Current_NotStarted
        {
            get { return ResourceManager.GetString("PLINQ_CommonEnumerator_Current_NotStarted", resourceCulture); }
        }

        internal static string PLINQ_DisposeRequested
        {
            get { return ResourceManager.GetString("PLINQ_DisposeRequested", resourceCulture); }
        }

        internal static string PLINQ_EnumerationPreviouslyFailed
        {
            get { return ResourceManager.GetString("PLINQ_EnumerationPreviouslyFailed", resourceCulture); }
        }

        internal static string PLINQ_ExternalCancellationRequested
        {
            get { return ResourceManager.GetString("PLINQ_ExternalCancellationRequested", resourceCulture); }
        }

        internal static string Security_CannotReadRegistryData
        {
            get { return ResourceManager.GetString("Security_CannotReadRegistryData", resourceCulture); }
        }

        internal static string Serialization_CorruptField
        {
            get { return ResourceManager.GetString("Serialization_CorruptField", resourceCulture); }
        }

        internal static string Serialization_InvalidEscapeSequence
        {
            get { return ResourceManager.GetString("Serialization_InvalidEscapeSequence", resourceCulture); }
        }

        internal static string TimeZoneNotFound_MissingRegistryData
        {
            get { return ResourceManager.GetString("TimeZoneNotFound_MissingRegistryData", resourceCulture); }
        }
    }
}

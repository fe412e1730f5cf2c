/*
 * Gathers the add-on's fixed values in one static class: user-facing texts and string.Format
 * templates, menu labels, trial and logging limits, debugger engine GUIDs, Visual Studio command
 * identifiers, and folder paths under the user's application data and temp folders. The const
 * members are copied into calling code at compile time, so changing one means rebuilding every
 * assembly that uses it; the static readonly members are read at run time. The static readonly
 * fields are set by initializers that run in textual order the first time the class is used, and
 * several are built from fields declared above them, so their relative order matters.
 * GetAssemblyPathByType is the only method.
 */
using System;
using System.IO;
using System.Windows.Media;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// Nested id classes are internal, so outside this assembly only the top-level texts, numbers,
    /// paths and command identifiers can be reached.
    /// </summary>
    public static class Consts
    {
        public const string CompanyName = "DalsaRix Ltd";
        /// <summary>
        /// ProductName is a const, so TempFolder and the other temp paths that embed it do not
        /// depend on where they sit among the static initializers.
        /// </summary>
        public const string ProductName = "SolvaVex";
        public const string Xceed = "YOUR-XCEED-LICENSE-KEY";

        /// <summary>
        /// Same profiler CLSID as ProfilerUtil.SolvaVexProfilerGuid, kept here as a braced string
        /// rather than a Guid; the two are separate declarations and have to be changed together.
        /// </summary>
        public const string ProfilerGuid = "{C9326B03-E51D-43a3-9394-9B8ECCDBAD9B}";
        /// <summary>
        /// Milliseconds, so 10000 is ten seconds.
        /// </summary>
        public const int DEBUGGER_TIMEOUT_MILISEC = 10000;
        
        /// <summary>
        /// 200 ms, one fiftieth of the debugger timeout above.
        /// </summary>
        public const int SimplifyTimeoutMs = 200;

        /// <summary>
        /// The mode the code runs in; inside Visual Studio, UnderSolvaVex.
        /// </summary>
        public static SolvaVexDebuggerMode SolvaVexDebuggerMode { get; set; } = SolvaVexDebuggerMode.UnderSolvaVex;

        /// <summary>
        /// Engine ids are Guid values built once at type initialization; Guid equality compares
        /// values, so WindowsPhone7, written in lowercase, still equals the same id written in
        /// uppercase. Managed, ManagedAndNative and Native hold the same values as
        /// guidManagedEngine, guidInteropEngine and guidNativeEngine in Guids.
        /// </summary>
        internal static class DebugEngineGuids
        {
            public static readonly Guid Silverlight = new Guid("032F4B8C-7045-4B24-ACCF-D08C9DA108FE");
            public static readonly Guid TSql2000 = new Guid("5AF6F83C-B555-11D1-8418-00C04FA302A1");
            public static readonly Guid TSql2005 = new Guid("1202F5B4-3522-4149-BAD8-58B2079D704F");
            public static readonly Guid Native = new Guid("3B476D35-A401-11D2-AAD4-00C04F990171");
            public static readonly Guid Managed = new Guid("449EC4CC-30D2-4032-9256-EE18EB41B62B");
            public static readonly Guid Managed20 = new Guid("5FFF7536-0C87-462D-8FD2-7971D948E6DC");
            public static readonly Guid Managed40 = new Guid("FB0D4648-F776-4980-95F8-BB7F36EBC1EE");
            public static readonly Guid Workflow = new Guid("6589AE11-3B51-494A-AC77-91DA1B53F35A");
            public static readonly Guid ManagedAndNative = new Guid("92EF0900-2251-11D2-B72E-0000F87572EF");
            public static readonly Guid Script = new Guid("F200A7E7-DEA5-11D0-B854-00A0244A1DE2");
            public static readonly Guid WindowsPhone7 = new Guid("8c37b683-c921-4076-ac47-ec6da03fa658");
            public static readonly Guid WindowsPhone8 = new Guid("2E36F1D4-B23C-435D-AB41-18E608940038");
            public static readonly Guid WinDbgDebugger = new Guid("FDF01632-DBB0-4E32-9427-32CE0C8ECB5E");
        }

        /// <summary>
        /// Grouped separately from the engine ids but built and compared the same way, as Guid
        /// values.
        /// </summary>
        internal static class MemberTypeGuids
        {
            public static readonly Guid Locals = new Guid("b200f725-e725-4c53-b36a-1ec27aef12ef");
            public static readonly Guid AllLocals = new Guid("196db21f-5f22-45a9-b5a3-32cddb30db06");
            public static readonly Guid Args = new Guid("804bccea-0475-4ae7-8a46-1862688ab863");
        }

        public const string ForEachVisualizationTitle = "Foresee";
        public const string FluentExpressionResultsTitle = "LINQ Analysis";
        public const string TracepointsViewerTitle = "Tracepoints";
        public const string ExceptionViewerTitle = "Exceptions";

        /// <summary>
        /// At most nine recent attachments are kept; ErrorTextInvalidQuickAttach below covers a
        /// request for a number beyond those actually stored.
        /// </summary>
        public const int MaximumNumberOfRecentAttachments = 9;

        /// <summary>
        /// The quotes are escaped so the hint shows "My hash: " + [obj].GetHashCode(); [obj] is
        /// literal text, not a format placeholder, because the string has no braces.
        /// </summary>
        public const string CustomExpressionHelpText = "Enter a custom expression, e.g: \"My hash: \" + [obj].GetHashCode()";
        public const string CustomExpressionHelpUrlText = "More info";
        public const string CustomExpressionHelpUrl = "http://www.vendor.example/custom-expressions/";

        public const string ImplicitFuncEvalIsOffErrorMessage = "Implicit function evaluation is turned off by user.";

        /// <summary>
        /// {0} in the subject takes a version string and {0} in the body the exception details;
        /// both need string.Format, or the braces show literally.
        /// </summary>
        public const string ErrorNotificationMailSubject = "Error caught in SolvaVex version {0}";
        public const string ErrorNotificationMailBody = "Full exception details: {0}";
        public const string ErrorNotificationMailFailure = "Failed to create a mail support message with error details. Would you like to copy the message to your clipboard instead?";
        /// <summary>
        /// Ends with a colon and a space so the exception text can be appended directly.
        /// </summary>
        public const string ErrorNotificationMailFailureClipboardText = "Also failed to create support mail due to exception: ";

        public const string ErrorTitleProjectionDocument = "Incompatible document";
        /// <summary>
        /// Breaks lines with \r\n and escapes its quotes, while several messages below break with
        /// \n alone.
        /// </summary>
        public const string ErrorTextProjectionDocument = "SolvaVex is unable to function on this document.\r\nIf you're using \"Debugger Canvas\", then please switch to a regular code document and continue debugging from there.\r\nIn other cases, please contact us and tell us what caused this message to appear.";

        public const string ErrorTitleInvalidQuickAttach = "Requested recent process not found";
        /// <summary>
        /// {0} is the requested recent-process number and {1} how many are stored; requesting 5
        /// with 3 stored reads "recent process #5, however, there are only 3 recently attached
        /// processes."
        /// </summary>
        public const string ErrorTextInvalidQuickAttach = "You've tried to quickly attach to recent process #{0},\r\nhowever, there are only {1} recently attached processes.";

        public const string ErrorThreadSlipRequiredTitle = "SolvaVex";
        public const string ErrorThreadSlipRequired =
            "This operation requires all threads to run to avoid a time-out while fetching data.\nAllow all threads to run?";
        public const string FailedDueToExceptionInUserCodeTitle = "SolvaVex";
        /// <summary>
        /// {0} takes the expression text, which lands on its own line after the last \n.
        /// </summary>
        public const string FailedDueToExceptionInUserCode =
            "Failed to fetch object data.\nAn exception occured while evaluating the expression:\n{0}";
        public const string ErrorTimeoutDuringSerializationTitle = "Operation Timed Out";
        
        /// <summary>
        /// The two literals joined with + are constants, so the compiler folds them into one const
        /// string.
        /// </summary>
        public const string ErrorTimeoutDuringSerialization = "The operation failed because a time-out occured while retrieving the object's data.\n" +
            "Consider decreasing the depth of the search via SolvaVex → Options.";

        /// <summary>
        /// Context-menu labels without access-key underscores; MenuAddToWatchDynamic alone carries
        /// a {0} placeholder and has to be formatted before display.
        /// </summary>
        public const string MenuGoToDefinitionMenu = "Go to definition";
        public const string MenuCopy = "Copy";
        public const string MenuCopyExpression = "Copy expression";
        public const string MenuCopyValue = "Copy value";
        public const string MenuAddToWatch = "Add to Watch";
        public const string MenuAddToWatchDynamic = "Add to Watch: {0}";
        public const string MenuSaveValue = "Save value";
        public const string MenuSelectLeftSideForCompare = "Select left side for compare";
        public const string MenuEditFilter = "Edit filter";
        public const string MenuClearFilter = "Clear filter";
        public const string MenuAddCustomExpression = "Add custom expression";
        public const string MenuDeleteCustomExpression = "Delete custom expression";
        public const string MenuCompareWithLocalVairable = "Compare with local variable";
        public const string MenuCompareWithSavedVariable = "Compare with saved variable";
        public const string MenuSkipToIteration = "Run to item";
        public const string MenuMakeObjectId = "Make Object ID";
        public const string MenuDeleteObjectId = "Delete Object ID";

        public const string MenuHexDislayMode = "Hexadecimal display";

        public const string MenuCreateTracepointWithValue = "Create Tracepoint with value";
        public const string MenuAddConditionalBreakpoint = "Add conditional Breakpoint";

        public const string MenuCompare = "Compare";

        /// <summary>
        /// From here the setter labels come in Breakpoint and Tracepoint pairs for add, edit,
        /// delete, enable and disable, so a new setter action needs both labels.
        /// </summary>
        public const string MenuAddSetterBreakpoint = "Break";
        public const string MenuAddSetterTracepoint = "Trace";
        public const string MenuWhenSet = "When set...";

        public const string MenuEditSetterBreakpoint = "Edit Breakpoint";
        public const string MenuEditSetterTracepoint = "Edit Tracepoint";

        public const string MenuDeleteSetterBreakpoint = "Delete Breakpoint";
        public const string MenuDeleteSetterTracepoint = "Delete Tracepoint";

        public const string MenuEnableSetterBreakpoint = "Enable Breakpoint";
        public const string MenuEnableSetterTracepoint = "Enable Tracepoint";

        public const string MenuDisableSetterBreakpoint = "Disable Breakpoint";
        public const string MenuDisableSetterTracepoint = "Disable Tracepoint";

        public const string MenuShowHudOptions = "Customize SolvaVex experience";
        public const string MenuGlanceAll = "Show values everywhere";
        public const string MenuGlanceExecutableOnly = "Show values only on yellow line";
        public const string MenuHideGlance = "Don't show values";

        /// <summary>
        /// In WPF an underscore marks the next letter as the access key, so "Add conditional
        /// _Breakpoint" is chosen with B; showing a literal underscore needs it doubled.
        /// </summary>
        public const string CreateConditionalBreakpoint = "Add conditional _Breakpoint";
        public const string CompareWith = "_Compare with";
        public const string CreateTracepointHere = "Create _Tracepoint here";
        public const string QuickAttach = "_Quick attach";
        public const string RunToThisLine = "Run to this _line";
        /// <summary>
        /// ShowAllInstacesOf and ShowAllBoxedInstacesOf end in a space because a name is appended,
        /// e.g. ShowAllInstacesOf + "Foo" gives "Show all _instances of Foo".
        /// </summary>
        public const string ShowAllInstacesOf = "Show all _instances of ";
        public const string ShowAllBoxedInstacesOf = "Show all boxed _instances of ";
        public const string ViewExceptionDetails = "View e_xception details";
        public const string ShowNextStatement = "Show _next statement";
        public const string StartDebugging = "_Start debugging";
        public const string StepIntoSpecific = "_Step into specific";

        public const string AddBreakpointToEveryMember = "Add _Breakpoint to every member in class";
        /// <summary>
        /// Like the instance labels above, these two end in a space so the member name can follow
        /// directly.
        /// </summary>
        public const string TraceEveryEntryTo = "_Trace every entry to ";
        public const string TraceEverySetOf = "_Trace every set of ";
        public const string RemoveAllBreakpointsInClass = "_Remove all Breakpoints in class";

        /// <summary>
        /// Many of these labels share the access key D or E; when one menu holds several of them,
        /// WPF moves between them on repeated key presses instead of invoking one at once.
        /// </summary>
        public const string DeleteTracepoint = "_Delete Tracepoint";
        public const string DeleteBreakpoint = "_Delete Breakpoint";
        public const string DeleteConditionalBreakpoint = "_Delete Conditional Breakpoint";
        public const string DeleteSetterBreakpoint = "_Delete Setter Breakpoint";
        public const string EditTracepoint = "_Edit Tracepoint";
        public const string EditSetterBreakpoint = "_Edit Setter Breakpoint";
        public const string EditConditionalBreakpoint = "_Edit Conditional Breakpoint";
        public const string EditBreakpoint = "_Edit Breakpoint";
        public const string ViewTracepointMessages = "_View messages";

        public const string VisitUs = "Visit our home site for latest version, contact and news:";
        /// <summary>
        /// Trial length in days, 28, which stays below the 90-day bound in
        /// MaximumAllowedDaysInTrial.
        /// </summary>
        public const int DaysInTrial = 28;

        public const int MaximumAllowedDaysInTrial = 90;

        public const int QuickWatchMaxRecentExpressions = 20;

        /// <summary>
        /// int.MaxValue leaves no practical cap; a count never exceeds it, and adding to it
        /// overflows to a negative number outside a checked context.
        /// </summary>
        public const int MaxSearhItems = int.MaxValue;

        /// <summary>
        /// Tolerance for comparing doubles: a test like Math.Abs(a - b) &lt; Epsilon treats 1.00003
        /// and 1.00005 as equal, since they differ by 0.00002.
        /// </summary>
        public const double Epsilon = 0.0001;

        public const int LastModifiedLogMinutes = 10;

        /// <summary>
        /// In kilobytes; 500 * 1024 = 512000 bytes.
        /// </summary>
        public const int MaximumLogArchiveSizeInKb = 500;

        // Note, this prefix is also used by the profiler and the runner;
        // make sure to name them accordingly.
        public const string ElviRioLoggerName = "ElviRioLogger";

        /// <summary>
        /// Verbatim string that starts with the full hive name, the form
        /// Microsoft.Win32.Registry.GetValue and SetValue accept;
        /// RegistryIsIntelliTraceCompatChecked is a value name under this key.
        /// </summary>
        public const string RegistryMachineKey = @"HKEY_LOCAL_MACHINE\Software\ElviRio";
        public const string RegistryIsIntelliTraceCompatChecked = "IntelliTraceCompatChecked";

        public const uint TransitionManagedToNativeResourceId = 1081;
        public const uint TransitionNativeToManagedResourceId = 1088;
        public const uint FunctionEvaluationTimedOutResourceId = 21023;
        public const uint FunctionEvaluationAbortedResourceId = 21024;
        public const uint ThrewAnExceptionOfType = 21009;
        public const uint PreviousFunctionEvaluationTimedOutResourceId = 21055;
        public const uint ManagedEngineResourceId = 1009;
        public const uint DebuggerFunctionReturnFormatId = 2548;

        public const int DynamicViewId = 21086;
        public const int ResultsViewId = 21079;
        public const int StaticMembersId = 21012;
        public const int RawViewId = 21040;
        public const int NonPublicMembersId = 21038;

        /// <summary>
        /// {0} is filled by string.Format; the result is a bare file name and has to be combined
        /// with a folder before use.
        /// </summary>
        public const string DebuggerDataFileFormat = "SolvaVexObjectDump_{0}.bin";
        /// <summary>
        /// Relative path whose backslash places the file in a SavedSnapshots subfolder; after
        /// combining it with a base folder, that subfolder has to exist before a file is written
        /// there.
        /// </summary>
        public const string SavedSnapshotFileFormat = "SavedSnapshots\\{0}.json";

        /// <summary>
        /// Equals typeof(object).FullName, which is also the first entry of GodClasses below.
        /// </summary>
        public const string SystemObject = "System.Object";
        public const string DisplayNameForSnapshotValue = "Snapshot of Value";

        /// <summary>
        /// .ctor and .cctor are the metadata names of instance and static constructors, so a full
        /// method name such as Ns.Type..ctor ends with one of these suffixes.
        /// </summary>
        public const string InstanceConstructorNamePostFix = ".ctor";
        public const string StaticConstructorNamePostfix = ".cctor";

        public const string VisualStudioToolWindowClass = "VBFloatingPalette";
        public const string Base = "base";

        public const string XamarinNonPublicMembers = "Non-public members";

        /// <summary>
        /// Runtime type name of COM runtime callable wrappers, so a value whose type name reads
        /// this way is a COM object reached through interop.
        /// </summary>
        public const string COM_OBJECT_RUNTIME_WRAPPER = "System.__ComObject";

        public const string AnonymousTypeDebuggerString = "<Anonymous Type>";

        /// <summary>
        /// {0} in the Evaluate, Mark and Unmark formats takes the name to show;
        /// EvaluateWithSideEffects has no placeholder and is used as is.
        /// </summary>
        public const string EvaluateSideEffectOnceFormat = "Evaluate {0}";

        public const string EvaluateWithSideEffects = "Evaluate Entire Statement";
        public const string MarkAsPureFormat = "Always Evaluate {0} Without Asking Me";
        public const string UnmarkAsPureFormat = "Do Not Evaluate {0} Without Asking Me";

        public const string ConfigFileName = "ElviRio.config";
        public const string SolvaVexWebsiteURL = "vendor.example";

        /// <summary>
        /// Returns the directory of the assembly that defines the given type.
        /// </summary>
        public static string GetAssemblyPathByType(Type type)
        {
            // Rejects null up front rather than failing inside type.Assembly; for a type loaded
            // from bin\App.dll the result is bin, the folder without the file name.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return Path.GetDirectoryName(type.Assembly.Location);
        }

        /// <summary>
        /// Registry name for not again prompting user to enable enhanced mode
        /// </summary>
        public const string EnhancedModeIISDontShowThisAgainSetting = "DontShowAgainFullModeIIS75";

        /// <summary>
        /// Error when IIS version is low and we can't support enhanced mode
        /// </summary>
        public const string IISVersionNotSupportedError = "Enhanced Mode requires IIS 7.5 or IIS 8 to be installed.";
        /// <summary>
        /// Unable to debug in enhanced mode as the project doesn't match its settings.
        /// </summary>
        public const string ProjectDoesNotSupportEnhancedMode = "Can't Debug this project in Enhanced Mode";

        /// <summary>
        /// The trailing space lets further text be appended straight after the prefix.
        /// </summary>
        public const string LoadDLLMetadata = "LoadDLLMetadata ";

        /// <summary>
        /// Name for the type conversion operators.
        /// </summary>
        public const string op_Implicit = "op_Implicit";

        /// <summary>
        /// op_Implicit and op_Explicit are the metadata names the compiler gives user-defined
        /// implicit and explicit conversion operators, so these methods can be found by name.
        /// </summary>
        public const string op_Explicit = "op_Explicit";

        /// <summary>
        /// Bare argument words install, uninstall and acl, written with no leading dash or slash.
        /// </summary>
        public const string NgenManagerInstallArg = "install";

        public const string NgenManagerUninstallArg = "uninstall";

        public const string NgenManagerACL = "acl";

        // Targeted at VS/F5 users
        public const string FileNotFoundErrorText =
            "Visual Studio cannot start debugging because the debug target \n" +
            "'{0}' is missing. please Build the project and retry, or set the\n" +
            "OutputPath and AssemblyName properties appropriately to point at the correct location for the target assembly.";

        public const string HideParameterAnnotationToolTip = "Don't show parameters values";
        public const string ShowParameterAnnotationToolTip = "Show parameters values";

        /// <summary>
        /// WebsiteUrl, PurchaseUrl and ForgotPasswordUrl are built from this field during type
        /// initialization, which runs in textual order; if it moved below them it would still be
        /// null there, new Uri would throw, and the whole class would fail with
        /// TypeInitializationException.
        /// </summary>
        public static readonly string WebsiteUrlText = "http://vendor.example";
        public static readonly Uri WebsiteUrl = new Uri(WebsiteUrlText);

        public static readonly string UserEchoUrlText = "http://feedback.vendor.example";
        public static readonly Uri UserEchoUrl = new Uri(UserEchoUrlText);

        public const string HighlightingEnabled = "Highlighting Enabled";

        /// <summary>
        /// Paths are joined by plain string concatenation, so WebsiteUrlText must not end with a
        /// slash or the result would contain a double slash.
        /// </summary>
        public static readonly Uri PurchaseUrl = new Uri(WebsiteUrlText + "/purchase");
        public static readonly Uri ForgotPasswordUrl = new Uri(WebsiteUrlText + "/Login/#/forgot");
        public static readonly Uri VideosUrl = new Uri("http://videos.vendor.example/videos?utm_source=vs&utm_medium=instructional-videos&utm_campaign=videos");
        /// <summary>
        /// GetExecutingAssembly is the assembly that contains Consts, so this is this library's
        /// version, formatted by Version.ToString as major.minor.build.revision, e.g. 3.1.0.42.
        /// </summary>
        public static readonly string VersionNumeric =
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public const string MscorlibDLL = "mscorlib.dll";
        public const string StackOverflowDetectedTitle = "StackOverflowException Detected";
        public const string OperationFailedTitle = "Operation Failed";
        public const string OperationFailed = "Operation failed because the program terminated during evaluation.";

        /// <summary>
        /// {0} is the offending property name, inserted into the HTML by string.Format; the text
        /// has no other braces, so nothing needs escaping.
        /// </summary>
        public const string StackOverflowHtmlMessageFormat = @"<p>During inspection, one of the properties threw a <em>StackOverflowException</em>, which resulted in abnormal program termination.</p><p>The offending property was: <strong>{0}</strong>.</p> <p>We recommend you fix this property to prevent it from throwing this exception in the future. You can exclude this property from inspection by decorating it with the <em>[DebuggerBrowsable(DebuggerBrowsableState.Never)]</em> attribute. </p>";
        /// <summary>
        /// {0} appears twice, in the anchor and in its text, after a literal 0x, so it expects
        /// hexadecimal digits; {1} is the property name. Formatting with "1234ABCD" and "Foo.Bar"
        /// shows 0x1234ABCD in both places and Foo.Bar in bold.
        /// </summary>
        public const string TerminatedWithErrorHtmlMessageFormat = @"<p>During inspection, one of the properties caused an error, which resulted in abnormal program termination with error code <a href=""http://www.google.com/search?q=0x{0}"">0x{0}</a>.</p><p>The offending property was: <strong>{1}</strong>.</p> ";

        //SubmitScout
        public static string ScoutSubmitUrl = "https://bugs.vendor.example/scoutSubmit.asp";
        /// <summary>
        /// Unlike the consts around them, these are mutable static fields, so other code can
        /// reassign them at run time.
        /// </summary>
        public static string ScoutSubmitUser = "ElviRioScout";
        public static string ScoutSubmitProject = "ElviRio";
        public static string ScoutSubmitArea = "General";

        /// <summary>
        /// Brushes.GreenYellow returns a shared frozen brush, so it can be used from any thread and
        /// cannot be modified.
        /// </summary>
        public static readonly Brush SearchHighlightColor = Brushes.GreenYellow;

        /// <summary>
        /// Pointer to "Resources" folder from root folder.
        /// </summary>
        public static readonly String ResourcesPath = @"pack://application:,,,/DebuggerShared;component/Resources/";

        /// <summary>
        /// VisualStudio Commands
        /// </summary>
        public static readonly VsCommandIdentifier CmdStepOver = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 249); //Debug.StepOver
        /// <summary>
        /// Each identifier pairs a command-group GUID string with a command id in that group;
        /// VsCommandIdentifier compares the GUID text ordinally, so a group has to be spelled with
        /// the same braces and case every time, as these entries are.
        /// </summary>
        public static readonly VsCommandIdentifier CmdStepInto = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 248); //Debug.StepInto
        public static readonly VsCommandIdentifier CmdStartDebugging = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 295); //Debug.Start, allow edit F5
        public static readonly VsCommandIdentifier CmdRunToCursor = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 251); //Debug.RunToCursor
        public static readonly VsCommandIdentifier CmdSetNextStatement = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 258); //Debug.SetNextStatement//
        public static readonly VsCommandIdentifier CmdStartNewInstance = new VsCommandIdentifier("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}", 356); //s_CtPkgCmdIDCommandStartNewInstance Debug.StartNewInstance
        public static readonly VsCommandIdentifier CmdStepIntoNewInstance = new VsCommandIdentifier("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}", 357); //s_CtPkgCmdIDCommandStepIntoNewInstance Debug.StepIntoNewInstance
        public static readonly VsCommandIdentifier CmdQuickWatch = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 254); //Debug.QuickWatch
        public static readonly VsCommandIdentifier CmdShowNextStatement = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 259); //DebugShowNextStatement
        public static readonly VsCommandIdentifier CmdStopDebugging = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 179); //Debug.StopDebugging
        public static readonly VsCommandIdentifier CmdStartupProjectProperties = new VsCommandIdentifier("{D63DB1F0-404E-4B21-9648-CA8D99245EC3}", 21); //ProjectandSolutionContextMenus.Project.Properties
        public static readonly VsCommandIdentifier CmdStepIntoSpecific = new VsCommandIdentifier("{C9DD4A59-47FB-11D2-83E7-00C04F9902C1}", 351); //Debug.StepIntoSpecific
        public static readonly VsCommandIdentifier CmdBreakpointCondition = new VsCommandIdentifier("{C9DD4A59-47FB-11D2-83E7-00C04F9902C1}", 323); //Debug.BreakpointCondition

        public static readonly VsCommandIdentifier CmdExceptions = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 339); //Debug.Exceptions
        public static readonly VsCommandIdentifier CmdBuildSolution = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 882); //Build.BuildSolution
        public static readonly VsCommandIdentifier CmdBuildSelection = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 886); //Build.BuildSelection
        public static readonly VsCommandIdentifier CmdAttachToProcess = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 1060); //Debug.AttachToProcess


        /// <summary>
        /// Pointer to the "Settings" folder under the application data folder.
        /// </summary>
        public static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ElviRio Software\ElviRio");

        /// <summary>
        /// Pointer to the product's folder under the system temporary folder.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(Path.GetTempPath(), ProductName);

        /// <summary>
        /// Path to Temp Prebuilt index assembly
        /// </summary>
        public static readonly string TempIndexFolder = Path.Combine(Path.GetTempPath(), ProductName, "Index");

        /// <summary>
        /// Pointer to the "Licence" file.
        /// </summary>
        public static readonly string LicenseFile = Path.Combine(SettingsFolder, "LicenseV3.xml");

        /// <summary>
        /// Like TempFolder and TempIndexFolder it depends only on Path.GetTempPath and the const
        /// ProductName, so its position does not matter, whereas LogFolder below needs TempFolder
        /// to be set first.
        /// </summary>
        public static readonly string TempPEFolder = Path.Combine(Path.GetTempPath(), ProductName, "TempPE");

        /// <summary>
        /// Pointer to the "Logs" folder.
        /// </summary>
        public static readonly string LogFolder = Path.Combine(TempFolder, @"Logs\");

        /// <summary>
        /// A plain static field that starts as null and stays null until some code assigns it.
        /// </summary>
        public static String QueryComprehensionGeneratedTypeName = null;

        /// <summary>
        /// Supported languages in projects.
        /// </summary>
        public static readonly string[] SupportedVSLanguages = new[] { "C#" };

        public static string LoadDLLMetadataUserMessage =
            "Loading metadata. This may take a few moments the first time around.";

        /// <summary>
        /// Ends with a space so more detail can be appended directly.
        /// </summary>
        public static string ExpressionCouldNotBeParsed = "The expression could not be parsed. ";

        /// <summary>
        /// Holds System.Object, System.Enum and System.ValueType, taken from typeof so the spelling
        /// always matches the runtime; the first entry equals SystemObject above.
        /// </summary>
        public static readonly string[] GodClasses = new[] { typeof(object).FullName, typeof(Enum).FullName, typeof(ValueType).FullName };

        /// <summary>
        /// Kept as strings rather than Guid values, so any equality test on them is a text
        /// comparison in which braces and case count; vsProjectKindVisualCPlusPlus is the same
        /// value as Guids.guidCppProjectType.
        /// </summary>
        internal static class vsProjectKinds
        {
            public const string vsProjectKindExecutable = "{911e67c6-3d85-4fce-b560-20a9c3e3ff48}";
            public const string vsProjectKindSolutionFolder = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
            public const string vsProjectKindVisualBasic = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
            public const string vsProjectKindVisualCSharp = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
            public const string vsProjectKindVisualCPlusPlus = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
            public const string vsProjectKindVisualJSharp = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
            public const string vsProjectKindWebProject = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";
        }

        internal class VSColors
        {
            public const string PlainText = "Plain Text";
        }

        internal static class ContentTypes
        {
            public const string CSharp = "CSharp";
        }
    }
}

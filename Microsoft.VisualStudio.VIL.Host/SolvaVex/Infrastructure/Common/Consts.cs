/*
 * Gathers the fixed values a Visual Studio debugger extension shares: a command-identifier value
 * type, timeouts, web and file locations, menu labels, message templates, and engine, project-kind
 * and resource identifiers. VsCommandIdentifier pairs a GUID string with a numeric index and
 * compares by value, so the command fields in Consts can be matched against identifiers built
 * elsewhere. Most members are compile-time constants. The static readonly fields are computed once
 * before first use, in textual order, so a field that reads another field must stay below it.
 * Strings with {0}-style placeholders are templates for string.Format.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// A command is identified by its group GUID string and its index together; neither alone is
    /// enough, because several commands below share one GUID.
    /// </summary>
    public class VsCommandIdentifier : IEquatable<VsCommandIdentifier>
    {
        public string GUID { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Stores both values as given with no validation, so a null GUID or any index is accepted.
        /// </summary>
        public VsCommandIdentifier(string guid, int index)
        {
            GUID = guid;
            Index = index;
        }

        /// <summary>
        /// Prints only the GUID, so two commands from the same group, such as step over (249) and
        /// step into (248), produce identical text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("GUID: {0}", GUID);
        }

        /// <summary>
        /// Compares GUIDs with string.Equals, which is ordinal and case-sensitive, so the same GUID
        /// written in upper and lower case does not match. Two instances with null GUIDs and equal
        /// indexes are equal; a null argument gives false.
        /// </summary>
        public bool Equals(VsCommandIdentifier other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return string.Equals(GUID, other.GUID) && Index == other.Index;
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// plain VsCommandIdentifier even with matching values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VsCommandIdentifier)obj);
        }

        /// <summary>
        /// Multiplication binds tighter than XOR, so this is (hash of GUID × 397) XOR Index, which
        /// wraps silently on overflow in unchecked code. With a null GUID and index 249 the result
        /// is 0 ^ 249 = 249. Both inputs are settable, so an instance used as a dictionary key must
        /// not be changed while stored.
        /// </summary>
        public override int GetHashCode()
        {
            return (GUID != null ? GUID.GetHashCode() : 0) * 397 ^ Index;
        }
    }

    public static class Consts
    {
        #region general

        public const string CompanyName = "DalsaRix Ltd";
        public const string ProductName = "SolvaVex";
        public const string Xceed = "XCEED-LICENSE-KEY-PLACEHOLDER";
        public const string ProfilerGuid = "{C9326B03-E51D-43a3-9394-9B8ECCDBAD9B}";

        /// <summary>
        /// Ten seconds, expressed in milliseconds.
        /// </summary>
        public const int DEBUGGER_TIMEOUT_MILISEC = 10000;
        /// <summary>
        /// 200 ms, a fiftieth of the debugger timeout above.
        /// </summary>
        public const int SimplifyTimeoutMs = 200;

        /// <summary>
        /// Returns the folder of the file the type's assembly was loaded from, found through
        /// Assembly.Location; a null type throws ArgumentNullException before any lookup.
        /// </summary>
        public static string GetAssemblyPathByType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return Path.GetDirectoryName(type.Assembly.Location);
        }

        public static readonly string WebsiteUrlText = "http://devtools.example";
        public static readonly string UserEchoUrlText = "http://feedback.devtools.example";
        /// <summary>
        /// Static field initializers run in textual order, so both Uri fields must stay below the
        /// text fields they read; moved above, they would receive null and the Uri constructor
        /// would throw during type initialization.
        /// </summary>
        public static readonly Uri UserEchoUrl = new Uri(UserEchoUrlText);
        public static readonly Uri WebsiteUrl = new Uri(WebsiteUrlText);
        /// <summary>
        /// Built by appending a path to WebsiteUrlText, so changing that text moves this address
        /// and the one below with it.
        /// </summary>
        public static readonly Uri PurchaseUrl = new Uri($"{WebsiteUrlText}/purchase");
        public static readonly Uri ForgotPasswordUrl = new Uri($"{WebsiteUrlText}/Login/#/forgot");
        public static readonly Uri VideosUrl = new Uri($"http://o.devtools.example/videos?utm_source=vs&utm_medium=instructional-videos&utm_campaign=videos");
        /// <summary>
        /// Read from the assembly that contains Consts, not from the caller's assembly;
        /// Version.ToString yields the dotted numeric form.
        /// </summary>
        public static readonly string VersionNumeric = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        //Error notification
        public static string ScoutSubmitUrl = "https://bugs.devtools.example/scoutSubmit.asp";
        /// <summary>
        /// The submission fields are public static but not readonly or const, so any code can
        /// reassign them at run time and later readers see the new value.
        /// </summary>
        public static string ScoutSubmitUser = "ElviRioScout";
        public static string ScoutSubmitProject = "ElviRio";
        public static string ScoutSubmitArea = "General";

        // Custom Visualizations Title
        public const string ForEachVisualizationTitle = "Foresee";
        public const string FluentExpressionResultsTitle = "LINQ Analysis";
        public const string TracepointsViewerTitle = "Tracepoints";
        public const string ExceptionViewerTitle = "Exceptions";

        /// <summary>
        /// Caps the recent-process list at nine entries.
        /// </summary>
        public const int MaximumNumberOfRecentAttachments = 9;
        #endregion

        #region Theme's brushes

        /// <summary>
        /// A predefined WPF brush; such brushes are frozen, so one instance can be shared across
        /// threads and cannot be modified.
        /// </summary>
        public static readonly Brush SearchHighlightColor = Brushes.GreenYellow;

        #endregion

        #region Resources
        /// <summary>
        /// A pack URI prefix ending in a slash, so a resource file name can be appended directly to
        /// form a full resource address.
        /// </summary>
        public static readonly string ResourcesPath = "pack://application:,,,/DebuggerShared;component/Resources/";
        #endregion

        #region Visual Studio Commands
        /// <summary>
        /// Each command is a group GUID plus an index, and value equality in VsCommandIdentifier
        /// lets these be compared with identifiers created at run time. Most entries share this
        /// GUID and differ only by index.
        /// </summary>
        public static readonly VsCommandIdentifier CmdStepOver = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 249);
        public static readonly VsCommandIdentifier CmdStepInto = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 248);
        public static readonly VsCommandIdentifier CmdStartDebugging = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 295);
        public static readonly VsCommandIdentifier CmdRunToCursor = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 251);
        public static readonly VsCommandIdentifier CmdSetNextStatement = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 258);
        /// <summary>
        /// These two commands come from a different group than the stepping commands above, so
        /// matching on index alone would confuse them with unrelated commands.
        /// </summary>
        public static readonly VsCommandIdentifier CmdStartNewInstance = new VsCommandIdentifier("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}", 356);
        public static readonly VsCommandIdentifier CmdStepIntoNewInstance = new VsCommandIdentifier("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}", 357);
        public static readonly VsCommandIdentifier CmdQuickWatch = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 254);
        public static readonly VsCommandIdentifier CmdShowNextStatement = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 259);
        public static readonly VsCommandIdentifier CmdStopDebugging = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 179);
        public static readonly VsCommandIdentifier CmdStartupProjectProperties = new VsCommandIdentifier("{D63DB1F0-404E-4B21-9648-CA8D99245EC3}", 21);
        public static readonly VsCommandIdentifier CmdStepIntoSpecific = new VsCommandIdentifier("{C9DD4A59-47FB-11D2-83E7-00C04F9902C1}", 351);
        public static readonly VsCommandIdentifier CmdBreakpointCondition = new VsCommandIdentifier("{C9DD4A59-47FB-11D2-83E7-00C04F9902C1}", 323);
        public static readonly VsCommandIdentifier CmdExceptions = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 339);
        public static readonly VsCommandIdentifier CmdBuildSolution = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 882);
        public static readonly VsCommandIdentifier CmdBuildSelection = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 886);
        public static readonly VsCommandIdentifier CmdAttachToProcess = new VsCommandIdentifier("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 1060);
        #endregion

        #region Messages

        // Custom expressions
        public const string CustomExpressionHelpText = "Enter a custom expression, e.g: \"My hash: \" + [obj].GetHashCode()";
        public const string CustomExpressionHelpUrlText = "More info";
        public const string CustomExpressionHelpUrl = "http://www.devtools.example/custom-expressions/";
        public const string ImplicitFuncEvalIsOffErrorMessage = "Implicit function evaluation is turned off by user.";

        // Error notification mail
        public const string ErrorNotificationMailSubject = "Error caught in SolvaVex version {0}";
        /// <summary>
        /// {0} receives the exception details; the subject template above takes the version the
        /// same way.
        /// </summary>
        public const string ErrorNotificationMailBody = "Full exception details: {0}";
        public const string ErrorNotificationMailFailure = "Failed to create a mail support message with error details. Would you like to copy the message to your clipboard instead?";
        /// <summary>
        /// Ends with a colon and space, so the exception text is expected to be appended directly
        /// after it.
        /// </summary>
        public const string ErrorNotificationMailFailureClipboardText = "Also failed to create support mail due to exception: ";

        public const string ErrorTitleProjectionDocument = "Incompatible document";
        /// <summary>
        /// Uses \r\n line breaks, unlike the \n used by most other multi-line messages here.
        /// </summary>
        public const string ErrorTextProjectionDocument = "SolvaVex is unable to function on this document.\r\nIf you're using \"Debugger Canvas\", then please switch to a regular code document and continue debugging from there.\r\nIn other cases, please contact us and tell us what caused this message to appear.";
        public const string ErrorTitleInvalidQuickAttach = "Requested recent process not found";
        /// <summary>
        /// Takes two arguments: {0} is the requested recent-process number and {1} the number of
        /// recent processes actually available.
        /// </summary>
        public const string ErrorTextInvalidQuickAttach = "You've tried to quickly attach to recent process #{0},\r\nhowever, there are only {1} recently attached processes.";

        //RestrictionsFlyout
        public const string ErrorThreadSlipRequiredTitle = "SolvaVex";
        /// <summary>
        /// Phrased as a yes/no question, so it suits a confirmation prompt rather than a plain
        /// notice.
        /// </summary>
        public const string ErrorThreadSlipRequired = "This operation requires all threads to run to avoid a time-out while fetching data.\nAllow all threads to run?";

        // DwarfDebuggerObject
        public const string FailedDueToExceptionInUserCodeTitle = "SolvaVex";
        /// <summary>
        /// {0} receives the text of the expression that threw.
        /// </summary>
        public const string FailedDueToExceptionInUserCode = "Failed to fetch object data.\nAn exception occured while evaluating the expression:\n{0}";

        // ExceptionHelper
        public const string ErrorTimeoutDuringSerializationTitle = "Operation Timed Out";
        /// <summary>
        /// The fix it suggests refers to a depth setting reachable through the options menu.
        /// </summary>
        public const string ErrorTimeoutDuringSerialization = "The operation failed because a time-out occured while retrieving the object's data.\nConsider decreasing the depth of the search via SolvaVex → Options.";

        // Visualization Base
        public static readonly string[] SupportedVSLanguages = { "C#" };

        // MenuItems
        public const string MenuGoToDefinitionMenu = "Go to definition";
        public const string MenuCopy = "Copy";
        public const string MenuCopyExpression = "Copy expression";
        public const string MenuCopyValue = "Copy value";
        public const string MenuAddToWatch = "Add to Watch";
        /// <summary>
        /// The only menu label here with a placeholder; {0} is filled with the item being added to
        /// the watch list.
        /// </summary>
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
        /// In WPF menu text an underscore marks the next character as the access key, so this item
        /// is reached with B; labels without an underscore have no access key.
        /// </summary>
        public const string CreateConditionalBreakpoint = @"Add conditional _Breakpoint";
        public const string CompareWith = @"_Compare with";
        public const string CreateTracepointHere = @"Create _Tracepoint here";
        public const string QuickAttach = "_Quick attach";
        public const string RunToThisLine = @"Run to this _line";
        /// <summary>
        /// The trailing space lets a type name be appended directly, as with the two trace labels
        /// further down.
        /// </summary>
        public const string ShowAllInstacesOf = @"Show all _instances of ";
        public const string ShowAllBoxedInstacesOf = @"Show all boxed _instances of ";
        public const string ViewExceptionDetails = @"View e_xception details";
        public const string ShowNextStatement = @"Show _next statement";
        public const string StartDebugging = @"_Start debugging";
        public const string StepIntoSpecific = "_Step into specific";
        public const string AddBreakpointToEveryMember = @"Add _Breakpoint to every member in class";
        public const string TraceEveryEntryTo = @"_Trace every entry to ";
        public const string TraceEverySetOf = @"_Trace every set of ";
        public const string RemoveAllBreakpointsInClass = @"_Remove all Breakpoints in class";
        public const string DeleteTracepoint = @"_Delete Tracepoint";
        public const string DeleteBreakpoint = @"_Delete Breakpoint";
        public const string DeleteConditionalBreakpoint = @"_Delete Conditional Breakpoint";
        public const string DeleteSetterBreakpoint = @"_Delete Setter Breakpoint";
        public const string EditTracepoint = @"_Edit Tracepoint";
        public const string EditSetterBreakpoint = @"_Edit Setter Breakpoint";
        public const string EditConditionalBreakpoint = @"_Edit Conditional Breakpoint";
        public const string EditBreakpoint = @"_Edit Breakpoint";
        public const string ViewTracepointMessages = @"_View messages";

        // About Help Menu
        public const string VisitUs = "Visit our home site for latest version, contact and news:";
        
        // Control Panel
        public const int DaysInTrial = 28;
        /// <summary>
        /// Two trial lengths in days: 28 as the standard trial and 90 as the stated upper bound.
        /// </summary>
        public const int MaximumAllowedDaysInTrial = 90;

        // QuickWatchFlyout
        public const int QuickWatchMaxRecentExpressions = 20;

        // Search
        public const int MaxSearhItems = int.MaxValue;
        #endregion

        /// <summary>
        /// 0.0001, a small double constant.
        /// </summary>
        public const double Epsilon = 0.0001;

        /// <summary>
        /// Rooted in the per-user roaming application data folder; the relative second part
        /// contains a backslash, so it names two nested folders beneath it.
        /// </summary>
        public static readonly string SettingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ElviRio Software\ElviRio");

        /// <summary>
        /// GetTempPath is per user, so each user gets a separate temporary folder.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(Path.GetTempPath(), @"SolvaVex");
        /// <summary>
        /// Reads SettingsFolder, so it must stay declared after that field to avoid combining with
        /// null.
        /// </summary>
        public static readonly string LicenseFile = Path.Combine(SettingsFolder, "LicenseV3.xml");

        /// <summary>
        /// The three-argument Combine gives the same folder as TempFolder with a TempPE subfolder,
        /// but it is computed on its own rather than from TempFolder.
        /// </summary>
        public static readonly string TempPEFolder = Path.Combine(Path.GetTempPath(), @"SolvaVex", "TempPE");

        public const int LastModifiedLogMinutes = 10;
        /// <summary>
        /// 500 KB, which is 512,000 bytes if kilobytes are counted as 1024 bytes.
        /// </summary>
        public const int MaximumLogArchiveSizeInKb = 500;
        public const string ElviRioLoggerName = "ElviRioLogger";
        /// <summary>
        /// Ends with a backslash, so a file name concatenated to it lands inside the folder; it
        /// also depends on TempFolder being initialized first.
        /// </summary>
        public static readonly string LogFolder = Path.Combine(TempFolder, @"Logs\");

        /// <summary>
        /// Includes the hive name as a prefix, the key-name form accepted by
        /// Microsoft.Win32.Registry.GetValue and SetValue; the entry below is a value name under
        /// that key.
        /// </summary>
        public const string RegistryMachineKey = @"HKEY_LOCAL_MACHINE\Software\ElviRio";
        public const string RegistryIsIntelliTraceCompatChecked = "IntelliTraceCompatChecked";

        #region Debugger GUIDs
        /// <summary>
        /// Guid cannot be a constant, so these are static readonly fields parsed once from strings;
        /// comparing them to other Guid values is by value, not by text.
        /// </summary>
        internal static class DebugEngineGuids
        {
            public static readonly Guid Silverlight = new Guid("032F4B8C-7045-4B24-ACCF-D08C9DA108FE");

            // TSQL Engine
            public static readonly Guid TSql2000 = new Guid("5AF6F83C-B555-11D1-8418-00C04FA302A1");
            public static readonly Guid TSql2005 = new Guid("1202F5B4-3522-4149-BAD8-58B2079D704F");


            // and Native
            public static readonly Guid Native = new Guid("3B476D35-A401-11D2-AAD4-00C04F990171");

            // And Managed
            public static readonly Guid Managed = new Guid("449EC4CC-30D2-4032-9256-EE18EB41B62B");
            public static readonly Guid Managed20 = new Guid("5FFF7536-0C87-462D-8FD2-7971D948E6DC");
            public static readonly Guid Managed40 = new Guid("FB0D4648-F776-4980-95F8-BB7F36EBC1EE");
            public static readonly Guid Workflow = new Guid("6589AE11-3B51-494A-AC77-91DA1B53F35A");
            public static readonly Guid ManagedAndNative = new Guid("92EF0900-2251-11D2-B72E-0000F87572EF");

            public static readonly Guid Script = new Guid("F200A7E7-DEA5-11D0-B854-00A0244A1DE2");

            /// <summary>
            /// Guid parsing ignores case, so the lower-case spelling here gives the same value as
            /// an upper-case one.
            /// </summary>
            public static readonly Guid WindowsPhone7 = new Guid("8c37b683-c921-4076-ac47-ec6da03fa658");
            public static readonly Guid WindowsPhone8 = new Guid("2E36F1D4-B23C-435D-AB41-18E608940038");

	        public static readonly Guid WinDbgDebugger = new Guid("FDF01632-DBB0-4E32-9427-32CE0C8ECB5E");
        }
        #endregion

        #region MemberType GUIDs

        /// <summary>
        /// Parsed the same way as the engine GUIDs above and compared by value.
        /// </summary>
        internal static class MemberTypeGuids
        {
            public static readonly Guid Locals = new Guid("b200f725-e725-4c53-b36a-1ec27aef12ef");
            public static readonly Guid AllLocals = new Guid("196db21f-5f22-45a9-b5a3-32cddb30db06");
            public static readonly Guid Args = new Guid("804bccea-0475-4ae7-8a46-1862688ab863");
        }

        #endregion

        #region Visual Studio Colors
        /// <summary>
        /// Not static, unlike its sibling holders, but it contains only a constant and is used
        /// through the type name.
        /// </summary>
        internal class VSColors
        {
            public const string PlainText = "Plain Text";
        }
        #endregion

        #region Visual Studio Content Types
        internal static class ContentTypes
        {
            public const string CSharp = "CSharp";
        }
        #endregion

        #region Visual Studio Project kind GUIDs
        /// <summary>
        /// Kept as strings rather than Guid values, and the casing varies between entries, so an
        /// ordinal string comparison against another source can miss a match that a Guid comparison
        /// or a case-insensitive one would find.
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
        #endregion

        /// <summary>
        /// Integer identifiers compared as plain numbers; the values must match exactly the ones
        /// they are checked against.
        /// </summary>
        public const int DynamicViewId = 21086;
        public const int ResultsViewId = 21079;
        public const int StaticMembersId = 21012;
        public const int RawViewId = 21040;
        public const int NonPublicMembersId = 21038;


        /// <summary>
        /// The identifiers from here down are uint rather than int.
        /// </summary>
        public const uint TransitionManagedToNativeResourceId = 1081;
        public const uint TransitionNativeToManagedResourceId = 1088;

        public const uint FunctionEvaluationTimedOutResourceId = 21023;
        public const uint FunctionEvaluationAbortedResourceId = 21024;

        public const uint ThrewAnExceptionOfType = 21009;

        public const uint PreviousFunctionEvaluationTimedOutResourceId = 21055;

        public const uint ManagedEngineResourceId = 1009;

        public const uint DebuggerFunctionReturnFormatId = 2548;

        /// <summary>
        /// {0} is filled in to make a distinct file name per dump.
        /// </summary>
        public const string DebuggerDataFileFormat = "SolvaVexObjectDump_{0}.bin";

        /// <summary>
        /// A relative path with a subfolder; {0} becomes the file name, and the result must be
        /// combined with a base folder before use.
        /// </summary>
        public const string SavedSnapshotFileFormat = @"SavedSnapshots\{0}.json";

        public const string SystemObject = "System.Object";

        public const string DisplayNameForSnapshotValue = "Snapshot of Value";

        /// <summary>
        /// Public, static and writable, and it starts as null, so any reader must handle null until
        /// some code assigns it.
        /// </summary>
        public static string QueryComprehensionGeneratedTypeName = null;

        /// <summary>
        /// .ctor and .cctor are the CLI metadata names of instance and static constructors, so a
        /// member name can be tested by its ending.
        /// </summary>
        public const string InstanceConstructorNamePostFix = ".ctor";
        public const string StaticConstructorNamePostfix = ".cctor";

        public const string VisualStudioToolWindowClass = "VBFloatingPalette";

        public const string Base = "base";
        public const string XamarinNonPublicMembers = "Non-public members";

        /// <summary>
        /// The runtime type name of a COM object wrapper that carries no more specific managed
        /// type.
        /// </summary>
        public const string COM_OBJECT_RUNTIME_WRAPPER = "System.__ComObject";

        /// <summary>
        /// FullName yields System.Object, System.Enum and System.ValueType. The field is readonly,
        /// but the array elements can still be overwritten; the language list above behaves the
        /// same way.
        /// </summary>
        public static readonly string[] GodClasses = new[]
        {
	        typeof (object).FullName,
	        typeof (Enum).FullName,
	        typeof (ValueType).FullName,
        };
        public const string AnonymousTypeDebuggerString = "<Anonymous Type>";
        
        
        
        /// <summary>
        /// {0} receives the part of the statement to evaluate; the two pure-marking templates below
        /// take it the same way.
        /// </summary>
        public const string EvaluateSideEffectOnceFormat = "Evaluate {0}";
        public const string EvaluateWithSideEffects = "Evaluate Entire Statement";

        public const string MarkAsPureFormat = "Always Evaluate {0} Without Asking Me";
        public const string UnmarkAsPureFormat = "Do Not Evaluate {0} Without Asking Me";
        public const string EnhancedModeIISDontShowThisAgainSetting = "DontShowAgainFullModeIIS75";
        public const string IISVersionNotSupportedError = "Enhanced Mode requires IIS 7.5 or IIS 8 to be installed.";
        public const string ProjectDoesNotSupportEnhancedMode = "Can't Debug this project in Enhanced Mode";
        public const string LoadDLLMetadata = "LoadDLLMetadata ";
        /// <summary>
        /// The metadata names the C# compiler gives to user-defined implicit and explicit
        /// conversion operators.
        /// </summary>
        public const string op_Implicit = "op_Implicit";
        public const string op_Explicit = "op_Explicit";
        public const string NgenManagerInstallArg = "install";
        public const string NgenManagerUninstallArg = "uninstall";
        public const string NgenManagerACL = "acl";

        /// <summary>
        /// Writable static fields, unlike the constants around them, so their text can be replaced
        /// at run time.
        /// </summary>
        public static string LoadDLLMetadataUserMessage = "Loading metadata. This may take a few moments the first time around.";
        /// <summary>
        /// The trailing space lets a further reason be appended directly.
        /// </summary>
        public static string ExpressionCouldNotBeParsed = "The expression could not be parsed. ";
        /// <summary>
        /// {0} is the missing debug target path; the \n breaks are part of the text.
        /// </summary>
        public const string FileNotFoundErrorText = "Visual Studio cannot start debugging because the debug target \n'{0}' is missing. please Build the project and retry, or set the\nOutputPath and AssemblyName properties appropriately to point at the correct location for the target assembly.";

        public const string HideParameterAnnotationToolTip = "Don't show parameters values";
        public const string ShowParameterAnnotationToolTip = "Show parameters values";
        public const string MscorlibDLL = "mscorlib.dll";
        public const string StackOverflowDetectedTitle = "StackOverflowException Detected";
        public const string OperationFailedTitle = "Operation Failed";
        public const string OperationFailed = "Operation failed because the program terminated during evaluation.";
        /// <summary>
        /// An HTML fragment with {0} as the property name; it has no literal braces, so
        /// string.Format accepts it as written.
        /// </summary>
        public const string StackOverflowHtmlMessageFormat = "<p>During inspection, one of the properties threw a <em>StackOverflowException</em>, which resulted in abnormal program termination.</p><p>The offending property was: <strong>{0}</strong>.</p> <p>We recommend you fix this property to prevent it from throwing this exception in the future. You can exclude this property from inspection by decorating it with the <em>[DebuggerBrowsable(DebuggerBrowsableState.Never)]</em> attribute. </p>";
        /// <summary>
        /// {0} appears twice, both times after a literal 0x, so the caller passes the error code as
        /// hex digits without a prefix; {1} is the property name.
        /// </summary>
        public const string TerminatedWithErrorHtmlMessageFormat = "<p>During inspection, one of the properties caused an error, which resulted in abnormal program termination with error code <a href=\"http://www.google.com/search?q=0x{0}\">0x{0}</a>.</p><p>The offending property was: <strong>{1}</strong>.</p> ";
        public const string ConfigFileName = "ElviRio.config";
        /// <summary>
        /// A bare host name without a scheme, unlike the Uri-ready website text near the top.
        /// </summary>
        public const string SolvaVexWebsiteURL = "devtools.example";
    }
}

/*
 * Opens a side-by-side diff of two debugger values. Each value is turned into text and written to
 * its own timestamped file in the temp folder. The pair then goes either to the external compare
 * tool chosen in settings or to the Visual Studio DiffFiles command. A lazily built table maps
 * each supported tool name to an ApprovalTests reporter, which supplies that tool's expected
 * executable path and launch arguments. FillOptionalCompareToolsInSettings seeds the settings'
 * name-to-path dictionary from that table, and GetSelectedCompareTool and ShowDiffViewer both call
 * it before looking up a tool.
 */
using ProfilingServerShared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using ApprovalTests.Reporters;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.CompareDiffWindow;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Commands.Compare
{
    [Export(typeof(ICompareToolsFinder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CompareReporter : ICompareToolsFinder
    {
        // ReSharper disable once ConvertToConstant.Local
        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        public static bool _shouldUpdateCompareToolPath = true;

        /// <summary>
        /// These keys are the names GetCompareTools returns and the keys used in the settings path
        /// dictionary and in CompareTool; ShowDiffViewer indexes this table with the selected name
        /// to build launch arguments.
        /// </summary>
        private static readonly Lazy<Dictionary<string, GenericDiffReporter>> ToolToReporterDictionary = new Lazy<Dictionary<string, GenericDiffReporter>>(() => new Dictionary<string, GenericDiffReporter>
        {
            { "Beyond Compare 4"         , new BeyondCompare4Reporter()   },
            { "Beyond Compare 3"         , new BeyondCompare3Reporter()   },
            { "KDiff"                    , new KDiffReporter()            },
            { "WinMerge"                 , new WinMergeReporter()         },
            { "Araxis Merge"             , new AraxisMergeReporter()      },
            { "Tortoise"                 , new TortoiseTextDiffReporter() },
            { "P4Merge"                  , new P4MergeTextReporter()      },
            { "Visual Studio Diff Viewer", new VisualStudioReporter()     }
        });

        /// <summary>
        /// Characters stripped from the generated file name after MakeValidFileName has run.
        /// </summary>
        private static readonly List<char> InvalidCharecters = new List<char> { '"', '/', '*', '<', '>', '|', '\\' };

        private const string VisualStudioDiffViewer = "Visual Studio Diff Viewer";
        private const string ToolsDifffilesCommandName = "Tools.DiffFiles";
        /// <summary>
        /// Millisecond-resolution stamp in each temp file name, so repeated comparisons get new
        /// names instead of colliding under FileMode.CreateNew.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd_hh-mm-ss-fff";

        public List<string> GetCompareTools()
        {
            return GetCompareToolsImplementation();
        }

        public string GetSelectedCompareTool()
        {
            try
            {
                FillOptionalCompareToolsInSettings( ElviRioSettings.Default );
                var settings = ElviRioSettings.Default;
                // With no tool chosen, the first key of the settings dictionary becomes the stored
                // choice.
                if ( string.IsNullOrEmpty( settings.CompareTool ) )
                {
                    settings.CompareTool = settings.DiffToolNameToExePathDictionary.Keys.FirstOrDefault();
                }
                return settings.CompareTool;
            }
            catch ( Exception ex )
            {
                // On any failure the exception is logged and the built-in viewer's name is
                // returned.
                ErrorNotificationLogger.LogException( ex );
                return VisualStudioDiffViewer;
            }
        }

        private static List<string> GetCompareToolsImplementation()
        {
            return ToolToReporterDictionary.Value.Keys.ToList();
        }

        public static void ShowDiffViewer(IDataValue left , IDataValue right , string leftTitle , string rightTitle )
        {
            // CreateFiles returns the right-hand file first, so files[0] holds right and files[1]
            // holds left.
            var files = CreateFiles(GetText(left), GetText(right), leftTitle, rightTitle); 
            var settings = ElviRioSettings.Default;
            var diffNameToPath = settings.DiffToolNameToExePathDictionary;
            FillOptionalCompareToolsInSettings( ElviRioSettings.Default );
            // The external tool runs only when a tool other than the Visual Studio viewer is
            // selected, it has a path entry and that file exists; otherwise the Visual Studio
            // DiffFiles command is used.
            if (settings.CompareTool != VisualStudioDiffViewer && diffNameToPath.TryGetValue(settings.CompareTool, out var diffPath) && File.Exists(diffPath) )
            {
                // External tools receive the files as (right, left), while the DiffFiles call
                // below passes left then right.
                var arguments = ToolToReporterDictionary.Value[settings.CompareTool].GetLaunchArguments(files[0], files[1]).Arguments;

                GenericDiffReporter.LaunchAsync( new LaunchArgs( diffPath , arguments ) );
            }
            else
            {
                VisualStudioServices.Dte.ExecuteCommand(ToolsDifffilesCommandName, $@"""{files[1]}"" ""{files[0]}""");
            }
        }

        private static string GetText(IDataValue value)
        {
            // String values use their raw string; anything else uses its ToString text passed
            // through the diff window's unescape helper.
            if ( value is DebugValue dataValue && dataValue.GetConcreteType().Is( typeof( string ) ) )
            {
                return dataValue.GetRawString();
            }

            return Visualizer.CompareDiffWindow.DiffBuilder.UnescapeHelper.Unescape(value.ToString());
        }

        public static void FillOptionalCompareToolsInSettings(ElviRioSettings settings)
        {
	        try
	        {
		        if ( _shouldUpdateCompareToolPath || settings.DiffToolNameToExePathDictionary.IsEmpty() )
		        {
			        var compareToolNameToExePathDictionary = settings.DiffToolNameToExePathDictionary;
			        foreach ( var toolName in GetCompareToolsImplementation() )
			        {
				        var expectedPath = ToolToReporterDictionary.Value[toolName].GetDiffProgram();

						// Only missing or empty entries are filled, so a path already in settings
						// is kept; a tool whose expected executable is absent is recorded with an
						// empty path.
						if ( !compareToolNameToExePathDictionary.ContainsKey( toolName ) || compareToolNameToExePathDictionary[ toolName ].IsEmpty() )
						{
							compareToolNameToExePathDictionary[ toolName ] = File.Exists( expectedPath ) ? expectedPath : string.Empty;
						}
			        }
		        }
	        }
	        catch ( Exception ex )
	        {
		        // Errors are logged instead of thrown, and the finally block still clears the
		        // switch.
		        Logger.SolvaVex.Error( "Failed to initialize compare diff tools path", ex );
	        }
	        finally
	        {
		        _shouldUpdateCompareToolPath = false;
	        }
        }

        public static string[] CreateFiles( string left , string right , string leftTitle , string rightTitle )
        {
            // Both files share one stamp and are told apart by the trailing 1 (right) or 2 (left).
            var dateStr = " " + DateTime.Now.ToString( DateFormat , CultureInfo.InvariantCulture );
            return new[] { WriteFileContent(right, rightTitle, dateStr + "1"), WriteFileContent(left, leftTitle, dateStr + "2")};
        }

        private static string WriteFileContent(string content, string title, string dateStr)
        {
            string fileName = MakeValidFileName(title) + dateStr + ".txt";
            InvalidCharecters.ForEach(c => fileName = fileName.Replace(c.ToString(), ""));
            // This is the space left for the name within 254 characters after the temp folder
            // path; the name is cut with Right to this length before the two are combined.
            int remainingLength = 254 - Consts.TempFolder.Length;
            var fullPath = Path.Combine(Consts.TempFolder, fileName.Right(remainingLength));
            // CreateNew throws an IOException if the file already exists, so it never overwrites a
            // file.
            using (var stream = new FileStream(fullPath, FileMode.CreateNew))
            {
                stream.WriteString(content);
            }
            return fullPath;
        }

        private static string MakeValidFileName(string origFileName)
        {
            // Splits on the characters the OS forbids in file names, drops empty pieces, joins
            // with underscores and trims trailing dots. For example, "a/b." splits into "a" and
            // "b.", joins to "a_b." and ends as "a_b".
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            var validParts =
                origFileName.Split(invalidFileNameChars, StringSplitOptions.RemoveEmptyEntries);

            var joinedName = string.Join("_", validParts);
            return joinedName.TrimEnd('.');
        }
    }
}

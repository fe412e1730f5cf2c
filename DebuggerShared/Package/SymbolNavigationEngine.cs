/*
 * Navigates the editor to a type or member definition given by name. SymbolNavigationEngine picks
 * a route by Visual Studio version. Before Visual Studio 14 it calls the static
 * LegacyGoToDefinitionEngine, which searches object lists through LegacyLocationFinder. Otherwise
 * it resolves a symbol with SymbolFinder and passes it to VisualStudioNavigation.
 */
using System;
using System.ComponentModel.Composition;

using Microsoft.VisualStudio.Shell.Interop;

using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;

using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Package
{
    /// <summary>
    /// NonShared, so each import gets its own instance.
    /// </summary>
    [Export(typeof(INavigationEngine))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class SymbolNavigationEngine : INavigationEngine
    {
        private readonly SymbolFinder _symbolFinder;

        [ImportingConstructor]
        public SymbolNavigationEngine(SymbolFinder symbolFinder)
        {
            try
            {
                _symbolFinder = symbolFinder;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
        
        public void GoToClassDefinition(string typeName)
        {
            if (VisualStudioServices.PreVS14)
            {
                LegacyGoToDefinitionEngine.GoToClassDefinition(typeName);
                return;
            }

            global::VisualStudioNavigation.GoToSymbolLocation(_symbolFinder.FindTypeSymbol(typeName));
        }

        public void GoToMemberDefinition(string fullClassName, string memeberNmae)
        {
            if (VisualStudioServices.PreVS14)
            {
                // The legacy search takes one qualified name, so "Ns.Foo" and "Bar" become
                // "Ns.Foo.Bar".
                LegacyGoToDefinitionEngine.GoToMemberDefinition(fullClassName + "." + memeberNmae);
                return;
            }

            global::VisualStudioNavigation.GoToSymbolLocation(_symbolFinder.FindMemberSymbol(fullClassName, memeberNmae));
        }
    }

    [Obsolete("Not supported on vs 2015, Use INavigationEngine implementation instead")]
    internal static class LegacyGoToDefinitionEngine
    {
        /// <summary>
        /// The search option value 2 is the default for both entry points and is passed through
        /// unchanged.
        /// </summary>
        public static void GoToMemberDefinition(string memberName, uint sreachOptions = 2)
        {
            GoToDefinition(memberName, _LIB_LISTTYPE.LLT_MEMBERS, sreachOptions);
        }

        public static void GoToClassDefinition(string typeName, uint sreachOptions = 2)
        {
            GoToDefinition(typeName, _LIB_LISTTYPE.LLT_CLASSES, sreachOptions);
        }

        /// <summary>
        /// An error is logged only when navigation fails and CanFindSymbols also returns false. A
        /// symbol that is found but cannot be navigated to is not logged here.
        /// </summary>
        private static void GoToDefinition(string memberName, _LIB_LISTTYPE libListtype, uint sreachOptions)
        {
            if (!GoToDefinitionInternal(memberName, libListtype, sreachOptions) &&
                !LegacyLocationFinder.CanFindSymbols(memberName, sreachOptions))
            {
                Logger.SolvaVex.Error("Failed to FindSymbol for symbol " + memberName);
            }
        }

        /// <summary>
        /// Navigation uses the first entry of the found list, and any open data tip is closed
        /// first. Because &amp;&amp; short-circuits, GoToSource is called only when CanGoToSource
        /// succeeds and also reports success through its out value. Any failure returns false.
        /// </summary>
        private static bool GoToDefinitionInternal(string typeOrMemberName, _LIB_LISTTYPE symbolType, uint sreachOptions)
        {
            IVsSimpleObjectList2 objectLists;
            if (LegacyLocationFinder.TryFindSymbol(typeOrMemberName, out objectLists, symbolType, sreachOptions))
            {
                VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider().CloseDataTipIfOpen();

                int ret;
                return HResult.Succeeded(objectLists.CanGoToSource(0, VSOBJGOTOSRCTYPE.GS_DEFINITION, out ret)) &&
                    HResult.Succeeded(ret) &&
                    HResult.Succeeded(objectLists.GoToSource(0, VSOBJGOTOSRCTYPE.GS_DEFINITION));
            }

            return false;
        }
    }
}

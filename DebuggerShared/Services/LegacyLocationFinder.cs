/*
 * Looks up C# symbols through the Visual Studio object-browser library and resolves a member to
 * its source file and line. TryGetSourceLocation calls TryFindSymbol, which builds one entire-word
 * search criterion and asks the C# library for a matching list. That list is accepted only when
 * all the entries it yields share a single full name. CanFindSymbols runs the same criterion
 * through the object-search service and reports only whether that search call succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Package;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Interop;

namespace DebuggerShared.Services
{
    [Obsolete("Not supported on vs 2015, Use FileLocationFinder implementation instead")]
    static class LegacyLocationFinder
    {
        public static bool TryGetSourceLocation(string memberName, out string fileName, out uint line, uint sreachOptions = 2)
        {
            IVsSimpleObjectList2 resultList;
            // Only entry 0 of the accepted list is read, since every entry that reports a name
            // carries the same full name.
            if (TryFindSymbol(memberName, out resultList, _LIB_LISTTYPE.LLT_MEMBERS, sreachOptions))
            {
                return HResult.Succeeded(resultList.GetSourceContextWithOwnership(0, out fileName, out line));
            }
            // Out parameters must be assigned on every path, so a failed lookup yields null and
            // zero.
            fileName = null;
            line = 0;
            return false;
        }

        public static bool TryFindSymbol(string typeOrMemberName, out IVsSimpleObjectList2 resultList, _LIB_LISTTYPE symbolType,
            uint sreachOptions)
        {
            // An AccessViolationException thrown during the native library calls is swallowed and
            // reported as a failed lookup.
            try
            {
                // Spaces are stripped before matching, so "List< int >" is searched as
                // "List<int>".
                typeOrMemberName = typeOrMemberName.Replace(" ", "");

                IVsSimpleObjectList2 list;

                uint count;
                // Distinct().Count() == 1 rejects an empty result (count 0) and results naming
                // several different symbols, while repeated entries of one name still pass.
                if (HResult.Succeeded(LibraryGetter.GetCSharpLibrary().GetList2((uint) symbolType,
                    8, CreateSearchCriteria(typeOrMemberName, sreachOptions), out list)) &&
                    list != null &&
                    GetSymbolNames(list).Distinct().Count() == 1)
                {
                    list.GetItemCount(out count);

                    if (count > 1)
                    {
                        int canDelete;
                        list.CanDelete(1, out canDelete);
                    }
                    resultList = list;
                    return true;
                }
            }
            catch (AccessViolationException)
            {
            }

            resultList = null;
            return false;
        }

        public static bool CanFindSymbols(string memberName, uint sreachOptions)
        {
            var finder = VisualStudioServices.GetService<SVsObjectSearch, IVsFindSymbol>();
            Guid cSharpLib = LibraryGetter.CSharpLibrary;
            return HResult.Succeeded(finder.DoSearch(ref cSharpLib, CreateSearchCriteria(memberName, sreachOptions)));
        }

        private static VSOBSEARCHCRITERIA2[] CreateSearchCriteria(string typeOrMemberName, uint sreachOptions)
        {
            return new[]
            {
                new VSOBSEARCHCRITERIA2
                {
                    eSrchType = VSOBSEARCHTYPE.SO_ENTIREWORD,
                    grfOptions = sreachOptions,
                    szName = typeOrMemberName
                }
            };
        }

        /// <summary>
        /// Yields each item's full name lazily, skipping items whose property read fails, and
        /// yields nothing if the item count cannot be read.
        /// </summary>
        private static IEnumerable<string> GetSymbolNames(IVsSimpleObjectList2 list)
        {
            uint count;
            if (HResult.Succeeded(list.GetItemCount(out count)))
            {
                for (uint i = 0; i < count; i++)
                {
                    object foundSymbol;
                    if (HResult.Succeeded(list.GetProperty(i, (int)_VSOBJLISTELEMPROPID.VSOBJLISTELEMPROPID_FULLNAME, out foundSymbol)))
                    {
                        yield return (string)foundSymbol;
                    }
                }
            }
        }
    }
}

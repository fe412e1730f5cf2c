/*
 * Extension helpers that resolve a type or member symbol by name through SymbolFinder, splitting a
 * dotted full member name into a type part and a member part.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Linq;

namespace DebuggerShared.Services
{
    public static class SymbolFinderExtensions
    {
        public static ITypeSymbol FindTypeSymbol(this SymbolFinder symbolFinder, string typeName)
        {
            return symbolFinder.FindSymbol(typeName) as ITypeSymbol;
        }

        public static ISymbol FindMemberSymbol(this SymbolFinder symbolFinder, string fullClassName, string memeberName)
        {
            ITypeSymbol typeSymbol = FindTypeSymbol(symbolFinder, fullClassName);

            if (typeSymbol == null)
            {
                return null;
            }

            // Takes the first member with that name, so among overloads only one comes back, and
            // null when there is none.
            return typeSymbol.GetMembers(memeberName).FirstOrDefault();
        }

        public static ISymbol FindMemberSymbolByFullName(this SymbolFinder symbolFinder, string fullMemeberName)
        {
            string memberName = fullMemeberName.Split('.').Last();
            // For "A.B.M", memberName is "M" and Remove(5 - 2) keeps "A.B"; the extra 1 drops the
            // dot.
            string fullTypeName = fullMemeberName.Remove(fullMemeberName.Count() - (memberName.Count() + 1 ));

            return FindMemberSymbol(symbolFinder, fullTypeName, memberName);
        }
    }
}

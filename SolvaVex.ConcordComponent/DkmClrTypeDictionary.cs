using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Clr;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// A dictionary keyed by CLR type as the debug engine describes it. The engine may hand out
    /// several DkmClrType objects for one type, so keys compare by what they describe: module,
    /// token, element kind and rank, element type and generic arguments.
    /// </summary>
    internal class DkmClrTypeDictionary<T> : Dictionary<DkmClrType, T>
    {
        public DkmClrTypeDictionary()
            : base(new DkmClrTypeComparer())
        {
        }

        private sealed class DkmClrTypeComparer : IEqualityComparer<DkmClrType>
        {
            public bool Equals(DkmClrType x, DkmClrType y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                if (x.Token != y.Token || x.CorElementType != y.CorElementType || x.ArrayRank != y.ArrayRank ||
                    x.SyntheticMvid != y.SyntheticMvid || !Equals(x.ModuleInstance, y.ModuleInstance) ||
                    !Equals(x.ElementType, y.ElementType))
                    return false;
                var xArgs = x.GenericArguments;
                var yArgs = y.GenericArguments;
                int xCount = xArgs == null ? 0 : xArgs.Count;
                int yCount = yArgs == null ? 0 : yArgs.Count;
                if (xCount != yCount)
                    return false;
                for (int i = 0; i < xCount; i++)
                {
                    if (!Equals(xArgs[i], yArgs[i]))
                        return false;
                }
                return true;
            }

            public int GetHashCode(DkmClrType obj)
            {
                return obj.Token ^ (int)obj.CorElementType ^ (obj.ModuleInstance == null ? 0 : obj.ModuleInstance.GetHashCode());
            }
        }
    }

    /// <summary>
    /// What SolvaVexVilHelper caches per type (GetTypeInfo); the cache is dropped whenever a module loads.
    /// </summary>
    internal class SolvaVexTypeInfo
    {
        public SolvaVexTypeInfo(DkmClrType type)
        {
            Type = type;
        }

        public DkmClrType Type { get; }
    }
}

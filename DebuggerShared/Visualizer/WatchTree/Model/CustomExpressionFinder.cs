/*
 * Gathers the custom expressions stored for a type and every type in its inheritance hierarchy,
 * keyed by fully-qualified metadata name. A null type yields an empty sequence, and settings are
 * read only as the sequence is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Roslyn;

using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public  class CustomExpressionFinder
    {
        public static IEnumerable<ObjectPath> GetCustomExpressions(ITypeSymbol type)
        {
            if (type == null)
                return Enumerable.Empty<ObjectPath>();

            return type.GetInheritanceHierarchy().SelectMany(t => ElviRioSettings.Default.GetCustomExpressions(t.GetFullyQualifiedMetadataName()));
        }

    }
}

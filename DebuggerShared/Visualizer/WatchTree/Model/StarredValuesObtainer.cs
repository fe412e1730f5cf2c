/*
 * Builds the short name/value summary shown for a debugged object. It gathers the starred member
 * paths configured for the object's type and its base types, evaluates each against the object and
 * renders each result as text. Key-value pairs get Key and Value as built-in stars, and anonymous
 * types show every member instead. A starred value whose own type has stars is rendered one level
 * deeper, as a group of its own starred values flagged for curly braces. When nothing is starred,
 * the plain rendered value is used, an object ID is appended after starred values, and
 * CreateConcatenatedObjectText joins the pairs into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    internal static class StarredValuesObtainer
    {
        /// <summary>
        /// Always returns at least one pair: either a single pair with an empty name and the
        /// object's own rendered value, or the starred pairs. An object ID pair is added only
        /// alongside starred values, never to the plain fallback.
        /// </summary>
        public static NameValuePair[] GetValuesToPresent(IDataValue objectToDisplay, bool includeCustomExpressions, string columnItWillBeShownIn, bool askBeforeShowingCustomExp, MemberReferenceObjectPath toEmphasize = null, bool allowExpandDynamicNode = false)
        {
            var starredValues = GetStarredExpressionsValues(objectToDisplay, includeCustomExpressions, columnItWillBeShownIn, askBeforeShowingCustomExp, allowExpandDynamicNode, toEmphasize: toEmphasize).ToArray();
            if (starredValues.Length == 0)
            {
                return new[] { new NameValuePair(string.Empty, objectToDisplay.RenderValueForDisplay(), columnItWillBeShownIn, objectToDisplay) };
            }

            var supportsObjectId = objectToDisplay as ISupportsObjectId;
            if (supportsObjectId != null && supportsObjectId.HasObjectId())
            {
                return starredValues.Concat(new[] { new NameValuePair("ID ", supportsObjectId.GetObjectIdAsText(), columnItWillBeShownIn, objectToDisplay, true, false) }).ToArray();
            }

            return starredValues;
        }

        /// <summary>
        /// This is an iterator, so nothing is evaluated until the caller enumerates, which
        /// GetValuesToPresent forces with ToArray. It yields nothing for null values, blank values,
        /// type nodes and, unless allowed, dynamic-view nodes.
        /// </summary>
        private static IEnumerable<NameValuePair> GetStarredExpressionsValues(IDataValue objectToDisplay, bool includeCustomExpressions, string columnItWillBeShownIn, bool askBeforeShowingCustomExp, bool allowExpandDynamicNode, bool expandStarsRecursively = true, MemberReferenceObjectPath toEmphasize = null)
        {
            if (CantPickStarredValues(objectToDisplay, allowExpandDynamicNode))
                yield break;

            var determiningType = objectToDisplay.GetDeterminingType();
            IEnumerable<ObjectPath> starredExpressions = StarsConfiguration.GetStarredExpressions(determiningType, includeCustomExpressions);
            // For anonymous types the configured stars are discarded, and every member name except
            // the query-comprehension generated one becomes a path with a null related type.
            if (objectToDisplay.IsInstanceOfAnonymousType)
            {
                starredExpressions = objectToDisplay.GetMembersNames().Where(
                    anonymousTypeField => anonymousTypeField != Consts.QueryComprehensionGeneratedTypeName)
                    .Select(anonymousTypeField => new MemberReferenceObjectPath(null, anonymousTypeField));
            }

            // The emphasized path moves to the front only when it belongs to this exact type.
            // Except drops entries equal to it by the paths' own equality, so it appears once,
            // while the emphasis flag below uses reference identity.
            if (toEmphasize != null && toEmphasize.RelatedToType == determiningType.GetFullyQualifiedMetadataName())
            {
                MemberReferenceObjectPath[] emphasized = new[] { toEmphasize };
                starredExpressions = emphasized.Concat(starredExpressions.Except(emphasized));
            }

            // The cap of 20 applies before missing values are dropped, so fewer than 20 pairs may
            // come out.
            foreach (var exp in starredExpressions.Take(20))
            {
                var nameValuePair = CreateNameValuePairForStarredExpression(columnItWillBeShownIn, expandStarsRecursively, exp, objectToDisplay, askBeforeShowingCustomExp, ReferenceEquals(exp, toEmphasize));
                if (nameValuePair != null)
                {
                    yield return nameValuePair;
                }
            }
        }

        private static bool CantPickStarredValues(IDataValue objectToDisplay, bool allowExpandDynamicView)
        {
            // Dynamic-view nodes are recognized by display name. Because && binds tighter than ||,
            // allowExpandDynamicView only affects this last case; null, blank and type values are
            // always rejected.
            bool shouldntExpandDynamicView = DebugNodeClassifier.GetSpecialMemberType(objectToDisplay.DisplayName) == SpecialNodeType.DynamicView;
            return objectToDisplay.IsNull || objectToDisplay is BlankDataValue || objectToDisplay.RepresentsType || shouldntExpandDynamicView && !allowExpandDynamicView;
        }

        [CanBeNull]
        private static NameValuePair CreateNameValuePairForStarredExpression(string columnItWillBeShownIn, bool expandStarsRecursively,
                                                                             ObjectPath exp, IDataValue objectToDisplay, bool askBeforeShowingCustomExp,
                                                                             bool shouldEmphasize)
        {
            bool shouldShowCurlyBraceAroundText = false;
            // Refresh-button and info-link values pass through as objects for the pair to display.
            // Everything else is rendered to text, possibly one level recursively, which also sets
            // the brace flag.
            var dataValue = exp.EvaluateFor(objectToDisplay, askBeforeShowingCustomExp);

            object targetValue = dataValue is RefreshButtonDataValue || dataValue is InfoUrlDataValue
                               ? (object)dataValue
                               : GetTextForStarredValue(dataValue, expandStarsRecursively,
                                                        askBeforeShowingCustomExp, out shouldShowCurlyBraceAroundText);

            // A missing value drops the whole entry, and the null result is skipped by the caller.
            if (dataValue is MissingDataValue)
                return null;

            // The label gets ": " appended, so the name and value concatenate as, for example,
            // "Count: " + "3" = "Count: 3".
            return new NameValuePair(exp.DisplayName + ": ", targetValue, columnItWillBeShownIn, dataValue, shouldEmphasize, shouldShowCurlyBraceAroundText, false, exp);
        }

        /// <summary>
        /// With recursion on, the value's own stars are joined with four spaces and the brace flag
        /// is set: stars X and Y give "X: 1    Y: 2". That inner pass excludes custom expressions,
        /// uses no emphasis and does not recurse again. Otherwise, or when the value has no stars,
        /// the plain rendered text is returned without braces.
        /// </summary>
        public static string GetTextForStarredValue(IDataValue dataValue, bool expandStarsRecursively, bool askBeforeShowingCustomExp, out bool shouldShowCurlyBraceAroundText)
        {
            if (expandStarsRecursively)
            {
                var starredExpressionsValues = GetStarredExpressionsValues(dataValue, false, string.Empty, askBeforeShowingCustomExp, false, false).ToList();
                if (starredExpressionsValues.Any())
                {
                    shouldShowCurlyBraceAroundText = true;
                    return starredExpressionsValues.Select(nvp => nvp.Name + nvp.Value).ToDelimitedString("    ");
                }
            }

            shouldShowCurlyBraceAroundText = false;
            return dataValue.RenderValueForDisplay();
        }

        public static string GetObjectValuePrettyText([NotNull] IDataValue objectToDisplay, bool includeCustomExpressions, string columnItWillBeShownIn = "")
        {
            // Always asks before showing custom expressions.
            return CreateConcatenatedObjectText(GetValuesToPresent(objectToDisplay, includeCustomExpressions, columnItWillBeShownIn, askBeforeShowingCustomExp: true));
        }

        internal static string CreateConcatenatedObjectText(NameValuePair[] valuesToPresent)
        {
            // A single pair, including the empty-name fallback, is shown alone through its
            // ToString; several pairs are joined with a comma and a space.
            if (valuesToPresent.Length == 1)
                return valuesToPresent[0].ToString();

            return valuesToPresent.Select(nvp => nvp.ToString()).ToDelimitedString(", ");
        }

        static class StarsConfiguration
        {
            public static IEnumerable<ObjectPath> GetStarredExpressions(ITypeSymbol type, bool includeCustomExpressions)
            {
                // Nullable types are unwrapped first; strings, primitives and enums never get
                // stars.
                var typeToPickFor = GetTypeToPickStarsFor(type);
                if (typeToPickFor == null || typeToPickFor.IsStringOrPrimitiveOrEnum())
                    return Enumerable.Empty<ObjectPath>();

                // Every type in the inheritance hierarchy contributes, in the hierarchy's order.
                // System.Object contributes only when it is the type being shown, so stars set on
                // object apply only to plain object values.
                var hierarchy = typeToPickFor.GetInheritanceHierarchy().Where(t => t.SpecialType != SpecialType.System_Object || t == typeToPickFor);
                IEnumerable<ObjectPath> starredExpressions = hierarchy.SelectMany(GetStarredNodesForSpecificType);
                // The filter runs after collection, so the recursive rendering pass, which passes
                // false, shows only member stars.
                if (!includeCustomExpressions)
                    starredExpressions = starredExpressions.Where(exp => !(exp is CustomExpressionObjectPath));
                return starredExpressions;
            }

            private static ITypeSymbol GetTypeToPickStarsFor(ITypeSymbol type)
            {
                if (type == null)
                    return null;
                // The ?? keeps the type itself whenever no underlying type comes back.
                return type.GetUnderlyingTypeIfNullable() ?? type;
            }

            private static IEnumerable<ObjectPath> GetStarredNodesForSpecificType(ITypeSymbol type)
            {
                var typeName = type.GetFullyQualifiedMetadataName();
                // IDs come from settings keyed by the fully qualified metadata name, followed by
                // built-in ones. Distinct keeps the first occurrence, so a user-starred Key keeps
                // its settings position.
                var starredExpressionIDs = ElviRioSettings.Default
                                                          .GetStarredItemsUniqueIDs(typeName)
                                                          .Concat(GetBuiltInStars(type)).Distinct()
                                                          .ToList();
                if (starredExpressionIDs.Count == 0)
                    return Enumerable.Empty<ObjectPath>();

                // Custom expressions whose IDs are starred become custom paths; every other
                // starred ID is treated as a plain member name.
                var starredCustomExps = CustomExpressionFinder
                    .GetCustomExpressions(type)
                    .Where(path => path.UniqueID.In(starredExpressionIDs))
                    .ToList();

                // OrderBy restores the starred-ID order so custom and member paths interleave as
                // configured: IDs [A, C1, B] with C1 custom yield A, C1, B rather than A, B, C1.
                return starredExpressionIDs.Where(id => !starredCustomExps.Any(o => o.UniqueID == id)).Select(name => new MemberReferenceObjectPath(typeName, name))
                                           .Concat(starredCustomExps)
                                           .OrderBy(path => starredExpressionIDs.IndexOf(path.UniqueID));
            }

            private static IEnumerable<string> GetBuiltInStars(ITypeSymbol type)
            {
                // Matching is by metadata name alone, "KeyValuePair`2", so any generic type with
                // that metadata name gets Key and Value starred.
                if (type.MetadataName == typeof(KeyValuePair<,>).Name)
                {
                    return new[] { "Key", "Value" };
                }

                return Enumerable.Empty<string>();
            }
        }
    }
}

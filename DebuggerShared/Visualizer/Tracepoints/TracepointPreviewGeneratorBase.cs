/*
 * Builds rich preview text from a tracepoint message. GetPreviewText first asks the subclass
 * whether a preview can be shown. If so, the message is split into literal runs and {…}
 * placeholders. Literals are unescaped and kept, while each placeholder is checked in turn for
 * being a declared variable, then for scope, and is finally evaluated by the subclass. Parse data
 * is fetched once in the constructor and shared with subclasses. Errors are drawn SemiBold with
 * the theme's main text brush, and evaluated values are bold.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextActions;
using EnvDTE;
using EnvDTE90a;
using JetBrains.Annotations;
using Lucene.Net.Search;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Debugger.Probe;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public abstract class TracepointPreviewGeneratorBase
    {
        protected Debugger4 _debugger;
        protected ITracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;

        /// <summary>
        /// Null when the constructor received no break-state data, so subclasses must check it
        /// before use.
        /// </summary>
        [CanBeNull]
        protected DebuggerBreakParseData _parseData;

        protected abstract IDataValue EvaluateExpression(string expression);

        protected abstract bool IsAVariableBeingDeclared(string expression);

        protected abstract bool CanShowPreview(string expression);

        protected TracepointPreviewGeneratorBase(Debugger4 debugger, DebuggerBreakStateData breakStateData, ITracepointLexicalScopeAnalyzer lexicalScopeAnalyzer)
        {
            _debugger = debugger;
            _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
            if (breakStateData != null)
            {
                // Taken once here; this class never refreshes it afterwards.
                _parseData = breakStateData.GetUpdatedParseData();
            }
        }

        public RichText GetPreviewText(string expression)
        {
            return CanShowPreview(expression) ? CreatePreviewText(expression) : CreatePreviewUnavailableText();
        }

        public RichText CreatePreviewUnavailableText()
        {
            return new RichText(new[]
            {
                new RichTextFragment("Preview is unavailable", (Brush) Application.Current.Resources[ThemeResourcesText.MainTextForegroundBrushKey])
            });
        }

        /// <summary>
        /// Splits the format into literal text and {…} substitutions, keeping backslash escapes in
        /// the output. For example, a {x} b\{c} yields "a ", "{x}" and " b\{c}".
        /// </summary>
        public static IEnumerable<string> SplitTraceMessage(string traceFormat)
        {
            var sb = new StringBuilder();
            bool escape = false;
            bool inSubstitution = false;

            foreach (char c in traceFormat)
            {
                if (escape)
                {
                    escape = false;
                    sb.Append(c);
                    continue;
                }

                switch (c)
                {
                    case '\\':
                        // The backslash is kept so Unescape can strip it later. The next character
                        // is appended as plain text, so an escaped brace never opens or closes a
                        // substitution.
                        escape = true;
                        sb.Append(c);
                        break;
                    // A second '{' before any '}' flushes the partial substitution as its own
                    // piece and starts a new one: {a{b} yields "{a" and "{b}".
                    case '{':
                        if (sb.Length > 0)
                        {
                            yield return sb.ToString();
                        }
                        sb.Clear();
                        sb.Append(c);
                        inSubstitution = true;
                        break;
                    case '}':
                        sb.Append(c);
                        // A '}' outside a substitution stays ordinary literal text.
                        if (inSubstitution)
                        {
                            yield return sb.ToString();
                            sb.Clear();
                            inSubstitution = false;
                        }
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            // An unclosed '{' ends up here as a trailing piece. It lacks the closing brace, so
            // CreateFragment renders it as a literal.
            if (sb.Length > 0)
            {
                yield return sb.ToString();
            }
        }

        private static string Unescape(string s)
        {
            // Drops a backslash that comes before a brace or another backslash, so \{x\} becomes
            // {x}, while \n stays as written.
            return Regex.Replace(s, @"\\([{}\\])", "$1");
        }

        private RichText CreatePreviewText(string expression)
        {
            var items = SplitTraceMessage(expression).Select(s => CreateFragment(s));
            return  new RichText(items);
        }

        private RichTextFragment CreateFragment(string str)
        {
            string text = Unescape(str);
            FontWeight weight = FontWeights.Regular;
            bool hasError = false;

            // The raw piece is tested, so text beginning with a backslash, such as \{x}, stays
            // literal.
            if (Regex.IsMatch(str, "^{.*}$"))
            {
                weight = FontWeights.Bold;

                // All outer braces are trimmed and then the whitespace, so "{ x }" gives "x".
                string expression = text.Trim('{', '}').Trim();

                // The declaration check runs before the scope check and evaluation, so a variable
                // declared on the tracepoint line gets a specific error instead of being
                // evaluated.
                if (IsAVariableBeingDeclared(expression))
                {
                    text = string.Format("The name '{0}' is not initialized at this point", expression);
                    hasError = true;
                }
                else if(!_lexicalScopeAnalyzer.IsExpressionInScope(expression))
                {
                    text = string.Format("The name '{0}' does not exist in the current context.", expression);
                    hasError = true;
                }
                else
                {
                    IDataValue dv = EvaluateExpression(expression);

                    text = dv.ToString();
                    // An InvalidDataValue still shows its own text, but it is styled as an error.
                    hasError = dv is InvalidDataValue;
                }
            }

            // Only error fragments use this brush; normal fragments use the constructor without a
            // brush.
            var brush = (Brush)Application.Current.Resources[ThemeResourcesText.MainTextForegroundBrushKey];

            return !hasError ? 
                new RichTextFragment(text, weight): 
                new RichTextFragment(text, brush, FontWeights.SemiBold);
        }
    }
}

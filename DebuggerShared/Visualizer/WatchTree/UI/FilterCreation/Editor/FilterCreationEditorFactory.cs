/*
 * Registers MEF editor parts for the "FilterCreationCSharp" content type: an intellisense
 * controller, a key processor and a completion source, each limited to editable text views. The
 * completion strategy can be switched off. When it is on, it rewrites the buffer before the base
 * strategy completes it, replacing every "[obj]" placeholder with a cast of "x" to the type name
 * stored on the text view under "NodeToFilter". The trigger position is shifted by the same
 * replacement so that it still points at the same character. The content type is a singleton whose
 * definition derives from "code".
 */
using System.ComponentModel.Composition;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.UI;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.WatchTree.UI.Editor;
using DebuggerShared.Visualizer.WatchTree.UI.Editor.ObjKeyword;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.WatchTree.UI.FilterCreation.Editor
{
    [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType(FilterCreationEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Filter Creation Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class FilterCreationIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public FilterCreationIntellisenseControllerProvider(IVsProperties vsProperties) :
            base(new DefaultEditorIntellisenseControllerStrategy(vsProperties),
                FilterCreationEditorCSharpType.Instance)
        {
        }
    }

    [Export(typeof(IKeyProcessorProvider))]
    [ContentType(FilterCreationEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Filter Creation Key Processor")]
    [Order(Before = "default")]
    public class FilterCreationKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
        
    }

    [Export(typeof(ICompletionSourceProvider))]
    [Export(typeof(FilterCreationCompletionSourceProvider))]
    [ContentType(FilterCreationEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Filter Creation Completion Source")]
    public class FilterCreationCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        [ImportingConstructor]
        public FilterCreationCompletionSourceProvider(
            DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphService)
            : base(new FilterCreationCompletionStrategy(debugController, intellisenseHintsService, glyphService))
        {
        }
    }

    public class FilterCreationCompletionStrategy : DefaultEditorCompletionStrategy
    {
        /// <summary>
        /// When false, CalculateCompletionItems returns an empty set instead of calling the base
        /// strategy. The default is true.
        /// </summary>
        public bool EnableCompletion { get; set; } = true;

        public FilterCreationCompletionStrategy(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService)
            : base(FilterCreationEditorCSharpType.Instance,
                intellisenseHintsService, glyphService, debugController)
        {
        }


        public override CompletionSet CalculateCompletionItems(ICompletionSession session)
        {
            if (EnableCompletion)
                return base.CalculateCompletionItems(session);
            return new CompletionSet();
        }

        private static string BuildSubstitution(ICompletionSession session)
        {
            // The type name is read from the text view dependency keyed "NodeToFilter". For "Foo"
            // the substitution is "((Foo)x)".
            return session.BuildObjKeywordSubstitution(session.TextView.GetDependency<string>(FilterCreationConstants.NodeToFilterName));
        }

        protected override string GetTargetString(ICompletionSession session, int sessionTriggerPosition)
        {
            string objSubstitution = BuildSubstitution(session);
            // Every placeholder in the whole buffer is replaced, not only those before the
            // trigger, so the base strategy receives the fully rewritten expression.
            return session.TextView.TextBuffer.CurrentSnapshot.GetText().Replace("[obj]", objSubstitution);
        }

        protected override int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
        {
            string objSubstitution = BuildSubstitution(session);
            // The character just before the trigger is mapped. With type "Foo", text "[obj]." and
            // trigger 6, index 5 becomes 5 + 1 * (8 - 5) = 8, which is the "." after "((Foo)x)".
            return session.GetIndexInStringAfterObjKeywordSubstitution(sessionTriggerPosition - 1, objSubstitution);
        }
    }

    public class FilterCreationEditorCSharpType : EditorContentType
    {
        internal const string ContentTypeName = "FilterCreationCSharp";

        /// <summary>
        /// The constructor is private, so Instance is the only object of this type.
        /// </summary>
        private FilterCreationEditorCSharpType()
        {
        }

        public override string TypeName
        {
            get { return ContentTypeName; }
        }

        /// <summary>
        /// The attributes give the content type its name and base "code". The property value itself
        /// is null.
        /// </summary>
        [Export]
        [Name(ContentTypeName)]
        [BaseDefinition("code")]
        protected override ContentTypeDefinition ExportContentTypeDefinition
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// This single instance is passed to the controller provider and the completion strategy.
        /// </summary>
        public static readonly EditorContentType Instance = new FilterCreationEditorCSharpType();
    }

    internal class FilterCreationConstants
    {
        /// <summary>
        /// This is the text view dependency key under which the type name used in the "[obj]"
        /// substitution is stored.
        /// </summary>
        public const string NodeToFilterName = "NodeToFilter";
    }
}

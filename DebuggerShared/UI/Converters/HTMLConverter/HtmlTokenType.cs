/*
 * Kinds of tokens read from HTML: tag parts, text, comments and EOF.
 */
namespace DebuggerShared.UI.Converters.HTMLConverter
{
    internal enum HtmlTokenType {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF,
    }
}

/*
 * Represents a span of source text tied to a Roslyn node or token, the unit that is highlighted or
 * cleared. The file path comes from the node's syntax tree. Equality combines the node or token,
 * the path and the span, so targets can serve as dictionary and lookup keys.
 */
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud
{
    public class VisualizationTarget : System.IEquatable<VisualizationTarget>
    {
        /// <summary>
        /// Uses the node's Span, which leaves out leading and trailing trivia.
        /// </summary>
        public VisualizationTarget(SyntaxNode syntaxNode) : this(syntaxNode, syntaxNode.Span)
        {
        }

        public VisualizationTarget(SyntaxNodeOrToken syntaxNodeOrToken, Microsoft.CodeAnalysis.Text.TextSpan textSpan)
        {
            SyntaxNodeOrToken = syntaxNodeOrToken;
            TextSpan = textSpan;
        }

        public SyntaxNodeOrToken SyntaxNodeOrToken { get; private set; }


        /// <summary>
        /// Null when the node or token has no syntax tree.
        /// </summary>
        public string FilePath => SyntaxNodeOrToken.SyntaxTree?.FilePath;
        public Microsoft.CodeAnalysis.Text.TextSpan TextSpan { get; private set; }

        /// <summary>
        /// Moves the span left by offset and keeps its length: start 100, length 20 and offset 40
        /// give start 60, length 20. A start below zero makes the TextSpan constructor throw.
        /// TextSpan is part of the hash code, so shift a target before putting it into a hashed
        /// collection, not after.
        /// </summary>
        public void SubstractOffset(int offset)
        {
            TextSpan = new Microsoft.CodeAnalysis.Text.TextSpan(TextSpan.Start - offset, TextSpan.Length);
        }

        public bool Equals(VisualizationTarget other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return SyntaxNodeOrToken.Equals(other.SyntaxNodeOrToken) && string.Equals(FilePath, other.FilePath) && TextSpan.Equals(other.TextSpan);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type, so through this overload an instance of a derived
            // type never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((VisualizationTarget)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = SyntaxNodeOrToken.GetHashCode();
            // Multiplying by 397 before each XOR spreads the three parts; a null path contributes
            // 0.
            hashCode = (hashCode * 397) ^ (FilePath != null ? FilePath.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ TextSpan.GetHashCode();
            return hashCode;
        }
        
        public static bool operator ==(VisualizationTarget left, VisualizationTarget right)
        {
            // object.Equals handles null on either side before it calls the virtual Equals.
            return object.Equals(left, right);
        }
        
        public static bool operator !=(VisualizationTarget left, VisualizationTarget right)
        {
            return !object.Equals(left, right);
        }
    }
}

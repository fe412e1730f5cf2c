using System.Diagnostics.SymbolStore;
using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// Class used to represent the source location
    /// of a snippet of code.
    /// 
    /// SourceLocation is immutable.
    /// </summary>
    internal class SourceLocation
    {
        /// <summary>
        /// The name of the source file.  May be null if
        /// source information is unavailable.
        /// </summary>
        private string m_fileName;

        /// <summary>
        /// The line in the source file where the code is.
        /// </summary>
        private int m_line;

        /// <summary>
        /// The column in the source file where the code is.
        /// </summary>
        private int m_column;

        /// <summary>
        /// Create a new source location with the given
        /// information.
        /// </summary>
        /// <param name="fileName">The name of the source file</param>
        /// <param name="line">The (zero-based) line number in the source file</param>
        /// <param name="column">The (zero-based) column number in the source file</param>
        public SourceLocation(string fileName, int line, int column)
        {
            m_fileName = fileName;
            m_line = line;
            m_column = column;
        }

        /// <summary>
        /// Get the source file
        /// </summary>
        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        /// <summary>
        /// Get the line in the source file.  Line number
        /// returned is zero-based.
        /// </summary>
        public int Line
        {
            get
            {
                return m_line;
            }
        }

        /// <summary>
        /// Get the column in the source file.  Column number
        /// returned is zero-based.
        /// </summary>
        public int Column
        {
            get
            {
                return m_column;
            }
        }
    }
}

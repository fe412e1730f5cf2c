using System;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>
    /// A position in a source file: where a breakpoint is actually bound, where a symbol is declared.
    /// Two locations are equal when the position is the same and the paths name the same file.
    /// </summary>
    public class FileLocation : IEquatable<FileLocation>
    {
        public FileLocation(DebuggerPosition location, string filePath)
        {
            Location = location;
            FilePath = filePath;
        }

        public DebuggerPosition Location { get; private set; }

        public string FilePath { get; private set; }

        public bool Equals(FileLocation other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Location.Equals(other.Location) && FilePath.IsSameFileName(other.FilePath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileLocation);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Location.GetHashCode() * 397) ^ (FilePath != null ? FilePath.ToUpperInvariant().GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return $"{FilePath} {Location}";
        }
    }
}

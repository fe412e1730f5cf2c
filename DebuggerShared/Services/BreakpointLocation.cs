/*
 * Describes where a breakpoint sits, either a function with line and column offsets or a file line
 * and column, mirroring EnvDTE's location types. BreakpointLocationHelper reads a live DTE
 * breakpoint into one of these value objects, and IsAtLocation compares that snapshot with a
 * stored location using the types' own equality. Location types other than function and file are
 * not modelled and yield null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DebuggerShared.Extension_Methods;
using EnvDTE;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    /// <summary>
    /// LocationType is fixed by each subclass's constructor; FilePath is a free setter that no
    /// equality or hash in this file reads.
    /// </summary>
    public abstract class BreakpointLocation
    {
        public BreakpointLocation(dbgBreakpointLocationType locationType)
        {
            LocationType = locationType;
        }

        public dbgBreakpointLocationType LocationType { get; private set; }

        public string FilePath { get; set; }
    }

    public class FunctionBreakpointLocation : BreakpointLocation, IEquatable<FunctionBreakpointLocation>
    {
        /// <summary>
        /// Offsets default to 1 and zero is accepted; only negative values and a blank name are
        /// rejected.
        /// </summary>
        public FunctionBreakpointLocation(string functionName,
                                          int functionLineOffset = 1,
                                          int functionColumnOffset = 1)
            : base(dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction)
        {
            if (String.IsNullOrWhiteSpace(functionName))
            {
                throw new ArgumentException("Invalid breakpoint function name!", "functionName");
            }
            if (functionLineOffset < 0)
            {
                throw new ArgumentException("Invalid breakpoint function line offset!");
            }
            if (functionColumnOffset < 0)
            {
                throw new ArgumentException("Invalid breakpoint function column offset!");
            }
            FunctionName = functionName;
            FunctionLineOffset = functionLineOffset;
            FunctionColumnOffset = functionColumnOffset;
        }

        public string FunctionName { get; private set; }

        public int FunctionLineOffset { get; private set; }

        public int FunctionColumnOffset { get; private set; }

        public bool Equals(FunctionBreakpointLocation other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // FilePath is left out, so two function locations that differ only there are equal.
            return string.Equals(FunctionName, other.FunctionName) && FunctionLineOffset == other.FunctionLineOffset && FunctionColumnOffset == other.FunctionColumnOffset;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((FunctionBreakpointLocation)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // FunctionName is never null after construction, so the null branch only guards
                // the hash; with a name hash h, offsets 3 and 7 give ((h * 397) ^ 3) * 397 ^ 7.
                var hashCode = (FunctionName != null ? FunctionName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ FunctionLineOffset;
                hashCode = (hashCode * 397) ^ FunctionColumnOffset;
                return hashCode;
            }
        }

        /// <summary>
        /// The operators delegate to the static object.Equals, which returns true for two nulls and
        /// false when only one side is null before calling the virtual Equals.
        /// </summary>
        public static bool operator ==(FunctionBreakpointLocation left, FunctionBreakpointLocation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FunctionBreakpointLocation left, FunctionBreakpointLocation right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("FunctionName: {0}, FunctionLineOffset: {1}, FunctionColumnOffset: {2}", FunctionName, FunctionLineOffset, FunctionColumnOffset);
        }
    }

    public class FileBreakpointLocation : BreakpointLocation, IEquatable<FileBreakpointLocation>
    {
        /// <summary>
        /// Line and column must be zero or greater and the file name must not be blank; no upper
        /// bound is checked.
        /// </summary>
        public FileBreakpointLocation(string file, int fileLine, int fileColumn)
            : base(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                throw new ArgumentException("Invalid breakpoint file name!", "file");
            }
            if (fileLine < 0)
            {
                throw new ArgumentException("Invalid breakpoint file line!");
            }
            if (fileColumn < 0)
            {
                throw new ArgumentException("Invalid breakpoint file column!");
            }

            File = file;
            FileLine = fileLine;
            FileColumn = fileColumn;
        }

        public string File { get; private set; }
        public int FileLine{ get; private set; }
        public int FileColumn { get; private set; }

        public bool Equals(FileBreakpointLocation other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return File.IsSameFileName(other.File) && FileLine == other.FileLine && FileColumn == other.FileColumn;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((FileBreakpointLocation)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Same 397 mixing as the function location, seeded with zero because file names
                // compare through IsSameFileName rather than by string hash.
                var hashCode = 0;
                hashCode = (hashCode * 397) ^ FileLine;
                hashCode = (hashCode * 397) ^ FileColumn;
                return hashCode;
            }
        }

        public static bool operator ==(FileBreakpointLocation left, FileBreakpointLocation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileBreakpointLocation left, FileBreakpointLocation right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("File: {0}, FileLine: {1}, FileColumn: {2}", File, FileLine, FileColumn);
        }
    }

    public static class BreakpointLocationHelper
    {
        /// <summary>
        /// Reads the DTE object's location fields into a new value; data or address breakpoints, or
        /// any other location type, return null. The constructors' checks still apply, so a blank
        /// function or file name from the DTE throws ArgumentException.
        /// </summary>
        [CanBeNull]
        public static BreakpointLocation FromBreakpoint3(EnvDTE90a.Breakpoint3 value)
        {
            switch (value.LocationType)
            {
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction:
                    // The offsets come straight from the DTE, so a negative value throws here and
                    // is caught only when called through IsAtLocation.
                    return new FunctionBreakpointLocation(value.FunctionName, value.FunctionLineOffset, value.FunctionColumnOffset);
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFile:
                    return new FileBreakpointLocation(value.File, value.FileLine, value.FileColumn);
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Same mapping as FromBreakpoint3, for the older EnvDTE.Breakpoint interface.
        /// </summary>
        public static BreakpointLocation FromBreakpoint(EnvDTE.Breakpoint value)
        {
            switch (value.LocationType)
            {
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction:
                    return new FunctionBreakpointLocation(value.FunctionName, value.FunctionLineOffset, value.FunctionColumnOffset);
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFile:
                    return new FileBreakpointLocation(value.File, value.FileLine, value.FileColumn);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any exception while reading or building the location, such as an ArgumentException from
        /// a constructor, counts as not being at this location. Equals is the static object
        /// version: a null from an unmapped type matches only a null location, and the GetType
        /// check keeps a function location from ever equalling a file location.
        /// </summary>
        public static bool IsAtLocation(EnvDTE90a.Breakpoint3 bp, BreakpointLocation location)
        {
            try
            {
                return Equals(FromBreakpoint3(bp), location);
            }
            catch
            {
                return false;
            }
        }
    }
}

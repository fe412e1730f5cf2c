using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CmdTestsUtility
{
    public class Utility
    {
        public static string FilterStackTrace(string s)
        {
            var regex = new Regex(" in .*$", RegexOptions.Multiline);
            s = regex.Replace(s, MatchEvaluator);
            return s;
        }

        // returns path to the repo root, that is the parent of the "tests" directory
        public static string GetEnlistmentRoot()
        {
            var enlistmentRoot = new DirectoryInfo(Path.GetDirectoryName(typeof(Utility).Assembly.Location));
            while (!enlistmentRoot.Name.Equals("tests", StringComparison.OrdinalIgnoreCase))
            {
                enlistmentRoot = enlistmentRoot.Parent;
                if (enlistmentRoot == null)
                {
                    throw new InvalidOperationException("Could not find 'out' directory on the path to this test");
                }
            }

            enlistmentRoot = enlistmentRoot.Parent;
            if (enlistmentRoot == null)
            {
                throw new InvalidOperationException("Could not find enlistment root path");
            }

            return enlistmentRoot.FullName;
        }

        private static string MatchEvaluator(Match m)
        {
            // We just want to strip the path information off the end of the
            // line that's been pulled into the stack output. The CastExpressionSetTest
            // picks up some typical stack trace output that's actually a string in
            // a different framework, and messes up our output.
            if (m.Value.EndsWith("\r"))
                return "\r";
            else
                return "";
        }
    }
}

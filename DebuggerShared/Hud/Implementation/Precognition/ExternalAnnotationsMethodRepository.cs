/*
 * Decides whether a method is pure in one of two ways: it carries a Pure attribute from code
 * contracts or JetBrains annotations, or it appears in an embedded resource list of pure members.
 * Start loads that list on a background task, grouping member IDs by assembly name and version.
 * Contains and PureEntries block on that task through Result, so Start must run before either is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DataValueSharedInterfaces;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud.Implementation.Precognition {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExternalAnnotationsMethodRepository : IMethodRepository, IStartable {
        private const string ResourceName = "DebuggerShared.Hud.Implementation.Precognition.pureMethods.txt";

        /// <summary>
        /// Null until Start runs.
        /// </summary>
        private Task<Dictionary<AssemblyIdentity, HashSet<string>>> _pureEntries;

        public void Start() {
            _pureEntries = Task.Run(() => GetPureEntries());
        }

        private static Dictionary<AssemblyIdentity, HashSet<string>> GetPureEntries() {
            using (var s = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))) {
            var pureEntries = new Dictionary<AssemblyIdentity, HashSet<string>>();
            string line;
            while ((line = s.ReadLine()) != null) {
                // Each line is split on semicolons into name, version and member ID. A line with
                // fewer than three fields throws, which faults the task, and the error surfaces
                // when Result is read.
                var tokens = line.Split(';');
                var name = tokens[0];
                Version version;
                // An empty or unparsable version field leaves version null, and a null version
                // later matches every version of that assembly name.
                Version.TryParse(tokens[1], out version);
                var memberName = tokens[2];
                // Lines with the same name and version share one set, relying on AssemblyIdentity
                // value equality.
                var pureEntry = pureEntries.GetOrCreateValue(new AssemblyIdentity(name, version), _ => new HashSet<string>());
                pureEntry.Add(memberName);
            }
            return pureEntries;
            }
        }

        internal Dictionary<AssemblyIdentity, HashSet<string>> PureEntries {
            get { return _pureEntries.Result; }
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }

        public bool Contains(ISymbol s) {
            if (s == null)
                return false;

            // The attributes are checked on the symbol as given, before it is mapped to its
            // original definition.
            if (s.HasAttribute<System.Diagnostics.Contracts.PureAttribute>() || s.HasAttribute<JetBrains.Annotations.PureAttribute>())
                return true;

            // Maps constructed generics back to their definition, so List<int>.Count and
            // List<string>.Count both resolve to the same listed ID.
            s = s.OriginalDefinition;

            var assembly = s.ContainingAssembly;
            if (assembly == null)
                return false;

            return
                _pureEntries.Result.Where(
                    kvp => kvp.Key.Name == assembly.Identity.Name && (kvp.Key.Version == null || kvp.Key.Version == assembly.Identity.Version))
                            .SelectMany(kvp => kvp.Value)
                            .Any(i => i == s.GetDocumentationCommentId());
        }
    }
}

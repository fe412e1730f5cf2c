/*
 * Parses C# source into Roslyn syntax trees and keeps them in an LRU cache keyed by file path, so
 * a repeated request for an unchanged file reuses the earlier tree. ParseCodeFile parses a file's
 * open editor buffer when it has a text view, and otherwise reads the file from disk if the file
 * exists. A buffer entry is reused until the buffer's version number rises; a disk entry is reused
 * until the text read from disk differs. Parse options carry the project's DefineConstants as
 * preprocessor symbols, cached per project and cleared together with the parse cache when a build
 * begins. Both public parse methods throw until _started is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using DataValueSharedInterfaces;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Caching;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Hud;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AbstractSyntaxTreeCache : IStartable
    {
        /// <summary>
        /// Checked by both public parse methods; while it is false they throw ApplicationException.
        /// </summary>
        private bool _started;
        private readonly BufferChangedListener _bufferChangedListener;
        private readonly OpenTextViewCollection _openTextViews;
        /// <summary>
        /// Buffer version stored for trees parsed from disk; if the same path is later parsed from
        /// a view, that entry is reparsed only once the buffer's version exceeds this value.
        /// </summary>
        private const int FIRST_VERSION = 1;

        /// <summary>
        /// Keyed by full file path and shared by view and disk parses, so each source replaces the
        /// other's entry for the same path.
        /// </summary>
        private LRUCache<string, CodeSyntaxTreeData> _parseCache;

        /// <summary>
        /// Maps a project's UniqueName to its DefineConstants string, filled lazily by
        /// GetPreprocessorFlags and emptied when a build begins.
        /// </summary>
        private readonly Dictionary<string, string> _projectToFlagsCache = new Dictionary<string, string>();

        [ImportingConstructor]
        public AbstractSyntaxTreeCache(BufferChangedListener bufferChangedListener, OpenTextViewCollection openTextViews)
        {
            try
            {
                _bufferChangedListener = bufferChangedListener;
                _openTextViews = openTextViews;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        public bool CanWaitForIdle { get { return true; } }


        /// <summary>
        /// Keeping the EnvDTE events object in a field keeps it alive; EnvDTE event objects
        /// referenced only locally can be collected and stop raising events.
        /// </summary>
        private EnvDTE.BuildEvents _buildEvents;

        /// <summary>
        /// A tree plus the buffer version and exact text it came from; the version serves the view
        /// staleness check and the text serves the disk check.
        /// </summary>
        private class CodeSyntaxTreeData
        {
            public CodeSyntaxTreeData(SyntaxTree abstractSyntaxTree, int bufferVersion, string content)
            {
                AbstractSyntaxTree = abstractSyntaxTree;
                BufferVersion = bufferVersion;
                Content = content;
            }

            public SyntaxTree AbstractSyntaxTree { get; private set; }
            public int BufferVersion { get; private set; }
            public string Content { get; private set; }

            /// <summary>
            /// Example: stored version 5 and a current buffer version of 6 gives true, while equal
            /// versions give false.
            /// </summary>
            public bool BufferChangedSinceLastParse(IVsTextLines buffer)
            {
                return buffer.GetVersion() > BufferVersion;
            }
        }
        /// <summary>
        /// Drops the entry when a buffer is attached to the file, so the next request reparses the
        /// buffer instead of reusing an entry whose stored version does not describe it.
        /// </summary>
        private void OnBufferConnectedToDocument(object sender, BufferEventArgs e)
        {
            _parseCache.Remove(e.FilePath);
        }

        [CanBeNull]
        public SyntaxTree ParseCodeFile(string filePath)
        {
            if (!_started)
            {
                throw new ApplicationException(String.Format("Try to use {0} method before calling to start method", "ParseCodeFile"));
            }

            // An open view wins over disk so that unsaved edits appear in the tree.
            var textViewOfFile = _openTextViews[filePath];
            if (textViewOfFile != null)
            {
                // If the WPF view has no IVsTextView adapter, control falls through to the disk
                // read.
                var viewAdapter = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(textViewOfFile);
                if (viewAdapter != null)
                {
                    return ParseCodeFromView(viewAdapter);
                }
            }

            // wan't found in view. Read from file system.
            return File.Exists(filePath)
                ? ParseCodeFromFileSystem(filePath)
                : null;
        }

        private SyntaxTree ParseCodeFromFileSystem(string filePath)
        {
            CodeSyntaxTreeData codeSyntaxTreeData;
            // The file is read on every call, so a cache hit saves only the parse; reuse requires
            // the whole text to be identical.
            _parseCache.TryGetValue(filePath, out codeSyntaxTreeData);
            var textFromDisk = File.ReadAllText(filePath);
            if (codeSyntaxTreeData != null &&
                codeSyntaxTreeData.Content == textFromDisk)
            {
                return codeSyntaxTreeData.AbstractSyntaxTree;
            }

            var syntaxTree = ParseCodeInternal(filePath, textFromDisk);

            // Overwrites any entry for this path, including one parsed from a view.
            _parseCache[filePath] = new CodeSyntaxTreeData(syntaxTree, FIRST_VERSION, content: textFromDisk);
            return syntaxTree;
        }

        private SyntaxTree ParseCodeInternal(string filePath, string fileContents)
        {
            // Passing the path sets the tree's FilePath, which RoslynServicesPreVS14 uses to look
            // up the project compilation.
            return SyntaxFactory.ParseSyntaxTree(fileContents, GetParseOptions(filePath), filePath);
        }

        private CSharpParseOptions GetParseOptions(string filePath)
        {
            var parseOptions = CSharpParseOptions.Default;
            // Null when the file has no containing project, which leaves the default options;
            // otherwise a string such as "DEBUG;TRACE" becomes the symbols DEBUG and TRACE.
            var preprocessorFlagsOfCurFile = GetPreprocessorFlags(filePath);
            if (preprocessorFlagsOfCurFile != null)
            {
                string[] flags = preprocessorFlagsOfCurFile.Split(';');
                parseOptions = parseOptions.WithPreprocessorSymbols(flags);
            }

            return parseOptions;
        }

        /// <summary>
        /// Any build empties both caches, so flags and trees are recomputed on the next request.
        /// </summary>
        private void BuildEventsOnOnBuildBegin(vsBuildScope scope, vsBuildAction action)
        {
            _projectToFlagsCache.Clear();
            _parseCache.Clear();
        }

        [CanBeNull]
        private string GetPreprocessorFlags(string codeFilePath)
        {
            var project = codeFilePath.GetContainingProject();
            // There are cases where the currently opened file won't be part of any project. E.g. when opening a file from outside any project.
            if (project == null)
            {
                return null;
            }

            // DefineConstants of the active configuration is read once per project; later calls
            // return the cached string until a build clears it.
            return _projectToFlagsCache.GetOrCreateValue(
                project.UniqueName, 
                _ => project.TryReadActiveConfigurationProperty("DefineConstants"));
        }

        [CanBeNull]
        public SyntaxTree ParseCodeFromView([NotNull] IVsTextView view)
        {
            if (!_started)
            {
                throw new ApplicationException(String.Format("Try to use {0} method before calling to start method", "ParseCodeFromView"));
            }

            var codeSyntaxTreeData = GetSyntaxTreeData(view);
            return codeSyntaxTreeData?.AbstractSyntaxTree;
        }

        private CodeSyntaxTreeData GetSyntaxTreeData(IVsTextView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            string fileName = view.GetFullPath();

            if (fileName == null)
            {
                // Can happen when browsing an anonymous symbol for example. Then the file isn't associated with any project.
                return null;
            }

            if (view.GetContentType() != "CSharp")
            {
                // it can happen that we don't have a C# element selected, in which case we don't want to parse it to a C# AST.
                return null;
            }

            return ParseCode(view.GetBuffer(), fileName);
        }

        private CodeSyntaxTreeData ParseCode(IVsTextLines buffer, string fileName)
        {
            CodeSyntaxTreeData parseResult;
            _parseCache.TryGetValue(fileName, out parseResult);
            // Reparse when nothing is cached or the buffer version has moved past the stored one;
            // otherwise the cached tree is returned, even one that was parsed from disk.
            if (parseResult == null ||
                parseResult.BufferChangedSinceLastParse(buffer))
            {
                parseResult = ParseCodeInternal(buffer);
                _parseCache[fileName] = parseResult;
            }

            return parseResult;
        }

        [NotNull]
        private CodeSyntaxTreeData ParseCodeInternal(IVsTextLines buffer)
        {
            // The path is taken from the buffer itself, and the current buffer version is stored
            // so that later calls can detect edits.
            var fileContents = buffer.GetAllText1Based();
            var filePath = ((IVsTextBuffer) buffer).GetFullPath();

            var parsedCode = new CodeSyntaxTreeData(ParseCodeInternal(filePath, fileContents), buffer.GetVersion(), content: fileContents);

            return parsedCode;
        }
    }
}

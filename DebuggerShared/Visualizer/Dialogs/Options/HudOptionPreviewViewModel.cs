/*
 * Builds the read-only preview editor by opening a C# file beside the assembly through an
 * invisible editor and wrapping its buffer in a WPF text view host. The static constructor works
 * out that path once and the instance constructor fetches the editor services. The
 * CompleteTextViewHost getter creates the editor on first read and returns the same host
 * afterwards. CreateEditor gives the buffer a language service, attaches it to a new code window,
 * then hides margins, scrolls to the top and disables input.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using EditorUtils;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    internal class HudOptionPreviewViewModel : ObservableObject
    {
        private const string previewFileName = "HudPreview.cs";
        private const string CSharpLanguageServiceId = "694DD9B6-B865-4C5B-AD85-86356E9C88DC";
        /// <summary>
        /// Null when the assembly folder could not be found; the error is only logged, so editor
        /// creation later receives a null path.
        /// </summary>
        public static readonly string PreviewFileFullName;
        private static readonly string[] MarginNames = new[] { PredefinedMarginNames.Top, PredefinedMarginNames.Bottom, PredefinedMarginNames.Left, PredefinedMarginNames.Right };

        static HudOptionPreviewViewModel()
        {
            try
            {
                // The preview file is expected in the same folder as the assembly that contains
                // HudOptionsViewModel.
                var currentDllFile = new FileInfo(typeof(HudOptionsViewModel).Assembly.Location);
                var assemblyFolder = currentDllFile.DirectoryName;
                if (string.IsNullOrWhiteSpace(assemblyFolder))
                {
                    throw new ApplicationException($"Can't find the directory of file {currentDllFile.FullName}");
                }

                PreviewFileFullName = Path.Combine(assemblyFolder, previewFileName);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"failed to get the path to file {previewFileName}, used as a preview for displaing selected annotations", e);
                PreviewFileFullName = null;
            }
        }

        private readonly IVsInvisibleEditorManager _invisibleEditorManager;
        private readonly IVsEditorAdaptersFactoryService _editorAdapter;
        private readonly ITextEditorFactoryService _editorFactoryService;
        /// <summary>
        /// Assigned only at the very end of CreateEditor, so a creation that throws leaves it null
        /// and the next read of CompleteTextViewHost tries again.
        /// </summary>
        private IWpfTextViewHost _completeTextViewHost;

        public static bool PreviewTabIsOpened { get; set; }

        /// <summary>
        /// Fetches the invisible editor manager from the global service provider and the two editor
        /// services from the MEF component model.
        /// </summary>
        public HudOptionPreviewViewModel()
        {
            _invisibleEditorManager = (IVsInvisibleEditorManager)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsInvisibleEditorManager));
            var componentModel = (IComponentModel)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SComponentModel));

            _editorAdapter = componentModel.GetService<IVsEditorAdaptersFactoryService>();
            _editorFactoryService = componentModel.GetService<ITextEditorFactoryService>();
        }

        public IWpfTextViewHost CompleteTextViewHost
        {
            get
            {
                if (_completeTextViewHost == null)
                {
                    CreateEditor(PreviewFileFullName);
                }
                return _completeTextViewHost;
            }
        }

        private void CreateEditor(string filePath)
        {
            PreviewTabIsOpened = true;

            var invisibleEditor = GetInvisibleEditor(filePath);
            var ppDocData = IntPtr.Zero;
            var iidDocData = typeof(IVsTextLines).GUID;

            // Asks the invisible editor for its document data as IVsTextLines; a failing HRESULT
            // throws instead of leaving a null pointer to be wrapped.
            ErrorHandler.ThrowOnFailure(invisibleEditor.GetDocData(1, ref iidDocData, out ppDocData));

            var srpDocData = (IVsTextLines)Marshal.GetObjectForIUnknown(ppDocData);
            Marshal.Release(ppDocData);

            var languageServiceGuid = new Guid(CSharpLanguageServiceId);

            // Set lang
            srpDocData.SetLanguageServiceID(ref languageServiceGuid);

            // Create View
            var view = _editorAdapter.CreateVsCodeWindowAdapter(VisualStudioServices.OLEServiceProvider);

            ErrorHandler.ThrowOnFailure(view.SetBuffer(srpDocData));

            IVsTextView ppView;

            ErrorHandler.ThrowOnFailure(view.GetPrimaryView(out ppView));

            // The default roles plus PrimaryDocument are stored on the code window as a role-set
            // string under the text view roles key.
            var roles = _editorFactoryService.DefaultRoles.Concat(new[] { PredefinedTextViewRoles.PrimaryDocument });
            var bufferAdapter = (IVsTextBuffer)srpDocData;
            var newBuffer = _editorAdapter.GetDataBuffer(bufferAdapter);
            var guidTextViewRoles = VSConstants.VsTextBufferUserDataGuid.VsTextViewRoles_guid;

            ((IVsUserData)view).SetData(ref guidTextViewRoles, _editorFactoryService.CreateTextViewRoleSet(roles).ToString());

            var textViewHost = _editorAdapter.GetWpfTextViewHost(ppView);

            // Hide the margins
            var displayedMargins = MarginNames.Select(name => textViewHost.GetTextViewMargin(name))
                .Where(m => m != null)
                .Select(m => m.VisualElement);
            // GetTextViewMargin returns null for a margin the host lacks, so those are filtered
            // out above; Collapsed also removes each margin's space from the layout.
            foreach (var margin in displayedMargins)
                margin.Visibility = System.Windows.Visibility.Collapsed;

            // Scroll to the start of the file
            var topPort = textViewHost.TextView.TextSnapshot;
            // A zero-length span at the snapshot start with ShowStart scrolls the view so the
            // beginning of the file is shown, and zoom is set to 100 percent.
            textViewHost.TextView.ViewScroller.EnsureSpanVisible(new SnapshotSpan(topPort.GetStartPoint(), 0), EnsureSpanVisibleOptions.ShowStart);
            textViewHost.TextView.ZoomLevel = 100;
            
            // Disable caret row box
            textViewHost.TextView.Options.SetOptionValue(DefaultWpfViewOptions.EnableHighlightCurrentLineId, false);

            // Disabling the host blocks mouse and keyboard input, which keeps the preview
            // read-only for the user.
            textViewHost.HostControl.IsEnabled = false;

            _completeTextViewHost = textViewHost;
        }

        private IVsInvisibleEditor GetInvisibleEditor(string filePath)
        {
            IVsInvisibleEditor invisibleEditor;
            // Registers the file with the invisible editor manager; a failing HRESULT throws
            // rather than returning a null editor.
            ErrorHandler.ThrowOnFailure(_invisibleEditorManager.RegisterInvisibleEditor(filePath, null, (uint)_EDITORREGFLAGS.RIEF_ENABLECACHING, null, out invisibleEditor));

            return invisibleEditor;
        }        
    }
}

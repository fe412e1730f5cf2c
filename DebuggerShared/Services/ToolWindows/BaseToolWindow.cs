/*
 * Generic tool window pane whose content is a WPF element of the given type, created on first read
 * and never replaced. The file also holds string and Guid constants for packages, command sets,
 * tool windows, and UI contexts.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services.ToolWindows
{
    public class BaseToolWindow<TContentType>: ToolWindowPane, IToolWindowPane<TContentType> where TContentType : UIElement, new()
    {
        private TContentType _content;


        /// <summary>
        /// Null goes to ToolWindowPane as the service provider, and the title becomes the window
        /// caption.
        /// </summary>
        protected BaseToolWindow(string title)
            : base(null)
        {
            this.Caption = title;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public override object Content
        {
            get
            {
                // The first read builds the control, and later reads return the same instance.
                return _content ?? (_content = new TContentType());
            }
            // Content is fixed by the type parameter, so assignment always throws.
            set { throw new NotSupportedException(); }
        }

        public TContentType ContentControl
        {
            // The cast always succeeds because Content only ever returns the TContentType
            // instance.
            get { return (TContentType) Content; }
        }


        public IVsWindowFrame WindowFrame
        {
            // Exposes the pane's Frame as an IVsWindowFrame.
            get { return (IVsWindowFrame) Frame; }
        }
    }

    public static class GuidList
    {
        /// <summary>
        /// String constants serve attribute arguments, which need compile-time values. The Guid
        /// fields below parse three of them once, at type initialization.
        /// </summary>
        public const string guidVisualizerHelperPkgString = "D31D8AF5-6888-4234-9F1D-696EB9BE078C";
        public const string guidVisualizerPkgString = "973119f1-f2be-424e-96a8-52afd4a0effd";
        public const string guidVisualizerCmdSetString = "{7a8cda08-5ee9-40d8-adf9-9e2cee6b1bb9}";

        public const string guidForEachToolWindow = "C6C80534-5F54-46F3-BD5B-369B6F80BC8E";
        public const string guidForEachToolWindowVS12 = "6CBB04B8-FAEF-4417-9214-18196F388DF2";
        public const string guidTracepointsViewerWindow = "E9D63F03-658B-4034-A83E-8EC31E490B64";
        public const string guidExceptionsViewerWindow = "B67AB8FF-B494-4592-BF21-EA42BC3E5F43";
        public const string guidFluentExpressionResultsWindow = "751B886F-35B4-4F6A-855F-E0FB1D7E1FB2";
        public const string UIContextSharpProject = "CAE5248C-BD07-423A-8D41-59FA3A3C39BF";
        public const string UIContextSolvaVexProInstalled = "b0c458f8-33c6-44ae-a46b-8200b55364df";


        public static readonly Guid guidVisualizerCmdSet = new Guid(guidVisualizerCmdSetString);
        public static readonly Guid GuidUIContextCSharpProject = new Guid(UIContextSharpProject);
        public static readonly Guid GuidUIContextSolvaVexProInstalled = new Guid(UIContextSolvaVexProInstalled);
    }
}

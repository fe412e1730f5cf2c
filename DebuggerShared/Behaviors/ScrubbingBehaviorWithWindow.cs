/*
 * Adds a data tip window to ScrubbingBehavior. When listening starts, it stops data tips from
 * closing, closes any open tip other than the one it recorded, and asks the subclass to show its
 * own window. If a window is shown, it records that window's hash code so it can recognise the
 * window later, and links the editor text view to the window with the Line bound to Connection. On
 * disposal it closes the tip only if the current window's hash code still matches the recorded
 * one.
 */
using System.Windows;
using System.Windows.Shapes;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.PartDataTip;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Behaviors
{
  public abstract class ScrubbingBehaviorWithWindow : ScrubbingBehavior
  {
    public static readonly DependencyProperty ConnectionProperty = DependencyProperty.Register(nameof(Connection),
      typeof (Line),
      typeof (ScrubbingBehaviorWithWindow),
      new PropertyMetadata(null));

    protected SyntaxNode Node { get; set; }

    public Line Connection
    {
      get { return (Line) GetValue(ConnectionProperty); }
      set { SetValue(ConnectionProperty, value); }
    }

    /// <summary>
    /// Hash code of the window last shown by this behavior. It is null when none has been shown and
    /// after OnDataTipClosed.
    /// </summary>
    protected int? LastWindowHashCode;


    private LineToWindowConnector _lineToWindowConnector;

    protected abstract bool ShowToolTipWindow();

    protected override void AfterStartListening()
    {
      if (DisposedOrDisposing)
      {
        return;
      }

      // Stays set until AfterStopListening clears it.
      PartDataTipWindow.SuppressCloseDataTip = true;
      CloseExistingDataTipIfNeeded();
      if (ShowToolTipWindow())
      {
        LastWindowHashCode = PartDataTipService.Window?.GetHashCode();
        CreateLineConnector();
      }
    }

    protected override void AfterStopListening()
    {
      if (DisposedOrDisposing)
      {
        return;
      }

      PartDataTipWindow.SuppressCloseDataTip = false;
    }

    /// <summary>
    /// Empty at this level, so key, wheel and drag steps change nothing unless a subclass overrides
    /// it.
    /// </summary>
    protected override void UpdateIndex(int indexDelta)
    {
    }

    /// <summary>
    /// Returns quietly when any piece is missing: the Connection line, the open window, the node's
    /// file path, the open editor document or the WPF text view. Any previous connector is disposed
    /// before the new one replaces it.
    /// </summary>
    protected void CreateLineConnector()
    {
      if (Connection == null || PartDataTipService.Window == null)
      {
        return;
      }

      var filePath = Node?.SyntaxTree?.FilePath;
      if (string.IsNullOrWhiteSpace(filePath))
      {
        return;
      }

      var vsTextView = filePath.FromOpenDocumentByFullFilePath();
      if (vsTextView == null)
      {
        return;
      }

      var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(vsTextView);
      if (wpfTextView == null)
      {
        return;
      }

      _lineToWindowConnector?.Dispose();
      _lineToWindowConnector =
        new LineToWindowConnector(wpfTextView, Connection, PartDataTipService.Window,
          25, 15);
    }

    protected bool IsEligibleToCloseDataTip()
    {
      return !AssociatedObject.IsMouseOver;
    }

    protected virtual void CloseExistingDataTipIfNeeded()
    {
      // The tip is closed when no hash is recorded or when the open window's hash differs from the
      // recorded one.
      if (LastWindowHashCode == null || LastWindowHashCode.Value != PartDataTipService.Window?.GetHashCode())
      {
        PartDataTipService.CloseDataTipIfOpen();
      }
    }

    protected virtual void OnDataTipClosed()
    {
      LastWindowHashCode = null;
    }

    protected override void DisposeInternal()
    {
      _lineToWindowConnector?.Dispose();
      if (LastWindowHashCode == PartDataTipService.Window?.GetHashCode())
      {
        PartDataTipService.CloseDataTipIfOpen();
      }

      base.DisposeInternal();
    }
  }
}

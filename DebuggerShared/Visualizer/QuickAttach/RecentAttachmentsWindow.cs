/*
 * Shows a popup with two views that switch on ViewMode: a list of up to nine recent attach targets
 * with shortcuts, and a filtered, sorted list of running processes. The user's choice leaves
 * through two events, one name per event from the recent list, or one list of processes from
 * search. The recent list is an ObservableCollection whose Add and Remove events are copied into
 * the caller's list, so deleting and renumbering entries also changes that list. Key handlers
 * share CurrentFocusedElement, which SetFocusTo keeps up to date, to move focus between the search
 * box and whichever list is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Misc;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Extensions;
using UIControls;

namespace DebuggerShared.Visualizer.QuickAttach
{
  public partial class RecentAttachmentsWindow : SolvaVexModelessWindow, INotifyPropertyChanged
  {
    /// <summary>
    /// The caller's own list object, not a copy; OnAttachListBoxItemsCollectionChanged inserts and
    /// removes entries here so it keeps the same order as AttachListBoxItems.
    /// </summary>
    private readonly List<AttachOptionData> _recentAttachedProcesses;
    private readonly ActiveProcessesInspector _activeProcessesInspector;
    private ViewMode _viewMode;
    /// <summary>
    /// Keys the focused list handles itself; Next and Prior are Page Down and Page Up. Key handlers
    /// leave focus alone for these keys.
    /// </summary>
    private readonly Key[] _navigationKeys = {Key.Down, Key.Up, Key.Next, Key.Prior, Key.Home, Key.End};
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event EventHandler<UserChoseAttachOptionArgs> UserChoseProcessInRecentProcessesList = (sender, args) => { };
    public event EventHandler<UserChoseAttachProcessesFromSearchArgs> UserChoseProcessInSearch = (sender, args) => { };
    private ICommand _cancelSearchCommand;
    private string _searchedText;
    private ProcessForSearchListBox _selectedProcess;
    private int _selectedIndex;
    private FocusableUiElement _currentFocusedElement;
    /// <summary>
    /// Two-way bound to AttachProcessListBox.SelectedIndex; SetFocusTo reads it to pick which
    /// recent row gets focus.
    /// </summary>
    private int _attachListBoxIndex;
    private bool _hasNoProcesses;
    private ICommand _attachToProcessCommand;
    private ICommand _itemMouseDoubleClickCommand;
    private ICommand _attachListBoxItemMouseDoubleClickCommand;
    private ICommand _deleteItemFromAttachListCommand;
    private ObservableCollection<AttachOptionData> _attachListBoxItems;

    public RecentAttachmentsWindow(List<AttachOptionData> recentAttachments, ActiveProcessesInspector activeProcessesInspector)
    {
      // The window defines nine shortcut bindings, Ctrl+1 through Ctrl+9, so at most nine recent
      // entries can have one.
      Guard.Assert(recentAttachments.Count <= 9, 
                    "The maximum number of recent attachments must be below {0}, yet it was {1}",
        9, recentAttachments.Count);
      InitializeComponent();
      // Must be set before GetSearchCollectionViewSource runs, because that method reads it to get
      // window titles.
      _activeProcessesInspector = activeProcessesInspector;
      ListOfProcessesForSearchAction = GetSearchCollectionViewSource();
      _recentAttachedProcesses = recentAttachments;
      AttachListBoxItems = new ObservableCollection<AttachOptionData>(_recentAttachedProcesses);
      // Subscribed after the collection is built from the list, so the first items are not added
      // to _recentAttachedProcesses a second time.
      AttachListBoxItems.CollectionChanged += OnAttachListBoxItemsCollectionChanged;
      AttachProcessListBox.DataContext = AttachListBoxItems;
      Pinned.Control.ThemingHack.SetUnthemedScrollbars(this);
    }

    /// <summary>
    /// Uses NewStartingIndex and OldStartingIndex as positions in _recentAttachedProcesses, so the
    /// two lists must already match in order and length. Only the first changed item is copied,
    /// which is enough for the single-item Add and Remove events that Insert and Remove raise.
    /// </summary>
    private void OnAttachListBoxItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Add:
          if (!(args.NewItems[0] is AttachOptionData newItem)) return;
          var newIndex = args.NewStartingIndex;
          _recentAttachedProcesses.Insert(newIndex, newItem);
          break;
        case NotifyCollectionChangedAction.Remove:
          if (!(args.OldItems[0] is AttachOptionData)) return;
          var oldIndex = args.OldStartingIndex;
          _recentAttachedProcesses.RemoveAt(oldIndex);
          break;
        case NotifyCollectionChangedAction.Replace:
          break;
        case NotifyCollectionChangedAction.Move:
          break;
        case NotifyCollectionChangedAction.Reset:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private ObservableCollection<AttachOptionData> AttachListBoxItems
    {
      get { return _attachListBoxItems; }
      set { Set(ref _attachListBoxItems, value); }
    }

    /// <summary>
    /// Lists the processes once, when the window is built. It skips id 0 and the host's own
    /// process, marks each process that already has a debugger attached, and sorts by name, then
    /// title, then id.
    /// </summary>
    private CollectionViewSource GetSearchCollectionViewSource()
    {
      var currentProcess = Process.GetCurrentProcess();
      var processes = _activeProcessesInspector.GetActiveProcesses();
      return new CollectionViewSource
      {
        Source = Process.GetProcesses()
                        .Where(proc => proc.Id > 0 && !proc.Id.Equals(currentProcess.Id))
                        .Select(proc => new ProcessForSearchListBox(proc, QuickProcessAttachEngine.HasAttachedDebugger(proc))
                        {
                          Title = ActiveProcessesInspector.GetTitle(proc, processes)
                        }),
        SortDescriptions =
        {
          new SortDescription("ProcessName", ListSortDirection.Ascending),
          new SortDescription("Title", ListSortDirection.Ascending),
          new SortDescription("Id", ListSortDirection.Ascending)
        }
      };
    }

    /// <summary>
    /// Runs only when the SearchTextBox raises the event. Empty text is ignored in attach mode, but
    /// in search mode it still runs so the filter is applied again.
    /// </summary>
    private void OnSearch(object sender, RoutedEventArgs e)
    {
      if (SearchedText.Length == 0 && ViewMode == ViewMode.AttachMode) return;
      if (!(e.Source is SearchTextBox)) return;
      ViewMode = ViewMode.SearchMode;
      ListOfProcessesForSearchAction.Filter += Filter;
      // Read after the filter is added so the "no match" label reflects the filtered view.
      HasNoProcesses = DisplayingListOfProcessesForSearchAction.IsEmpty;
      // Selects the first match so Return or Down has a row to work on.
      SelectedIndex = 0;
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      SetFocusTo(FocusableUiElement.SearchTextBox);
      base.OnMouseEnter(e);
    }

    public bool HasNoProcesses
    {
      get { return _hasNoProcesses; }
      set { Set(ref _hasNoProcesses, value); }
    }

    /// <summary>
    /// Handles only keys that the focused element did not mark as handled; OnPreviewKeyDown has
    /// already run by now.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs keyEventArgs)
    {
      switch (ViewMode)
      {
        case ViewMode.AttachMode:
          WindowKeyDownInAttachMode(keyEventArgs);
          break;
        case ViewMode.SearchMode:
          WindowKeyDownInSearchMode(keyEventArgs);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      base.OnKeyDown(keyEventArgs);
    }

    protected override void OnKeyUp(KeyEventArgs keyEventArgs)
    {
      if (keyEventArgs.Key == Key.Down || keyEventArgs.Key == Key.Up)
      {
        if (keyEventArgs.KeyboardDevice.Modifiers != ModifierKeys.Shift &&
            keyEventArgs.KeyboardDevice.Modifiers != ModifierKeys.Control)
        {
          if ((CurrentFocusedElement == FocusableUiElement.AttachListBox ||
                CurrentFocusedElement == FocusableUiElement.SearchListBox)
                && !_navigationKeys.Contains(keyEventArgs.Key))
          {
            SetFocusTo(FocusableUiElement.SearchTextBox);
          }
        }
      }
      // When Shift or Ctrl is released while a list has focus, focus goes back to the search box.
      // Shift- and Ctrl-selection therefore only work while the key is held down.
      if (keyEventArgs.Key == Key.LeftShift || keyEventArgs.Key == Key.RightShift || keyEventArgs.Key == Key.LeftCtrl || keyEventArgs.Key == Key.RightCtrl)
      {
        if (CurrentFocusedElement == FocusableUiElement.AttachListBox || CurrentFocusedElement == FocusableUiElement.SearchListBox)
        {
          if (!_navigationKeys.Contains(keyEventArgs.Key))
          {
            SetFocusTo(FocusableUiElement.SearchTextBox);
          }
        }
      }
      base.OnKeyUp(keyEventArgs);
    }

    /// <summary>
    /// Leaving Accepted alone keeps the item, since it defaults to true, so every process shows
    /// outside search mode or when the text is null. An item is kept when its name, id or title
    /// contains the text; for example, "12" matches a process with id 4123.
    /// </summary>
    private void Filter(object sender, FilterEventArgs filterEventArgs)
    {
      if (ViewMode != ViewMode.SearchMode) return;
      if (!(filterEventArgs.Item is ProcessForSearchListBox source) || SearchedText == null) return;
      filterEventArgs.Accepted = source.ProcessName.Contains(SearchedText, false) ||
                                 source.Id.ToString().Contains(SearchedText, false) ||
                                 source.Title.Contains(SearchedText, false);
    }

    public string SearchedText
    {
      get { return _searchedText; }
      set { Set(ref _searchedText, value); }
    }

    [UsedImplicitly]
    public ViewMode ViewMode
    {
      get { return _viewMode; }
      set { Set(ref _viewMode, value); }
    }

    public ICommand CancelSearchCommand => _cancelSearchCommand ?? (_cancelSearchCommand = new RelayCommand(CancelSearch));

    /// <summary>
    /// Clears the text and goes back to the recent list without closing the window; Escape in
    /// search mode comes here.
    /// </summary>
    private void CancelSearch(object parameter)
    {
      ViewMode = ViewMode.AttachMode;
      SearchedText = string.Empty;
      SetFocusTo(FocusableUiElement.SearchTextBox);
    }

    private CollectionViewSource ListOfProcessesForSearchAction { get; set; }
    /// <summary>
    /// Bound as ItemsSource of SearchProcessListBox; null only before the constructor sets the
    /// source.
    /// </summary>
    public ICollectionView DisplayingListOfProcessesForSearchAction => ListOfProcessesForSearchAction?.View;
    private void ProcessButtonClick(object sender, RoutedEventArgs args)
    {
      switch (ViewMode)
      {
        case ViewMode.AttachMode:
          PerformActionInAttachMode(sender);
          break;
        case ViewMode.SearchMode:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// The clicked element's DataContext is its row item. Selecting that row makes
    /// AttachToSelectedProcesses act on it, and any exception is logged rather than thrown.
    /// </summary>
    private void PerformActionInAttachMode(object sender)
    {
      try
      {
        var clickedProcess = ((FrameworkElement)sender).DataContext as AttachOptionData;
        AttachProcessListBox.SelectedItem = clickedProcess;
        AttachToSelectedProcesses();
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogException(e);
      }
    }

    /// <summary>
    /// In attach mode the selection is read before Close. Then one event is raised for each
    /// selected name, and null entries are skipped. In search mode the selection is passed to
    /// Attach, which closes the window and raises one event for the whole set.
    /// </summary>
    private void AttachToSelectedProcesses()
    {
      if (ViewMode == ViewMode.AttachMode)
      {
        Guard.Assert(AttachProcessListBox.SelectedItem != null, "No item is selected");
        var processToAttach = AttachProcessListBox.SelectedItems;
        Close();
        if (processToAttach == null) return;
        var selectedProcessesNames = processToAttach.Cast<AttachOptionData>()
                                                  .Where(processData => processData != null)
                                                  .Select(processData => processData.ProcessName);
        foreach (var processName in selectedProcessesNames)
        {
          UserChoseProcessInRecentProcessesList(this, new UserChoseAttachOptionArgs(processName));
        }
      }
      else
      {
        Guard.Assert(SearchProcessListBox.SelectedItems != null, "No item is selected");
        var processToAttach = SearchProcessListBox.SelectedItems;
        Attach(processToAttach);
      }
    }

    private void WindowKeyDownInSearchMode(KeyEventArgs keyEventArgs)
    {
      try
      {
        // A lone Shift or Ctrl press is ignored, so focus stays on the list while the user extends
        // the selection.
        if (keyEventArgs.Key == Key.LeftShift || keyEventArgs.Key == Key.RightShift || keyEventArgs.Key == Key.LeftCtrl || keyEventArgs.Key == Key.RightCtrl) return;
        if (keyEventArgs.Key == Key.Escape)
        {
          CancelSearch(null);
        }
        else if (keyEventArgs.Key == Key.Return && SearchProcessListBox.SelectedItems != null)
        {
          AttachToSelectedProcesses();
        }
        else if (_navigationKeys.Contains(keyEventArgs.Key))
        {
          // don't do a thing.	
        }
        else
        {
          // Any other key returns focus to the search box, so typing goes into the search text.
          SetFocusTo(FocusableUiElement.SearchTextBox);
        }
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogException(e);
      }
    }

    private void WindowKeyDownInAttachMode(KeyEventArgs keyEventArgs)
    {
      try
      {
        if (keyEventArgs.Key == Key.Escape)
        {
          // In attach mode, Escape closes the popup; in search mode it only leaves the search.
          Close();
        }
        else if (keyEventArgs.Key == Key.Return && AttachProcessListBox.SelectedItem != null)
        {
          AttachToSelectedProcesses();
        }
        else if (_navigationKeys.Contains(keyEventArgs.Key))
        {
          // don't do a thing.	
        }
        else
        {
          SetFocusTo(FocusableUiElement.SearchTextBox);
        }
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogException(e);
      }
    }

    /// <summary>
    /// Compares the text after the last '+' in each entry's KeyboardBinding, for example "3" from
    /// "Ctrl+3", with the KeyConverter string for the gesture's key or for its modifiers. The first
    /// match in list order is returned, or null when none matches.
    /// </summary>
    private AttachOptionData FindShortcutInAttachData(KeyGesture gesture)
    {
      var converter = new KeyConverter();
      foreach (var optionData in AttachListBoxItems)
      {
        var bindings = optionData.KeyboardBinding.Split('+');
        if (converter.ConvertToString(gesture.Key) == bindings.Last() ||
            converter.ConvertToString(gesture.Modifiers) == bindings.Last())
        {
          return optionData;
        }
      }
      return null;
    }

    private void WindowLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      try
      {
        // Closes the popup once it is shown and then loses activation, for example when the user
        // clicks another window. IsLoaded keeps this from happening while the window is still
        // being built.
        if (IsLoaded && IsVisible && !IsActive)
        {
          Close();
        }
      }
      catch (Exception ex)
      {
        ErrorNotificationLogger.LogException(ex);
      }
    }

    private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
      try
      {
        // The window sizes itself to its content, so switching views resizes it and it is centred
        // again each time.
        this.CenterWindowToVisualStudioWindow();
      }
      catch (Exception ex)
      {
        ErrorNotificationLogger.LogException(ex);
      }
    }

    private void ModelessWindowActivated(object sender, EventArgs e)
    {
      try
      {
        // The list and the "No recent processes" label share one grid cell, so collapsing one
        // leaves the other showing.
        if (AttachProcessListBox.Items.Count > 0)
        {
          NoRecentProcessesLabel.Visibility = Visibility.Collapsed;
          SetFocusTo(FocusableUiElement.SearchTextBox);
        }
        else
        {
          AttachProcessListBox.Visibility = Visibility.Collapsed;
        }
      }
      catch (Exception ex)
      {
        ErrorNotificationLogger.LogException(ex);
      }
    }

    public ProcessForSearchListBox SelectedProcess
    {
      get { return _selectedProcess; }
      set { Set(ref _selectedProcess, value); }
    }

    /// <summary>
    /// The ListView writes -1 here when its selection is cleared. That value is stored as 0, so
    /// SetFocusTo(SearchListBox) always asks for a real row index.
    /// </summary>
    public int SelectedIndex
    {
      get { return _selectedIndex; }
      set
      {
        var newValue = value >= 0 ? value : 0; 
        Set(ref _selectedIndex, newValue);
      }
    }

    /// <summary>
    /// The target is recorded before focus moves, because the key handlers read
    /// CurrentFocusedElement to decide what a key does. A row whose container has not been
    /// generated yet is null, so that row is not focused.
    /// </summary>
    private void SetFocusTo(FocusableUiElement element)
    {
      CurrentFocusedElement = element;
      switch (element)
      {
        case FocusableUiElement.SearchTextBox:
          FocusManager.SetFocusedElement(this, TextSearchBox);
          break;
        case FocusableUiElement.SearchListBox:
          var index = SelectedIndex;
          (SearchProcessListBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem)?.Focus();
          break;
        case FocusableUiElement.AttachListBox:
          // Selects the row before focusing it so the highlight and keyboard focus are on the same
          // entry.
          AttachProcessListBox.SelectedIndex = AttachListBoxIndex;
          (AttachProcessListBox.ItemContainerGenerator.ContainerFromIndex(AttachListBoxIndex) as ListBoxItem)?.Focus();
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public int AttachListBoxIndex
    {
      get { return _attachListBoxIndex; }
      set { Set(ref _attachListBoxIndex, value); }
    }

    private enum FocusableUiElement
    {
      SearchTextBox,
      SearchListBox,
      AttachListBox
    }

    private FocusableUiElement CurrentFocusedElement
    {
      get { return _currentFocusedElement; }
      set { Set(ref _currentFocusedElement, value); }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged only when the value really changes, and returns
    /// true in that case. The property name comes from the calling setter.
    /// </summary>
    public bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
      if (!EqualityComparer<T>.Default.Equals(field, value))
      {
        field = value;
        OnPropertyChanged(name);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Hooked to the search box and to both lists, so it sees keys before any of them handles them.
    /// Tab is passed through so normal tab navigation still works.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
    {
      if (keyEventArgs.Key == Key.Tab) return;
      switch (CurrentFocusedElement)
      {
        case FocusableUiElement.SearchTextBox:
          // Up or Down in the search box moves focus into the list that the current mode shows.
          if (keyEventArgs.Key == Key.Down || keyEventArgs.Key == Key.Up)
          {
            if (this.ViewMode == ViewMode.AttachMode)
            {
              SetFocusTo(FocusableUiElement.AttachListBox);
            }
            else
            {
              SetFocusTo(FocusableUiElement.SearchListBox);
            }
          }
          break;
        case FocusableUiElement.AttachListBox:
        case FocusableUiElement.SearchListBox:
          if (keyEventArgs.Key == Key.LeftShift || keyEventArgs.Key == Key.RightShift || keyEventArgs.Key == Key.LeftCtrl || keyEventArgs.Key == Key.RightCtrl) return;
          if (keyEventArgs.Key == Key.Down || keyEventArgs.Key == Key.Up) break;
          // Any key other than a lone modifier, Up or Down sends focus back to the search box, so
          // typing while on a list continues the search.
          SetFocusTo(FocusableUiElement.SearchTextBox);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public ICommand AttachToProcessCommand => _attachToProcessCommand ?? (_attachToProcessCommand = new RelayCommand(this.Attach));

    /// <summary>
    /// Closes the window first, then raises one event with the Process of every selected entry. It
    /// does nothing unless it gets an ObservableCollection&lt;object&gt;, and every item in it must
    /// be a ProcessForSearchListBox or Cast throws.
    /// </summary>
    private void Attach(object obj)
    {
      Close();
      if (!(obj is ObservableCollection<object> processesToAttach)) return;
      var selectedProcesses = processesToAttach.Cast<ProcessForSearchListBox>().Select(proc => proc.Process).ToList();
      UserChoseProcessInSearch(this, new UserChoseAttachProcessesFromSearchArgs(selectedProcesses));
    }

    public ICommand ListViewItemMouseDoubleClickCommand => _itemMouseDoubleClickCommand ?? (_itemMouseDoubleClickCommand = new RelayCommand(this.ListViewItemMouseDoubleClick));
    public ICommand AttachListBoxItemMouseDoubleClickCommand => _attachListBoxItemMouseDoubleClickCommand ?? (_attachListBoxItemMouseDoubleClickCommand = new RelayCommand(this.AttachListBoxItemMouseDoubleClick));
    public ICommand DeleteItemFromAttachListCommand => _deleteItemFromAttachListCommand ?? (_deleteItemFromAttachListCommand = new RelayCommand(this.DeleteItemFromAttachList));

    /// <summary>
    /// Removing the row also removes it from _recentAttachedProcesses, through the
    /// CollectionChanged handler. The entries after it are then renumbered.
    /// </summary>
    private void DeleteItemFromAttachList(object obj)
    {
      if (!(obj is AttachOptionData clickedProcess)) return;
      AttachListBoxItems.Remove(clickedProcess);
      ReorderToFillEmptyIndexes(AttachListBoxItems);
    }

    private static int GetNextIndexWithUnpinnedProcessWhichIsOutOfOrder(IEnumerable<AttachOptionData> attachListBoxItems)
    {
      // Returns -1 when every unpinned entry's ProcessNumber is at most its position plus one.
      return attachListBoxItems.FirstIndexWhere((proc, i) => proc.ProcessNumber > (i + 1) && !proc.IsPined);
    }

    /// <summary>
    /// Repeats until there is no gap or no unpinned entry can fill it. A gap is the first entry
    /// whose ProcessNumber is greater than its position plus one. The first unpinned out-of-order
    /// entry is removed and a rebuilt copy is inserted at the gap's position. For numbers 1,3,4 the
    /// gap is at index 1; if the entry numbered 3 is unpinned, it is rebuilt with 1 as the third
    /// constructor argument and put back at index 1. Each Remove and Insert is copied into the
    /// caller's list when this collection is AttachListBoxItems.
    /// </summary>
    internal static void ReorderToFillEmptyIndexes(ObservableCollection<AttachOptionData> attachListBoxItems)
    {
      while (true)
      {
        var processWithLargestIndexWhichIsNotMapped = attachListBoxItems.FirstIndexWhere((optionData, i) => optionData.ProcessNumber > (i + 1));
        if (processWithLargestIndexWhichIsNotMapped == -1) break;
        var nextIndexWithUnpinnedProcessWhichIsOutOfOrder = GetNextIndexWithUnpinnedProcessWhichIsOutOfOrder(attachListBoxItems);
        if (nextIndexWithUnpinnedProcessWhichIsOutOfOrder == -1) break;
        var processWhichIsOutOfOrder = attachListBoxItems[nextIndexWithUnpinnedProcessWhichIsOutOfOrder];
        attachListBoxItems.Remove(processWhichIsOutOfOrder);
        // IsAlive is copied by hand because the constructor does not take it; the XAML uses it to
        // dim entries that are not running.
        var adjustedProcessOption = new AttachOptionData(processWhichIsOutOfOrder.ProcessName, processWhichIsOutOfOrder.IsPined, processWithLargestIndexWhichIsNotMapped) {IsAlive = processWhichIsOutOfOrder.IsAlive};
        attachListBoxItems.Insert(processWithLargestIndexWhichIsNotMapped, adjustedProcessOption);
      }
    }

    private void AttachListBoxItemMouseDoubleClick(object obj)
    {
      try
      {
        var clickedProcess = obj as AttachOptionData;
        AttachProcessListBox.SelectedItem = clickedProcess;
        AttachToSelectedProcesses();
      }
      catch (Exception ex)
      {
        ErrorNotificationLogger.LogException(ex);
      }
    }

    private void ListViewItemMouseDoubleClick(object obj)
    {
      // Wraps the one clicked process in the collection type that Attach expects. Only that
      // process is attached, whatever else is selected.
      if (!(obj is ProcessForSearchListBox processWhichWasDoubleClicked)) return;
      var observableCollection = new ObservableCollection<object>(new List<object> {processWhichWasDoubleClicked});
      Attach(observableCollection);
    }

    private void ExecuteShortCutBinding(object sender, ExecutedRoutedEventArgs args)
    {
      var command = args.Command as RoutedCommand;
      if (command == null) return;
      // Each RoutedCommand in the window's CommandBindings holds exactly one KeyGesture, so the
      // first one is the shortcut that fired.
      var gesture = command.InputGestures.Cast<KeyGesture>().First();
      var attachData = FindShortcutInAttachData(gesture);
      if (attachData == null) return;
      UserChoseProcessInRecentProcessesList(this, new UserChoseAttachOptionArgs(attachData.ProcessName));
    }
  }
}

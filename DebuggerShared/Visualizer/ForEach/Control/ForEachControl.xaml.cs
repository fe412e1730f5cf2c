/*
 * Tool-window content that shows one foreach loop's data. AssociateWith first clears any earlier
 * association and raises OnAssociationChange. It then sets a ForEachStatementDataView as the data
 * context and adds a content holder bound to that view's WhatToDisplay below the Load All button.
 * Disassociate undoes all of this. The Load All button only forwards clicks to
 * OnLoadAllItemsRequest subscribers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using DebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Services;
using JetBrains.Annotations;
using Microsoft.VisualStudio.PlatformUI;

namespace DebuggerShared.Visualizer.ForEach.Control
{
    /// <summary>
    /// Interaction logic for ForEachControl.xaml
    /// </summary>
    public partial class ForEachControl
    {
        
        private ForeachStatementData _foreachData;
        /// <summary>
        /// Holder added to the dock panel on association; null while nothing is associated.
        /// </summary>
        private ContentControl _gridHolder = null;

        public ForEachControl()
        {
            InitializeComponent();
            Pinned.Control.ThemingHack.SetUnthemedScrollbars(this);
        }

        public event EventHandler OnLoadAllItemsRequest;
        public event EventHandler OnAssociationChange;

	    public ForeachStatementData ForeachData
	    {
		    get { return _foreachData; }
		    set { _foreachData = value; }
	    }

	    public void AssociateWith([NotNull] ForeachStatementData forEachData)
        {
			if (forEachData == null)
				throw new ArgumentNullException("forEachData");

			Disassociate();

			var isAssociationChanged = !IsAssociatedWith(forEachData);

			ForeachData = forEachData;

			if (isAssociationChanged)
			{
				if (OnAssociationChange != null)
					OnAssociationChange(this, null);
			}

			// The view model becomes the data context, so the holder's binding to WhatToDisplay
			// resolves against it.
			ForEachStatementDataView eachStatementDataView = new ForEachStatementDataView(forEachData);
			DataContext = eachStatementDataView;

            _gridHolder = new ContentControl();
            // WhatToDisplay returns either a message object or the watch tree, and the holder
            // shows whichever it gets.
            Binding binding = new Binding("WhatToDisplay");
            _gridHolder.SetBinding(ContentProperty, binding);

            MainDockPanel.Children.Add(_gridHolder);
        }

        public bool IsAssociatedWith([NotNull] ForeachStatementData forEachData)
        {
	        if (forEachData == null)
		        throw new ArgumentNullException("forEachData");

	        // Association is judged by the loop statement, not by the data object, so new data for
	        // the same loop statement counts as the same loop.
	        return ForeachData != null && ForeachData.ForeachStatement == forEachData.ForeachStatement;
        }

        private void LoadAllItemsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnLoadAllItemsRequest != null)
            {
                OnLoadAllItemsRequest(this, null);
            }
        }

        public void Disassociate()
        {
	        
	        ForeachData = null;
	        DataContext = null;
	       

            if (_gridHolder != null)
            {
                // The holder's content is set to the cannot-be-shown message before the holder is
                // removed from the panel.
                _gridHolder.Content = ForeachVisUserMessage.CannotBeShown;
                MainDockPanel.Children.Remove(_gridHolder);
                _gridHolder = null;
            }
        }

        private void GenericWatchControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as GenericWatchControl).CancelSearchAndDifferencesFilter();
        }
    }
}

/*
 * Adapts delegates to the WPF ICommand interface and routes CanExecuteChanged through
 * CommandManager.RequerySuggested. As a result, WPF re-queries availability on its own and also
 * after RaiseCanExecuteChanged. Failures in either delegate are logged instead of reaching WPF: a
 * throwing predicate makes the command unavailable, and a throwing action is reported through
 * LogException.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Helpers
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		#region Constructors

		public RelayCommand( Action<object> execute , Predicate<object> canExecute = null )
		{
			if(execute == null)
			{
				throw new ArgumentNullException( "execute" );
			}

			_execute = execute;
			_canExecute = canExecute;
		}
		#endregion

		#region ICommand Members

		///<summary>
		///Defines the method that determines whether the command can execute in its current state.
		///</summary>
		///<param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to <see langword="null" />.</param>
		///<returns>
		///true if this command can be executed; otherwise, false.
		///</returns>
		[DebuggerStepThrough]
		public virtual bool CanExecute( object parameter )
		{
			if(_canExecute == null)
			{
				return true;
			}
			try
			{
				return _canExecute( parameter );
			}
			catch(Exception ex)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "CanExecute condition failed" , ex );
				return false;
			}
		}

		public event EventHandler CanExecuteChanged
		{
			// CommandManager keeps only weak references to these handlers, so a subscriber must
			// hold its own reference to the delegate.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void RaiseCanExecuteChanged()
		{
			// Makes WPF raise RequerySuggested, so every bound command re-runs CanExecute, not
			// only this one.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Defines the method to be called when the command is invoked.
		/// </summary>
		/// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
		public void Execute( object parameter )
		{
			try
			{
				_execute( parameter );
			}
			catch(Exception ex)
			{
				ErrorNotificationLogger.LogException( ex );
			}
		}
		#endregion
	}
}

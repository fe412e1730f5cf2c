/*
 * Runs queued actions on a fixed set of dedicated threads, lowest priority number first and equal
 * priorities in arrival order. Producers add items under one shared lock and pulse it. Each worker
 * waits on that lock, moves the item to a running list, runs it outside the lock, and then removes
 * it. Pending and running items together let HasNoMoreWork and WaitForWorkToFinish poll for
 * completion, optionally by type of work. Shutdown posts one null item per worker at
 * double.MinValue, so each worker exits at its next dequeue, ahead of pending work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Helpers
{
	public class ProducerConsumerQueue
	{
		private readonly Thread[] _workers;
		private readonly object _locker = new object();
		private readonly PriorityQueue<double, Task> _itemQueue = new PriorityQueue<double, Task>();
		private readonly List<Task> _runningTasks = new List<Task>();
		private readonly string _queueName;

		public ProducerConsumerQueue( string queueName, int workerCount )
		{
			_workers = new Thread[workerCount];
			_queueName = queueName;

			for(int i = 0; i < workerCount; i++)
			{
				string threadName = $@"Producer/Consumer Queue:{queueName} - Worker Thread #{i}";
				// Threads are foreground by default, so they keep the process alive until
				// Shutdown.
				_workers[i] = new Thread( Consume )
				{
					Name = threadName
				};
				_workers[i].Start();
			}
		}

		public void Shutdown( bool waitForWorkers )
		{
			foreach(var _ in _workers)
				EnqueueTask( double.MinValue, null );
			if(waitForWorkers)
			{
				foreach(var worker in _workers)
				{
					worker.Join();
				}
			}
		}

		public void EnqueueWorkItem( Action workItem , string typeOfWork = "", double priority = 1.0)
		{
			EnqueueTask( priority, new Task( typeOfWork, workItem ) );
		}

		private void EnqueueTask( double priority, Task task )
		{
			lock(_locker)
			{
				_itemQueue.EnqueueWorkItem( priority, task );
				// Wakes one waiting worker for each item added.
				Monitor.Pulse( _locker );
			}
		}

		private void Consume()
		{
			while(true)
			{
				Task task = null;
				try
				{
					lock(_locker)
					{
						// The check repeats because another worker may have taken the item before
						// this one reacquires the lock.
						while(_itemQueue.IsEmpty)
							Monitor.Wait( _locker );
						task = _itemQueue.Dequeue();
						_runningTasks.Add( task );
					}
					if(task == null)
					{
						break; // This signals our exit
					}
					task.WorkToPerform();
				}
				catch(Exception e)
				{
					// A throwing work item is logged, and the worker goes on looping.
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in producer consumer queue thread." , e );
				}
				finally
				{
					lock(_locker)
					{
						_runningTasks.Remove( task );
					}
				}
			}
		}

		public bool WaitForWorkToFinish( TimeSpan timeout , string typeOfWork = null )
		{
			var waitingSucceeded = WaitForConditionToBeTrue( () => HasNoMoreWork( typeOfWork ) , timeout );
			if(!waitingSucceeded)
			{
				Logger.SolvaVex.ErrorFormat(
					@"Waiting for the '{0}' queue to finish all work items of type '{1}' timed out after {2}. "
					, _queueName
					, typeOfWork
					, timeout
				);
			}
			return waitingSucceeded;
		}

		public static bool WaitForConditionToBeTrue( Func<bool> condition , TimeSpan timeout )
		{
			var pollingDelay = TimeSpan.FromMilliseconds( 100 );
			var totalWaitTime = timeout;
			// Polls every 100 ms; with a 1 s timeout the condition is checked after each of ten
			// sleeps and once before them, and false is returned when the budget reaches zero.
			while(!condition())
			{
				if(totalWaitTime <= TimeSpan.Zero)
				{
					return false;
				}

				Thread.Sleep( pollingDelay );
				totalWaitTime -= pollingDelay;
			}
			return true;
		}

		internal bool HasNoMoreWork( string typeOfWork = null )
		{
			lock(_locker)
			{
				var allWorkToDo = _itemQueue.GetAllItems().Concat( _runningTasks );
				return typeOfWork == null
					? !allWorkToDo.Any()
					: !allWorkToDo.Any( task => task.TypeOfWork == typeOfWork );
			}
		}

		public void ClearPendingWork()
		{
			lock(_locker)
			{
				_itemQueue.Clear();
			}
			// Only pending items are dropped; items already running are waited for, for up to 30
			// s.
			WaitForWorkToFinish( TimeSpan.FromSeconds( 30 ) );
		}

		private class Task
		{
			public string TypeOfWork { get; private set; }
			public Action WorkToPerform { get; private set; }

			public Task( string typeOfWork, Action workToPerform )
			{
				TypeOfWork = typeOfWork;
				WorkToPerform = workToPerform;
			}
		}
	}
}

using System;
using Torrimex.Toolkit.Collections;

namespace Torrimex.Navsuite.CommandQueue
{
	/// <summary>
	/// Queue to post command objects to.
	/// Another thread will be processing the queue and call Execute() on commands.
	/// </summary>
	public class CommandQueue : IDisposable
	{
		public CommandQueue()
		{
			_Q = new TsQueue(32);
			_Q.ItemDequeued += new TsQueue.ItemDequeuedEventHandler(ItemDequeued);
		}

		public CommandQueue(string threadName)
		{
			_Q = new TsQueue(threadName, 32);
			_Q.ItemDequeued += new TsQueue.ItemDequeuedEventHandler(ItemDequeued);
		}

		#region Public Properties

		public int MaxCount
		{
			get
			{
				return _MaxCount;
			}
			set
			{
				_MaxCount = value;
			}
		}

		/// <summary>
		/// Wether commands will be executed or accumulate.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _Q.Enabled;
			}
			set
			{
				_Q.Enabled = value;
			}
		}

		/// <summary>
		/// Get the number of objects in the queue
		/// </summary>
		public int Count { get { return _Q.Count; } }

		#endregion

		/// <summary>
		/// Enqueue a command for execution by the processing thread.
		/// </summary>
		/// <param name="cmd">Command to enqueue.</param>
		public bool Accept(ICommand cmd)
		{
			// Locking makes the count check and enqueue one step, so concurrent callers cannot
			// push the queue past MaxCount.
			lock(this)
			{
				if (_Q.Count < _MaxCount)
				{
					_Q.Enqueue(cmd);
					return true;
				}

				// A full queue rejects the command instead of blocking.
				return false;
			}
		}

		public object AcceptAndWaitForResult(ICommand cmd)
		{
			CommandWithResult cwr = new CommandWithResult(cmd);

			bool accepted = Accept(cwr);

			if (!accepted)
				throw new ApplicationException("CommandQueue limit of " + _MaxCount + " exceeded");

			// Blocks until the processing thread runs the command; while Enabled is false this
			// waits indefinitely.
			cwr.WaitHandle.WaitOne();

			// Rethrows the command's failure on the caller's thread.
			if (cwr.ExecuteException != null)
				throw cwr.ExecuteException;

			return cwr.Result;
		}

		private void ItemDequeued(object sender, ItemDequeuedEventArgs e)
		{
			if (e.HasItem)
			{
				ICommand cmd = (ICommand)e.Item;
				// The return value is dropped; callers needing it use AcceptAndWaitForResult.
				cmd.Execute();
			}
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!this._Disposed)
			{
				if (disposing)
					DisposeManaged();

				DisposeUnmanaged();

				this._Disposed = true;
			}
		}

		protected virtual void DisposeManaged()
		{
			_Q.ItemDequeued -= new TsQueue.ItemDequeuedEventHandler(ItemDequeued);
			_Q.Dispose();
			this._Q = null;
		}

		protected virtual void DisposeUnmanaged()
		{
		}

		~CommandQueue()
		{
			// The queue is managed, so only DisposeUnmanaged runs from the finalizer.
			Dispose(false);
		}

		#endregion

		private TsQueue _Q;

		#region State variables

		private bool _Disposed;
		private int _MaxCount = 65536;

		#endregion
	}
}

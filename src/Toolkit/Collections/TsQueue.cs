using System;
using System.Collections;
using System.Threading;

namespace Torrimex.Toolkit.Collections
{
	/// <summary>
	/// A queue whose reader thread raises ItemDequeued for each item, in order.
	/// </summary>
	public class TsQueue : Queue, IDisposable
	{
		public delegate void ItemDequeuedEventHandler(object sender, ItemDequeuedEventArgs e);

		public event ItemDequeuedEventHandler ItemDequeued;

		private Thread _Reader;
		private bool _Run;
		private string _ThreadName;
		private bool _Disposed;
		private int _MaxLength;
		private int _Skip;

		public TsQueue(int size) : this("TsQueue", size)
		{
		}

		public TsQueue(string threadName, int initialSize) : this(threadName, initialSize, int.MaxValue, 1)
		{
		}

		public TsQueue(string threadName, int initialSize, int maxSize, int skip)
			: base(initialSize)
		{
			_ThreadName = threadName;
			_MaxLength = maxSize;
			_Skip = skip;
		}

		public override void Enqueue(object o)
		{
			lock (this.SyncRoot)
			{
				// At maxSize, up to skip oldest items are dropped before adding. With maxSize 3
				// and skip 2, enqueuing 4 onto 1,2,3 leaves 3,4.
				if (Count == _MaxLength)
				{
					int toSkip = _Skip;

					while (Count > 0 && toSkip-- > 0)
						base.Dequeue();
				}

				base.Enqueue(o);

				// Pulse wakes only one waiting reader.
				Monitor.Pulse(SyncRoot);	// there may be one waiting for us
			}
		}

		public override object Dequeue()
		{
			lock (this.SyncRoot)
			{
				// When running dry, handlers get the shared EmptyQueue args while the lock is
				// held. Wait then releases the lock until an Enqueue pulses it.
				if (Count == 0 && Enabled)
				{
					OnItemDequeued(ItemDequeuedEventArgs.EmptyQueue);
					Monitor.Wait(this.SyncRoot);
				}

				return base.Dequeue();
			}
		}

		public bool Enabled
		{
			get
			{
				// This is true only while the reader thread is alive, not merely after Enabled was
				// set.
				return (_Reader != null && _Reader.IsAlive);
			}
			set
			{
				if (value)
				{
					_Run = true;

					// Enabling an already running queue keeps its existing reader.
					if (_Reader == null)
					{
						// Create the thread object. This
						// does not start the thread.
						_Reader = new Thread(new ThreadStart(Run));
						// A background reader does not keep the process alive.
						_Reader.IsBackground = true;
						_Reader.Name = _ThreadName;

						// Start the worker thread.
						_Reader.Start();
					}
				}
				else
				{
					_Run = false;

					if (Enabled)
					{
						// this will interrupt it if it blocks
						// which it pretty much has to in "Dequeue()"
						_Reader.Interrupt();
						// Interrupt makes a blocked Wait throw ThreadInterruptedException, which
						// makes Run return, so Join can finish.
						_Reader.Join();
					}

					_Reader = null;
				}
			}
		}

		public void ProcessRemaining()
		{
			// The lock is held for the whole drain, so Enqueue calls from other threads block
			// until it ends. Handlers run on the calling thread.
			lock (this.SyncRoot)
			{
				ForbidEnabled();

				_Run = true;

				try
				{
					Run();
				}
				catch (InvalidOperationException) { }	// happens when queue is empty
				finally
				{
					_Run = false;
				}

				// Note: the thing to remember is that we don't know when all the received commands got processed,
				// only that we processed all we know about.
			}
		}

		private void Run()
		{
			while (_Run)
			{
				// On the reader thread Enabled is true, so this exit only applies to
				// ProcessRemaining.
				if (!Enabled && Count == 0)
					return;	// nothing left to process in ProcessRemaining

				try
				{
					object item = Dequeue();
					OnItemDequeued(new ItemDequeuedEventArgs(item));
				}
				catch (ThreadInterruptedException)
				{
					return;
				}
				catch (ThreadAbortException)
				{
					return;	// I don't know what to do with it!
				}
				catch {} // swallow everything! It's not our fault!!!
			}
		}

		private void ForbidEnabled()
		{
			if (this._Run || this.Enabled)
				throw new InvalidOperationException("TsQueue must be disabled to call this method");
		}

		protected void OnItemDequeued(ItemDequeuedEventArgs e)
		{
			if (ItemDequeued != null)
				ItemDequeued(this, e);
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
			ItemDequeued = null;
		}

		protected virtual void DisposeUnmanaged()
		{
			// This also runs from the finalizer.
			Enabled = false;	// this will join thread on *this* thread
								// because thread in question could have item enqueued
		}

		~TsQueue()
		{
			Dispose(false);
		}

		#endregion
	}

	public class ItemDequeuedEventArgs : System.EventArgs
	{
		internal static ItemDequeuedEventArgs EmptyQueue = new ItemDequeuedEventArgs(null);

		public ItemDequeuedEventArgs(object item)
		{
			_Item = item;
		}

		public object Item { get { return _Item; } }
		/// <summary>
		/// An enqueued null looks the same as the empty-queue signal.
		/// </summary>
		public bool HasItem { get { return _Item != null; } }

		private object _Item;
	}
}

using System;
using System.Threading;

namespace Torrimex.Navsuite.CommandQueue
{
	/// <summary>
	/// Wraps another ICommand object and provides a WaitHandle
	/// that will be signalled when Execute() completes.
	/// It also extracts and saves the result of Execute() and
	/// any exception it throws.
	/// </summary>
	public class CommandWithResult : ICommand
	{
		public readonly ICommand Command;
		public Exception ExecuteException = null;
		public object Result = null;
		/// <summary>
		/// AutoResetEvent releases one waiter per Set, so only one thread should wait on it.
		/// </summary>
		public readonly AutoResetEvent WaitHandle = null;

		public CommandWithResult(ICommand command)
		{
			Command = command;
			WaitHandle = new AutoResetEvent(false);
		}

		public object Execute()
		{
			try
			{
				Result = Command.Execute();
			}
			catch (Exception ex)
			{
				ExecuteException = ex;
				// Signalled on failure too, so a waiter never blocks forever.
				WaitHandle.Set();
				return null;
			}

			WaitHandle.Set();
			return Result;
		}
	}
}

/*
 * Shows a command queue at work: each command's Execute runs on the queue's named thread,
 * AcceptAndWaitForResult returns what it computed, and an exception the command throws is caught
 * here by the caller.
 */
using System;
using System.Threading;
using Torrimex.Navsuite.CommandQueue;

namespace CommandQueueExample
{
	/// <summary>
	/// Adds two numbers on the queue's thread.
	/// </summary>
	class AddCommand : ICommand
	{
		private readonly int _A;
		private readonly int _B;

		public AddCommand(int a, int b)
		{
			_A = a;
			_B = b;
		}

		public object Execute()
		{
			// Thread.CurrentThread.Name shows which thread ran the command, expected to be the
			// queue's thread named by the constructor.
			return _A + " + " + _B + " = " + (_A + _B) + " on thread " + Thread.CurrentThread.Name;
		}
	}

	/// <summary>
	/// Fails, to show the exception reaching the caller.
	/// </summary>
	class FailingCommand : ICommand
	{
		public object Execute()
		{
			throw new InvalidOperationException("the command failed");
		}
	}

	static class Program
	{
		static void Main()
		{
			using (CommandQueue queue = new CommandQueue("example"))
			{
				// Commands wait while the queue is disabled, so without this the waits below would
				// not return.
				queue.Enabled = true;

				// Prints "2 + 3 = 5 on thread" followed by the queue thread's name.
				Console.WriteLine(queue.AcceptAndWaitForResult(new AddCommand(2, 3)));
				Console.WriteLine(queue.AcceptAndWaitForResult(new AddCommand(40, 2)));

				try
				{
					queue.AcceptAndWaitForResult(new FailingCommand());
				}
				catch (InvalidOperationException ex)
				{
					Console.WriteLine("Error: " + ex.Message);
				}
			}
		}
	}
}

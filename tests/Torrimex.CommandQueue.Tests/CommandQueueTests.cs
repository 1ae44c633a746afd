/*
 * Tests the command queue through a small Command that wraps a delegate. They cover several
 * behaviours: accepted commands run in order on the queue's named thread, but only while Enabled
 * is true; results and exceptions come back through AcceptAndWaitForResult; Accept refuses
 * commands past MaxCount; and Dispose stops the thread. WaitForResult gives every blocking wait a
 * 30-second limit, so a stuck queue fails the test instead of hanging the run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Torrimex.Navsuite.CommandQueue.Tests
{
	public class CommandQueueTests
	{
		private static readonly TimeSpan _Timeout = TimeSpan.FromSeconds(30);

		/// <summary>
		/// A command that runs the given function.
		/// </summary>
		private class Command : ICommand
		{
			private readonly Func<object> _Execute;

			public Command(Func<object> execute)
			{
				_Execute = execute;
			}

			public object Execute()
			{
				return _Execute();
			}
		}

		/// <summary>
		/// AcceptAndWaitForResult, failing the test instead of hanging.
		/// </summary>
		private static object WaitForResult(CommandQueue queue, Func<object> execute)
		{
			// AcceptAndWaitForResult blocks, so it runs on a pool task; WaitAny returns 0 only if
			// that task finished within _Timeout, otherwise -1 and the assert fails.
			Task<object> task = Task.Run(() => queue.AcceptAndWaitForResult(new Command(execute)));
			Assert.True(Task.WaitAny(new Task[] { task }, _Timeout) == 0, "the command did not run in time");
			// GetResult rethrows the command's own exception rather than an AggregateException,
			// which the Assert.Throws tests rely on.
			return task.GetAwaiter().GetResult();
		}

		[Fact]
		public void RunsAcceptedCommandsInOrderOnItsNamedThread()
		{
			using (CommandQueue queue = new CommandQueue("worker"))
			{
				List<string> ran = new List<string>();

				for (int i = 0; i < 3; i++)
				{
					// Copies i so each lambda keeps its own value; capturing the shared loop
					// variable would make all three record 3.
					int n = i;
					Assert.True(queue.Accept(new Command(() => { ran.Add(n + " on " + Thread.CurrentThread.Name); return null; })));
				}

				queue.Enabled = true;
				// This empty command is queued behind the three accepted while disabled, so once
				// its result returns those three have run.
				WaitForResult(queue, () => null);

				Assert.Equal(new[] { "0 on worker", "1 on worker", "2 on worker" }, ran);
			}
		}

		[Fact]
		public void AcceptAndWaitForResultReturnsWhatTheCommandComputedOnTheQueueThread()
		{
			using (CommandQueue queue = new CommandQueue("worker"))
			{
				queue.Enabled = true;

				Assert.Equal("6 on worker", WaitForResult(queue, () => (2 * 3) + " on " + Thread.CurrentThread.Name));
			}
		}

		[Fact]
		public void AcceptAndWaitForResultThrowsTheCommandsException()
		{
			using (CommandQueue queue = new CommandQueue())
			{
				queue.Enabled = true;

				Exception ex = Assert.Throws<InvalidOperationException>(() => WaitForResult(queue, () => throw new InvalidOperationException("broken")));
				Assert.Equal("broken", ex.Message);
			}
		}

		[Fact]
		public void AcceptRefusesOnceCountReachesMaxCount()
		{
			using (CommandQueue queue = new CommandQueue())
			{
				queue.MaxCount = 2;

				Assert.True(queue.Accept(new Command(() => null)));
				Assert.True(queue.Accept(new Command(() => null)));
				// With Count at the limit of 2, Accept returns false, while AcceptAndWaitForResult
				// throws an ApplicationException naming the limit.
				Assert.False(queue.Accept(new Command(() => null)));
				Assert.Equal(2, queue.Count);

				Exception ex = Assert.Throws<ApplicationException>(() => WaitForResult(queue, () => null));
				Assert.Equal("CommandQueue limit of 2 exceeded", ex.Message);
			}
		}

		[Fact]
		public void CommandsWaitWhileDisabledAndRunOnceEnabled()
		{
			using (CommandQueue queue = new CommandQueue())
			{
				List<int> ran = new List<int>();
				queue.Enabled = true;
				// Running one command first shows that disabling pauses a queue that has already
				// been running.
				WaitForResult(queue, () => null);

				queue.Enabled = false;
				queue.Accept(new Command(() => { ran.Add(1); return null; }));
				queue.Accept(new Command(() => { ran.Add(2); return null; }));
				Assert.Equal(2, queue.Count);
				Assert.Empty(ran);

				queue.Enabled = true;
				queue.Enabled = true;	// already running: it stays running
				WaitForResult(queue, () => null);

				Assert.Equal(new[] { 1, 2 }, ran);
				// The command awaited above is also gone, so the queue is empty again.
				Assert.Equal(0, queue.Count);
			}
		}

		[Fact]
		public void DisposeStopsTheThreadAndDropsWaitingCommands()
		{
			CommandQueue queue = new CommandQueue();
			ManualResetEvent started = new ManualResetEvent(false);
			Thread worker = null;
			bool ranLater = false;

			// Signals started, then blocks on an event nobody sets for up to _Timeout, keeping the
			// thread busy so the second command is still waiting at Dispose.
			queue.Accept(new Command(() => { worker = Thread.CurrentThread; started.Set(); return new ManualResetEvent(false).WaitOne(_Timeout); }));
			queue.Accept(new Command(() => ranLater = true));
			queue.Enabled = true;
			Assert.True(started.WaitOne(_Timeout));

			queue.Dispose();

			// Dispose is expected to have stopped the thread before it returns, without running
			// the waiting command.
			Assert.False(worker.IsAlive);
			Assert.False(ranLater);
		}
	}
}

/*
 * Tests TsQueue, whose reader thread raises ItemDequeued for each item while Enabled is true, with
 * HasItem false when it finds the queue empty. The tests also check the dropping of old items when
 * the queue is full. They check draining with ProcessRemaining on the calling thread, which is
 * refused while the queue is enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Torrimex.Toolkit.Collections.Tests
{
	public class TsQueueTests
	{
		[Fact]
		public void ReaderRaisesEachItemInOrderThenTellsTheQueueRanDry()
		{
			using (TsQueue queue = new TsQueue("reader", 4, 8, 1))
			{
				List<object> items = new List<object>();
				ManualResetEvent dry = new ManualResetEvent(false);
				queue.ItemDequeued += (sender, e) =>
				{
					// Items and empty notices both arrive here; the reader may report empty before
					// the enqueues, so dry is set only once all three items were seen.
					if (e.HasItem)
						items.Add(e.Item);
					else if (items.Count == 3)
						dry.Set();
				};

				queue.Enabled = true;
				queue.Enqueue(1);
				queue.Enqueue(2);
				queue.Enqueue(3);

				Assert.True(dry.WaitOne(TimeSpan.FromSeconds(30)), "the reader did not run dry in time");
				Assert.Equal(new object[] { 1, 2, 3 }, items);
			}
		}

		[Fact]
		public void EnqueueOnAFullQueueDropsTheSkipOldestItems()
		{
			using (TsQueue queue = new TsQueue("full", 4, 3, 2))
			{
				for (int i = 1; i <= 5; i++)
					queue.Enqueue(i);

				// Of the five items enqueued, only 3, 4 and 5 are expected to remain.
				Assert.Equal(new object[] { 3, 4, 5 }, queue.ToArray());
			}
		}

		[Fact]
		public void ProcessRemainingRaisesEachItemOnTheCallingThreadAndEmptiesTheQueue()
		{
			using (TsQueue queue = new TsQueue("idle", 4, 8, 1))
			{
				List<string> items = new List<string>();
				queue.ItemDequeued += (sender, e) => items.Add(e.Item + " on " + Environment.CurrentManagedThreadId);
				queue.Enqueue(1);
				queue.Enqueue(2);

				// The queue was never enabled, so both items are still queued for this call to
				// raise.
				queue.ProcessRemaining();

				string here = " on " + Environment.CurrentManagedThreadId;
				Assert.Equal(new[] { "1" + here, "2" + here }, items);
				Assert.Empty(queue);
			}
		}

		[Fact]
		public void ProcessRemainingThrowsWhileEnabled()
		{
			using (TsQueue queue = new TsQueue("busy", 4, 8, 1))
			{
				queue.Enabled = true;

				// Draining here would compete with the running reader thread, so the call throws
				// instead.
				Assert.Throws<InvalidOperationException>(() => queue.ProcessRemaining());
			}
		}
	}
}

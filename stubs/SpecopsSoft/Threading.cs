// Stands in for the maker's SpecopsSoft.Threading library: a counting semaphore that limits the
// number of worker threads running at once.
using System.Threading;

namespace SpecopsSoft.Threading
{
	public class Semaphore
	{
		private readonly object sync = new object();
		private readonly int count;
		private int taken;
		private bool closed;

		public Semaphore(string name, int count)
		{
			Name = name;
			this.count = count;
		}

		public string Name { get; }

		/// <summary>Takes a slot, blocking while all count slots are taken (unless closed).</summary>
		public void take()
		{
			lock (sync)
			{
				while (taken >= count && !closed)
					Monitor.Wait(sync);
				taken++;
			}
		}

		public void release()
		{
			lock (sync)
			{
				if (taken > 0)
					taken--;
				Monitor.Pulse(sync);
			}
		}

		/// <summary>Wakes every waiter; later takes no longer block.</summary>
		public void close()
		{
			lock (sync)
			{
				closed = true;
				Monitor.PulseAll(sync);
			}
		}
	}
}

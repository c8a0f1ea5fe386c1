using System;
using System.Threading;

namespace TalviTo.NanoCore
{
	/// <summary>
	/// Hands out leases on physical memory so that image processors wait, rather than fail,
	/// while other work holds the memory; MinFreeMB stays free for the rest of the system.
	/// </summary>
	public class NanoMemoryBank
	{
		private readonly object m_Lock = new object();
		private int m_LeasedMB;
		private int m_LeaseCount;
		private int m_Waiting;

		public int MinFreeMB { get; set; }

		public bool IsWaitingForMemory
		{
			get { return m_Waiting > 0; }
		}

		// Waits (when wait is set) until megabytes are free beyond the leases held and MinFreeMB;
		// an exclusive lease also waits for all other leases to end. Null when not granted.
		public NanoMemoryLease GetLease(int megabytes, bool exclusive, bool wait)
		{
			// One lock guards the leased total, the lease count and the waiter count. GetLease
			// waits on it and Return pulses it.
			lock (m_Lock)
			{
				// Re-checked after every wake because PulseAll wakes all waiters. The 500 ms
				// timeout also lets a change in free physical memory be seen without a Return.
				while (!CanGrant(megabytes, exclusive))
				{
					if (!wait)
						return null;
					m_Waiting++;
					Monitor.Wait(m_Lock, 500);
					m_Waiting--;
				}
				m_LeasedMB += megabytes;
				m_LeaseCount++;
				return new NanoMemoryLease(this, megabytes);
			}
		}

		public void Cancel(NanoMemoryLease lease)
		{
			if (lease != null)
				lease.Cancel();
		}

		internal void Return(int megabytes, bool endsLease)
		{
			lock (m_Lock)
			{
				m_LeasedMB -= megabytes;
				if (endsLease)
					m_LeaseCount--;
				Monitor.PulseAll(m_Lock);
			}
		}

		private bool CanGrant(int megabytes, bool exclusive)
		{
			if (exclusive && m_LeaseCount > 0)
				return false;
			// With no leases held, any request is granted even if it exceeds free memory, so a
			// large job never waits forever.
			if (m_LeaseCount == 0)
				return true;
			long freeMB = (long)(new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / (1024 * 1024));
			// Example: 8000 MB free, 3000 leased, MinFreeMB 1000 lets a request of up to 4000
			// through.
			return freeMB - m_LeasedMB >= megabytes + MinFreeMB;
		}
	}

	public class NanoMemoryLease
	{
		private NanoMemoryBank m_Bank;
		private int m_MB;

		internal NanoMemoryLease(NanoMemoryBank bank, int megabytes)
		{
			m_Bank = bank;
			m_MB = megabytes;
		}

		/// <summary>
		/// Clamped to 0..remaining. The lease still counts as held until Cancel.
		/// </summary>
		public void ReduceRequirementBy(int megabytes)
		{
			int reduce = Math.Min(Math.Max(megabytes, 0), m_MB);
			m_MB -= reduce;
			if (m_Bank != null)
				m_Bank.Return(reduce, false);
		}

		public void Cancel()
		{
			NanoMemoryBank bank = m_Bank;
			// m_Bank is cleared before returning memory, so a second Cancel returns nothing.
			m_Bank = null;
			if (bank != null)
				bank.Return(m_MB, true);
			m_MB = 0;
		}
	}
}

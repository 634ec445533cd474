/*
 * Each Update sets two deadlines from the current UTC time, 30 ms and 8 ms ahead since a tick is
 * 100 ns; the IsYield checks report whether that deadline has passed.
 */
using UnityEngine;
using System;

namespace WelmeTor.Integration.Unity
{
	public class FrameRateMonitor : MonoBehaviour
	{
		/// <summary>
		/// Before the first Update, IsYieldSlow always reports true and IsYieldFast always false.
		/// </summary>
		private long _nextSlow = long.MinValue;
		private long _nextFast = long.MaxValue;

		private const long TicksYieldSlow = 300000L;
		private const long TicksYieldFast = 80000L;

		public void Update()
		{
			_nextSlow = DateTime.UtcNow.Ticks + TicksYieldSlow;
			_nextFast = DateTime.UtcNow.Ticks + TicksYieldFast;
		}

		public bool IsYieldSlow()
		{
			return DateTime.UtcNow.Ticks > _nextSlow;
		}

		public bool IsYieldFast()
		{
			return DateTime.UtcNow.Ticks > _nextFast;
		}
	}

}

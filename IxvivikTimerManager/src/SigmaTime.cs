/*
 * Carries a remaining time as minutes and seconds with a SigmaStatus, and maps that status onto
 * the general timer status.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ixvivik.TimerManager
{
	public class SigmaTime
	{
		private int m_minutes;
		private int m_seconds;
		private SigmaStatus m_status;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SigmaTime()
			: base()
		{
			this.m_minutes = 0;
			this.m_seconds = 0;
			this.m_status = SigmaStatus.None;
		}

		public int Minutes
		{
			get { return m_minutes; }
			set { m_minutes = value; }
		}
		public string MinutesString
		{
			// Pads to at least two digits without truncating: 5 gives "05" and 123 stays "123".
			get { return this.m_minutes.ToString().PadLeft(2, '0'); }
			// A non-numeric string makes Convert.ToInt32 throw, and null sets the field to 0.
			set { this.m_minutes = Convert.ToInt32(value); }
		}
		public int Seconds
		{
			get { return m_seconds; }
			set { m_seconds = value; }
		}
		public string SecondsString
		{
			get { return this.m_seconds.ToString().PadLeft(2, '0'); }
			set { this.m_seconds = Convert.ToInt32(value); }
		}					   
		public SigmaStatus Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timer.TimerStatus ConvertToTimerStatus(SigmaStatus status, bool hasMinutesLeft)
		{
			// Statuses are checked in order. None becomes Running only when minutes remain. None
			// with no minutes left, and any status not listed, falls through to Ready.
			if (status == SigmaStatus.CleanMode)
				return Timer.TimerStatus.DirtyBed;
			else if (status == SigmaStatus.InFanRunOn)
				return Timer.TimerStatus.CoolDown;
			else if (status == SigmaStatus.Delay)
				return Timer.TimerStatus.Delay;
			else if (status == SigmaStatus.PushButtonStart)
				return Timer.TimerStatus.Delay;
			else if ((status == SigmaStatus.None) && hasMinutesLeft)
				return Timer.TimerStatus.Running;
			else
				return Timer.TimerStatus.Ready;
		}
	}
}

/*
 * Wraps a Stopwatch to report whether a microsecond period has elapsed since the last start or
 * restart.
 */
using System.Diagnostics;

namespace GARVETOR
{
	/// <summary>
	/// マイクロ秒単位の周期でタイムアウトを判定するタイマ
	/// </summary>
	public class GarvetorTimer
	{
		private Stopwatch sw = new Stopwatch();
		private long period;

		public GarvetorTimer(long period)
		{
			this.period = period;
		}

		//
		// 周期を設定して開始
		//
		public void start(long period)
		{
			this.period = period;
			restart();
		}

		//
		// 現在の周期で開始し直す
		//
		public void restart()
		{
			sw.Restart();
		}

		public void stop()
		{
			sw.Reset();
		}

		//
		// 開始後に周期が経過したか（停止中は false）
		//
		public bool isTimeout()
		{
			// TimeSpan ticks are 100 ns, so dividing by 10 yields microseconds; 5000 ticks meet a
			// 500 period.
			return sw.IsRunning && (sw.Elapsed.Ticks / 10) >= period;
		}
	}
}

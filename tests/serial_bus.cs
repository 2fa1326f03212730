/*
 * Connects the static garvetor_information to a stub device on a pseudo-terminal. The constructor
 * resets the shared counters and strings, opens comPort on the pty path, and starts a loop that
 * runs response_process then send_commands_process until Dispose. Because this state is static,
 * test parallelization is disabled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GARVETOR.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVETOR.Tests
{
	/// <summary>
	/// MainWindow と同じ手順で garvetor_information を機体のスタンドインに繋ぐ
	/// </summary>
	public sealed class serial_bus : IDisposable
	{
		public garvetor_device device;
		private Thread loop;
		private volatile bool running = true;

		public serial_bus(int comm_mode, int cmd_mode, params int[] ids)
		{
			device = new garvetor_device(ids);
			garvetor_information.commMode = comm_mode;
			garvetor_information.cmdMode = cmd_mode;
			garvetor_information.statusString = null;
			garvetor_information.statusMode = 0;
			garvetor_information.noResCnt = 0;
			garvetor_information.commandCnt = 0;
			garvetor_information.create_infos();
			// Indices 0 to 32 cover the single-unit slot 0 and every cid up to 32.
			for (int i = 0; i < 33; i++)
				garvetor_information.get_info(i).resetTimer();

			garvetor_information.comPort.PortName = device.open_pty();
			garvetor_information.comPort.BaudRate = 115200;
			garvetor_information.comPort.Open();

			// serial_port_thread_process と同じループ
			loop = new Thread(() =>
			{
				while (running)
				{
					garvetor_information.response_process();
					garvetor_information.send_commands_process();
					Thread.Sleep(1);
				}
			});
			loop.Start();
		}

		/// <summary>
		/// Polls every 5 ms for up to 5 s. The final assert fails the test on timeout.
		/// </summary>
		public static void wait(Func<bool> done)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!done() && sw.ElapsedMilliseconds < 5000)
				Thread.Sleep(5);
			Assert.True(done());
		}

		public static garvetor_information hand_shake(int index)
		{
			garvetor_information info = garvetor_information.get_info(index);
			info.sendCommand("dev");
			wait(() => info.devInfo != null);
			return info;
		}

		public void Dispose()
		{
			running = false;
			// Joining before Close stops the loop thread from using the port while it is being
			// closed.
			loop.Join();
			garvetor_information.comPort.Close();
			// 閉じたポートで応答待ちを解く
			garvetor_information.send_commands_process();
			device.Dispose();
		}
	}
}

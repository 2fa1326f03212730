// Stand-in of GARVETOR stepper-motor controllers (the device), not its firmware:
// one unit on RS232 or several on an RS485 bus, answering the configurator's text commands
// with reply frames computed from each unit's state. No motor moves: a move ends at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace GARVETOR.Stubs
{
	/// <summary>
	/// 機体1台の状態
	/// </summary>
	public class garvetor_unit
	{
		private const uint STS_WRONG_CMD = 0x200;
		private const uint STS_DEMO = 0x800;
		private const uint STS_POWER = 0x2000;

		public string dev_info = "GVTR-3-E-045A-1.1.015";
		public Dictionary<string, string> cfg = new Dictionary<string, string>();
		public List<string> actions = new List<string>();
		public float speed;
		public int position;
		public int target;
		public uint status;

		public garvetor_unit(int id)
		{
			foreach (string kv in ("cid=" + id + " bdr=115200 mcs=4 vol=10 sps=3200 spd=1000 acc=12000 dec=12000 cra=2.00 crn=1.50 crh=0.50"
				+ " s1f=0 s1r=0 s2f=0 s2r=0 s3f=0 s3r=0 s4f=0 s4r=0 s5f=0 s5r=0 s6f=0 s6r=0 s3=0 s4=0 s5=0 s6=0 pud=0 zmd=0 osv=0 snr=0"
				+ " zsd=500 zsp=0 zcr=1.00 sds=0 msr=0 msv=0 psr=0 psv=0 emod=0 elns=1000 estp=200 erty=0 edir=0 ez=4 ewr=0"
				+ " eratio=1.00 esds=0.50 dmd=0 dar=10 pas=0 res=1000").Split(' '))
			{
				store(kv);
			}
		}

		public int id
		{
			get { return int.Parse(cfg["cid"]); }
		}

		private void store(string kv)
		{
			string[] p = kv.Split('=');
			cfg[p[0]] = p[1];
		}

		//
		// コマンドを実行し、応答ID と応答データを返す
		//
		public byte execute(string[] p, out byte[] data)
		{
			try
			{
				switch (p[0])
				{
					case "dev":
						data = Encoding.ASCII.GetBytes(dev_info);
						return 1;

					case "cfg":
						foreach (string kv in p.Skip(1))
						{
							store(kv);
						}
						data = Encoding.ASCII.GetBytes(string.Join(" ", cfg.Select(kv => kv.Key + "=" + kv.Value)));
						return 3;

					case "action":
						if (p.Length > 1 && p[1] == "add" && actions.Count < 16)
							actions.Add(string.Join(",", p.Skip(2)));
						else if (p.Length > 1 && p[1] == "clear")
							actions.Clear();
						else if (p.Length > 1 && p[1] == "start")
							status |= STS_DEMO;
						else if (p.Length > 1 && p[1] == "stop")
							status &= ~STS_DEMO;
						data = Encoding.ASCII.GetBytes("size=" + actions.Count + string.Concat(actions.Select((a, i) => " " + i + "(" + a + ")")));
						return 4;

					case "ena": status |= STS_POWER; break;
					case "off": status &= ~STS_POWER; speed = 0; break;
					case "pos": target = int.Parse(p[1]); break;
					case "mov": position = target; speed = float.Parse(cfg["spd"]); break;
					case "rmv": target = position += int.Parse(p[1]); speed = float.Parse(cfg["spd"]); break;
					case "stp": speed = 0; break;
					case "org":
					case "zero": position = 0; break;
					case "s1": case "s2": case "s3": case "s4": case "s5": case "s6":
						int n = p[0][1] - '1';
						uint bit = (n < 4) ? (1u << n) : (1u << (n + 12));
						status = (p[1] == "on") ? (status | bit) : (status & ~bit);
						break;
					case "sav":
						// フラッシュへの書き込み中は応答しない
						Thread.Sleep(500);
						break;
					case "sts": case "shake": case "eclr":
					case "nmos1": case "nmos2": case "nmos3": case "sv1": case "sv2": case "sv3":
						break;
					default:
						throw new ArgumentException(p[0]);
				}
				data = status_data(status);
			}
			catch
			{
				data = status_data(status | STS_WRONG_CMD);
			}
			return 2;
		}

		//
		// 速度 / 位置 / 状態ビットを 7bit × 5Byte ずつ
		//
		private byte[] status_data(uint sts)
		{
			uint[] values = { BitConverter.SingleToUInt32Bits(speed), (uint)position, sts };
			return values.SelectMany(v => Enumerable.Range(0, 5).Select(k => (byte)((v >> (7 * (4 - k))) & 0x7F))).ToArray();
		}
	}

	/// <summary>
	/// シリアルポート (または疑似端末) 上の機体群
	/// </summary>
	public class garvetor_device : IDisposable
	{
		public List<garvetor_unit> units;
		private Stream stream;
		private int pty_slave = -1;

		public garvetor_device(params int[] ids)
		{
			units = ids.Select(id => new garvetor_unit(id)).ToList();
		}

		//
		// 応答フレーム : 0xFF, ID, 応答ID, データ, BCC(上位, 下位), 0xFE
		//
		public static byte[] frame(int id, byte res_id, byte[] data)
		{
			byte bcc = (byte)(id ^ res_id);
			foreach (byte b in data)
				bcc ^= b;
			return new byte[] { 0xFF, (byte)id, res_id }.Concat(data).Concat(new byte[] { (byte)(bcc >> 7), (byte)(bcc & 0x7F), 0xFE }).ToArray();
		}

		public void send(byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		//
		// 1行分のコマンド ("cmd args" / "N cmd args", N = 0 はブロードキャスト)
		//
		private void on_line(string line)
		{
			string[] p = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int id;
			byte[] data;

			if (p.Length == 0)
				return;
			if (!int.TryParse(p[0], out id))
			{
				send(frame(0, units[0].execute(p, out data), data));
				return;
			}
			p = p.Skip(1).ToArray();
			if (id == 0)
			{
				foreach (garvetor_unit u in units)
					u.execute(p, out data);
				return;
			}
			garvetor_unit unit = units.Find(u => u.id == id);
			if (unit != null)
				send(frame(id, unit.execute(p, out data), data));
		}

		private void serve()
		{
			StringBuilder line = new StringBuilder();
			byte[] buf = new byte[256];
			try
			{
				for (int n; (n = stream.Read(buf, 0, buf.Length)) > 0;)
				{
					for (int i = 0; i < n; i++)
					{
						if (buf[i] == '\n')
						{
							on_line(line.ToString().Trim());
							line.Clear();
						}
						else
							line.Append((char)buf[i]);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		private void start(Stream s)
		{
			stream = s;
			new Thread(serve) { IsBackground = true }.Start();
		}

		public void open_port(string name)
		{
			SerialPort port = new SerialPort(name, 115200);
			port.Open();
			start(port.BaseStream);
		}

		[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
		[DllImport("libc")] private static extern int grantpt(int fd);
		[DllImport("libc")] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern int ptsname_r(int fd, byte[] buf, IntPtr len);
		[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);

		//
		// 疑似端末を開き、相手側 (/dev/pts/N) のパスを返す
		//
		public string open_pty()
		{
			const int O_RDWR = 2, O_NOCTTY = 0x100;
			int master = posix_openpt(O_RDWR | O_NOCTTY);
			byte[] name = new byte[128];
			if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0 || ptsname_r(master, name, (IntPtr)name.Length) != 0)
				throw new IOException("no pseudo-terminal: " + Marshal.GetLastWin32Error());
			string path = Encoding.ASCII.GetString(name).TrimEnd('\0');

			// 相手側を開いたままにして、構成ツールが閉じても読み続けられるようにする
			pty_slave = open(path, O_RDWR | O_NOCTTY);
			start(new FileStream(new SafeFileHandle((IntPtr)master, true), FileAccess.ReadWrite, 1));
			return path;
		}

		public void Dispose()
		{
			if (pty_slave >= 0)
				close(pty_slave);
			stream?.Dispose();
		}

		public static void Main(string[] args)
		{
			int ignored;
			bool has_port = args.Length > 0 && !int.TryParse(args[0], out ignored);
			int[] ids = args.Skip(has_port ? 1 : 0).Select(int.Parse).ToArray();
			garvetor_device device = new garvetor_device(ids.Length > 0 ? ids : new int[] { 1 });

			if (has_port)
			{
				device.open_port(args[0]);
				Console.WriteLine("serving " + args[0]);
			}
			else
				Console.WriteLine(device.open_pty());
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

/*
 * Holds the state of up to 33 units on one serial link and runs a line-based command protocol with
 * framed binary replies. The static members share one SerialPort, one receive buffer and one
 * "waiting for reply" flag. A polling loop calls send_commands_process to pick a queued broadcast,
 * a unit's queued command or a periodic "sts" poll, and write it with a trailing newline.
 * response_process reads the bytes that have arrived and feeds them to com_data_parse, which
 * frames them between 0xff and 0xfe and passes each frame to on_message, which routes it by
 * address to that unit's parse. create_infos must run before any of this, because the other static
 * members index infos directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;

namespace GARVETOR
{
	/// <summary>
	/// スペシャリチュエータ機体情報を保持するクラス
	/// </summary>
	public class garvetor_information
	{
		//
		// 応答ID
		//
		private const byte DSM_CMD_DEV = 1;
		/// <summary>
		/// These response IDs are compared against byte 2 of a received frame in parse; on_message
		/// also renders frames with ID 2 entirely as hex in command-line mode.
		/// </summary>
		private const byte DSM_CMD_STS = 2;
		private const byte DSM_CMD_GET_CFG = 3;
		private const byte DSM_CMD_GET_DEMO = 4;

		//
		// デバイス情報取得コマンド
		//
		public string devInfo;

		// 基板の種類 / ファーム種別 / バージョン
		public byte v_ctrl;
		/// <summary>
		/// 0xff means no device-info reply has set it yet; parse writes 1 to 4 only when the type
		/// digit matches one of those, otherwise the previous value stays.
		/// </summary>
		public byte v_type = 0xff;
		public byte v_nmos;
		/// <summary>
		/// Set to 0 or 1 by parse from the current-rating code in the device-info string; 0xff
		/// means no recognised code has been seen.
		/// </summary>
		public byte v_mcs = 0xff;
		/// <summary>
		/// Packed as major*10000 + minor*1000 + three-digit revision, so version digits 1, 2 and
		/// 034 give 10000 + 2000 + 34 = 12034.
		/// </summary>
		public int v_ver;

		// EEPROMモード
		public byte v_emod;

		//
		// 情報取得コマンド
		//
		public int snr_valid;		// 負荷検出センサの有無
		public int snr_o_valid;		// 負荷検出センサ（外部）の有無

		//
		// 設定取得コマンド
		//
		public float CUR_MAX;
		/// <summary>
		/// This default and the others in this block are what reset() restores; a configuration
		/// reply overwrites them, and a value that fails to parse falls back to a fixed value in
		/// parse (9600 for bdr, not this 2400).
		/// </summary>
		public uint bdr = 2400;		// 通信速度
		public uint cid = 1;		// CAN-ID
		public uint mcs = 0;		// モータ電流制御モード
		/// <summary>
		/// Filled from the "vol" key of a configuration reply, with 10 used when its value does not
		/// parse as an int.
		/// </summary>
		public int vol;         //アンペール数閾値
        /// <summary>
        /// Filled from the "sps" key of a configuration reply, with 3200 used when its value does
        /// not parse as an int.
        /// </summary>
        public int sps;         //スタート/ストップスピード
		public float spd;			// 速度
		public float acc;			// 加速度
		public float dec;			// 減速度
		public float cra;			// 加速時の電流制限値
		public float crn;			// 定常時の電流制限値
		public float crh;			// 低電流時の電流制限値
		/// <summary>
		/// checkCommand accepts 0 to 9 for each of these start-method values; a configuration reply
		/// stores whatever parses as a uint.
		/// </summary>
		public uint s1f;			// 近点センサ-1 正方向 始動方法
		public uint s1r;			// 近点センサ-1 負方向 始動方法
		public uint s2f;			// 近点センサ-2 正方向 始動方法
		public uint s2r;			// 近点センサ-2 負方向 始動方法
		public uint s3f;			// 近点センサ-3 正方向 始動方法
		public uint s3r;			// 近点センサ-3 負方向 始動方法
		public uint s4f;			// 近点センサ-4 正方向 始動方法
		public uint s4r;			// 近点センサ-4 負方向 始動方法
		public uint s5f;			// 近点センサ-5 正方向 始動方法
		public uint s5r;			// 近点センサ-5 負方向 始動方法
		public uint s6f;			// 近点センサ-6 正方向 始動方法
		public uint s6r;			// 近点センサ-6 負方向 始動方法
		public uint s1;				// センサ1 アクティブレベル
		public uint s2;				// センサ2 アクティブレベル
		public uint s3;				// センサ3 アクティブレベル
		public uint s4;				// センサ4 アクティブレベル
		public uint s5;				// センサ5 アクティブレベル
		public uint s6;				// センサ6 アクティブレベル
		public uint pud;            // パルス入力ダウン
		public uint zmd;            // ゼロ復帰モード
		public uint osv;            // 脱調センサ利用
		public uint snr;            // 外部負荷センサ利用
		public float zsd;			// ゼロ復帰速度
		public int zsp;				// ゼロ復帰オフセット
		public float zcr;			// ゼロ復帰電流
		public int sds;
		public uint msr;            //モーションセンサ-R利用
		public uint msv;            //モーションセンサ-R アクティブレベル
		public uint psr;            //モーションセンサ-P利用
		public uint psv;            //モーションセンサ-R アクティブレベル
		public int sml;             //滑らかな逆ドーン動作時のスピードゼロ点
		public int spl;             //滑らかな逆ドーン動作時の逆転点

		//
		// (EEPROM) エレベーターコントロール設定取得コマンド
		//
		public uint emod;			// エレベーターコントロールモード
		/// <summary>
		/// Like estp below, restored to its default by parse when the reply value does not parse;
		/// ez instead falls back to 0 rather than its default 4.
		/// </summary>
		public uint elns = 1000;	// エレベーターコントロール モータ1回転分の量
		public uint estp = 200;		// エレベーターコントロール モータ停止時間
		public uint erty = 0;		// エレベーターコントロール モータ耐用カウンタ
		public uint edir = 0;		// エレベーターコントロール モータ回転方向
		public uint ez = 4;			// エレベーターコントロール モータ回転方法
		public uint ewr;            // エレベーターコントロール 定期リサイクル
		public float eratio;        // エレベーターコントロール 常時ピストン速度
		public float esds;          // エレベーターコントロール 昇降モータ低速比率

		//
		// (EEPROM) ダンパーパルス設定取得コマンド
		//
		public uint dmd;			// ダンパーパルスモード
		/// <summary>
		/// checkCommand accepts 0 to 60 for this value.
		/// </summary>
		public uint dar;			// ダンパーパルス開閉周期
		public uint pas;			// ポンプ動作設定

		//
		// ダンパーパルス投入 / 排出動作時間設定
		//
		public int indraftVol;						// 強風時間
		public int drainVol;						// 排水時間

		//
		// デモパターン取得コマンド
		//
		public int demo_size = 0;
		/// <summary>
		/// Fixed at 16 slots; the demo reply handler stores the i-th space-separated token after
		/// the size field at index i-1.
		/// </summary>
		public string[] demo_infos = new string[16];
		/// <summary>
		/// Set true by parse when a demo reply with a positive size arrives; nothing in this class
		/// sets it back to false.
		/// </summary>
		public bool flag_demo_upate;

		/// <summary>
		/// Used both when tmr is built and in resetTimer, in whatever unit GarvetorTimer works in.
		/// </summary>
		public static int UPDATE_PERIOD = 5000;
		/// <summary>
		/// Per-unit timer that spaces out the automatic "sts" polls for this unit.
		/// </summary>
		private GarvetorTimer tmr = new GarvetorTimer(UPDATE_PERIOD);
		/// <summary>
		/// send_commands_process calls resetTimer right before queuing an "sts" poll, so each unit
		/// is polled at most once per UPDATE_PERIOD.
		/// </summary>
		public bool isCanUpdate()
		{
			return tmr.isTimeout();
		}

		public void resetTimer()
		{
			tmr.start(UPDATE_PERIOD);
		}

		//
		// シミュレータ（下記のコマンド以外で発行される機体制御用情報）
		//
		public uint res = 1000;		// モータ１回転分の移動量
		/// <summary>
		/// Decoded from the 5-byte group at offset 3 of a status reply.
		/// </summary>
		public float curSpd;		// 現在速度
		public int curPos;			// 現在位置
		/// <summary>
		/// parse treats bit 0x200 of this value as "the last command was rejected".
		/// </summary>
		public uint status;			// 状態ビット

		//
		// 外部入力ソフトの為に
		//
		public int _CID;
		/// <summary>
		/// Set by checkCommand from a valid "pos N" command before the command is even sent.
		/// </summary>
		public int targetPos;

		/// <summary>
		/// Set true after a configuration reply is parsed; reset() does not clear it.
		/// </summary>
		public bool isCfg
		{
			get;
			set;
		}

		//
		// アレイ
		//
		private static garvetor_information[] infos = new garvetor_information[33];
		/// <summary>
		/// Round-robin cursor over units 0 to 32; send_commands_process serves one unit per call
		/// and wraps after 32.
		/// </summary>
		public static int garvetorIndex = 0;
		public static int baudrate = 9600;
        private static System.IO.Ports.SerialPort com_port = new System.IO.Ports.SerialPort();
		/// <summary>
		/// One shared reply timeout for the single outstanding command, restarted on each send and
		/// again when a frame reaches its third byte.
		/// </summary>
		private static GarvetorTimer waitResTimer = new GarvetorTimer(1000000);

		/// <summary>
		/// Valid for 0 to 32; returns null for any slot until create_infos has run.
		/// </summary>
		public static garvetor_information get_info(int index)
		{
			return infos[index];
		}

		/// <summary>
		/// Fills all 33 slots with fresh objects, discarding any existing state in them.
		/// </summary>
		public static void create_infos()
		{
			for (int cnt = 0; cnt < 33; cnt++)
			{
				infos[cnt] = new garvetor_information();
				infos[cnt].init_demo();
			}
		}

		public void init_demo()
		{
			clear_demo_node();
		}

		public void clear_demo_node()
		{
			demo_size = 0;
			for (int i = 0; i < 16; i++)
				demo_infos[i] = null;
		}

		/// <summary>
		/// Restores only part of the fields: s4f to s6r, the sensor levels, the elevator settings
		/// and isCfg keep their values, and demo_size is zeroed without clearing the demo_infos
		/// entries.
		/// </summary>
		public void reset()
		{
			this.devInfo = null;
			this.bdr = 2400;
			this.cid = 1;
			this.mcs = 0;
			this.spd = 0;
			this.acc = 0;
			this.dec = 0;
			this.cra = 0;
			this.crn = 0;
			this.crh = 0;
			this.s1f = 0;
			this.s1r = 0;
			this.s2f = 0;
			this.s2r = 0;
			this.s3f = 0;
			this.s3r = 0;
			this.zmd = 0;
			this.osv = 0;
			this.snr = 0;
			this.zsd = 0;
			this.zsp = 0;
			this.dmd = 0;
			this.dar = 0;
			this.pas = 0;
			this.res = 1000;
			this.curSpd = 0;
			this.curPos = 0;
			this.status = 0;
			this.targetPos = 0;
			this.demo_size = 0;
		}

		/// <summary>
		/// The one port shared by every unit; opening, closing and baud rate are handled outside
		/// this class.
		/// </summary>
		public static System.IO.Ports.SerialPort comPort
		{
			get { return com_port; }
		}

        //
        // コマンド送信
        //
		private static void _sendCmd(string cmd, bool flgWaitRes)
		{
			// When the port is closed nothing is written and no shared state changes, so the
			// caller's waiting flag stays as it was.
			if (comPort.IsOpen)
			{
				try
				{
					//
					// Time out to Wait response #0606 V01_5
					//
					long wt = 200000 + (1000000 * (cmd.Length + 3) / comPort.BaudRate);
					string[] splitCmd = cmd.Split(' ');
					// A plain "sav" or an addressed one such as "3 sav" gets an extra 1000000 of
					// wait on top of the computed value.
					if (String.Equals("sav", cmd))
					{
						wt += 1000000;
					}
					else if ((splitCmd.Length > 1) && String.Equals("sav", splitCmd[1]))
					{
						wt += 1000000;
					}
					// The newline marks the end of the command line for the device.
					comPort.Write(cmd + "\n");
					// cmdString keeps the text for status messages, and resString is cleared so
					// the command-line display shows only the coming reply.
					cmdString = cmd;
					resString = "";
					waitResTimer.start(wt);
					// Broadcasts pass false here, so the next command can go out on the following
					// call without waiting; an exception from Write skips all of these
					// assignments.
					flagWaitingRes = flgWaitRes;
				}
				catch
				{
				}
			}
		}

		//
		// (static)通信データ解析（１バイトずつ処理）
		//
		public static void com_data_parse(byte data)
		{
			// 0xff always starts a new frame and drops any partial bytes collected before it.
			if (data == 0xff)
			{
				recieveBufferSize = 0;
				recieveBuffer[recieveBufferSize++] = data;
			}
			else if (recieveBufferSize >= recieveBuffer.Length)
			{
				// 終端を受信しないままバッファが一杯になった場合はフレームを破棄
				recieveBufferSize = 0;
			}
			else if (data == 0xfe)
			{
				// 0xfe ends a frame and on_message receives the buffer including both marker
				// bytes; the size is left as is until the next 0xff resets it.
				recieveBuffer[recieveBufferSize++] = data;
				on_message(recieveBuffer, recieveBufferSize);
			}
			else
			{
				// Any other byte is payload; a frame that fills all 1024 bytes without an end
				// marker is dropped by the branch above.
				recieveBuffer[recieveBufferSize++] = data;
			}

			//
			// 受信文字数が途中なのに何も受信しなかった場合
			//
			if (recieveBufferSize == 3)
			{
				// Once start, address and response ID have arrived, the reply timer is restarted
				// with 2000000 so the rest of a long frame has time to come in.
				waitResTimer.start(2000000);
			}
		}

        //
        // (Static)応答コマンド処理
        //
		public static void on_message(byte[] res, int size)
		{
			// Each call handles one complete frame, from the 0xff at index 0 to the 0xfe at index
			// size-1.
			if (res != null)
			{
				if (cmdMode == CMD_MODE_CMDLINE)
				{
					// Builds the command-line view: bytes 0 to 2 and the last three bytes in hex,
					// payload bytes as characters, and status frames entirely in hex; FF 01 03 'b'
					// 'd' 'r' C1 C2 FE gives "FF 01 03 bdr C1 C2 FE ".
					StringBuilder sb = new StringBuilder();

					for (int i = 0; i < size; i++)
					{
						if ((i >= 3) && (i <= size - 4) && (res[2] != DSM_CMD_STS))
						{
							sb.Append((char)res[i]);
							if (i == size - 4)
								sb.Append(' ');
						}
						else
						{
							sb.AppendFormat("{0:X2} ", res[i]);
						}
					}

					resString = sb.ToString();
				}

				// Byte 1 is the unit address; a frame addressed above 32 is not parsed but still
				// ends the wait and is counted.
				if ((res[1] >= 0) && (res[1] <= 32))
				{
					infos[res[1]].parse(res, size);
				}
				// Any complete frame releases the single outstanding-request slot, whichever unit
				// it came from.
				flagWaitingRes = false;

				// Counts received frames, not sent commands.
				commandCnt++;
			}
		}

		//
		// ブロードキャスト送信データ
		//
		public static List<string>	broadcastList = new List<string>();

		//
		// ブロードキャスト送信対象コマンド
		//  ※送信対象機体は個別コマンド末尾の" channel"で決定
		//
		public static void sendBroadcast(string bc)
		{
			// Locked because send_commands_process removes entries from this list on the polling
			// side.
			lock (broadcastList)
			{
				broadcastList.Add(bc);
			}
		}

		//
		// コマンドおよび応答をを非同期処理で実施
		//
		private static garvetor_information cmdGarvetorObject = null;
		private static int retryCnt = 0;
		/// <summary>
		/// 1024 bytes is the largest frame com_data_parse will assemble before dropping it.
		/// </summary>
		private static byte[] recieveBuffer = new byte[1024];
		private static int recieveBufferSize = 0;
		private static List<byte[]> reslist = new List<byte[]>();
		/// <summary>
		/// Incremented each time the reply timer expires while a reply is still awaited.
		/// </summary>
		public static ulong noResCnt = 0;
		public static ulong commandCnt = 0;

		/// <summary>
		/// Only one command may be outstanding across all units; send_commands_process sends
		/// nothing new while this is true.
		/// </summary>
		private static bool flagWaitingRes = false;

		/// <summary>
		/// 0 selects RS232 and 1 selects RS485; checkCommand only recognises the "cid" setting in
		/// RS485 mode.
		/// </summary>
		public static int commMode
		{
			get;
			set;
		}

		private const int COMM_MODE_RS232 = 0;
		private const int COMM_MODE_RS485 = 1;

		/// <summary>
		/// In NORMAL mode units with device info get periodic "sts" polls; in CMDLINE mode
		/// on_message fills resString with a readable form of each frame.
		/// </summary>
		public static int cmdMode
		{
			get;
			set;
		}

		public const int CMD_MODE_NORMAL = 0;
		public const int CMD_MODE_CMDLINE = 1;

		public static string cmdString
		{
			get;
			set;
		}

		/// <summary>
		/// Error text for the user; statusMode is set to 2 whenever parse or the timeout path
		/// writes an error here.
		/// </summary>
		public static string statusString
		{
			get;
			set;
		}

		public static int statusMode
		{
			get;
			set;
		}

		public static string resString
		{
			get;
			set;
		}

		//
		// 並列処理：応答受信
		//
		public static void response_process()
		{
			// Read from Serial port
			try
			{
				// Drains everything currently buffered and parses it byte by byte; read errors are
				// swallowed so the polling loop keeps running.
				if (comPort.BytesToRead > 0)
				{
					byte[] data = new byte[comPort.BytesToRead];
					comPort.Read(data, 0, data.Length);

					// Check received message;
					foreach (byte b in data)
					{
						garvetor_information.com_data_parse(b);
					}
				}
			}
			catch
			{
				;
			}

			//
			// リストの先頭を取り出す
			//
			lock (reslist)
			{
				// Discards at most one entry per call from the front of reslist.
				if (reslist.Count > 0)
				{
					reslist.RemoveAt(0);
				}
			}
		}

		//
		// 並列処理：コマンド送信
		//
		public static void send_commands_process()
		{
			// A new command is chosen only when no reply is awaited; otherwise the call only
			// watches for a closed port or a timeout.
			if (!flagWaitingRes)
			{
				string cmd = null;
				bool flgWaitRes = true;

				// Broadcasts take priority over every unit's queue and are sent without waiting
				// for a reply.
				if (broadcastList.Count > 0)
				{
					// ブロードキャスト対象コマンドがリストに存在
					lock (broadcastList)
					{
						cmd = broadcastList[0];
						broadcastList.RemoveAt(0);
						flgWaitRes = false;
					}
				}
				else
				{
					// Only the unit at the cursor is served, so a queued command can wait up to 33
					// calls before its unit's turn comes.
					cmd = infos[garvetorIndex].getCommand(garvetorIndex);

					if (cmd == null)
					{
						// An automatic "sts" poll is generated only in NORMAL mode, after this
						// unit has answered a device-info request, and once its update timer has
						// run out.
						if ((cmdMode == CMD_MODE_NORMAL) && (infos[garvetorIndex].devInfo != null) && infos[garvetorIndex].isCanUpdate())
						{
							infos[garvetorIndex].resetTimer();
							cmd = infos[garvetorIndex].getCommandSts(garvetorIndex);
							cmdGarvetorObject = infos[garvetorIndex];
						}
					}
					else
					{

						cmdGarvetorObject = infos[garvetorIndex];

					}

					// The cursor advances even when nothing was sent for this unit.
					garvetorIndex++;

					if (garvetorIndex > 32)
					{
						garvetorIndex = 0;
					}
				}

				// When nothing was found to send, the call ends without touching the timer or the
				// waiting flag.
				if (cmd != null)
				{
					_sendCmd(cmd, flgWaitRes);
					retryCnt = 0;
					return;
				}
			}
			else
			{
				// If the port closes while a reply is awaited, the wait is dropped so commands can
				// flow again once it is reopened.
				if (comPort.IsOpen == false)
				{
					// 予期しないタイミングで、シリアルポートが閉じられた
					flagWaitingRes = false;
					cmdString = null;
					resString = "";
				}
				else
				if (waitResTimer.isTimeout())
				{
					retryCnt++;
					// Each expiry adds one to both counters before the retry check.
					noResCnt++;

					if (retryCnt < 1)
					{
						_sendCmd(cmdString, true);
						return;
					}
					else
					{
						// Reports the unanswered command and frees the outstanding-request slot so
						// the next queued command can be sent.
						statusString = "no response ... command : " + cmdString;
						statusMode = 2;

						waitResTimer.stop();
						flagWaitingRes = false;
					}
				}
			}
		}

        //
        // コマンドをparse
        //
		public void parse(byte[] res, int res_size)
		{
			// A frame that fails the check leaves every field of this unit unchanged.
			if (!bcc_checksum(res, res_size))
			{
				statusString = "wrong response : bcc checksum error.";
				statusMode = 2;
				return;
			}
			//
			// 応答ID
			//
			byte resId = res[2];

			//
			// 応答ID毎に解析
			//
			switch (resId)
			{
				case DSM_CMD_DEV:		// デバイス情報応答
					{
						// The payload runs from index 3 for size-6 bytes, which skips start,
						// address, response ID, the two check bytes and the end marker.
						devInfo = System.Text.Encoding.Default.GetString(res, 3, res_size - 6);

						int cnt = 0;
						this.CUR_MAX = 0;

						// An optional "VCTRL" prefix shifts every later field by one; v_ctrl is
						// set to 1 here but is not cleared when the prefix is absent.
						if ("VCTRL".Equals(devInfo.Substring(0, 5)))
						{
							v_ctrl = 1;

							cnt = 1;
						}

						// The type digit sits at index 5, or 6 with the prefix.
						cnt += 5;

						if ("1".Equals(devInfo.Substring(cnt, 1)))
						{
							v_type = 1;
						}
						else
						if ("2".Equals(devInfo.Substring(cnt, 1)))
						{
							v_type = 2;
						}
						else
						if ("3".Equals(devInfo.Substring(cnt, 1)))
						{
							v_type = 3;
						}
						else
						if ("4".Equals(devInfo.Substring(cnt, 1)))
						{
							v_type = 4;
						}

						// After the type digit an optional "E" sets v_nmos and shifts the
						// following fields one more place.
						cnt += 2;

						if ("E".Equals(devInfo.Substring(cnt, 1)))
						{
							v_nmos = 1;

							cnt += 1;
						}
						else
						{
							v_nmos = 0;
						}

						// Without prefix or "E" the current code is at index 8 to 10; with "E" it
						// is at 9 to 11.
						cnt += 1;
						// 2.5 A units get v_mcs 0 only when v_type is below 3; any unlisted code
						// leaves CUR_MAX at 0, which makes checkCommand reject every positive cra,
						// crn or crh.
						if ("025".Equals(devInfo.Substring(cnt, 3)))
						{
							this.CUR_MAX = 2.5f;

							if (v_type < 3)
							{
								v_mcs = 0;
							}
							else
							{
								v_mcs = 1;
							}
						}
						else
						if ("045".Equals(devInfo.Substring(cnt, 3)))
						{
							this.CUR_MAX = 4.5f;
							v_mcs = 1;
						}
						else
						if ("080".Equals(devInfo.Substring(cnt, 3)))
						{
							this.CUR_MAX = 8;
							v_mcs = 1;
						}
						else
						if ("010".Equals(devInfo.Substring(cnt, 3)))
						{
							this.CUR_MAX = 1;
							v_mcs = 1;
						}

						// With no prefix and no "E" the version digits come at 13, 15 and 17 to
						// 19; a short or non-numeric string throws here, and parse does not catch
						// it.
						cnt += 5;
						int mj = int.Parse(devInfo.Substring(cnt, 1));
						int mn = int.Parse(devInfo.Substring(cnt + 2, 1));
						int rv = int.Parse(devInfo.Substring(cnt + 4, 3));

						// Major 1, minor 2 and revision 034 give 10000 + 2000 + 34 = 12034.
						v_ver = (mj * 10000 + mn * 1000 + rv);

					}
					break;

				case DSM_CMD_STS:		// 情報取得（シミュレータ）
					{
						//速度
						byte[] tmp_byte = new byte[5];
						Buffer.BlockCopy(res, 3, tmp_byte, 0, 5);
						this.curSpd = this.convertFloat(tmp_byte);

						//位置
						Buffer.BlockCopy(res, 8, tmp_byte, 0, 5);
						this.curPos = this.convertInt(tmp_byte);

						//状態
						Buffer.BlockCopy(res, 13, tmp_byte, 0, 5);
						this.status = this.convertUint(tmp_byte);

						// The speed, position and status are stored before this check, so a
						// rejected command still updates them.
						if ((this.status & 0x200u) == 0x200u)
						{
							statusString = "wrong command : " + cmdString;
							statusMode = 2;
							return;
						}
					}
					break;

				case DSM_CMD_GET_CFG:		// 設定取得
					{
						// Configuration replies are space-separated key=value tokens; keys are
						// matched case-sensitively and unknown keys are ignored.
						string gv = System.Text.Encoding.Default.GetString(res, 3, res_size - 6);

						string[] sp = gv.Split(' ');

						foreach (string s in sp)
						{
							// A token without "=" makes kv[1] throw inside that key's try, so the
							// field gets its fallback value.
							string[] kv = s.Split('=');

							if ("bdr".Equals(kv[0]))
							{
								try
								{
									this.bdr = uint.Parse(kv[1]);
								}
								catch
								{
									this.bdr = 9600;
								}
							}
							else
							if ("cid".Equals(kv[0]))
							{
								try
								{
									this.cid = uint.Parse(kv[1]);
								}
								catch
								{
									this.cid = 1;
								}
							}
							else
							if ("mcs".Equals(kv[0]))
							{
								try
								{
									this.mcs = uint.Parse(kv[1]);
								}
								catch
								{
									this.mcs = 0;
								}
							}
                            else
                            if ("vol".Equals(kv[0]))
                            {
                                try
                                {
                                    this.vol = int.Parse(kv[1]);
                                }
                                catch
                                {
                                    this.vol = 10;
                                }
                            }
                            else
                            if ("sps".Equals(kv[0]))
                            {
                                try
                                {
                                    this.sps = int.Parse(kv[1]);
                                }
                                catch
                                {
                                    this.sps = 3200;
                                }
                            }
                            else
                            if ("spd".Equals(kv[0]))
                            {
                                try
                                {
                                    this.spd = float.Parse(kv[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    this.spd = 0;
                                }
                            }
                            else
							if ("acc".Equals(kv[0]))
							{
								try
								{
									this.acc = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.acc = 0;
								}
							}
							else
							if ("dec".Equals(kv[0]))
							{
								try
								{
									this.dec = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.dec = 0;
								}
							}
							else
							if ("cra".Equals(kv[0]))
							{
								try
								{
									this.cra = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.cra = 0;
								}
							}
							else
							if ("crn".Equals(kv[0]))
							{
								try
								{
									this.crn = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.crn = 0;
								}
							}
							else
							if ("crh".Equals(kv[0]))
							{
								try
								{
									this.crh = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.crh = 0;
								}
							}
							else
							if ("s1f".Equals(kv[0]))
							{
								try
								{
									this.s1f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s1f = 0;
								}
							}
							else
							if ("s1r".Equals(kv[0]))
							{
								try
								{
									this.s1r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s1r = 0;
								}
							}
							else
							if ("s2f".Equals(kv[0]))
							{
								try
								{
									this.s2f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s2f = 0;
								}
							}
							else
							if ("s2r".Equals(kv[0]))
							{
								try
								{
									this.s2r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s2r = 0;
								}
							}
							else
							if ("s3f".Equals(kv[0]))
							{
								try
								{
									this.s3f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s3f = 0;
								}
							}
							else
							if ("s3r".Equals(kv[0]))
							{
								try
								{
									this.s3r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s3r = 0;
								}
							}
							else
							if ("s4f".Equals(kv[0]))
							{
								try
								{
									this.s4f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s4f = 0;
								}
							}
							else
							if ("s4r".Equals(kv[0]))
							{
								try
								{
									this.s4r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s4r = 0;
								}
							}
							else
							if ("s5f".Equals(kv[0]))
							{
								try
								{
									this.s5f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s5f = 0;
								}
							}
							else
							if ("s5r".Equals(kv[0]))
							{
								try
								{
									this.s5r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s5r = 0;
								}
							}
							else
							if ("s6f".Equals(kv[0]))
							{
								try
								{
									this.s6f = uint.Parse(kv[1]);
								}
								catch
								{
									this.s6f = 0;
								}
							}
							else
							if ("s6r".Equals(kv[0]))
							{
								try
								{
									this.s6r = uint.Parse(kv[1]);
								}
								catch
								{
									this.s6r = 0;
								}
							}
							else
							if ("s3".Equals(kv[0]))
							{
								try
								{
									this.s3 = uint.Parse(kv[1]);
								}
								catch
								{
									this.s3 = 0;
								}
							}
							else
							if ("s4".Equals(kv[0]))
							{
								try
								{
									this.s4 = uint.Parse(kv[1]);
								}
								catch
								{
									this.s4 = 0;
								}
							}
							else
							if ("s5".Equals(kv[0]))
							{
								try
								{
									this.s5 = uint.Parse(kv[1]);
								}
								catch
								{
									this.s5 = 0;
								}
							}
							else
							if ("s6".Equals(kv[0]))
							{
								try
								{
									this.s6 = uint.Parse(kv[1]);
								}
								catch
								{
									this.s6 = 0;
								}
							}
							else
							if ("pud".Equals(kv[0]))
							{
								try
								{
									this.pud = uint.Parse(kv[1]);
								}
								catch
								{
									this.pud = 0;
								}
							}
							else
							if ("zmd".Equals(kv[0]))
							{
								try
								{
									this.zmd = uint.Parse(kv[1]);
								}
								catch
								{
									this.zmd = 0;
								}
							}
							else
							if ("osv".Equals(kv[0]))
							{
								try
								{
									this.osv = uint.Parse(kv[1]);
								}
								catch
								{
									this.osv = 0;
								}
							}
							else
							if ("snr".Equals(kv[0]))
							{
								try
								{
									this.snr = uint.Parse(kv[1]);
								}
								catch
								{
									this.snr = 0;
								}
							}
							else
							if ("zsd".Equals(kv[0]))
							{
								try
								{
									this.zsd = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.zsd = 0;
								}
							}
							else
							if ("zsp".Equals(kv[0]))
							{
								try
								{
									this.zsp = int.Parse(kv[1]);
								}
								catch
								{
									this.zsp = 0;
								}
							}
							else
							if ("zcr".Equals(kv[0]))
							{
								try
								{
									this.zcr = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.zcr = 0;
								}
							}
							else
							if ("sds".Equals(kv[0]))
							{
								try
								{
									this.sds = int.Parse(kv[1]);
								}
								catch
								{
									this.sds = 0;
								}
							}
							else
							if ("msr".Equals(kv[0]))
							{
								try
								{
									this.msr = uint.Parse(kv[1]);
								}
								catch
								{
									this.msr = 0;
								}
							}
							else
							if ("msv".Equals(kv[0]))
							{
								try
								{
									this.msv = uint.Parse(kv[1]);
								}
								catch
								{
									this.msv = 0;
								}
							}
							else
							if ("psr".Equals(kv[0]))
							{
								try
								{
									this.psr = uint.Parse(kv[1]);
								}
								catch
								{
									this.psr = 0;
								}
							}
							else
							if ("psv".Equals(kv[0]))
							{
								try
								{
									this.psv = uint.Parse(kv[1]);
								}
								catch
								{
									this.psv = 0;
								}
							}
							else
							if ("emod".Equals(kv[0]))
							{
								try
								{
									this.emod = uint.Parse(kv[1]);
									// v_emod mirrors emod cut down to its low byte, and is left
									// unchanged when emod fails to parse.
									this.v_emod = (byte)this.emod;
								}
								catch
								{
									this.emod = 0;
								}
							}
							else
							if ("elns".Equals(kv[0]))
							{
								try
								{
									this.elns = uint.Parse(kv[1]);
								}
								catch
								{
									this.elns = 1000;
								}
							}
							else
							if ("estp".Equals(kv[0]))
							{
								try
								{
									this.estp = uint.Parse(kv[1]);
								}
								catch
								{
									this.estp = 200;
								}
							}
							else
							if ("erty".Equals(kv[0]))
							{
								try
								{
									this.erty = uint.Parse(kv[1]);
								}
								catch
								{
									this.erty = 0;
								}
							}
							else
							if ("edir".Equals(kv[0]))
							{
								try
								{
									this.edir = uint.Parse(kv[1]);
								}
								catch
								{
									this.edir = 0;
								}
							}
							else
							if ("ez".Equals(kv[0]))
							{
								try
								{
									this.ez = uint.Parse(kv[1]);
								}
								catch
								{
									this.ez = 0;
								}
							}
							else
							if ("ewr".Equals(kv[0]))
							{
								try
								{
									this.ewr = uint.Parse(kv[1]);
								}
								catch
								{
									this.ewr = 0;
								}
							}
							else
							if ("eratio".Equals(kv[0]))
							{
								try
								{
									this.eratio = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.eratio = 0;
								}
							}
							else
							if ("esds".Equals(kv[0]))
							{
								try
								{
									this.esds = float.Parse(kv[1], CultureInfo.InvariantCulture);
								}
								catch
								{
									this.esds = 0;
								}
							}
							else
							if ("dmd".Equals(kv[0]))
							{
								try
								{
									this.dmd = uint.Parse(kv[1]);
								}
								catch
								{
									this.dmd = 0;
								}
							}
							else
							if ("dar".Equals(kv[0]))
							{
								try
								{
									this.dar = uint.Parse(kv[1]);
								}
								catch
								{
									this.dar = 0;
								}
							}
							else
							if ("pas".Equals(kv[0]))
							{
								try
								{
									this.pas = uint.Parse(kv[1]);
								}
								catch
								{
									this.pas = 0;
								}
							}
							else
							if ("res".Equals(kv[0]))
							{
								try
								{
									this.res = uint.Parse(kv[1]);
								}
								catch
								{
									this.res = 1000;
								}
							}
						}

						// Marked as configured even when some values fell back to their defaults.
						isCfg = true;

					}
					break;

				case DSM_CMD_GET_DEMO:		// デモパターン応答
					{
						// The first token must be "size=N"; each later token keeps the text
						// between its first "(" and the next ")", so "size=2 a(10,20) b(30)"
						// stores "10,20" and "30" with demo_size 2.
						string gv = System.Text.Encoding.Default.GetString(res, 3, res_size - 6);

						string[] sp = gv.Split(' ');
						string[] kv = sp[0].Split('=');

						int len = 0;

						if ("size".Equals(kv[0]))
						{
							try
							{
								len = int.Parse(kv[1]);
							}
							catch
							{
							}

							// The list is cleared whenever the size key is present, even when N
							// fails to parse and nothing is stored afterwards.
							clear_demo_node();

							if (len > 0)
							{
								for (int i = 1; i < sp.Length; i++)
								{
									// Tokens of one character or less leave a null slot but still
									// take up their index.
									if (sp[i].Length > 1)
									{
										string[] d = sp[i].Split('(');
										d = d[1].Split(')');

										this.demo_infos[i - 1] = d[0];
									}

									// demo_size is set to the announced N, not to the number of
									// tokens actually stored.
									this.demo_size = len;

								}

								flag_demo_upate = true;
							}
						}
					}
					break;
			}
		}


		//
		//グループ毎に命令を格納しておくリスト
		//
		private List<string> cmdList = new List<string>();

		//
		// コマンド送信
		//
		public bool sendCommand(string cmd)
		{
			// A null or empty command is not queued and returns false; any other command is queued
			// even when checkCommand rejects it.
			bool ret = false;

			if (cmd != null && !"".Equals(cmd))
			{
				ret = checkCommand(cmd);

				lock (cmdList)
				{
					cmdList.Add(cmd);
				}
			}

			return ret;
		}

		//
		// コマンドパーサ
		//
		private bool checkCommand(string cmd)
		{
			bool chk = true;

			// Checks a lowercased copy split on single spaces; the text queued by sendCommand
			// keeps its original case.
			string[] param = cmd.ToLower().Split(' ');

			if (param.Length > 0)
			{
				// These keywords need no parameters, so any arguments after them are accepted
				// without checks.
				if ("dev".Equals(param[0]))
				{
				}
				else
				if ("org".Equals(param[0]))
				{
				}
				else
				if ("mov".Equals(param[0]))
				{
				}
				else
				if ("stp".Equals(param[0]))
				{
				}
				else
				if ("pos".Equals(param[0]))
				{
					try
					{
						// int.Parse already rejects values outside the int range; the explicit
						// bound only adds int.MinValue to the rejected values.
						int val = int.Parse(param[1]);
						if (val < -2147483647 || val > int.MaxValue)
						{
							chk = false;
						}
						else
						{
							this.targetPos = val;
						}
					}
					catch
					{
						chk = false;
					}

				}
				else
				if ("ena".Equals(param[0]))
				{
				}
				else
				if ("off".Equals(param[0]))
				{
				}
				else
				if ("action".Equals(param[0]))
				{
					// A bare "action" and "action clear" are accepted; only "action add" has its
					// key=value parameters checked, and other subcommands and keys pass.
					if (param.Length == 1)
					{
					}
					else
					if ("clear".Equals(param[1]))
					{
					}
					else
					if ("add".Equals(param[1]))
					{
						for (int i = 2; i < param.Length; i++)
						{
							string[] ac = param[i].Split('=');

							if (ac.Length == 2)
							{
								if ("pos".Equals(ac[0]))
								{
									try
									{
										int val = int.Parse(ac[1]);
										if (val < -2147483647 || val > int.MaxValue)
										{
											chk = false;
										}
									}
									catch
									{
										chk = false;
									}
								}
								else
								if ("spd".Equals(ac[0]))
								{
									try
									{
										float val = float.Parse(ac[1], CultureInfo.InvariantCulture);
										// Speeds are limited to plus or minus 192000, and
										// acceleration and deceleration below to 0 to 192000000.
										if (val < -192000 || val > 192000)
										{
											chk = false;
										}
									}
									catch
									{
										chk = false;
									}
								}
								else
								if ("acc".Equals(ac[0]))
								{
									try
									{
										float val = float.Parse(ac[1], CultureInfo.InvariantCulture);
										if (val < 0 || val > 192000000)
										{
											chk = false;
										}
									}
									catch
									{
										chk = false;
									}
								}
								else
								if ("dec".Equals(ac[0]))
								{
									try
									{
										float val = float.Parse(ac[1], CultureInfo.InvariantCulture);
										if (val < 0 || val > 192000000)
										{
											chk = false;
										}
									}
									catch
									{
										chk = false;
									}
								}
							}
						}
					}
				}
				else
				if ("sts".Equals(param[0]))
				{
				}
				else
				if ("cfg".Equals(param[0]))
				{
					// Each valid cfg value is written to this object's fields at once, before the
					// device has confirmed it; tokens without exactly one "=" and unknown keys are
					// skipped without failing.
					for (int i = 1; i < param.Length; i++)
					{
						string[] cfg = param[i].Split('=');

						if (cfg.Length == 2)
						{
							if ("bdr".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									// RS232 and RS485 use the same 2400 to 921600 range; continue
									// leaves this token and moves on to the next one.
									if (commMode == garvetor_information.COMM_MODE_RS485) //RS485
									{
										if (val < 2400 || val > 921600)
										{
											chk = false;
											continue;
										}
									}
									else if (commMode == garvetor_information.COMM_MODE_RS232)
									{
										if (val < 2400 || val > 921600)
										{
											chk = false;
											continue;
										}
									}
									this.bdr = val;
								}
								catch
								{
									chk = false;
								}
							}
							else
							if (commMode == garvetor_information.COMM_MODE_RS485 && "cid".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 1 || val > 32)
									{
										chk = false;
									}
									else
									{
										this.cid = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("mcs".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 8)
									{
										chk = false;
									}
									else
									{
										this.mcs = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("spd".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < -192000 || val > 192000)
									{
										chk = false;
									}
									else
									{
										this.spd = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("acc".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < 0 || val > 192000000)
									{
										chk = false;
									}
									else
									{
										this.acc = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("dec".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < 0 || val > 192000000)
									{
										chk = false;
									}
									else
									{
										this.dec = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("cra".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									// Current limits are capped by CUR_MAX from the device-info
									// reply.
									if (val < 0 || val > CUR_MAX)
									{
										chk = false;
									}
									else
									{
										this.cra = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("crn".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < 0 || val > CUR_MAX)
									{
										chk = false;
									}
									else
									{
										this.crn = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("crh".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < 0 || val > CUR_MAX)
									{
										chk = false;
									}
									else
									{
										this.crh = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s1f".Equals(cfg[0]))
							{
								// Each start-method value must be 0 to 9.
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s1f = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s1r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s1r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s2f".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s2f = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s2r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s2r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s3f".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s3f = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s3r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s3r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s4f".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s4f = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s4r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s4r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s5f".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s5f = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s5r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s5r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s6f".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s6f = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s6r".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 9)
									{
										chk = false;
									}
									else
									{
										this.s6r = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s3".Equals(cfg[0]))
							{
								// Sensor active levels must be 0 or 1.
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.s3 = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s4".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.s4 = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s5".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.s5 = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("s6".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.s6 = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("pud".Equals(cfg[0]))
							{
								try
								{
									// Any value that parses as a uint is accepted for pud.
									uint val = uint.Parse(cfg[1]);
									this.pud = val;
								}
								catch
								{
									chk = false;
								}
							}
							else

							if ("zmd".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									// Valid ranges here: zmd 0 to 4, osv 0 or 1, snr 0 to 5, zsd
									// plus or minus 192000, dmd 0 or 1, dar 0 to 60.
									if (val < 0 || val > 4)
									{
										chk = false;
									}
									else
									{
										this.zmd = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("osv".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.osv = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("snr".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 5)
									{
										chk = false;
									}
									else
									{
										this.snr = val;
									}

								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("zsd".Equals(cfg[0]))
							{
								try
								{
									float val = float.Parse(cfg[1], CultureInfo.InvariantCulture);
									if (val < -192000 || val > 192000)
									{
										chk = false;
									}
									else
									{
										this.zsd = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("zsp".Equals(cfg[0]))
							{
								try
								{
									int val = int.Parse(cfg[1]);
									if (val < -2147483647 || val > int.MaxValue)
									{
										chk = false;
									}
									else
									{
										this.zsp = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("dmd".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 1)
									{
										chk = false;
									}
									else
									{
										this.dmd = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
							else
							if ("dar".Equals(cfg[0]))
							{
								try
								{
									uint val = uint.Parse(cfg[1]);
									if (val < 0 || val > 60)
									{
										chk = false;
									}
									else
									{
										this.dar = val;
									}
								}
								catch
								{
									chk = false;
								}
							}
						}
					}

				}
				else
				if ("sav".Equals(param[0]))
				{
				}
				else
				if ("zero".Equals(param[0]))
				{
					// "zero" is valid only when it is followed by "start" or "stop".
					if (param.Length < 2 || (!"start".Equals(param[1]) && !"stop".Equals(param[1])))
					{
						chk = false;
					}
				}
				else
				{
					// Any unrecognised keyword fails the check, though sendCommand still queues
					// the command.
					chk = false;
				}
			}
			else
			{
				chk = false;
			}

			return chk;
		}

		//
		// コマンド取得
		//
		public string getCommand(int index)
		{
			string ret = null;

			// Count is checked again inside the lock because another thread may remove or add
			// entries between the two checks.
			if (cmdList.Count > 0)
			{
				lock (cmdList)
				{
					if (cmdList.Count > 0)
					{
						// Unit 0 gets the bare command; others get their address in front, so
						// "mov" for unit 5 becomes "5 mov".
						if (index == 0)
						{
							ret = cmdList[0];
						}
						else
						{
							ret = index + " " + cmdList[0];
						}
						// Takes the oldest command first, so each unit's commands go out in the
						// order they were queued.
						cmdList.RemoveAt(0);
					}
				}
			}

			return ret;
		}

		//
		// コマンド作成
		//
		public string getCommandSts(int index)
		{
			// Same addressing rule as getCommand: "sts" for unit 0, "7 sts" for unit 7.
			string ret = "sts";

			if (index > 0)
			{
				ret = index + " " + ret;
			}

			return ret;
		}


		/// <summary>
		/// The three fields overlap the same 4 bytes, so one 32-bit pattern can be read as an int,
		/// a uint or a float.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 4)]
		private struct TokenValue
		{
			[FieldOffset(0)]
			public Int32 iData;

			[FieldOffset(0)]
			public UInt32 uData;

			[FieldOffset(0)]
			public float fData;
		}

		//
		// 5Byte -> float
		//
		private float convertFloat(byte[] data)
		{
			// Five 7-bit groups give 35 bits, so only the low 4 bits of data[0] survive in the top
			// of the word; bytes 04 00 00 00 00 give 0x40000000, which reads as 2.0f.
			TokenValue tmp = new TokenValue();

			// uint32にデータを7bitずつ格納
			tmp.uData = data[0];
			tmp.uData <<= 7; tmp.uData |= data[1];
			tmp.uData <<= 7; tmp.uData |= data[2];
			tmp.uData <<= 7; tmp.uData |= data[3];
			tmp.uData <<= 7; tmp.uData |= data[4];

			// floatに変換
			return tmp.fData;
		}

		//
		// 5Byte -> uint
		//
		private uint convertUint(byte[] data)
		{
			// Bytes 00 00 00 04 00 give 4 << 7 = 0x200, the bit that parse reports as a rejected
			// command.
			TokenValue tmp = new TokenValue();

			// uint32にデータを7bitずつ格納
			tmp.uData = data[0];
			tmp.uData <<= 7; tmp.uData |= data[1];
			tmp.uData <<= 7; tmp.uData |= data[2];
			tmp.uData <<= 7; tmp.uData |= data[3];
			tmp.uData <<= 7; tmp.uData |= data[4];

			// uintに変換
			return tmp.uData;
		}

		//
		// 5Byte -> int
		//
		private int convertInt(byte[] data)
		{
			// Same packing read as signed, so 0F 7F 7F 7F 7F gives 0xFFFFFFFF, which is -1.
			TokenValue tmp = new TokenValue();

			// uint32にデータを7bitずつ格納
			tmp.uData = data[0];
			tmp.uData <<= 7; tmp.uData |= data[1];
			tmp.uData <<= 7; tmp.uData |= data[2];
			tmp.uData <<= 7; tmp.uData |= data[3];
			tmp.uData <<= 7; tmp.uData |= data[4];

			// intに変換
			return tmp.iData;
		}

		//
		// BCC checksum
		//
		private bool bcc_checksum(byte[] res, int size)
		{
			// The two check bytes before the end marker are combined, then XORed with every byte
			// from the address to the last payload byte; the frame passes only when the result is
			// 0.
			byte sum = res[size - 3];
			// Shifting a byte left by 7 keeps only the lowest bit of the first check byte, in bit
			// 7; for a data XOR of 0x85, check bytes 01 and 05 give 0x85 and the total 0.
			sum <<= 7;
			sum |= res[size - 2];

			for (int i = 1; i < (size - 3); i++)
			{
				sum ^= res[i];
			}

			if (sum != 0)
			{
				return false;
			}

			return true;
		}
	}
}

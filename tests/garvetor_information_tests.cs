/*
 * Drives garvetor_information against the stub units through serial_bus. Each test picks the
 * communication mode, the command mode and the unit ids, usually handshakes with dev, and sends
 * commands with sendCommand. It then polls the shared static strings and counters, or one unit's
 * fields, with serial_bus.wait until the reply has been parsed. Unit state is often written
 * straight into b.device.units, so the asserted values can only have come from the device. The
 * range test alone runs without a bus.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using GARVETOR.Stubs;
using Xunit;

namespace GARVETOR.Tests
{
	public class garvetor_information_tests
	{
		[Fact]
		public void hand_shake_single_reads_device_info()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				// With comm mode 0, the stub answers an unprefixed line from units[0] with frame
				// id 0, which is why index 0 is used. The asserts require "025A" to read as 2.5
				// and "1.2.007" as 12007.
				b.device.units[0].dev_info = "VCTRL-2-E-025A-1.2.007";
				garvetor_information info = serial_bus.hand_shake(0);

				Assert.Equal("VCTRL-2-E-025A-1.2.007", info.devInfo);
				Assert.Equal(1, info.v_ctrl);
				Assert.Equal(2, info.v_type);
				Assert.Equal(1, info.v_nmos);
				Assert.Equal(2.5f, info.CUR_MAX);
				Assert.Equal(0, info.v_mcs);
				Assert.Equal(12007, info.v_ver);
			}
		}

		[Fact]
		public void hand_shake_multi_finds_the_units_on_the_bus()
		{
			// Comm mode 1 with units 1 and 3 only. The stub sends nothing for an id it lacks, so
			// dev to 2 and 4 must end as exactly two missing responses.
			using (serial_bus b = new serial_bus(1, 0, 1, 3))
			{
				for (int i = 1; i <= 4; i++)
					garvetor_information.get_info(i).sendCommand("dev");
				// 送信順は送信ループの位置による
				serial_bus.wait(() => garvetor_information.noResCnt == 2 && garvetor_information.statusMode == 2
					&& garvetor_information.get_info(1).devInfo != null && garvetor_information.get_info(3).devInfo != null);
				Assert.Matches("^no response \\.\\.\\. command : [24] dev$", garvetor_information.statusString);

				Assert.Equal("GVTR-3-E-045A-1.1.015", garvetor_information.get_info(1).devInfo);
				// The default dev_info "GVTR-3-E-045A-1.1.015" must give type 3 and 045A → 4.5.
				Assert.Equal(3, garvetor_information.get_info(3).v_type);
				Assert.Equal(4.5f, garvetor_information.get_info(3).CUR_MAX);
				Assert.Null(garvetor_information.get_info(2).devInfo);
				Assert.Null(garvetor_information.get_info(4).devInfo);
			}
		}

		[Fact]
		public void status_poll_shows_power_position_and_speed()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				// The stub's mov copies cfg spd into the reported speed, so curSpd 1500 proves the
				// value came from the unit.
				b.device.units[0].cfg["spd"] = "1500";
				garvetor_information info = serial_bus.hand_shake(0);

				info.sendCommand("ena");
				info.sendCommand("pos -1234");
				info.sendCommand("mov");
				// Asserted without waiting, so targetPos must be set on the sending side when pos
				// is sent.
				Assert.Equal(-1234, info.targetPos);
				serial_bus.wait(() => info.curPos == -1234 && (info.status & 0x2000) != 0 && info.curSpd == 1500f);

				// 機体側だけで変わった位置を自動の sts が拾う
				b.device.units[0].position = 4321;
				serial_bus.wait(() => info.curPos == 4321);
			}
		}

		[Fact]
		public void cfg_reads_the_configuration()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				// Set before the handshake. The stub's cfg reply lists every key, so these
				// overrides and the untouched defaults arrive in one reply.
				b.device.units[0].cfg["emod"] = "2";
				b.device.units[0].cfg["cra"] = "1.25";
				garvetor_information info = serial_bus.hand_shake(0);

				info.sendCommand("cfg");
				serial_bus.wait(() => info.isCfg);
				Assert.Equal(115200u, info.bdr);
				Assert.Equal(4u, info.mcs);
				Assert.Equal(1000f, info.spd);
				Assert.Equal(1.25f, info.cra);
				Assert.Equal(1000u, info.elns);
				Assert.Equal(2u, info.emod);
				Assert.Equal(2, info.v_emod);
			}
		}

		[Fact]
		public void cfg_change_reaches_the_unit_and_sav_is_answered()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				garvetor_information info = serial_bus.hand_shake(0);

				Assert.True(info.sendCommand("cfg spd=1500 acc=20000"));
				serial_bus.wait(() => info.isCfg);
				// Clearing the local fields and isCfg makes the next read prove that the unit kept
				// 1500 and 20000.
				info.spd = 0;
				info.acc = 0;
				info.isCfg = false;
				info.sendCommand("cfg");
				serial_bus.wait(() => info.isCfg);
				Assert.Equal(1500f, info.spd);
				Assert.Equal(20000f, info.acc);

				// 小数点がカンマのロケールでも機体とは "." でやり取りする
				CultureInfo culture = CultureInfo.CurrentCulture;
				// Setting DefaultThreadCurrentCulture as well covers threads that set no culture
				// of their own, such as the bus loop. Under de-DE, 1.25 would otherwise be written
				// or parsed as "1,25".
				CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				try
				{
					info.isCfg = false;
					Assert.True(info.sendCommand("cfg cra=1.25"));
					serial_bus.wait(() => info.isCfg);
					Assert.Equal(1.25f, info.cra);
				}
				finally
				{
					// Reset to null so that later tests run under the system culture again.
					CultureInfo.DefaultThreadCurrentCulture = null;
					CultureInfo.CurrentCulture = culture;
				}

				// sav は機体の書き込みに時間がかかるので長めに待つ
				info.sendCommand("sav");
				// The stub sleeps 500 ms before answering sav. A raised commandCnt together with
				// noResCnt 0 shows the delay was waited out and not counted as no response.
				serial_bus.wait(() => garvetor_information.cmdString == "sav");
				ulong count = garvetor_information.commandCnt;
				serial_bus.wait(() => garvetor_information.commandCnt > count);
				Assert.Equal(0ul, garvetor_information.noResCnt);
			}
		}

		[Fact]
		public void check_command_refuses_values_out_of_range()
		{
			// No port is opened. CUR_MAX is set by hand, so cra=5 exceeds it while cra=4.5 below
			// passes.
			garvetor_information.create_infos();
			garvetor_information.commMode = 1;
			garvetor_information info = garvetor_information.get_info(1);
			info.CUR_MAX = 4.5f;

			Assert.False(info.sendCommand("cfg bdr=1200"));
			Assert.False(info.sendCommand("cfg mcs=9"));
			Assert.False(info.sendCommand("cfg cra=5"));
			Assert.False(info.sendCommand("cfg cid=33"));
			Assert.False(info.sendCommand("cfg s1f=10"));
			Assert.False(info.sendCommand("pos ten"));
			// Each refused command must leave the fields at their create_infos values: bdr 2400
			// and cid 1 for index 1.
			Assert.Equal(2400u, info.bdr);
			Assert.Equal(0u, info.mcs);
			Assert.Equal(0f, info.cra);
			Assert.Equal(1u, info.cid);
			Assert.Equal(0u, info.s1f);
			Assert.Equal(0, info.targetPos);

			// 32 is accepted where 33 was refused, so cid 32 is the upper bound.
			Assert.True(info.sendCommand("cfg cra=4.5 cid=32"));
			Assert.Equal(4.5f, info.cra);
			Assert.Equal(32u, info.cid);
		}

		[Fact]
		public void action_list_is_read_back_and_started()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				garvetor_information info = serial_bus.hand_shake(0);

				// The stub joins the words after add with commas, so its reply reads "size=3
				// 0(zero) 1(delay,500) 2(pos,pos=100,spd=200)".
				info.sendCommand("action clear");
				info.sendCommand("action add zero");
				info.sendCommand("action add delay 500");
				info.sendCommand("action add pos pos=100 spd=200");
				info.sendCommand("action");
				// The trailing null requires that entries past demo_size stay empty.
				string[] list = { "zero", "delay,500", "pos,pos=100,spd=200", null };
				serial_bus.wait(() => info.flag_demo_upate && info.demo_size == 3 && info.demo_infos.Take(4).SequenceEqual(list));

				info.sendCommand("action start");
				// 0x800 is the bit the stub sets on action start.
				serial_bus.wait(() => (info.status & 0x800) != 0);
			}
		}

		[Fact]
		public void command_line_shows_text_and_hex_responses()
		{
			using (serial_bus b = new serial_bus(0, 1, 1))
			{
				garvetor_information info = serial_bus.hand_shake(0);
				serial_bus.wait(() => garvetor_information.resString != "");
				Assert.Equal("dev", garvetor_information.cmdString);
				// Each BCC byte stays under 0x80, hence [0-7] as the first hex digit. A trailing
				// space follows FE.
				Assert.Matches("^FF 00 01 GVTR-3-E-045A-1.1.015 [0-7][0-9A-F] [0-7][0-9A-F] FE $", garvetor_information.resString);

				// コマンドモードでは自動の sts を送らない
				Thread.Sleep(100);
				Assert.Equal("dev", garvetor_information.cmdString);

				info.sendCommand("sts");
				serial_bus.wait(() => garvetor_information.cmdString == "sts" && garvetor_information.resString != "");
				// 15 status bytes (three values of five 7-bit bytes each) plus two BCC bytes give
				// 17 pairs.
				Assert.Matches("^FF 00 02 ([0-7][0-9A-F] ){17}FE $", garvetor_information.resString);
			}
		}

		[Fact]
		public void broadcast_goes_to_every_unit_without_waiting()
		{
			using (serial_bus b = new serial_bus(1, 0, 1, 2))
			{
				serial_bus.hand_shake(1);
				serial_bus.hand_shake(2);

				// The stub executes id 0 on every unit but sends no frame. The power bits must
				// therefore come from later status polls, and noResCnt 0 shows the broadcast was
				// not waited for.
				garvetor_information.sendBroadcast("0 ena");
				serial_bus.wait(() => (garvetor_information.get_info(1).status & 0x2000) != 0 && (garvetor_information.get_info(2).status & 0x2000) != 0);
				Assert.Equal(0ul, garvetor_information.noResCnt);
			}
		}

		[Fact]
		public void wrong_commands_and_broken_frames_are_reported()
		{
			using (serial_bus b = new serial_bus(0, 0, 1))
			{
				garvetor_information info = garvetor_information.get_info(0);
				// Refused on the sending side, then reported in statusString.
				Assert.False(info.sendCommand("foo 1"));
				serial_bus.wait(() => garvetor_information.statusString == "wrong command : foo 1" && garvetor_information.statusMode == 2);

				byte[] bad = garvetor_device.frame(0, 1, Encoding.ASCII.GetBytes("GVTR-3-E-045A-1.1.015"));
				// bad.Length - 2 is the low BCC byte, the last byte being the 0xFE end mark.
				bad[bad.Length - 2] ^= 1;
				b.device.send(bad);
				serial_bus.wait(() => garvetor_information.statusString == "wrong response : bcc checksum error.");
				Assert.Null(info.devInfo);

				// 終端の無い 1024 バイト超は捨てられ、次のフレームは読める
				byte[] junk = new byte[] { 0xFF }.Concat(Enumerable.Repeat((byte)0x41, 1100)).ToArray();
				b.device.send(junk.Concat(garvetor_device.frame(0, 3, Encoding.ASCII.GetBytes("spd=777"))).ToArray());
				serial_bus.wait(() => info.spd == 777f);
			}
		}
	}
}

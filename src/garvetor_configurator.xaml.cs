/*
 * Implements a WPF panel that mirrors a motor controller's state held in a garvetor_information
 * object (info) and turns user edits into text commands sent through info.sendCommand. An outside
 * caller polls update(), which shows or hides the panel based on the device description. It then
 * copies each changed info value into its control, using one private mirror field per value to
 * skip values that have not changed. Edit handlers work the other way: they parse and range-check
 * a control, report bad input through the shared static status string, and send "cfg name=value"
 * only when the value differs from info. They then write the result to both info and the mirror,
 * so the next poll does not redraw it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GARVETOR {
    /// <summary>
    /// garvetor_configurator.xaml 的交互逻辑
    /// </summary>
    public partial class garvetor_configurator : System.Windows.Controls.UserControl {
        /// <summary>
        /// Device capability bytes last applied by update_garvetor_type. Starting at 0xFF makes the
        /// first comparison differ for any reported value below 0xFF, so each visibility rule runs
        /// on the first visible poll.
        /// </summary>
        public byte v_type = 0xFF;
        public byte v_mcs = 0xFF;
        public byte v_emod = 0xFF;
        public byte v_nmos = 0xFF;
        public byte v_ctrl = 0xFF;
        /// <summary>
        /// Last applied firmware version. Because it starts at 0, a reported version of 0 never
        /// triggers the eratio/esds visibility block.
        /// </summary>
        public int v_ver = 0;

        /// <summary>
        /// Mirrors of the values currently shown in the controls. update_X compares each mirror
        /// with info and rewrites its control only when they differ, and change_X and the selection
        /// handlers set the mirror and info together. Because of the nonzero starting values, a
        /// device that reports exactly 2400, 5 or 12000 leaves the text or selection given in the
        /// XAML untouched.
        /// </summary>
        uint bdr = 2400; // baudrate
        uint cid = 1;
        int vol;
        int sps;
        float spd;
        uint mcs = 5; // micro-step
        float acc = 12000.0f;
        float dec;
        float cra;
        float crn;
        float crh;
        uint s1f;
        uint s1r;
        uint s2f;
        uint s2r;
        uint s3f;
        uint s3r;
        uint s4f;
        uint s4r;
        uint s5f;
        uint s5r;
        uint s6f;
        uint s6r;
        uint s1;
        uint s2;
        uint s3;
        uint s4;
        uint s5;
        uint s6;
        /// <summary>
        /// Bit mask in which bit 0 belongs to chkbox_pud_s1 and bit 5 to chkbox_pud_s6, the layout
        /// used by the pud checkbox handlers and by update_pud.
        /// </summary>
        uint pud;//power up status
        uint zmd;//zero-seek mode
        uint osv;
        uint snr;
        float zsd;
        int zsp;
        float zcr;
        int sds;
        uint msr;
        uint msv;
        uint psr;
        uint psv;
        int sml;
        int spl;
        uint emod;
        uint elns;
        uint estp;
        uint erty;
        uint ez;
        uint edir;
        uint ewr;
        float eratio;
        float esds;
        uint dmd;
        uint dar;
        float curSpd;
        int curPos;
        /// <summary>
        /// Last status word painted by update_status; only bits that differ from it are repainted.
        /// It starts at 0, so cleared bits keep their XAML background until they first change.
        /// </summary>
        uint status;
        int targetPos;
        bool flg_nmos1_changed;
        bool flg_nmos2_changed;
        bool flg_nmos3_changed;

        /// <summary>
        /// Flag backgrounds used by update_status. The wrong brush marks set fault-type bits and
        /// the warning brush is used only for bit 25. The disable brush marks any cleared bit, and
        /// the enable brush marks the remaining set bits.
        /// </summary>
        SolidColorBrush flag_color_wrong = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF700000"));
        SolidColorBrush flag_color_warning = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD0D000"));
        SolidColorBrush flag_color_disable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD0D0D0"));
        SolidColorBrush flag_color_enable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF007000"));

        List<string> cmdList = new List<string> {};
        public garvetor_configurator() {
            InitializeComponent();
        }

        /// <summary>
        /// The panel starts hidden; update_visible shows it only once info reports a device
        /// description.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            this.Visibility = Visibility.Collapsed;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Text editors in this panel commit on focus loss or on Enter, and both paths call the
        /// same change method.
        /// </summary>
        private void ctrl_target_pos_LostFocus(object sender, RoutedEventArgs e) {
            change_target_pos();
        }

        private void ctrl_target_pos_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_target_pos();
            }
        }

        /// <summary>
        /// Validates the typed target position and stores it in info.targetPos and in the mirror
        /// without sending anything; btn_pos and btn_rmv parse the box again when clicked. Text
        /// that is not an int is caught and replaced by the previous info value. The lower bound
        /// rejects only int.MinValue, since -2147483647 is one above it. Example: typing "12x"
        /// restores the old value, rewrites the box, and posts the range message with statusMode 2.
        /// </summary>
        private void change_target_pos() {
            int val = info.targetPos;
            string err = null;

            try {
                val = Int32.Parse(ctrl_target_pos.Text);
            }
            catch {
                val = info.targetPos;
                err = "error, valid position range is (-2147483647, 2147483647).";
            }
            finally {
                if (val > int.MaxValue || val < -2147483647) {
                    val = info.targetPos;
                    err = "invalid target position, valid position range is (-2147483647, 2147483647).";
                }
                // Writing the parsed value back normalises the box, e.g. " 0042" becomes "42".
                ctrl_target_pos.Text = val.ToString("d");
                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }

                // Setting the mirror together with info stops update_target_pos from seeing a
                // difference and rewriting the box on the next poll.
                if (info.targetPos != val) {
                    targetPos = info.targetPos = val;
                }
            }
        }

        private void param_spd_LostFocus(object sender, RoutedEventArgs e) {
            change_spd();
        }

        /// <summary>
        /// Pressing Enter and then moving focus away runs change_spd twice. The second run finds
        /// the value equal to info.spd and sends nothing, so a commit is never sent twice.
        /// </summary>
        private void param_spd_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_spd();
            }
        }

        /// <summary>
        /// Parses the speed box using the current culture and accepts -192000 to 192000 inclusive;
        /// on failure it keeps info.spd and posts the message with statusMode 2. The command and
        /// the box both use "f0", so 1500.6 is sent and shown as 1501 while info.spd keeps 1500.6.
        /// A rejected entry falls back to info.spd, so the send check then finds no difference and
        /// bad input never reaches the device.
        /// </summary>
        private void change_spd() {
            float val = info.spd;
            string err = null;

            try {
                val = Single.Parse(param_spd.Text);
            }
            catch {
                val = info.spd;
                err = "error speed, valid speed range is (-192000, 192000).";
            }
            finally {
                if (val > 192000.0f || val < -192000.0f) {
                    val = info.spd;
                    err = "wrong speed, valid speed range is (-192000, 192000).";
                }

                // statusMode 2 is the value every editor in this panel uses when it posts an input
                // error to the shared status line.
                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.spd != val) {
                    info.sendCommand("cfg spd=" + val.ToString("f0"));
                }

                param_spd.Text = val.ToString("f0");
                // Setting the mirror at the same time as info stops update_spd from treating this
                // edit as a change coming from the device.
                spd = info.spd = val;
            }
        }

        /// <summary>
        /// Polling entry point. update_visible runs first because it may hide the panel and reset
        /// info, and update_cfg_res then enables the parameter editors based on info.isCfg. The
        /// per-value refreshes run only while the panel is visible, so a hidden panel costs only
        /// these two checks per call. update_garvetor_type runs first among the refreshes and
        /// decides which optional items are shown.
        /// </summary>
        public void update()
        {
            update_visible();
            update_cfg_res();
            if (this.Visibility == Visibility.Visible)
            {
                update_garvetor_type();
                update_cur_spd();
                update_cur_pos();
                update_status();
                update_target_pos();
                update_bdr();
                update_cid();
                update_mcs();
                update_vol();
                update_sps();
                update_spd();
                update_acc();
                update_dec();
                update_cra();
                update_crn();
                update_crh();
                update_s1f();
                update_s1r();
                update_s2f();
                update_s2r();
                update_s3f();
                update_s3r();
                update_s4f();
                update_s4r();
                update_s5f();
                update_s5r();
                update_s6f();
                update_s6r();
                update_s1();
                update_s2();
                update_s3();
                update_s4();
                update_s5();
                update_s6();
                update_zmd();
                update_osv();
                update_snr();
                update_zsd();
                update_zsp();
                update_zcr();
                update_sds();
                update_dmd();
                update_msr();
                update_msv();
                update_psr();
                update_psv();
                update_sml();
                update_spl();
                update_emod();
                update_elns();
                update_estp();
                update_erty();
                update_ez();
                update_edir();
                update_ewr();
                update_eratio();
                update_esds();
                update_dar();
                update_demo();
                update_pud();
            }
        }

        /// <summary>
        /// Acts only when the device description in info differs from the one on screen. A null
        /// description hides the panel, clears the text, calls info.reset and marks the
        /// configuration as not received. A new non-null description shows the panel and, in normal
        /// command mode, requests the full configuration with "cfg". It then clears isCfg, so the
        /// editors stay disabled until isCfg becomes true again.
        /// </summary>
        public void update_visible()
        {
            if (!garvetor_devinfo.Text.Equals(info.devInfo))
            {
                if (info.devInfo == null)
                {
                    this.Visibility = Visibility.Collapsed;
                    garvetor_devinfo.Text = "";
                    info.reset();
                    info.isCfg = false;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                    garvetor_devinfo.Text = info.devInfo;
                    if(garvetor_information.cmdMode == garvetor_information.CMD_MODE_NORMAL)
                    {
                        info.sendCommand("cfg");
                        info.isCfg = false;
                    }                    
                }
            }
        }

        /// <summary>
        /// Keeps the parameter expander and the save button enabled exactly when info.isCfg is
        /// true. The check reads only the expander, so the button follows it and must not be
        /// toggled anywhere else, or the two would drift apart.
        /// </summary>
        public void update_cfg_res()
        {
            if(expander_parameters.IsEnabled != info.isCfg)
            {
                expander_parameters.IsEnabled = info.isCfg;
                btn_sav.IsEnabled = info.isCfg;
            }
        }

        /// <summary>
        /// Fixed-word motion commands: each click sends its word with no local check of device
        /// state or of the current mode.
        /// </summary>
        private void btn_ena_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("ena");
        }

        private void btn_off_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("off");
        }

        private void btn_mov_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("mov");
        }

        /// <summary>
        /// Parses the target box again instead of reading info.targetPos. For text "-300" the
        /// command is "pos -300"; text that does not parse sends nothing and posts no status
        /// message.
        /// </summary>
        private void btn_pos_Click(object sender, RoutedEventArgs e) {
            try{
                int targetpos = Int32.Parse(ctrl_target_pos.Text);           
                info.sendCommand("pos " + targetpos.ToString("d"));
            }
            catch{
            }
        }

        private void btn_stp_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("stp");
        }

        private void btn_zero_start_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("zero start");
        }

        private void btn_zero_stop_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("zero stop");
        }

        /// <summary>
        /// Sends the bare "org" word; the matching org flag in update_status shows when the device
        /// reports bit 7.
        /// </summary>
        private void btn_org_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("org");
        }
                
        private void param_bdr_LostFocus(object sender, RoutedEventArgs e) {
            change_bdr();
        }

        /// <summary>
        /// Unlike most editors here, it returns at once when info is null. commMode 1 and commMode
        /// 0 apply the same 2400–921600 inclusive window with different messages, and any other
        /// mode accepts any value UInt32.Parse accepts. Negative or non-numeric text fails
        /// UInt32.Parse and falls back to info.bdr.
        /// </summary>
        private void change_bdr()
        {
            uint baud = 0;
            if (info != null)
                baud = info.bdr;
            else
                return;
            string err = null;

            try
            {
                baud = UInt32.Parse(param_bdr.Text);
            }
            catch
            {
                baud = info.bdr;
                err = "error baudrate, valid baudrate range is (2400, 921600).";
            }
            finally
            {
                if (garvetor_information.commMode == 1)
                    if ((baud > 921600) || (baud < 2400))
                    {
                        baud = info.bdr;
                        err = "wrong baudrate, valid baudrate range for rs485 is (2400, 921600).";
                    }
                if (garvetor_information.commMode == 0)
                    if ((baud > 921600) || (baud < 2400))
                    {
                        baud = info.bdr;
                        err = "wrong baudrate, valid baudrate range for rs232 is (2400, 921600).";
                    }

                if (err != null)
                {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                // Example: with info.bdr at 115200, typing 9600 sends "cfg bdr=9600", while typing
                // 115200 again sends nothing.
                if (info.bdr != baud)
                {
                    info.sendCommand("cfg bdr=" + baud.ToString("d"));
                }
                param_bdr.Text = baud.ToString("d");
                bdr = info.bdr = baud;
            }
        }

        private void expander_ctrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {

        }

        /// <summary>
        /// The combo list is zero-based while cid is one-based: index 0 means cid 1 and index 4
        /// means cid 5. When update_cid sets the index from info, the values already match, so the
        /// handler only stores the value without sending. The null check covers selection events
        /// raised before info is assigned.
        /// </summary>
        private void param_cid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(info != null)
            {
                uint cid = (uint)(param_cid.SelectedIndex);
                if ((info.cid - 1) != cid)
                    info.sendCommand("cfg cid=" + (cid + 1).ToString("d"));
                this.cid = info.cid = cid + 1;
            }
        }

        /// <summary>
        /// The selected index itself is sent as the micro-step code. Which step count each index
        /// means is fixed by the combo order in the XAML, where param_mcs_64, param_mcs_128 and
        /// param_mcs_256 are hidden when info.v_mcs is 0.
        /// </summary>
        private void param_mcs_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint mcs = (uint)(param_mcs.SelectedIndex);
            if (info != null)
            {
                if (info.mcs != mcs)
                    info.sendCommand("cfg mcs=" + mcs.ToString("d"));
                this.mcs = info.mcs = mcs;
            }
        }
        
        private void param_acc_LostFocus(object sender, RoutedEventArgs e) {
            change_acc();
        }

        private void param_acc_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_acc();
            }
        }

        /// <summary>
        /// Accepts 0 to 192000000 inclusive and parses with the current culture. The command and
        /// the box both show a whole number through "f0", so 1500.4 is sent as "cfg acc=1500". As
        /// in the other editors, a failed parse or range check falls back to info.acc, and the send
        /// check then stays silent.
        /// </summary>
        private void change_acc() {
            float val = info.acc;
            string err = null;

            try {
                val = Single.Parse(param_acc.Text);
            }
            catch {
                val = info.acc;
                err = "error acc, valid acc range is (0, 192000000).";
            }
            finally {
                if (val > 192000000.0f || val < 0) {
                    val = info.acc;
                    err = "wrong acc, valid acc range is (0, 192000000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.acc != val) {
                    info.sendCommand("cfg acc=" + val.ToString("f0"));
                }

                param_acc.Text = val.ToString("f0");
                acc = info.acc = val;
            }
        }

        private void param_dec_LostFocus(object sender, RoutedEventArgs e) {
            change_dec();
        }

        private void param_dec_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_dec();
            }
        }

        /// <summary>
        /// Same window and whole-number formatting as change_acc, applied to the deceleration
        /// value; entering 0 is accepted, since the lower bound is inclusive.
        /// </summary>
        private void change_dec() {
            float val = info.dec;
            string err = null;

            try {
                val = Single.Parse(param_dec.Text);
            }
            catch {
                val = info.dec;
                err = "error dec, valid dec range is (0, 192000000).";
            }
            finally {
                if (val > 192000000.0f || val < 0) {
                    val = info.dec;
                    err = "wrong dec, valid dec range is (0, 192000000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.dec != val) {
                    info.sendCommand("cfg dec=" + val.ToString("f0"));
                }

                param_dec.Text = val.ToString("f0");
                dec = info.dec = val;
            }
        }

        private void param_cra_LostFocus(object sender, RoutedEventArgs e) {
            change_cra();
        }

        private void param_cra_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_cra();
            }
        }

        /// <summary>
        /// The upper bound comes from info.CUR_MAX, read again on each edit, so the window follows
        /// the connected device. The command uses InvariantCulture with two decimals, so the device
        /// always gets a point separator, while the box uses the current culture. Example: with
        /// CUR_MAX at 2.0, input 1.257 sends "cfg cra=1.26", and input 2.5 is rejected so info.cra
        /// is kept.
        /// </summary>
        private void change_cra() {
            float val = info.cra;
            string err = null;

            try {
                val = Single.Parse(param_cra.Text);
            }
            catch {
                val = info.cra;
                err = "error cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
            }
            finally {
                if (val > info.CUR_MAX || val < 0) {
                    val = info.cra;
                    err = "wrong cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.cra != val) {
                    info.sendCommand("cfg cra=" + val.ToString("f2", CultureInfo.InvariantCulture));
                }

                param_cra.Text = val.ToString("f2");
                cra = info.cra = val;
            }
        }

        private void param_crn_LostFocus(object sender, RoutedEventArgs e) {
            change_crn();
        }

        private void param_crn_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_crn();
            }
        }

        /// <summary>
        /// Same CUR_MAX ceiling, two-decimal invariant command and culture-formatted box as
        /// change_cra, applied to crn.
        /// </summary>
        private void change_crn() {
            float val = info.crn;
            string err = null;

            try {
                val = Single.Parse(param_crn.Text);
            }
            catch {
                val = info.crn;
                err = "error crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
            }
            finally {
                if (val > info.CUR_MAX || val < 0) {
                    val = info.crn;
                    err = "wrong crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.crn != val) {
                    info.sendCommand("cfg crn=" + val.ToString("f2", CultureInfo.InvariantCulture));
                }

                param_crn.Text = val.ToString("f2");
                crn = info.crn = val;
            }
        }

        private void param_crh_LostFocus(object sender, RoutedEventArgs e) {
            change_crh();
        }

        private void param_crh_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_crh();
            }
        }

        /// <summary>
        /// Same CUR_MAX ceiling and formatting as change_cra, applied to crh. All three current
        /// editors are hidden when info.v_ctrl is nonzero.
        /// </summary>
        private void change_crh() {
            float val = info.crh;
            string err = null;

            try {
                val = Single.Parse(param_crh.Text);
            }
            catch {
                val = info.crh;
                err = "error crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
            }
            finally {
                if (val > info.CUR_MAX || val < 0) {
                    val = info.crh;
                    err = "wrong crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.crh != val) {
                    info.sendCommand("cfg crh=" + val.ToString("f2", CultureInfo.InvariantCulture));
                }

                param_crh.Text = val.ToString("f2");
                crh = info.crh = val;
            }
        }

        /// <summary>
        /// Combo handlers like this one send the selected index as the value when it differs from
        /// info and then store it in both places. When update_s1f sets the index from info, this
        /// same handler runs, finds no difference and sends nothing.
        /// </summary>
        private void param_s1f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s1f.SelectedIndex;
            if (info != null)
            {
                if (info.s1f != val)
                    info.sendCommand("cfg s1f=" + val.ToString("d"));
                s1f = info.s1f = val;
            }
        }

        private void param_s1r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s1r.SelectedIndex;
            if (info != null)
            {
                if (info.s1r != val)
                    info.sendCommand("cfg s1r=" + val.ToString("d"));
                s1r = info.s1r = val;
            }
        }

        private void param_s2f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s2f.SelectedIndex;
            if (info != null)
            {
                if (info.s2f != val)
                    info.sendCommand("cfg s2f=" + val.ToString("d"));
                s2f = info.s2f = val;
            }
        }

        private void param_s2r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s2r.SelectedIndex;
            if (info != null)
            {
                if (info.s2r != val)
                    info.sendCommand("cfg s2r=" + val.ToString("d"));
                s2r = info.s2r = val;
            }
        }

        private void param_s3f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s3f.SelectedIndex;
            if (info != null)
            {
                if (info.s3f != val)
                    info.sendCommand("cfg s3f=" + val.ToString("d"));
                s3f = info.s3f = val;
            }
        }

        private void param_s3r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s3r.SelectedIndex;
            if (info != null)
            {
                if (info.s3r != val)
                    info.sendCommand("cfg s3r=" + val.ToString("d"));
                s3r = info.s3r = val;
            }
        }

        /// <summary>
        /// SelectedIndex still counts items that update_garvetor_type has collapsed
        /// (param_zmd_item5 to item7), so the code sent is the position in the full XAML list.
        /// </summary>
        private void param_zmd_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_zmd.SelectedIndex;
            if (info != null)
            {
                if (info.zmd != val)
                    info.sendCommand("cfg zmd=" + val.ToString("d"));
                zmd = info.zmd = val;
            }
        }

        /// <summary>
        /// Same index-as-value pattern as the other combos; a programmatic update from update_osv
        /// sends nothing.
        /// </summary>
        private void param_osv_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_osv.SelectedIndex;
            if (info != null)
            {
                if (info.osv != val)
                    info.sendCommand("cfg osv=" + val.ToString("d"));
                osv = info.osv = val;
            }
        }

        /// <summary>
        /// Same pattern for snr; the index is sent unchanged as the code.
        /// </summary>
        private void param_snr_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_snr.SelectedIndex;
            if (info != null)
            {
                if (info.snr != val)
                    info.sendCommand("cfg snr=" + val.ToString("d"));
                snr = info.snr = val;
            }
        }

        private void param_zsd_LostFocus(object sender, RoutedEventArgs e) {
            change_zsd();
        }

        private void param_zsd_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_zsd();
            }
        }

        /// <summary>
        /// Same ±192000 inclusive window and whole-number "f0" formatting as change_spd, applied to
        /// zsd.
        /// </summary>
        private void change_zsd() {
            float val = info.zsd;
            string err = null;

            try {
                val = Single.Parse(param_zsd.Text);
            }
            catch {
                val = info.zsd;
                err = "error zsd, valid zsd range is (-192000, 192000).";
            }
            finally {
                if (val > 192000.0f || val < -192000.0f) {
                    val = info.zsd;
                    err = "wrong zsd, valid zsd range is (-192000, 192000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.zsd != val) {
                    info.sendCommand("cfg zsd=" + val.ToString("f0"));
                }

                param_zsd.Text = val.ToString("f0");
                zsd = info.zsd = val;
            }
        }

        private void param_zsp_LostFocus(object sender, RoutedEventArgs e) {
            change_zsp();
        }

        private void param_zsp_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_zsp();
            }
        }

        /// <summary>
        /// Any text that Int32.Parse accepts, except int.MinValue, is stored and sent as a plain
        /// integer; a parse failure restores info.zsp.
        /// </summary>
        private void change_zsp() {
            int val = info.zsp;
            string err = null;

            try {
                val = Int32.Parse(param_zsp.Text);
            }
            catch {
                val = info.zsp;
                err = "error zsp, valid zsp range is (-2147483647, 2147483647).";
            }
            finally {
                if (val > int.MaxValue || val < -2147483647) {
                    val = info.zsp;
                    err = "wrong zsp, valid zsp range is (-2147483647, 2147483647).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.zsp != val) {
                    info.sendCommand("cfg zsp=" + val.ToString("d"));
                }

                param_zsp.Text = val.ToString("d");
                zsp = info.zsp = val;
            }
        }

        /// <summary>
        /// Same index-as-value pattern for dmd.
        /// </summary>
        private void param_dmd_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_dmd.SelectedIndex;
            if (info != null)
            {
                if (info.dmd != val)
                    info.sendCommand("cfg dmd=" + val.ToString("d"));
                dmd = info.dmd = val;
            }
        }

        private void param_dar_LostFocus(object sender, RoutedEventArgs e) {
            change_dar();
        }

        private void param_dar_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_dar();
            }
        }

        /// <summary>
        /// Accepts 0 to 60 inclusive. Negative text fails UInt32.Parse and goes through the catch
        /// branch, so it restores info.dar with the error message.
        /// </summary>
        private void change_dar() {
            uint val = info.dar;
            string err = null;

            try {
                val = UInt32.Parse(param_dar.Text);
            }
            catch {
                val = info.dar;
                err = "error dar, valid dar range is (0, 60).";
            }
            finally {
                if (val > 60 || val < 0) {
                    val = info.dar;
                    err = "wrong dar, valid dar range is (0, 60).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.dar != val) {
                    info.sendCommand("cfg dar=" + val.ToString("d"));
                }

                param_dar.Text = val.ToString("d");
                dar = info.dar = val;
            }
        }

        /// <summary>
        /// The save button is enabled only while info.isCfg is true, which update_cfg_res controls.
        /// </summary>
        private void btn_sav_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("sav");
        }

        private void btn_sts_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("sts");
        }

        /// <summary>
        /// Requests the configuration again; the returned values reach the controls through the
        /// update_X refreshes on later polls.
        /// </summary>
        private void btn_cfg_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("cfg");
        }
        
        private void param_bdr_SelectionChanged(object sender, SelectionChangedEventArgs e) {

        }

        /// <summary>
        /// Enter commits the baud rate the same way focus loss does; see change_bdr.
        /// </summary>
        private void param_bdr_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_bdr();
            }
        }

        /// <summary>
        /// Clears the device-side action list and the on-screen list together.
        /// </summary>
        private void btn_demo_clear_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("action clear");
            action_list.Children.Clear();
        }

        private void btn_demo_start_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("action start");
        }

        private void btn_demo_stop_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("action stop");
        }

        /// <summary>
        /// Each add button appends one entry to action_list and sends one "action add" command, up
        /// to 16 entries counted by info.demo_size. At 16 the click does nothing and posts no
        /// message.
        /// </summary>
        private void btn_add_zero_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                txb_info.Text = "zero";
                action_list.Children.Add(txb_info);
                info.sendCommand("action add zero");
                info.demo_size++;
            }
        }

        private void btn_add_c1_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                // Index 0 of action_c1 means off and any other index means on. The TextBlock text
                // also serves as the command suffix, e.g. "action add c1 on".
                if (action_c1.SelectedIndex == 0) {
                    txb_info.Text = "c1 off";
                    
                }
                else {
                    txb_info.Text = "c1 on";
                }
                action_list.Children.Add(txb_info);
                info.sendCommand("action add " + txb_info.Text);
                info.demo_size++;
            }
        }

        private void btn_add_c2_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                // Same off/on choice as for c1, but read from action_c2.
                if (action_c2.SelectedIndex == 0) {
                    txb_info.Text = "c2 off";
                }
                else {
                    txb_info.Text = "c2 on";
                }
                action_list.Children.Add(txb_info);
                info.sendCommand("action add " + txb_info.Text);
                info.demo_size++;
            }
        }

        /// <summary>
        /// The speed text is passed on as typed, without parsing: "500" shows "spd 500" in the list
        /// and sends "action add spd 500".
        /// </summary>
        private void btn_add_indraft_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                txb_info.Text = "spd " + action_indraft_spd.Text;
                action_list.Children.Add(txb_info);
                info.sendCommand("action add spd " + action_indraft_spd.Text);
                info.demo_size++;
            }
        }

        /// <summary>
        /// The list entry and the command use different layouts. With 1000 and 300 the list shows
        /// "pos 1000 300" and the command is "action add pos pos=1000 spd=300".
        /// </summary>
        private void btn_add_drain_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                txb_info.Text = "pos " + action_drain.Text + " " + action_drain_spd.Text;
                action_list.Children.Add(txb_info);
                info.sendCommand("action add pos pos=" + action_drain.Text + " spd=" + action_drain_spd.Text);
                info.demo_size++;
            }
        }

        /// <summary>
        /// The delay text is passed on unparsed, as in the other add buttons.
        /// </summary>
        private void btn_add_delay_Click(object sender, RoutedEventArgs e) {
            if (info.demo_size < 16) {
                TextBlock txb_info = new TextBlock();
                txb_info.Text = "delay " + action_delay.Text;
                action_list.Children.Add(txb_info);
                info.sendCommand("action add delay " + action_delay.Text);
                info.demo_size++;
            }
        }

        private void param_vol_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_vol();
            }
        }

        private void param_vol_LostFocus(object sender, RoutedEventArgs e) {
            change_vol();
        }

        /// <summary>
        /// Accepts 10 to 100000 inclusive as an int; text such as "12.5" fails Int32.Parse and
        /// restores info.vol.
        /// </summary>
        private void change_vol() {
            int val = info.vol;
            string err = null;

            try {
                val = Int32.Parse(param_vol.Text);
            }
            catch {
                val = info.vol;
                err = "error vol, valid vol range is (10, 100000).";
            }
            finally {
                if (val > 100000 || val < 10) {
                    val = info.vol;
                    err = "wrong vol, valid vol range is (10, 100000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.vol != val) {
                    info.sendCommand("cfg vol=" + val.ToString("d"));
                }

                param_vol.Text = val.ToString("d");
                vol = info.vol = val;
            }
        }

        private void param_sps_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_sps();
            }
        }

        private void param_sps_LostFocus(object sender, RoutedEventArgs e) {
            change_sps();
        }

        /// <summary>
        /// Accepts 3200 to 3200000 inclusive; the value is sent as a plain integer only when it
        /// differs from info.sps.
        /// </summary>
        private void change_sps() {
            int val = info.sps;
            string err = null;

            try {
                val = Int32.Parse(param_sps.Text);
            }
            catch {
                val = info.sps;
                err = "error sps, valid sps range is (3200, 3200000).";
            }
            finally {
                if (val > 3200000 || val < 3200) {
                    val = info.sps;
                    err = "wrong sps, valid sps range is (3200, 3200000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.sps != val) {
                    info.sendCommand("cfg sps=" + val.ToString("d"));
                }

                param_sps.Text = val.ToString("d");
                sps = info.sps = val;
            }
        }

        /// <summary>
        /// These checkbox handlers send "sN on" or "sN off" on every toggle, with no comparison
        /// against info. chkbox_s3 to chkbox_s6 are enabled only while the matching sN mode is 1;
        /// see update_s3 to update_s6.
        /// </summary>
        private void chkbox_s1_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s1 on");
        }

        private void chkbox_s2_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s2 on");
        }

        private void chkbox_s3_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s3 on");
        }

        private void chkbox_s4_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s4 on");
        }

        private void chkbox_s5_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s5 on");
        }

        private void chkbox_s6_Checked(object sender, RoutedEventArgs e) {
            info.sendCommand("s6 on");
        }

        private void chkbox_s1_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s1 off");
        }

        private void chkbox_s2_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s2 off");
        }

        private void chkbox_s3_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s3 off");
        }

        private void chkbox_s4_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s4 off");
        }

        private void chkbox_s5_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s5 off");
        }

        private void chkbox_s6_Unchecked(object sender, RoutedEventArgs e) {
            info.sendCommand("s6 off");
        }

        /// <summary>
        /// Choosing index 1 here sets the s3 mirror to 1, which lets update_s3 enable chkbox_s3 on
        /// the next poll.
        /// </summary>
        private void param_s3_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s3.SelectedIndex;
            if (info != null)
            {
                if (info.s3 != val)
                    info.sendCommand("cfg s3=" + val.ToString("d"));
                s3 = info.s3 = val;
            }
        }

        /// <summary>
        /// Same as param_s3 for s4; chkbox_s4 is enabled by update_s4 only when this index is 1.
        /// </summary>
        private void param_s4_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s4.SelectedIndex;
            if (info != null)
            {
                if (info.s4 != val)
                    info.sendCommand("cfg s4=" + val.ToString("d"));
                s4 = info.s4 = val;
            }
        }

        private void param_s5_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s5.SelectedIndex;
            if (info != null)
            {
                if (info.s5 != val)
                    info.sendCommand("cfg s5=" + val.ToString("d"));
                s5 = info.s5 = val;
            }
        }

        private void param_s6_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s6.SelectedIndex;
            if (info != null)
            {
                if (info.s6 != val)
                    info.sendCommand("cfg s6=" + val.ToString("d"));
                s6 = info.s6 = val;
            }
        }

        /// <summary>
        /// Asks the device for its stored action list. update_demo redraws action_list whenever
        /// info.flag_demo_upate is set.
        /// </summary>
        private void btn_demo_get_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("action");
        }

        private void param_s4f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s4f.SelectedIndex;
            if (info != null)
            {
                if (info.s4f != val)
                    info.sendCommand("cfg s4f=" + val.ToString("d"));
                s4f = info.s4f = val;
            }
        }

        private void param_s4r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s4r.SelectedIndex;
            if (info != null)
            {
                if (info.s4r != val)
                    info.sendCommand("cfg s4r=" + val.ToString("d"));
                s4r = info.s4r = val;
            }
        }

        private void param_s5f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s5f.SelectedIndex;
            if (info != null)
            {
                if (info.s5f != val)
                    info.sendCommand("cfg s5f=" + val.ToString("d"));
                s5f = info.s5f = val;
            }
        }

        private void param_s5r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s5r.SelectedIndex;
            if (info != null)
            {
                if (info.s5r != val)
                    info.sendCommand("cfg s5r=" + val.ToString("d"));
                s5r = info.s5r = val;
            }
        }

        private void param_s6f_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s6f.SelectedIndex;
            if (info != null)
            {
                if (info.s6f != val)
                    info.sendCommand("cfg s6f=" + val.ToString("d"));
                s6f = info.s6f = val;
            }
        }

        private void param_s6r_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_s6r.SelectedIndex;
            if (info != null)
            {
                if (info.s6r != val)
                    info.sendCommand("cfg s6r=" + val.ToString("d"));
                s6r = info.s6r = val;
            }
        }

        /// <summary>
        /// The msr, msv, psr and psv combos follow the same index-as-value pattern, sending only
        /// when the index differs from info.
        /// </summary>
        private void param_msr_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_msr.SelectedIndex;
            if (info != null)
            {
                if (info.msr != val)
                    info.sendCommand("cfg msr=" + val.ToString("d"));
                msr = info.msr = val;
            }
        }

        private void param_msv_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_msv.SelectedIndex;
            if (info != null)
            {
                if (info.msv != val)
                    info.sendCommand("cfg msv=" + val.ToString("d"));
                msv = info.msv = val;
            }
        }

        private void param_psr_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_psr.SelectedIndex;
            if (info != null)
            {
                if (info.psr != val)
                    info.sendCommand("cfg psr=" + val.ToString("d"));
                psr = info.psr = val;
            }
        }

        private void param_psv_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_psv.SelectedIndex;
            if (info != null)
            {
                if (info.psv != val)
                    info.sendCommand("cfg psv=" + val.ToString("d"));
                psv = info.psv = val;
            }
        }

        /// <summary>
        /// Parses the target box the same way as btn_pos but sends "rmv", e.g. "rmv -50".
        /// Unparsable text is silently ignored.
        /// </summary>
        private void btn_rmv_Click(object sender, RoutedEventArgs e) {
            try{
                int targetpos = Int32.Parse(ctrl_target_pos.Text);                
                info.sendCommand("rmv " + targetpos.ToString("d"));
            }
            catch{
            }
        }

        /// <summary>
        /// The button is hidden when info.v_type is 1 or 3.
        /// </summary>
        private void btn_eclr_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("eclr");
        }

        /// <summary>
        /// Same index-as-value pattern; the emod item is hidden for v_type 1 and 3.
        /// </summary>
        private void param_emod_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_emod.SelectedIndex;
            if (info != null)
            {
                if (info.emod != val)
                    info.sendCommand("cfg emod=" + val.ToString("d"));
                emod = info.emod = val;
            }
        }

        private void param_elns_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_elns();
            }
        }

        private void param_elns_LostFocus(object sender, RoutedEventArgs e) {
            change_elns();
        }

        /// <summary>
        /// Accepts 10 to 10000 inclusive. Empty or negative text fails UInt32.Parse and restores
        /// info.elns with the same message as a range error.
        /// </summary>
        private void change_elns() {
            UInt32 val = info.elns;
            string err = null;

            try {
                val = UInt32.Parse(param_elns.Text);
            }
            catch {
                val = info.elns;
                err = "invalid value, valid value range is (10, 10000).";
            }
            finally {
                if (val > 10000 || val < 10) {
                    val = info.elns;
                    err = "invalid value, valid value range is (10, 10000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.elns != val) {
                    info.sendCommand("cfg elns=" + val.ToString("d"));
                }

                param_elns.Text = val.ToString("d");
                elns = info.elns = val;
            }
        }

        private void param_estp_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_estp();
            }
        }

        private void param_estp_LostFocus(object sender, RoutedEventArgs e) {
            change_estp();
        }

        /// <summary>
        /// Same 10–10000 inclusive window and unsigned parsing as change_elns, applied to estp.
        /// </summary>
        private void change_estp() {
            UInt32 val = info.estp;
            string err = null;

            try {
                val = UInt32.Parse(param_estp.Text);
            }
            catch {
                val = info.estp;
                err = "invalid value, valid value range is (10, 10000).";
            }
            finally {
                if (val > 10000 || val < 10) {
                    val = info.estp;
                    err = "invalid value, valid value range is (10, 10000).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.estp != val) {
                    info.sendCommand("cfg estp=" + val.ToString("d"));
                }

                param_estp.Text = val.ToString("d");
                estp = info.estp = val;
            }
        }

        private void param_erty_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_erty();
            }
        }

        private void param_erty_LostFocus(object sender, RoutedEventArgs e) {
            change_erty();
        }

        /// <summary>
        /// Accepts up to 100. Every value UInt32.Parse returns is non-negative, so the range
        /// failure comes only from values above 100.
        /// </summary>
        private void change_erty() {
            UInt32 val = info.erty;
            string err = null;

            try {
                val = UInt32.Parse(param_erty.Text);
            }
            catch {
                val = info.erty;
                err = "invalid value, valid value range is (0, 100).";
            }
            finally {
                if (val > 100 || val < 0) {
                    val = info.erty;
                    err = "invalid value, valid value range is (0, 100).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.erty != val) {
                    info.sendCommand("cfg erty=" + val.ToString("d"));
                }

                param_erty.Text = val.ToString("d");
                erty = info.erty = val;
            }
        }

        private void param_ez_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_ez();
            }
        }

        private void param_ez_LostFocus(object sender, RoutedEventArgs e) {
            change_ez();
        }

        /// <summary>
        /// Same up-to-100 limit and unsigned parsing as change_erty, applied to ez.
        /// </summary>
        private void change_ez() {
            UInt32 val = info.ez;
            string err = null;

            try {
                val = UInt32.Parse(param_ez.Text);
            }
            catch {
                val = info.ez;
                err = "invalid value, valid value range is (0, 100).";
            }
            finally {
                if (val > 100 || val < 0) {
                    val = info.ez;
                    err = "invalid value, valid value range is (0, 100).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.ez != val) {
                    info.sendCommand("cfg ez=" + val.ToString("d"));
                }

                param_ez.Text = val.ToString("d");
                ez = info.ez = val;
            }
        }

        /// <summary>
        /// Same index-as-value pattern for the edir and ewr combos, which v_type 1 and 3 hide.
        /// </summary>
        private void param_edir_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_edir.SelectedIndex;
            if (info != null)
            {
                if (info.edir != val)
                    info.sendCommand("cfg edir=" + val.ToString("d"));
                edir = info.edir = val;
            }
        }

        private void param_ewr_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            uint val = (uint)param_ewr.SelectedIndex;
            if (info != null)
            {
                if (info.ewr != val)
                    info.sendCommand("cfg ewr=" + val.ToString("d"));
                ewr = info.ewr = val;
            }
        }

        private void param_eratio_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_eratio();
            }
        }

        private void param_eratio_LostFocus(object sender, RoutedEventArgs e) {
            change_eratio();
        }

        /// <summary>
        /// Only a lower bound applies: zero or negative values are rejected and any positive float
        /// is accepted. The command uses invariant "f", which gives two decimals, so 1.237 is sent
        /// as "1.24" while info.eratio keeps 1.237, and the next poll sees no difference. The
        /// editor is shown only when the version is at least 11015.
        /// </summary>
        private void change_eratio() {
            float val = info.eratio;
            string err = null;

            try {
                val = Single.Parse(param_eratio.Text);
            }
            catch {
                val = info.eratio;
                err = "error eratio value.";
            }
            finally {
                if (val <= 0.0f) {
                    val = info.eratio;
                    err = "wrong eratio value.";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.eratio != val) {
                    info.sendCommand("cfg eratio=" + val.ToString("f", CultureInfo.InvariantCulture));
                }

                param_eratio.Text = val.ToString("f2");
                eratio = info.eratio = val;
            }
        }

        private void param_esds_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_esds();
            }
        }

        private void param_esds_LostFocus(object sender, RoutedEventArgs e) {
            change_esds();
        }

        /// <summary>
        /// Accepts 0.1 to 0.9 inclusive as float comparisons, so 0.1 itself passes. As with eratio,
        /// two invariant decimals are sent.
        /// </summary>
        private void change_esds() {
            float val = info.esds;
            string err = null;

            try {
                val = Single.Parse(param_esds.Text);
            }
            catch {
                val = info.esds;
                err = "error esds value, (0.1 - 0.9)";
            }
            finally {
                if (val < 0.1f || val > 0.9f) {
                    val = info.esds;
                    err = "wrong esds value, (0.1 - 0.9)";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.esds != val) {
                    info.sendCommand("cfg esds=" + val.ToString("f", CultureInfo.InvariantCulture));
                }

                param_esds.Text = val.ToString("f2");
                esds = info.esds = val;
            }
        }

        private void param_zcr_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_zcr();
            }
        }

        private void param_zcr_LostFocus(object sender, RoutedEventArgs e) {
            change_zcr();
        }

        /// <summary>
        /// Formats like change_cra: two decimals, invariant culture in the command and current
        /// culture in the box.
        /// </summary>
        private void change_zcr() {
            float val = info.zcr;
            string err = null;

            try {
                val = Single.Parse(param_zcr.Text);
            }
            catch {
                val = info.zcr;
                err = "error zcr, valid zcr range is (0, 2.5A).";
            }
            finally {
                if (val > 8.0f || val < 0f) {
                    val = info.zcr;
                    err = "wrong zcr, valid zcr range is (0, 2.5).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.zcr != val) {
                    info.sendCommand("cfg zcr=" + val.ToString("f2", CultureInfo.InvariantCulture));
                }

                param_zcr.Text = val.ToString("f2");
                zcr = info.zcr = val;
            }
        }

        private void param_sds_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_sds();
            }
        }

        private void param_sds_LostFocus(object sender, RoutedEventArgs e) {
            change_sds();
        }

        /// <summary>
        /// Accepts 0 to 100 inclusive as an int. The editor is hidden for v_type 1 and 2.
        /// </summary>
        private void change_sds() {
            int val = info.sds;
            string err = null;

            try {
                val = Int32.Parse(param_sds.Text);
            }
            catch {
                val = info.sds;
                err = "error sds, valid sds range is (0, 100).";
            }
            finally {
                if (val > 100 || val < 0) {
                    val = info.sds;
                    err = "wrong sds, valid sds range is (0, 100).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.sds != val) {
                    info.sendCommand("cfg sds=" + val.ToString("d"));
                }

                param_sds.Text = val.ToString("d");
                sds = info.sds = val;
            }
        }

        private void param_sml_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_sml();
            }
        }

        private void param_sml_LostFocus(object sender, RoutedEventArgs e) {
            change_sml();
        }

        /// <summary>
        /// Any int except int.MinValue is accepted and sent as a plain integer; change_spl applies
        /// the same rule.
        /// </summary>
        private void change_sml() {
            int val = info.sml;
            string err = null;

            try {
                val = Int32.Parse(param_sml.Text);
            }
            catch {
                val = info.sml;
                err = "error sml, valid sml range is (-2147483647, 2147483647).";
            }
            finally {
                if (val > int.MaxValue || val < -2147483647) {
                    val = info.sml;
                    err = "wrong sml, valid sml range is (-2147483647, 2147483647).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.sml != val) {
                    info.sendCommand("cfg sml=" + val.ToString("d"));
                }

                param_sml.Text = val.ToString("d");
                sml = info.sml = val;
            }
        }

        private void param_spl_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                change_spl();
            }
        }

        private void param_spl_LostFocus(object sender, RoutedEventArgs e) {
            change_spl();
        }

        private void change_spl() {
            int val = info.spl;
            string err = null;

            try {
                val = Int32.Parse(param_spl.Text);
            }
            catch {
                val = info.spl;
                err = "error spl, valid spl range is (-2147483647, 2147483647).";
            }
            finally {
                if (val > int.MaxValue || val < -2147483647) {
                    val = info.spl;
                    err = "wrong spl, valid spl range is (-2147483647, 2147483647).";
                }

                if (err != null) {
                    garvetor_information.statusString = err;
                    garvetor_information.statusMode = 2;
                }
                if (info.spl != val) {
                    info.sendCommand("cfg spl=" + val.ToString("d"));
                }

                param_spl.Text = val.ToString("d");
                spl = info.spl = val;
            }
        }
        /// <summary>
        /// Sends the whole pud mask, not one bit, so each pud checkbox handler builds the full new
        /// value from info.pud first.
        /// </summary>
        private void cfg_pud(UInt32 val)
        {
            info.sendCommand("cfg pud=" + val.ToString("d"));
        }
        /// <summary>
        /// Sets bit 0 of info.pud. When update_pud sets IsChecked from a device value, this handler
        /// runs with the bit already set, so val equals info.pud and nothing is sent. Example: pud
        /// 4 (0b100) becomes 5 and "cfg pud=5" is sent.
        /// </summary>
        private void chkbox_pud_s1_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_000001));
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }           
        }

        /// <summary>
        /// Clears bit 0 by ANDing with the inverted mask. Example: pud 5 (0b101) becomes 4 and "cfg
        /// pud=4" is sent; if bit 0 was already clear, nothing is sent.
        /// </summary>
        private void chkbox_pud_s1_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_000001;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Bit 1 (value 2): the same set-then-compare pattern as s1.
        /// </summary>
        private void chkbox_pud_s2_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_000010));
            if (val !=info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Clears bit 1; for example 7 becomes 5.
        /// </summary>
        private void chkbox_pud_s2_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_000010;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Bit 2 (value 4); setting it on 0 gives "cfg pud=4".
        /// </summary>
        private void chkbox_pud_s3_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_000100));
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Clears bit 2 with the inverted mask.
        /// </summary>
        private void chkbox_pud_s3_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_000100;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Bit 3 (value 8).
        /// </summary>
        private void chkbox_pud_s4_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_001000));
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Clears bit 3; 15 becomes 7.
        /// </summary>
        private void chkbox_pud_s4_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_001000;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Bit 4 (value 16).
        /// </summary>
        private void chkbox_pud_s5_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_010000));
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Clears bit 4.
        /// </summary>
        private void chkbox_pud_s5_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_010000;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Bit 5 (value 32), the highest bit any pud checkbox uses.
        /// </summary>
        private void chkbox_pud_s6_Checked(object sender, RoutedEventArgs e)
        {
            UInt32 val = (info.pud | (0b_000000_100000));
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// Clears bit 5; 63 becomes 31.
        /// </summary>
        private void chkbox_pud_s6_Unchecked(object sender, RoutedEventArgs e)
        {
            UInt32 mask = 0b_000000_100000;
            mask = ~mask;
            UInt32 val = (info.pud & mask);
            if (val != info.pud)
            {
                cfg_pud(val);
                pud = info.pud = val;
            }
        }

        /// <summary>
        /// All four fields must parse, or nothing is sent and a status error is posted. The fourth
        /// box is read as a cycle count here and as a time in btn_shake_time_Click. The frequency
        /// goes out with invariant "f", so 2.5 becomes "freq=2.50", e.g. "shake start spos=0
        /// epos=1000 freq=2.50 cycles=10".
        /// </summary>
        private void btn_shake_cycels_Click(object sender, RoutedEventArgs e) {
            try {
                int spos = Int32.Parse(tbox_spos.Text);
                int epos = Int32.Parse(tbox_epos.Text);
                float freq = Single.Parse(tbox_freq.Text);
                int time = Int32.Parse(tbox_cycles_time.Text);

                info.sendCommand("shake start spos=" + spos.ToString("d")
                                  + " epos=" + epos.ToString("d")
                                  + " freq=" + freq.ToString("f", CultureInfo.InvariantCulture)
                                  + " cycles=" + time.ToString("d")
                                  );
            }
            catch {
                garvetor_information.statusString = "error shake parameter.";
                garvetor_information.statusMode = 2;
            }
        }

        /// <summary>
        /// Parses exactly as btn_shake_cycels_Click does; only the last key differs, "time="
        /// instead of "cycles=".
        /// </summary>
        private void btn_shake_time_Click(object sender, RoutedEventArgs e) {
            try {
                int spos = Int32.Parse(tbox_spos.Text);
                int epos = Int32.Parse(tbox_epos.Text);
                float freq = Single.Parse(tbox_freq.Text);
                int time = Int32.Parse(tbox_cycles_time.Text);

                info.sendCommand("shake start spos=" + spos.ToString("d")
                                  + " epos=" + epos.ToString("d")
                                  + " freq=" + freq.ToString("f", CultureInfo.InvariantCulture)
                                  + " time=" + time.ToString("d")
                                  );
            }
            catch {
                garvetor_information.statusString = "error shake parameter.";
                garvetor_information.statusMode = 2;
            }
        }

        private void btn_shake_stop_Click(object sender, RoutedEventArgs e) {
            info.sendCommand("shake stop");
        }

        /// <summary>
        /// Sends only when the box holds an integer from 0 to 255 inclusive; anything else is
        /// ignored with no message. btn_sv1_Click reads the same box.
        /// </summary>
        private void btn_nmos1_Click(object sender, RoutedEventArgs e) {
            int val;
            if(Int32.TryParse(nmos1_value.Text, out val) && val >= 0 && val <= 255)
            {
                info.sendCommand("nmos1 " + val.ToString("d"));
            }
        }

        private void btn_sv1_Click(object sender, RoutedEventArgs e) {
            int val;
            if (Int32.TryParse(nmos1_value.Text, out val) && val >= 0 && val <= 255) {
                info.sendCommand("sv1 " + val.ToString("d"));
            }
        }

        /// <summary>
        /// Same 0–255 check as nmos1, reading nmos2_value, which btn_sv2_Click shares.
        /// </summary>
        private void btn_nmos2_Click(object sender, RoutedEventArgs e) {
            int val;
            if (Int32.TryParse(nmos2_value.Text, out val) && val >= 0 && val <= 255) {
                info.sendCommand("nmos2 " + val.ToString("d"));
            }
        }

        private void btn_sv2_Click(object sender, RoutedEventArgs e) {
            int val;
            if (Int32.TryParse(nmos2_value.Text, out val) && val >= 0 && val <= 255) {
                info.sendCommand("sv2 " + val.ToString("d"));
            }
        }

        /// <summary>
        /// Same 0–255 check, reading nmos3_value for both nmos3 and sv3.
        /// </summary>
        private void btn_nmos3_Click(object sender, RoutedEventArgs e) {
            int val;
            if (Int32.TryParse(nmos3_value.Text, out val) && val >= 0 && val <= 255) {
                info.sendCommand("nmos3 " + val.ToString("d"));
            }
        }

        private void btn_sv3_Click(object sender, RoutedEventArgs e) {
            int val;
            if (Int32.TryParse(nmos3_value.Text, out val) && val >= 0 && val <= 255) {
                info.sendCommand("sv3 " + val.ToString("d"));
            }
        }

        /// <summary>
        /// Shared model that must be assigned before update or most handlers run. Most handlers use
        /// it without a null check, while change_bdr and the combo handlers tolerate null.
        /// </summary>
        public garvetor_information info {
            get; set;
        }
        /// <summary>
        /// Display-only value: speed is shown with two decimals and position as an integer, and
        /// neither has an editor.
        /// </summary>
        public void update_cur_spd() {
            if(this.curSpd != info.curSpd) {
                this.curSpd = info.curSpd;
                garvetor_speed.Text = this.curSpd.ToString("f2");
            }
        }

        public void update_cur_pos() {
            if(this.curPos != info.curPos) {
                this.curPos = info.curPos;
                garvetor_position.Text = this.curPos.ToString("d");
            }
        }

        /// <summary>
        /// Compares the new status word with the last painted one and repaints one flag for each
        /// tested bit whose state changed. There are 24 tested bits: 0–14, 16–22, 24 and 25. Bits
        /// 15 and 23 and anything above 25 have no flag. Example: if the status goes from 0x1 to
        /// 0x41, only the flt flag is repainted.
        /// </summary>
        public void update_status() {
            if(this.status != info.status) {
                // Bits 0 to 3 drive the s1 to s4 flags, using the enable brush when set.
                if((this.status & 0b_000_000_000_000_000_001) != (info.status & 0b_000_000_000_000_000_001)) {
                    if((info.status & 0b_000_000_000_000_000_001) == 0b_000_000_000_000_000_001) {
                        garvetor_flag_s1.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s1.Background = flag_color_disable;
                    }
                }
                if((this.status & 0b_000_000_000_000_000_010) != (info.status & 0b_000_000_000_000_000_010)) {
                    if((info.status & 0b_000_000_000_000_000_010) == 0b_000_000_000_000_000_010) {
                        garvetor_flag_s2.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s2.Background = flag_color_disable;
                    }
                }
                if((this.status & 0b_000_000_000_000_000_100) != (info.status & 0b_000_000_000_000_000_100)) {
                    if((info.status & 0b_000_000_000_000_000_100) == 0b_000_000_000_000_000_100) {
                        garvetor_flag_s3.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s3.Background = flag_color_disable;
                    }
                }
                if((this.status & 0b_000_000_000_000_001_000) != (info.status & 0b_000_000_000_000_001_000)) {
                    if((info.status & 0b_000_000_000_000_001_000) == 0b_000_000_000_000_001_000) {
                        garvetor_flag_s4.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s4.Background = flag_color_disable;
                    }
                }
                // Bit 4 drives the pos flag and bit 5 the spd flag.
                if((this.status & 0b_000_000_000_000_010_000) != (info.status & 0b_000_000_000_000_010_000)) {
                    if((info.status & 0b_000_000_000_000_010_000) == 0b_000_000_000_000_010_000) {
                        garvetor_flag_pos.Background = flag_color_enable;
                    } else {
                        garvetor_flag_pos.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_000_000_000_100_000) != (info.status & 0b_000_000_000_000_100_000)) {
                    if((info.status & 0b_000_000_000_000_100_000) == 0b_000_000_000_000_100_000) {
                        garvetor_flag_spd.Background = flag_color_enable;
                    } else {
                        garvetor_flag_spd.Background = flag_color_disable;
                    }
                }
                // Bit 6 uses the wrong brush when set, as do bits 9, 10, 20 to 22 and 24.
                if((this.status & 0b_000_000_000_001_000_000) != (info.status & 0b_000_000_000_001_000_000)) {
                    if((info.status & 0b_000_000_000_001_000_000) == 0b_000_000_000_001_000_000) {
                        garvetor_flag_flt.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_flt.Background = flag_color_disable;
                    }
                }
                // Bits 7, 8 and 11 to 14 (org, stp, demo, hs, pwr, zero) use the enable brush when
                // set.
                if((this.status & 0b_000_000_000_010_000_000) != (info.status & 0b_000_000_000_010_000_000)) {
                    if((info.status & 0b_000_000_000_010_000_000) == 0b_000_000_000_010_000_000) {
                        garvetor_flag_org.Background = flag_color_enable;
                    } else {
                        garvetor_flag_org.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_000_000_100_000_000) != (info.status & 0b_000_000_000_100_000_000)) {
                    if((info.status & 0b_000_000_000_100_000_000) == 0b_000_000_000_100_000_000) {
                        garvetor_flag_stp.Background = flag_color_enable;
                    } else {
                        garvetor_flag_stp.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_000_001_000_000_000) != (info.status & 0b_000_000_001_000_000_000)) {
                    if((info.status & 0b_000_000_001_000_000_000) == 0b_000_000_001_000_000_000) {
                        garvetor_flag_wrg_cmd.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_wrg_cmd.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_000_010_000_000_000) != (info.status & 0b_000_000_010_000_000_000)) {
                    if((info.status & 0b_000_000_010_000_000_000) == 0b_000_000_010_000_000_000) {
                        garvetor_flag_flash_err.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_flash_err.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_000_100_000_000_000) != (info.status & 0b_000_000_100_000_000_000)) {
                    if((info.status & 0b_000_000_100_000_000_000) == 0b_000_000_100_000_000_000) {
                        garvetor_flag_demo.Background = flag_color_enable;
                    } else {
                        garvetor_flag_demo.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_001_000_000_000_000) != (info.status & 0b_000_001_000_000_000_000)) {
                    if((info.status & 0b_000_001_000_000_000_000) == 0b_000_001_000_000_000_000) {
                        garvetor_flag_hs.Background = flag_color_enable;
                    } else {
                        garvetor_flag_hs.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_010_000_000_000_000) != (info.status & 0b_000_010_000_000_000_000)) {
                    if((info.status & 0b_000_010_000_000_000_000) == 0b_000_010_000_000_000_000) {
                        garvetor_flag_pwr.Background = flag_color_enable;
                    } else {
                        garvetor_flag_pwr.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_000_100_000_000_000_000) != (info.status & 0b_000_100_000_000_000_000)) {
                    if((info.status & 0b_000_100_000_000_000_000) == 0b_000_100_000_000_000_000) {
                        garvetor_flag_zero.Background = flag_color_enable;
                    } else {
                        garvetor_flag_zero.Background = flag_color_disable;
                    }

                }
                // Bits 16 and 17 drive s5 and s6; bit 15 is skipped.
                if((this.status & 0b_1_0000_0000_0000_0000) != (info.status & 0b_1_0000_0000_0000_0000)) {
                    if((info.status & 0b_1_0000_0000_0000_0000) == 0b_1_0000_0000_0000_0000) {
                        garvetor_flag_s5.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s5.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_10_0000_0000_0000_0000) != (info.status & 0b_10_0000_0000_0000_0000)) {
                    if((info.status & 0b_10_0000_0000_0000_0000) == 0b_10_0000_0000_0000_0000) {
                        garvetor_flag_s6.Background = flag_color_enable;
                    } else {
                        garvetor_flag_s6.Background = flag_color_disable;
                    }

                }
                // Bits 18 and 19 each have their own flag and use the enable brush.
                if((this.status & 0b_100_0000_0000_0000_0000) != (info.status & 0b_100_0000_0000_0000_0000)) {
                    if((info.status & 0b_100_0000_0000_0000_0000) == 0b_100_0000_0000_0000_0000) {
                        garvetor_flag_bit18.Background = flag_color_enable;
                    } else {
                        garvetor_flag_bit18.Background = flag_color_disable;
                    }

                }
                if((this.status & 0b_1000_0000_0000_0000_0000) != (info.status & 0b_1000_0000_0000_0000_0000)) {
                    if((info.status & 0b_1000_0000_0000_0000_0000) == 0b_1000_0000_0000_0000_0000) {
                        garvetor_flag_bit19.Background = flag_color_enable;
                    } else {
                        garvetor_flag_bit19.Background = flag_color_disable;
                    }
                }
                // This mask is 1 << 20. The next two masks are bits 21 and 22, all painted with
                // the wrong brush.
                if((this.status & 0b_0001_0_000000_000000_000000_0) != (info.status & 0b_0001_0_000000_000000_000000_0)) {
                    if((info.status & 0b_0001_0_000000_000000_000000_0) == 0b_0001_0_000000_000000_000000_0) {
                        garvetor_flag_ots.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_ots.Background = flag_color_disable;
                    }
                }
                if((this.status & 0b_0010_0_000000_000000_000000_0) != (info.status & 0b_0010_0_000000_000000_000000_0)) {
                    if((info.status & 0b_0010_0_000000_000000_000000_0) == 0b_0010_0_000000_000000_000000_0) {
                        garvetor_flag_ocp.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_ocp.Background = flag_color_disable;
                    }
                }
                if((this.status & 0b_0100_0_000000_000000_000000_0) != (info.status & 0b_0100_0_000000_000000_000000_0)) {
                    if((info.status & 0b_0100_0_000000_000000_000000_0) == 0b_0100_0_000000_000000_000000_0) {
                        garvetor_flag_uv.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_uv.Background = flag_color_disable;
                    }
                }
                // This mask is 1 << 24; bit 23 has no flag.
                if((this.status & 0b_1_0000_0000_0000_0000_0000_0000) != (info.status & 0b_1_0000_0000_0000_0000_0000_0000)) {
                    if((info.status & 0b_1_0000_0000_0000_0000_0000_0000) == 0b_1_0000_0000_0000_0000_0000_0000) {
                        garvetor_flag_enc_err.Background = flag_color_wrong;
                    } else {
                        garvetor_flag_enc_err.Background = flag_color_disable;
                    }
                }
                // Bit 25 is the only bit painted with the warning brush.
                if((this.status & 0b_10_0000_0000_0000_0000_0000_0000) != (info.status & 0b_10_0000_0000_0000_0000_0000_0000)) {
                    if((info.status & 0b_10_0000_0000_0000_0000_0000_0000) == 0b_10_0000_0000_0000_0000_0000_0000) {
                        garvetor_flag_sd.Background = flag_color_warning;
                    } else {
                        garvetor_flag_sd.Background = flag_color_disable;
                    }

                }
                // Stored only after every bit has been compared, because each test reads the
                // previous word from this field.
                this.status = info.status;
            }
        }

        /// <summary>
        /// Skips the write when the mirror already matches, so a value just committed by
        /// change_target_pos is not typed over.
        /// </summary>
        public void update_target_pos() {
            if (targetPos != info.targetPos) {
                targetPos = info.targetPos;
                ctrl_target_pos.Text = targetPos.ToString("d");
            }
        }

        /// <summary>
        /// Text refreshes use the same format as their editor, so a value shown here can be
        /// committed again without being changed.
        /// </summary>
        public void update_bdr() {
            if (bdr != info.bdr) {
                bdr = info.bdr;
                param_bdr.Text = bdr.ToString("d");
            }
        }

        /// <summary>
        /// The device id is pushed into the combo only in commMode 1, using index cid - 1, so cid 3
        /// selects the third item.
        /// </summary>
        public void update_cid() {
            if (garvetor_information.commMode == 1) {
                if (cid != info.cid) {
                    cid = info.cid;
                    param_cid.SelectedIndex = (int)cid - 1;
                }
            }
        
        }

        /// <summary>
        /// Setting SelectedIndex raises param_mcs_SelectionChanged, which then finds mcs equal to
        /// info.mcs and sends nothing.
        /// </summary>
        public void update_mcs() {
            if (mcs != info.mcs) {
                mcs = info.mcs;
                param_mcs.SelectedIndex = (int)mcs;
            }
        }

        public void update_vol() {
            if (vol != info.vol) {
                vol = info.vol;
                param_vol.Text = vol.ToString("d");
            }
        }

        public void update_sps() {
            if (sps != info.sps) {
                sps = info.sps;
                param_sps.Text = sps.ToString("d");
            }
        }
        /// <summary>
        /// Uses "f0" to match change_spd, so a device speed of 1500.6 is shown as 1501.
        /// </summary>
        public void update_spd()
        {
            if (spd != info.spd)
            {
                spd = info.spd;
                param_spd.Text = spd.ToString("f0");
            }
        }

        public void update_acc() {
            if (acc != info.acc) {
                acc = info.acc;
                param_acc.Text = acc.ToString("f0");
            }
        }

        public void update_dec() {
            if (dec != info.dec) {
                dec = info.dec;
                param_dec.Text = dec.ToString("f0");
            }
        }

        /// <summary>
        /// The current values are shown with two decimals in the current culture, matching their
        /// editors.
        /// </summary>
        public void update_cra() {
            if (cra != info.cra) {
                cra = info.cra;
                param_cra.Text = cra.ToString("f2");
            }
        }

        public void update_crn() {
            if (crn != info.crn) {
                crn = info.crn;
                param_crn.Text = crn.ToString("f2");
            }
        }

        public void update_crh() {
            if (crh != info.crh) {
                crh = info.crh;
                param_crh.Text = crh.ToString("f2");
            }
        }

        /// <summary>
        /// Each sNf/sNr refresh sets the combo index to the stored code. The resulting
        /// SelectionChanged finds the value equal to info and stays silent.
        /// </summary>
        public void update_s1f() {
            if (s1f != info.s1f) {
                s1f = info.s1f;
                param_s1f.SelectedIndex = (int)s1f;
            }
        }

        public void update_s1r() {
            if (s1r != info.s1r) {
                s1r = info.s1r;
                param_s1r.SelectedIndex = (int)s1r;
            }
        }

        public void update_s2f() {
            if (s2f != info.s2f) {
                s2f = info.s2f;
                param_s2f.SelectedIndex = (int)s2f;
            }
        }

        public void update_s2r() {
            if (s2r != info.s2r) {
                s2r = info.s2r;
                param_s2r.SelectedIndex = (int)s2r;
            }
        }

        public void update_s3f() {
            if (s3f != info.s3f) {
                s3f = info.s3f;
                param_s3f.SelectedIndex = (int)s3f;
            }
        }

        public void update_s3r() {
            if (s3r != info.s3r) {
                s3r = info.s3r;
                param_s3r.SelectedIndex = (int)s3r;
            }
        }

        public void update_s4f() {
            if (s4f != info.s4f) {
                s4f = info.s4f;
                param_s4f.SelectedIndex = (int)s4f;
            }
        }

        public void update_s4r() {
            if (s4r != info.s4r) {
                s4r = info.s4r;
                param_s4r.SelectedIndex = (int)s4r;
            }
        }

        public void update_s5f() {
            if (s5f != info.s5f) {
                s5f = info.s5f;
                param_s5f.SelectedIndex = (int)s5f;
            }
        }

        public void update_s5r() {
            if (s5r != info.s5r) {
                s5r = info.s5r;
                param_s5r.SelectedIndex = (int)s5r;
            }
        }

        public void update_s6f() {
            if (s6f != info.s6f) {
                s6f = info.s6f;
                param_s6f.SelectedIndex = (int)s6f;
            }
        }

        public void update_s6r() {
            if (s6r != info.s6r) {
                s6r = info.s6r;
                param_s6r.SelectedIndex = (int)s6r;
            }
        }

        /// <summary>
        /// s1 and s2 have no mode combo or gated checkbox here, so only the mirror is kept.
        /// </summary>
        public void update_s1() {
            if (s1 != info.s1) {
                s1 = info.s1;
            }
        }

        public void update_s2() {
            if (s2 != info.s2) {
                s2 = info.s2;
            }
        }

        /// <summary>
        /// Enables chkbox_s3 only while s3 is 1. This is recomputed on every call, not only when s3
        /// changes, so it also follows edits made through param_s3.
        /// </summary>
        public void update_s3() {
            if (s3 != info.s3) {
                s3 = info.s3;
                param_s3.SelectedIndex = (int)s3;
            }
            chkbox_s3.IsEnabled = (s3 == 1) ? true : false;
        }

        public void update_s4() {
            if (s4 != info.s4) {
                s4 = info.s4;
                param_s4.SelectedIndex = (int)s4;
            }
            chkbox_s4.IsEnabled = (s4 == 1) ? true : false;
        }

        public void update_s5() {
            if (s5 != info.s5) {
                s5 = info.s5;
                param_s5.SelectedIndex = (int)s5;
            }
            chkbox_s5.IsEnabled = (s5 == 1) ? true : false;
        }

        public void update_s6() {
            if (s6 != info.s6) {
                s6 = info.s6;
                param_s6.SelectedIndex = (int)s6;
            }
            chkbox_s6.IsEnabled = (s6 == 1) ? true : false;
        }
        /// <summary>
        /// Chooses which power-up checkboxes are shown (snr_valid) and which can be toggled
        /// (snr_o_valid), applies the result, and then copies the info.pud bits into the boxes.
        /// When v_nmos is 1, bits 2–5 are used for both masks. Otherwise, when CUR_MAX is exactly
        /// 1.0, bits 0–1 are used for both. In all other cases all six boxes are shown but only
        /// bits 2–5 are enabled. The masks are written into info on every call.
        /// </summary>
        public void update_pud()
        {
            if (info.v_nmos == 1){
                info.snr_o_valid = 0b_111100;
                info.snr_valid = 0b_111100;
            }

            else if (info.CUR_MAX == 1.0f)
            {
                // This is an exact float comparison, so only a CUR_MAX of exactly 1.0 selects this
                // pair.
                info.snr_o_valid = 0b_000011;
                info.snr_valid = 0b_000011;
            }

            else
            {
                // Here all six boxes are shown (0b111111), but only s3 to s6 can be toggled
                // (0b111100).
                info.snr_o_valid = 0b_111100;
                info.snr_valid = 0b_111111;
            }

            // Only applies while the pud row is visible. For each box, a visibility change is
            // applied first, and an enabled change only on a pass where visibility already
            // matched. So a newly shown box gets its IsEnabled on the following update. Example:
            // s1 appears on one call, and on the next call bit 0 of snr_o_valid is 0, so s1 is
            // disabled then.
            if (param_item_pud.Visibility == Visibility.Visible)
            {
                if (((info.snr_valid >> 0) & 0b1) == 1 != (chkbox_pud_s1.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 0) & 0b1) == 1)
                    {
                        chkbox_pud_s1.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s1.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 0) & 0b1) == 1 != chkbox_pud_s1.IsEnabled)
                {
                    if (((info.snr_o_valid >> 0) & 0b1) == 1)
                    {
                        chkbox_pud_s1.IsEnabled = true;
                    }
                    else chkbox_pud_s1.IsEnabled = false;
                }


                if (((info.snr_valid >> 1) & 0b1) == 1 != (chkbox_pud_s2.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 1) & 0b1) == 1)
                    {
                        chkbox_pud_s2.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s2.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 1) & 0b1) == 1 != chkbox_pud_s2.IsEnabled)
                {
                    if (((info.snr_o_valid >> 1) & 0b1) == 1)
                    {
                        chkbox_pud_s2.IsEnabled = true;
                    }
                    else chkbox_pud_s2.IsEnabled = false;
                }


                if (((info.snr_valid >> 2) & 0b1) == 1 != (chkbox_pud_s3.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 2) & 0b1) == 1)
                    {
                        chkbox_pud_s3.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s3.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 2) & 0b1) == 1 != chkbox_pud_s3.IsEnabled)
                {
                    if (((info.snr_o_valid >> 2) & 0b1) == 1)
                    {
                        chkbox_pud_s3.IsEnabled = true;
                    }
                    else chkbox_pud_s3.IsEnabled = false;
                }


                if (((info.snr_valid >> 3) & 0b1) == 1 != (chkbox_pud_s4.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 3) & 0b1) == 1)
                    {
                        chkbox_pud_s4.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s4.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 3) & 0b1) == 1 != chkbox_pud_s4.IsEnabled)
                {
                    if (((info.snr_o_valid >> 3) & 0b1) == 1)
                    {
                        chkbox_pud_s4.IsEnabled = true;
                    }
                    else chkbox_pud_s4.IsEnabled = false;
                }


                if (((info.snr_valid >> 4) & 0b1) == 1 != (chkbox_pud_s5.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 4) & 0b1) == 1)
                    {
                        chkbox_pud_s5.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s5.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 4) & 0b1) == 1 != chkbox_pud_s5.IsEnabled)
                {
                    if (((info.snr_o_valid >> 4) & 0b1) == 1)
                    {
                        chkbox_pud_s5.IsEnabled = true;
                    }
                    else chkbox_pud_s5.IsEnabled = false;
                }


                if (((info.snr_valid >> 5) & 0b1) == 1 != (chkbox_pud_s6.Visibility == Visibility.Visible))
                {
                    if (((info.snr_valid >> 5) & 0b1) == 1)
                    {
                        chkbox_pud_s6.Visibility = Visibility.Visible;
                    }
                    else chkbox_pud_s6.Visibility = Visibility.Collapsed;
                }
                else if (((info.snr_o_valid >> 5) & 0b1) == 1 != chkbox_pud_s6.IsEnabled)
                {
                    if (((info.snr_o_valid >> 5) & 0b1) == 1)
                    {
                        chkbox_pud_s6.IsEnabled = true;
                    }
                    else chkbox_pud_s6.IsEnabled = false;
                }
            }

            // Setting IsChecked raises the Checked/Unchecked handlers. Because those handlers
            // compute from info.pud, which already holds these bits, they find no difference and
            // send nothing.
            if (pud != info.pud)
            {
                pud = info.pud;

                if ((pud & 0b_000000_000001) == 0)
                {
                    chkbox_pud_s1.IsChecked = false;
                }
                else chkbox_pud_s1.IsChecked = true;

                if ((pud & 0b_000000_000010) == 0)
                {
                    chkbox_pud_s2.IsChecked = false;
                }
                else chkbox_pud_s2.IsChecked = true;

                if ((pud & 0b_000000_000100) == 0)
                {
                    chkbox_pud_s3.IsChecked = false;
                }
                else chkbox_pud_s3.IsChecked = true;

                if ((pud & 0b_000000_001000) == 0)
                {
                    chkbox_pud_s4.IsChecked = false;
                }
                else chkbox_pud_s4.IsChecked = true;

                if ((pud & 0b_000000_010000) == 0)
                {
                    chkbox_pud_s5.IsChecked = false;
                }
                else chkbox_pud_s5.IsChecked = true;

                if ((pud & 0b_000000_100000) == 0)
                {
                    chkbox_pud_s6.IsChecked = false;
                }
                else chkbox_pud_s6.IsChecked = true;
            }
        }

        /// <summary>
        /// SelectedIndex counts collapsed items, so the stored code lines up with the full
        /// zero-mode list.
        /// </summary>
        public void update_zmd() {
            if (zmd != info.zmd) {
                zmd = info.zmd;
                param_zmd.SelectedIndex = (int)zmd;
            }
        }

        public void update_osv() {
            if (osv != info.osv) {
                osv = info.osv;
                param_osv.SelectedIndex = (int)osv;
            }
        }

        public void update_snr() {
            if (snr != info.snr) {
                snr = info.snr;
                param_snr.SelectedIndex = (int)snr;
            }
        }

        /// <summary>
        /// Whole-number display, matching change_zsd.
        /// </summary>
        public void update_zsd() {
            if (zsd != info.zsd) {
                zsd = info.zsd;
                param_zsd.Text = zsd.ToString("f0");
            }
        }

        public void update_zsp() {
            if (zsp != info.zsp) {
                zsp = info.zsp;
                param_zsp.Text = zsp.ToString("d");
            }
        }

        public void update_zcr() {
            if (zcr != info.zcr) {
                zcr = info.zcr;
                param_zcr.Text = zcr.ToString("f2");
            }
        }

        public void update_sds() {
            if (sds != info.sds) {
                sds = info.sds;
                param_sds.Text = sds.ToString("d");
            }
        }

        /// <summary>
        /// The msr, msv, psr and psv refreshes set the combo index directly from the stored code.
        /// </summary>
        public void update_msr() {
            if (msr != info.msr) {
                msr = info.msr;
                param_msr.SelectedIndex = (int)msr;
            }
        }

        public void update_msv() {
            if (msv != info.msv) {
                msv = info.msv;
                param_msv.SelectedIndex = (int)msv;
            }
        }

        public void update_psr() {
            if (psr != info.psr) {
                psr = info.psr;
                param_psr.SelectedIndex = (int)psr;
            }
        }

        public void update_psv() {
            if (psv != info.psv) {
                psv = info.psv;
                param_psv.SelectedIndex = (int)psv;
            }
        }

        public void update_sml() {
            if (sml != info.sml) {
                sml = info.sml;
                param_sml.Text = sml.ToString("d");
            }
        }

        public void update_spl() {
            if (spl != info.spl) {
                spl = info.spl;
                param_spl.Text = spl.ToString("d");
            }
        }

        /// <summary>
        /// Updating the emod combo here is separate from v_emod, which only controls which
        /// zero-mode items update_garvetor_type shows.
        /// </summary>
        public void update_emod() {
            if (emod != info.emod) {
                emod = info.emod;
                param_emod.SelectedIndex = (int)emod;
            }
        }

        public void update_elns() {
            if (elns != info.elns) {
                elns = info.elns;
                param_elns.Text = elns.ToString("d");
            }
        }

        public void update_estp() {
            if (estp != info.estp) {
                estp = info.estp;
                param_estp.Text = estp.ToString("d");
            }
        }

        public void update_erty() {
            if (erty != info.erty) {
                erty = info.erty;
                param_erty.Text = erty.ToString("d");
            }
        }

        public void update_ez() {
            if (ez != info.ez) {
                ez = info.ez;
                param_ez.Text = ez.ToString("d");
            }
        }

        public void update_edir() {
            if (edir != info.edir) {
                edir = info.edir;
                param_edir.SelectedIndex = (int)edir;
            }
        }

        public void update_ewr() {
            if (ewr != info.ewr) {
                ewr = info.ewr;
                param_ewr.SelectedIndex = (int)ewr;
            }
        }

        /// <summary>
        /// Shown with "f" in the current culture, while change_eratio sends the two-decimal
        /// invariant form.
        /// </summary>
        public void update_eratio() {
            if (eratio != info.eratio) {
                eratio = info.eratio;
                param_eratio.Text = eratio.ToString("f");
            }
        }

        public void update_esds() {
            if (esds != info.esds) {
                esds = info.esds;
                param_esds.Text = esds.ToString("f");
            }
        }

        public void update_dmd() {
            if (dmd != info.dmd) {
                dmd = info.dmd;
                param_dmd.SelectedIndex = (int)dmd;
            }
        }

        public void update_dar() {
            if (dar != info.dar) {
                dar = info.dar;
                param_dar.Text = dar.ToString("d");
            }
        }
        /// <summary>
        /// Consumes the flag by clearing it first, then rebuilds action_list from the first
        /// demo_size entries of info.demo_infos. The flag is checked only while the panel is
        /// visible, so a list received while hidden is drawn when the panel next appears.
        /// </summary>
        public void update_demo()
        {
            if (info.flag_demo_upate)
            {
                info.flag_demo_upate = false;
                action_list.Children.Clear();
                for (int i = 0; i < info.demo_size; i++)
                {
                    TextBlock txb_info = new TextBlock();
                    txb_info.Text = info.demo_infos[i];
                    action_list.Children.Add(txb_info);
                }

            }

        }

        /// <summary>
        /// Display id for this panel. A nonzero value shows "#n" in garvetor_cid, e.g. 3 shows
        /// "#3"; zero collapses param_item_cid.
        /// </summary>
        public int CID
        {
            get
            {
                return _CID;
            }
            set
            {
                _CID = value;
                if (_CID != 0)
                {
                    garvetor_cid.Text = "#" + _CID;
                }
                else
                {
                    param_item_cid.Visibility = Visibility.Collapsed;
                }
            }
        }
        
        int _CID;
        /// <summary>
        /// Applies the device capability bytes to control visibility, and each block runs only when
        /// its byte has changed. v_mcs 0 hides the 64/128/256 micro-step items. v_ctrl 0 shows the
        /// three current editors and any other value hides them. v_nmos 0 hides the three output
        /// groups.
        /// </summary>
        public void update_garvetor_type()
        {
            if (this.v_mcs != info.v_mcs)
            {
                this.v_mcs = info.v_mcs;
                if (v_mcs == 0)
                {
                    param_mcs_64.Visibility = Visibility.Collapsed;
                    param_mcs_128.Visibility = Visibility.Collapsed;
                    param_mcs_256.Visibility = Visibility.Collapsed;
                }
                else
                {
                    param_mcs_64.Visibility = Visibility.Visible;
                    param_mcs_128.Visibility = Visibility.Visible;
                    param_mcs_256.Visibility = Visibility.Visible;
                }
            }
            if (this.v_ctrl != info.v_ctrl)
            {
                this.v_ctrl = info.v_ctrl;
                if (this.v_ctrl == 0)
                {
                    param_item_cra.Visibility = Visibility.Visible;
                    param_item_crn.Visibility = Visibility.Visible;
                    param_item_crh.Visibility = Visibility.Visible;
                }
                else
                {
                    param_item_cra.Visibility = Visibility.Collapsed;
                    param_item_crn.Visibility = Visibility.Collapsed;
                    param_item_crh.Visibility = Visibility.Collapsed;
                }
            }
            // Type codes: 1 and 3 hide the encoder items and eclr, while 2 and 4 show them. 1 and
            // 2 hide sds, zcr and zero-mode item 5, while 3 and 4 show them. 2 and 4 then show zcr
            // and items 6 and 7, and any other value hides items 6 and 7. Example: v_type 2 first
            // hides zcr and then shows it again, so zcr ends up visible. Values outside 1–4 only
            // change items 6 and 7.
            if (this.v_type != info.v_type)
            {
                this.v_type = info.v_type;
                if (this.v_type == 1 || this.v_type == 3)
                {
                    param_item_edir.Visibility = Visibility.Collapsed;
                    param_item_elns.Visibility = Visibility.Collapsed;
                    param_item_emod.Visibility = Visibility.Collapsed;
                    param_item_erty.Visibility = Visibility.Collapsed;
                    param_item_estp.Visibility = Visibility.Collapsed;
                    param_item_ewr.Visibility = Visibility.Collapsed;
                    param_item_ez.Visibility = Visibility.Collapsed;
                    btn_eclr.Visibility = Visibility.Collapsed;
                }
                else if (this.v_type == 2 || this.v_type == 4)
                {
                    param_item_edir.Visibility = Visibility.Visible;
                    param_item_elns.Visibility = Visibility.Visible;
                    param_item_emod.Visibility = Visibility.Visible;
                    param_item_erty.Visibility = Visibility.Visible;
                    param_item_estp.Visibility = Visibility.Visible;
                    param_item_ewr.Visibility = Visibility.Visible;
                    param_item_ez.Visibility = Visibility.Visible;
                    btn_eclr.Visibility = Visibility.Visible;
                }
                if (this.v_type == 1 || this.v_type == 2)
                {
                    g_param_sds.Visibility = Visibility.Collapsed;
                    g_param_zcr.Visibility = Visibility.Collapsed;
                    param_zmd_item5.Visibility = Visibility.Collapsed;
                }
                else if (this.v_type == 3 || this.v_type == 4)
                {
                    g_param_sds.Visibility = Visibility.Visible;
                    g_param_zcr.Visibility = Visibility.Visible;
                    param_zmd_item5.Visibility = Visibility.Visible;
                }
                if (this.v_type == 2 || this.v_type == 4)
                {
                    g_param_zcr.Visibility = Visibility.Visible;
                    param_zmd_item6.Visibility = Visibility.Visible;
                    param_zmd_item7.Visibility = Visibility.Visible;
                }
                else
                {
                    param_zmd_item6.Visibility = Visibility.Collapsed;
                    param_zmd_item7.Visibility = Visibility.Collapsed;
                }
            }            
            // The eratio and esds editors appear only at version 11015 or above; lower reported
            // versions hide them.
            if (this.v_ver != info.v_ver)
            {
                this.v_ver = info.v_ver;
                if (this.v_ver >= 11015)
                {
                    param_item_eratio.Visibility = Visibility.Visible;
                    param_item_esds.Visibility = Visibility.Visible;
                }
                else
                {
                    param_item_eratio.Visibility = Visibility.Collapsed;
                    param_item_esds.Visibility = Visibility.Collapsed;
                }
            }
            // Runs after the v_type block and writes items 6 and 7 again: 0 hides both, 1 shows
            // item 6, and 2 shows both. If both bytes change in one call, this result wins. If
            // only v_type changes later, its rule overwrites this one.
            if (this.v_emod != info.v_emod)
            {
                this.v_emod = info.v_emod;
                param_zmd_item6.Visibility = Visibility.Collapsed;
                param_zmd_item7.Visibility = Visibility.Collapsed;
                if (this.v_emod == 1)
                {
                    param_zmd_item6.Visibility = Visibility.Visible;
                }
                else if (this.v_emod == 2)
                {
                    param_zmd_item6.Visibility = Visibility.Visible;
                    param_zmd_item7.Visibility = Visibility.Visible;
                }
            }
            // Any nonzero v_nmos shows all three output groups; also see update_pud, where v_nmos
            // 1 limits the pud boxes to bits 2–5.
            if (this.v_nmos != info.v_nmos)
            {
                this.v_nmos = info.v_nmos;
                if (this.v_nmos == 0)
                {
                    nmos1_group.Visibility = Visibility.Collapsed;
                    nmos2_group.Visibility = Visibility.Collapsed;
                    nmos3_group.Visibility = Visibility.Collapsed;
                }
                else
                {
                    nmos1_group.Visibility = Visibility.Visible;
                    nmos2_group.Visibility = Visibility.Visible;
                    nmos3_group.Visibility = Visibility.Visible;
                }
            }
        }
    }
}

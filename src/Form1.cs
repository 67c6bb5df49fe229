/*
 * Sets up the main logging window. The constructor captions the option checkboxes, disables the
 * passive-delete option when the region name contains "States", and fills the byte buffer with
 * dots. It also loads the saved delay and port settings, chooses which chart series start visible,
 * and prepares two timers that stay disabled. It then records each control's starting bounds and
 * font in resizeDATA, paired by index with cList, and Form1_Resize rescales every control from
 * that one snapshot without rebuilding it. updateCOMPorts fills the port combo box with device
 * captions from a WMI query, falling back to the plain port names it was given.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Timers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.XtraCharts;
using System.Management;

using Control = System.Windows.Forms.Control;

using System.Threading;
using Bluegiga;

namespace RENTERO
{
    public partial class Form1 : Form
    {

        // define logging and processing state
        private string lc_lastrpm;
        /// <summary>
        /// Delay in milliseconds, loaded from the delayMS user setting and echoed into the
        /// maploaddelay box with invariant formatting.
        /// </summary>
        private int msDELAY;
        /// <summary>
        /// Interval of timer t1 in milliseconds, set to 25 in the constructor before t1 is
        /// configured.
        /// </summary>
        private int msDELAY2;
        /// <summary>
        /// Upper bound of the chart's Y axis. The constructor sets it to 50 and writes it into the
        /// boostSCALE box and both Y ranges, so all three start in agreement.
        /// </summary>
        private int boost_SCALE;
        /// <summary>
        /// Reset to 0 in the constructor before either timer is configured.
        /// </summary>
        private int ln_lastCLOCK;
        /// <summary>
        /// Span count used alongside the 25 ms timer interval, set to 150 in the constructor.
        /// </summary>
        private int dataRANGE;
        /// <summary>
        /// Starts false, so logging stays off after construction until something sets it.
        /// </summary>
        private bool ll_logging_active;
        /// <summary>
        /// Starts true, with wOTONLYToolStripMenuItem checked to match; the flag and the menu check
        /// are set together and need to stay in step.
        /// </summary>
        private bool ll_wotonly;
        private double startTick;

        // define form controls
        private System.Windows.Forms.Label status;
        /// <summary>
        /// The constructor reads and writes these control fields only after its InitializeComponent
        /// call, so field initializers must not touch them.
        /// </summary>
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem loggingToolStripMenuItem;
        private DevExpress.XtraCharts.ChartControl chartControl1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.TabPage page1;
        private System.Windows.Forms.TabPage page2;
        protected System.Windows.Forms.TabControl tab1;
        private DevExpress.XtraEditors.CheckButton checkButton7;
        private DevExpress.XtraEditors.CheckButton checkButton5;
        private DevExpress.XtraEditors.CheckButton checkButton4;
        private DevExpress.XtraEditors.CheckButton checkButton3;
        private DevExpress.XtraEditors.CheckButton checkButton2;
        private DevExpress.XtraEditors.CheckButton checkButton1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox clock;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox fuel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox pwm;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tps;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox rpm;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox iat;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox boost;
        private System.Windows.Forms.TextBox rpm1500;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox feed_forward;
        private System.Windows.Forms.TextBox m1boostlimit;
        private System.Windows.Forms.TextBox m1lagfix;
        private System.Windows.Forms.TextBox m1throttle;
        private System.Windows.Forms.TextBox m1pidgain;
        private System.Windows.Forms.TextBox future_use_a;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem secondsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem secondsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem secondsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem secondsToolStripMenuItem4;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.TextBox ambientv;
        private DevExpress.XtraEditors.CheckButton checkButton6;
        private DevExpress.XtraEditors.CheckButton checkButton9;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.TextBox dmetarget;
        private System.Windows.Forms.TextBox dmeboost;
        private System.Windows.Forms.Label label35;
        private DevExpress.XtraEditors.CheckButton checkButton8;
        private System.Windows.Forms.TextBox meth_trigger;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox accel;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadMapToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toJPGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toCSVToolStripMenuItem;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.Label label40;
        /// <summary>
        /// Shows msDELAY; the constructor writes it with the invariant culture, so the digits do
        /// not depend on regional settings.
        /// </summary>
        private System.Windows.Forms.TextBox maploaddelay;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.TextBox JB4interface;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.TextBox JB4firmware;
        /// <summary>
        /// Its Checked state is set to true alongside ll_wotonly in the constructor.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem wOTONLYToolStripMenuItem;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox n1ramprate;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.TextBox n1maxrpm;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.TextBox n1minrpm;
        private System.Windows.Forms.Label label57;
        private DevExpress.XtraEditors.CheckButton checkButton12;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.TextBox n1minpsi;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.TextBox n1enabled;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.TextBox virtual_ff_offset;
        private System.Windows.Forms.Label label60;
        private DevExpress.XtraEditors.CheckButton checkButton13;
        private DevExpress.XtraEditors.CheckButton checkButton11;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox m1methhard;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox fuelpressure;
        private DevExpress.XtraEditors.CheckButton checkButton14;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox afr;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.TextBox avgign;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.TextBox open_loop;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.TextBox ignadv;
        private System.Windows.Forms.Label label78;
        private DevExpress.XtraEditors.CheckButton checkButton16;
        /// <summary>
        /// Shows boost_SCALE, the Y-axis maximum applied to chartControl1 at startup.
        /// </summary>
        private System.Windows.Forms.TextBox boostSCALE;
        private DevExpress.XtraEditors.CheckButton checkButton17;
        private DevExpress.XtraEditors.CheckButton checkButton19;
        private DevExpress.XtraEditors.CheckButton checkButton18;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.TextBox rpm5000;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.TextBox rpm4500;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.TextBox rpm4000;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.TextBox rpm3500;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.TextBox rpm3000;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.TextBox rpm2500;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.TextBox rpm2000;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.TextBox rpm7000;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.TextBox rpm6500;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.TextBox rpm6000;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.TextBox rpm5500;
        private System.Windows.Forms.TextBox meth_safety;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.TextBox boost_limit_2nd;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.TextBox boost_limit_1st;
        private DevExpress.XtraEditors.CheckButton checkButton20;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.TextBox egt;
        private DevExpress.XtraEditors.CheckButton checkButton10;
        private System.Windows.Forms.TextBox dmebt;
        private System.Windows.Forms.Label label69;
        private DevExpress.XtraEditors.CheckButton checkButton21;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.TextBox meth;
        private DevExpress.XtraEditors.CheckButton checkButton22;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.TextBox oiltemp;
        private System.Windows.Forms.Label fflevel;
        private System.Windows.Forms.TextBox last_safety;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.TextBox avgigndrop;
        private System.Windows.Forms.TextBox methrange;
        private System.Windows.Forms.Label label62;
        private DevExpress.XtraEditors.CheckButton checkButton24;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.TextBox CPS;
        private System.Windows.Forms.Label label76;
        private DevExpress.XtraEditors.CheckButton checkButton25;
        private DevExpress.XtraEditors.CheckButton checkButton26;
        private System.Windows.Forms.TextBox ffpid;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.TextBox afr2;
        private DevExpress.XtraEditors.CheckButton checkButton27;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.TextBox gear;
        private System.Windows.Forms.Label label83;
        private DevExpress.XtraEditors.CheckButton checkButton23;
        private System.Windows.Forms.Label n54_wheel1;
        private System.Windows.Forms.Label n54_wheel4;
        private System.Windows.Forms.Label n54_wheel3;
        private System.Windows.Forms.TextBox tach;
        private System.Windows.Forms.TextBox speedo;
        private System.Windows.Forms.TextBox code_readout;
        private DevExpress.XtraEditors.CheckButton checkButton28;
        private DevExpress.XtraEditors.CheckButton checkButton29;
        private System.Windows.Forms.TextBox n1minafr;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.TextBox n1minadvance;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.TextBox n1mingear;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.TextBox cps7000;
        private System.Windows.Forms.TextBox cps6500;
        private System.Windows.Forms.TextBox cps6000;
        private System.Windows.Forms.TextBox cps5500;
        private System.Windows.Forms.TextBox cps5000;
        private System.Windows.Forms.TextBox cps4500;
        private System.Windows.Forms.TextBox cps4000;
        private System.Windows.Forms.TextBox cps3500;
        private System.Windows.Forms.TextBox cps3000;
        private System.Windows.Forms.TextBox cps2500;
        private System.Windows.Forms.TextBox cps2000;
        private System.Windows.Forms.TextBox cps1500;
        private System.Windows.Forms.TextBox six_cyl_timing;
        private System.Windows.Forms.TextBox fuel6500;
        private System.Windows.Forms.TextBox fuel6000;
        private System.Windows.Forms.TextBox fuel5500;
        private System.Windows.Forms.TextBox fuel5000;
        private System.Windows.Forms.TextBox fuel4500;
        private System.Windows.Forms.TextBox fuel4000;
        private System.Windows.Forms.TextBox fuel3500;
        private System.Windows.Forms.TextBox fuel3000;
        private System.Windows.Forms.TextBox fuel2500;
        private System.Windows.Forms.TextBox boost_limit_3rd;
        private System.Windows.Forms.TextBox tmap_sensor;
        private System.Windows.Forms.Label n54_wheel2;
        private System.Windows.Forms.ToolStripMenuItem secondsToolStripMenuItem3;
        private DevExpress.XtraEditors.CheckButton checkButton35;
        private System.Windows.Forms.TextBox kr6;
        private System.Windows.Forms.Label label91;
        private DevExpress.XtraEditors.CheckButton checkButton34;
        private System.Windows.Forms.TextBox kr5;
        private System.Windows.Forms.Label label90;
        private DevExpress.XtraEditors.CheckButton checkButton33;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.TextBox kr4;
        private DevExpress.XtraEditors.CheckButton checkButton32;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.TextBox kr3;
        private DevExpress.XtraEditors.CheckButton checkButton31;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox kr2;
        private DevExpress.XtraEditors.CheckButton checkButton30;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox kr1;
        private System.Windows.Forms.Label label92;
        private DevExpress.XtraEditors.CheckButton checkButton36;
        private DevExpress.XtraEditors.CheckButton checkButton37;
        private DevExpress.XtraEditors.CheckButton checkButton38;
        private System.Windows.Forms.Label label94;
        private System.Windows.Forms.Label label93;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label99;
        private System.Windows.Forms.Label label98;
        private System.Windows.Forms.Label label97;
        private System.Windows.Forms.Label label96;
        private System.Windows.Forms.Label label100;
        private System.Windows.Forms.TextBox vin;
        private System.Windows.Forms.TextBox transf;
        private System.Windows.Forms.Label label103;
        private DevExpress.XtraEditors.CheckButton checkButton42;
        private System.Windows.Forms.TextBox waterf;
        private System.Windows.Forms.Label label102;
        private DevExpress.XtraEditors.CheckButton checkButton41;
        private System.Windows.Forms.TextBox oilf;
        private System.Windows.Forms.Label label101;
        private DevExpress.XtraEditors.CheckButton checkButton40;
        private System.Windows.Forms.ComboBox map_select2;
        private System.Windows.Forms.TextBox map_select_ss;
        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.ToolStripMenuItem fastSampleBoostToolStripMenuItem;
        /// <summary>
        /// Receives its item list from updateCOMPorts. At startup its Text is then set from the
        /// saved comm_port setting.
        /// </summary>
        private System.Windows.Forms.ComboBox commportB;
        private DevExpress.XtraEditors.CheckButton checkButton15;
        private System.Windows.Forms.TextBox e85;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label36;
        /// <summary>
        /// The eight e85_bit checkboxes get their captions in the constructor; e85_bit6 is
        /// captioned again there and enabled or disabled according to the region.
        /// </summary>
        private System.Windows.Forms.CheckBox e85_bit2;
        private System.Windows.Forms.CheckBox e85_bit1;
        private System.Windows.Forms.CheckBox e85_bit0;
        private System.Windows.Forms.CheckBox e85_bit5;
        private System.Windows.Forms.CheckBox e85_bit4;
        private System.Windows.Forms.CheckBox e85_bit3;
        private System.Windows.Forms.CheckBox e85_bit7;
        private System.Windows.Forms.CheckBox e85_bit6;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.TextBox country;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private DevExpress.XtraEditors.CheckButton checkButton44;
        private System.Windows.Forms.Label label106;
        private System.Windows.Forms.TextBox trims2;
        private DevExpress.XtraEditors.CheckButton checkButton43;
        private System.Windows.Forms.TextBox boost2;
        private System.Windows.Forms.Label label105;
        private System.Windows.Forms.TextBox speed;
        private System.Windows.Forms.Label label107;
        private DevExpress.XtraEditors.CheckButton checkButton45;
        private System.Windows.Forms.Label label108;
        /// <summary>
        /// The fud_bit checkboxes are captioned "Bit 0" to "Bit 7" in the constructor.
        /// </summary>
        private System.Windows.Forms.CheckBox fud_bit7;
        private System.Windows.Forms.CheckBox fud_bit6;
        private System.Windows.Forms.CheckBox fud_bit5;
        private System.Windows.Forms.CheckBox fud_bit4;
        private System.Windows.Forms.CheckBox fud_bit3;
        private System.Windows.Forms.CheckBox fud_bit2;
        private System.Windows.Forms.CheckBox fud_bit1;
        private System.Windows.Forms.CheckBox fud_bit0;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox JB4address;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.TextBox bt_rssi_display;
        private System.Windows.Forms.Label label81;
        private DevExpress.XtraEditors.CheckButton checkButton54;
        private System.Windows.Forms.TextBox maf2;
        private System.Windows.Forms.Label label116;
        private DevExpress.XtraEditors.CheckButton checkButton53;
        private System.Windows.Forms.TextBox maf1;
        private System.Windows.Forms.Label label115;
        private DevExpress.XtraEditors.CheckButton checkButton52;
        private System.Windows.Forms.TextBox kr8;
        private System.Windows.Forms.Label label114;
        private DevExpress.XtraEditors.CheckButton checkButton51;
        private System.Windows.Forms.TextBox kr7;
        private System.Windows.Forms.Label label113;
        private DevExpress.XtraEditors.CheckButton checkButton39;
        private System.Windows.Forms.TextBox aux6;
        private System.Windows.Forms.Label label82;
        private DevExpress.XtraEditors.CheckButton checkButton46;
        private System.Windows.Forms.TextBox aux5;
        private System.Windows.Forms.Label label89;
        private DevExpress.XtraEditors.CheckButton checkButton47;
        private System.Windows.Forms.Label label109;
        private System.Windows.Forms.TextBox aux4;
        private DevExpress.XtraEditors.CheckButton checkButton48;
        private System.Windows.Forms.Label label110;
        private System.Windows.Forms.TextBox aux3;
        private DevExpress.XtraEditors.CheckButton checkButton49;
        private System.Windows.Forms.Label label111;
        private System.Windows.Forms.TextBox aux2;
        private System.Windows.Forms.TextBox aux1;
        private System.Windows.Forms.Label label112;
        private DevExpress.XtraEditors.CheckButton checkButton50;
        private System.Windows.Forms.ComboBox baud;
        private System.Windows.Forms.Label label117;

        // define main PiDS data buffer and related counters
        private int buffer_size = 2000;
        /// <summary>
        /// Same length as buffer_size. The constructor's fill loop runs up to buffer_size, so the
        /// two values have to agree.
        /// </summary>
        private byte[] byteIN = new byte[2000];
        /// <summary>
        /// Both buffer counters start at zero.
        /// </summary>
        private int byte_counter = 0;
        private int byte_counter_end = 0;
        private int down_count = 0;
        private int platform = 0;
        private bool JB4PRO_system = false;
        private double scale_boost = 10d;
        private bool ll_boost_sample = false;

        // define bluetooth system objects
        SerialPort Port1 = new SerialPort();
        BGLib bglib = new BGLib();
        /// <summary>
        /// Six bytes, the length of a Bluetooth device address.
        /// </summary>
        private Byte[] mac_address = new Byte[6];
        /// <summary>
        /// These Bluetooth flags start false, and bt_rssi and board_type start at zero.
        /// </summary>
        bool bluetooth_port = false;
        bool bluetooth_connected = false;
        bool bt_send_in_progress = false;
        int bt_rssi = 0;
        int board_type = 0;

        // define characteristics of bluetooth services
        private ushort bt_service = 0x000d;

        // define various data structures
        BitArray e85_bits = new BitArray(8);
        BitArray fud_bits = new BitArray(8);

        // define string arrays for different values
        private string[] code_array = new string[5000];
        /// <summary>
        /// Index into code_array, starting at its first slot.
        /// </summary>
        private int current_code_array = 0;

        // define data structures to supports data capture and handling
        System.Timers.Timer t1 = new System.Timers.Timer();
        /// <summary>
        /// t1 and t2 are System.Timers.Timer, whose Elapsed events run on pool threads unless
        /// SynchronizingObject is set, and the constructor sets it to this form for both. t3 is a
        /// Windows Forms timer, which ticks on the UI thread by itself.
        /// </summary>
        System.Timers.Timer t2 = new System.Timers.Timer();
        System.Windows.Forms.Timer t3 = new System.Windows.Forms.Timer();

        // define main data structure for log poits 
        private LogPoint[] inDATA = new LogPoint[5000];
        /// <summary>
        /// Next write position in inDATA; the constructor resets it to 0 again.
        /// </summary>
        private int dataPOS = 0;

        // define all datastructures related to resize
        private ControlPoint[] resizeDATA = new ControlPoint[500];
        /// <summary>
        /// Flattened list of every control on the form in GetAllControls order; entry i pairs with
        /// resizeDATA[i].
        /// </summary>
        private List<Control> cList;

        // define related to bluetoothadapter search
        private BlueToothAdapters[] BTAdapters = new BlueToothAdapters[20];

        // watcher for serial port changes
        private SerialPortWatcher watcher = new SerialPortWatcher();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Every setup step runs inside one try block. The first exception skips all later steps,
        /// including the timer wiring and the resize snapshot, and is reported only as "Failed in
        /// main setup" through status_update.
        /// </summary>
        public Form1()
        {

           // main initialization function for software
           try
            {
                // Must run first, because every control used below is referenced only after this
                // call.
                InitializeComponent();

                // Get the manager 
                watcher.setForm1(this);
                JB4interface.Text = "8/1/25";
                // Captions for the eight flex-fuel option bits. Bit 3 is left with only its
                // number, and bit 6's caption is replaced below according to the region.
                e85_bit0.Text = "0: RENTERO 2/3/4 FlexFuel Input";
                e85_bit1.Text = "1: RENTERO 15/16 FlexFuel Input";
                e85_bit2.Text = "2: CANbus FlexFuel Input";
                e85_bit3.Text = "3: ";
                e85_bit4.Text = "4: Scale PI On FlexFuel";
                e85_bit5.Text = "5: Startup E85 Indicator";
                e85_bit6.Text = "6: Blocked in USA";
                e85_bit7.Text = "7: Enable WMI Pump PWM";

                fud_bit0.Text = "Bit 0";
                fud_bit1.Text = "Bit 1";
                fud_bit2.Text = "Bit 2";
                fud_bit3.Text = "Bit 3";
                fud_bit4.Text = "Bit 4";
                fud_bit5.Text = "Bit 5";
                fud_bit6.Text = "Bit 6";
                fud_bit7.Text = "Bit 7";


                // identify region for pasiive delete availability
                country.Text = RegionInfo.CurrentRegion.DisplayName;
                // RegionInfo.CurrentRegion follows the user's regional settings, and DisplayName
                // is a localized name such as "United States". Any region whose display name
                // contains "States" takes the first branch, which disables and clears bit 6.
                if (country.Text.Contains("States"))
                {
                    // Clearing Checked as well as disabling the box keeps it from showing a set
                    // state that the user cannot change.
                    e85_bit6.Text = "Blocked in USA";
                    e85_bit6.Enabled = false;
                    e85_bit6.Checked = false;
                }
                else
                {
                    // Outside that match, the caption changes and the box is enabled, but its
                    // Checked state is left as it was.
                    e85_bit6.Text = "Passive Delete";
                    e85_bit6.Enabled = true;
                }


                // initialize main PiDS data buffer
                for (int i = 0; i<buffer_size; i++)
                {
                    // Each of the buffer_size slots is set to the '.' character, so every slot
                    // starts as that byte rather than zero.
                    byteIN[i] = (byte)'.' ;
                }

                ln_lastCLOCK = 0;
                // no logging start by default
                ll_logging_active = false;

                // restrict to boost change only
                ll_wotonly = true;
                // Keeps the menu check consistent with ll_wotonly, which is set just above.
                wOTONLYToolStripMenuItem.Checked = true;

                // load user defined preferences for logging capture defaults
                msDELAY = Properties.Settings.Default.delayMS;
                // The saved delayMS value is loaded before display; InvariantCulture formats the
                // integer without culture-specific characters.
                maploaddelay.Text = msDELAY.ToString(CultureInfo.InvariantCulture);

                // define graph boost scale for plot
                boost_SCALE = 50; // default boost scale

                // The same value goes to the text box and to both the whole and visual Y ranges,
                // so the full axis extent and the initially visible part both top out at 50.
                boostSCALE.Text = boost_SCALE.ToString(CultureInfo.InvariantCulture);
                ((XYDiagram)chartControl1.Diagram).AxisY.WholeRange.MaxValue = boost_SCALE;
                ((XYDiagram)chartControl1.Diagram).AxisY.VisualRange.MaxValue = boost_SCALE;

                // define processing buffers 
                msDELAY2 = 25;          // 40 Hz loop speed
                // Log writing restarts at the first inDATA slot.
                dataPOS = 0;            //
                // At 25 ms per t1 tick, 150 ticks take 150 × 25 = 3750 ms.
                dataRANGE = 150 ;       // approx 4s full pass needed to turn off chart

                // toggle series that are visable by default
                chartControl1.Series[0].Visible = true;            // ambient
                // Series are looked up by position, so every index from 0 to 45 here depends on
                // the order of series in chartControl1. If that order changes, these lines toggle
                // the wrong series.
                chartControl1.Series[1].Visible = true;            // ambient v
                chartControl1.Series[2].Visible = true;            // dme_boost
                chartControl1.Series[3].Visible = true;            // fuel     
                chartControl1.Series[4].Visible = false;           // m1boostlimit
                chartControl1.Series[5].Visible = true;            // m1lagfix
                chartControl1.Series[6].Visible = false;           // m1methhard
                chartControl1.Series[7].Visible = true;            // m1throttle
                chartControl1.Series[8].Visible = false;           // m1pidgain
                chartControl1.Series[9].Visible = true;            // meth
                chartControl1.Series[10].Visible = false;          // accel
                chartControl1.Series[11].Visible = true ;           // pwm
                chartControl1.Series[12].Visible = true ;           // m1map

                chartControl1.Series[13].Visible = false;           // n1enabled
                chartControl1.Series[14].Visible = false;           // dmetarget
                chartControl1.Series[15].Visible = true;           // open_loop
                chartControl1.Series[16].Visible = false;          // meth_offset
                chartControl1.Series[17].Visible = false;          // m1methrate
                chartControl1.Series[18].Visible = false;          // avgign
                chartControl1.Series[19].Visible = false;          // future_use_a

                chartControl1.Series[20].Visible = true ;          // clock
                chartControl1.Series[21].Visible = false;          // virtual_clock
                chartControl1.Series[22].Visible = false;          // meth_trigger
                chartControl1.Series[23].Visible = true;          // fuelpressure
                chartControl1.Series[24].Visible = true ;           // rpm
                chartControl1.Series[25].Visible = true ;           // boostTARGET
                chartControl1.Series[26].Visible = true;            // APP
                chartControl1.Series[27].Visible = true ;           // tps
                chartControl1.Series[28].Visible = true;            // throttle

                // All series from index 29 to 45 start hidden.
                chartControl1.Series[29].Visible = false;            // code readout
                chartControl1.Series[30].Visible = false;           // feed forward
                chartControl1.Series[31].Visible = false;           // rpm1500
                chartControl1.Series[32].Visible = false;           // pwm_vent
                chartControl1.Series[33].Visible = false;           // avg spark drop
                chartControl1.Series[34].Visible = false;           // dmebt
                chartControl1.Series[35].Visible = false;           // ffstatus
                chartControl1.Series[36].Visible = false;           // speed
                chartControl1.Series[37].Visible = false;           // iat
                chartControl1.Series[38].Visible = false;           // oliptemp

                chartControl1.Series[39].Visible = false;           // gear
                chartControl1.Series[40].Visible = false;           // afr
                chartControl1.Series[41].Visible = false;           // egt       
                chartControl1.Series[42].Visible = false;           // cps1
                chartControl1.Series[43].Visible = false;           // cps2
                chartControl1.Series[44].Visible = false;           // cps3
                chartControl1.Series[45].Visible = false;           // cps4

                // initialize and config background task for 25 msec sample rate to enable logging of obd signals
                this.t1.Enabled = false;
                // t1 is created disabled with the 25 ms interval, so timer1_Tick cannot fire until
                // Enabled is set to true.
                this.t1.Interval = msDELAY2;
                this.t1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Tick);
                // Setting SynchronizingObject to this form marshals each Elapsed call onto the
                // form's thread, which lets timer1_Tick touch controls directly.
                this.t1.SynchronizingObject = this;

                // initialize and config background task for 1000 msec sample rate to check for updated map info file when host connects
                this.t2.Enabled = false;
                // t2 gets a fixed 1000 ms interval, independent of the delayMS setting, and is
                // also left disabled; its ticks go to timer2_Tick on the form's thread.
                this.t2.Interval = 1000;
                this.t2.Elapsed += new System.Timers.ElapsedEventHandler(this.timer2_Tick);
                this.t2.SynchronizingObject = this;


                // publish initial location and size of all objects on form
                IEnumerable<Control> allControls = GetAllControls(this);
                // Taken after InitializeComponent has built the layout, so the captured bounds are
                // the starting positions. Nothing rebuilds cList, so controls added later are not
                // rescaled.
                cList = allControls.ToList<Control>();

                // Stores each control's position, size and font in the resizeDATA slot with the
                // same index. The loop needs cList to have no more than 500 entries, the length of
                // resizeDATA.
                for (var i = 0; i < (cList.Count()); i++)
                {
                    resizeDATA[i].x = cList[i].Bounds.X;
                    resizeDATA[i].y = cList[i].Bounds.Y;
                    resizeDATA[i].width = cList[i].Bounds.Width;
                    resizeDATA[i].height = cList[i].Bounds.Height;
                    // Font size is kept in points together with whether the font is bold;
                    // Form1_Resize rebuilds fonts from these two values only.
                    resizeDATA[i].FontSize = cList[i].Font.SizeInPoints ;
                    resizeDATA[i].FontBold = cList[i].Font.Bold;
                }

                // scan for active com ports and populate list
                updateCOMPorts(System.IO.Ports.SerialPort.GetPortNames());
                // Set after updateCOMPorts has filled the list, so the saved comm_port setting is
                // applied to a populated box.
                commportB.Text = Properties.Settings.Default.comm_port;
            }
            catch
            {
                // Any exception in the steps above lands here; the later steps are skipped and no
                // exception leaves the constructor.
                status_update("Failed in main setup");

            }

        } // end of main form setup

        /// <summary>
        /// Replaces the items of commportB with COM device captions from WMI, or with the supplied
        /// names if the query fails. It writes the captions into p itself, so the caller's array
        /// changes. For example, with p = {"COM3", "COM4"} and one kept caption "USB Serial Port
        /// (COM3)", the list becomes {"USB Serial Port (COM3)", "COM4"}.
        /// </summary>
        public void updateCOMPorts(string[] p)

        {
            // get list of com ports and associated info from the system
            // pick out the com names and remove anything not specified as a com port based device

            try
            {
                // An empty array returns early after a status message and leaves the current items
                // in commportB untouched. A null p throws here and lands in the outer catch.
                if (p.Length.Equals(0))
                {
                    status_update("No com ports found");
                    return;
                }

                // save the supplied port list to readd if we dont get a list
                String[] com_ports = (String[])p.Clone();

                // The clone above is taken before any overwrite, so the fallback holds the
                // original names. j counts the captions written so far and is the next slot of p
                // to overwrite.
                var j = 0;
                try
                {
                    // Queries Win32_PnPEntity in the root\CIMV2 namespace for every device whose
                    // Caption contains "COM" anywhere, so the check below narrows the results.
                    var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%COM%'");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // Only captions containing "(COM" are kept; captions that contain COM
                        // elsewhere are skipped.
                        if (queryObj["Caption"].ToString().Contains("(COM"))
                        {
                            // Overwrites p from index 0 in query order, and slots past the last
                            // kept caption keep their original port names. If more captions match
                            // than p has entries, the write throws and control goes to the inner
                            // catch.
                            p[j++] = queryObj["Caption"].ToString();
                        }
                    }

                    // The box is cleared only after the whole query has finished, so a failure
                    // during the query reaches the catch before the list is touched.
                    commportB.Items.Clear();
                    commportB.Items.AddRange(p);
                }
                catch
                {
                    // Falls back to the names saved before any overwrite, so partly written
                    // captions in p are not shown.
                    commportB.Items.Clear();
                    commportB.Items.AddRange(com_ports);

                }

            }
            catch
            {
                // Exceptions from the early length check, or from the fallback itself, end here
                // with a status message.
                status_update("Unable to read active com ports...");
            }
        }

        // enumerate form components
        IEnumerable<Control> GetAllControls(Control container)
        {
            // Walks the control tree recursively, depth first, and returns children before their
            // parent. For a form holding tab1, which holds page1, which holds one label, the
            // result is label, page1, tab1. The constructor keeps this order in cList and indexes
            // resizeDATA by it.
            List<Control> controlList = new List<Control>();

            foreach (Control c in container.Controls)
            {
                // Recursing before the Add is what places each control after all of its
                // descendants.
                controlList.AddRange(GetAllControls(c));
                controlList.Add(c);
            }

            return controlList;
        }

        // respond to form resize event
        private void Form1_Resize(object sender, EventArgs e)
        {
            // The scale factors divide the current form size by 1099 and 663. A form resized to
            // 2198 wide and 663 high gives factors of 2.0 and 1.0.
            SizeF size = new SizeF();
            size.Width = this.Width / 1099.00f;
            size.Height = this.Height / 663.00f;

            // Every pass scales the stored snapshot rather than the current bounds, so repeated
            // resizes do not compound rounding errors.
            for (var i = 0; i < (cList.Count()); i++)
            {
                Control c = cList[i];

                // Fonts are rebuilt at the stored point size on each resize, so text does not grow
                // with the form. Only the bold style is carried over; the new font is otherwise
                // regular.
                if (resizeDATA[i].FontBold.Equals(true))
                    c.Font = new Font(c.Font.FontFamily.GetName(0), resizeDATA[i].FontSize, FontStyle.Bold);
                else
                    c.Font = new Font(c.Font.FontFamily.GetName(0), resizeDATA[i].FontSize);
                

                // Each value is multiplied, then truncated by the int cast. With a factor of 2.0,
                // a control stored at x 100 with width 75 moves to x 200 with width 150; with a
                // factor of 1.5, a width of 75 becomes 112.
                c.SetBounds((int)(resizeDATA[i].x * size.Width),
                                (int)(resizeDATA[i].y * size.Height),
                                (int)(resizeDATA[i].width * size.Width),
                                (int)(resizeDATA[i].height * size.Height));

            } // end of for loop

 
        } // end of form resize event

    }
}

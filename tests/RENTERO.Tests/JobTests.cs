using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using Xunit;

namespace RENTERO.Tests
{
    /// <summary>One short test a job of shared/jobs.md, through the window and the board stand-in.</summary>
    public class JobTests
    {
        /// <summary>
        /// Deletes any file left by an earlier run, so a wait on File.Exists cannot pass on old
        /// output.
        /// </summary>
        public static string Temp(string name)
        {
            string file = Path.Combine(Path.GetTempPath(), name);
            File.Delete(file);
            return file;
        }

        public static ChartControl Chart(App app) => app.C<ChartControl>("chartControl1");

        /// <summary>
        /// Read through the UI thread, because the chart's series belong to the form's thread.
        /// </summary>
        public static int Points(App app, int series) => app.Ui(() => Chart(app).Series[series].Points.Count);

        public static bool Checked(App app, string name) => app.Ui(() => app.C<CheckBox>(name).Checked);

        /// <summary>
        /// Checks the layout built without a board: four tabs, 46 series, three top menus and a
        /// default boost scale of 50.
        /// </summary>
        [Fact]
        public void Main_window_opens_with_tabs_chart_and_menus()
        {
            using (var app = new App(connect: false))
            {
                Assert.DoesNotContain("Failed in main setup", app.Title);
                Assert.Equal(4, app.Ui(() => app.C<TabControl>("tab1").TabPages.Count));
                Assert.Equal(46, app.Ui(() => Chart(app).Series.Count));
                Assert.Equal(new[] { "File", "Logging", "Zoom" }, app.Ui(() => app.C<MenuStrip>("menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
                Assert.Equal("50", app.Text("boostSCALE"));
            }
        }

        /// <summary>
        /// The first App connects and so saves its port; the second, unconnected, must show that
        /// port restored in commportB.
        /// </summary>
        [Fact]
        public void Ports_are_listed_the_saved_one_restored_and_a_new_one_added()
        {
            string saved;
            using (var app = new App())
                saved = app.Port;
            using (var app = new App(connect: false))
            {
                Assert.Equal(saved, app.Text("commportB"));
                Assert.NotEqual(0, app.Ui(() => app.C<ComboBox>("commportB").Items.Count));
                try
                {
                    // Copying /dev/null makes a file named like a USB serial port; the port
                    // watcher polls once a second and must hand the new name to the combo box.
                    // This needs write access to /dev.
                    File.Copy("/dev/null", "/dev/ttyUSB97");
                    app.Until(() => app.Ui(() => app.C<ComboBox>("commportB").Items.Contains("/dev/ttyUSB97")), "new port listed");
                }
                finally
                {
                    // Removed even on failure, so later tests never list the fake port.
                    File.Delete("/dev/ttyUSB97");
                }
            }
        }

        [Fact]
        public void Connect_fills_the_board_fields_and_disconnects()
        {
            using (var app = new App())
            {
                Assert.Equal("5/250//1", app.Text("JB4firmware"));
                Assert.Equal("RENTERO00001", app.Text("vin"));
                Assert.Equal("22.0", app.Text("m1boostlimit"));
                Assert.Equal("10.0", app.Text("rpm1500"));
                Assert.Equal("50", app.Text("cps7000"));
                app.Menu("disconnectToolStripMenuItem1");
                app.Until(() => app.Title.EndsWith("Disconnected"), "disconnected");
                // a tick of t1 queued before the timer stopped comes after the port closed
                app.Call("timer1_Tick", null, EventArgs.Empty);
                Assert.EndsWith("Disconnected", app.Title);
                // a device caption with a chip number before the port
                app.Set("commportB", "CP2102 USB to UART Bridge (" + app.Port + ")");
                // Connecting must still find the port name inside the parentheses of the caption.
                app.Menu("connectToolStripMenuItem1");
                app.Until(() => app.Title.EndsWith("Connected"), "connected by caption");
            }
        }

        [Fact]
        public void Live_gauges_show_the_board_values_scaled()
        {
            using (var app = new App())
            {
                app.Until(() => app.Text("transf") == "104" && app.Text("CPS") == "41.2" && app.Text("ffpid") == "50"
                    && app.Text("ambientv") == "2.50" && app.Text("aux1") == "11" && app.Text("rpm") != "0", "scaled gauges");
                Assert.Contains(app.Text("afr2"), new[] { "14.7", "11.8" });
            }
        }

        /// <summary>
        /// F1 starts logging with WOT ONLY on by default; the 11 seconds let the board produce
        /// rows, and F2 charts them.
        /// </summary>
        [Fact]
        public void F1_logs_the_pull_and_F2_charts_it_then_clear_empties_the_chart()
        {
            using (var app = new App())
            {
                app.Key("F1");
                Thread.Sleep(11000);
                app.Key("F2");
                app.Until(() => Points(app, 2) > 20, "rows charted");
                // Every charted value of series 2 at 2000 or more shows that the rows the WOT
                // filter drops were not charted.
                Assert.True(app.Ui(() => Chart(app).Series[2].Points.Min(p => p.Value)) >= 2000, "idle rows left out");
                app.Menu("toolStripMenuItem1");
                app.Until(() => Points(app, 2) == 0, "chart cleared");
            }
        }

        [Fact]
        public void Chart_options_toggle_series_zoom_and_scale()
        {
            using (var app = new App(connect: false))
            {
                var chart = Chart(app);
                // The Range object is kept, not copied: the stub never replaces VisualRange, so
                // reading MaxValue later sees each zoom change.
                var axisX = app.Ui(() => ((XYDiagram)chart.Diagram).AxisX.VisualRange);
                bool boost = app.Ui(() => chart.Series[0].Visible);
                app.Click("checkButton2");
                app.Until(() => app.Ui(() => chart.Series[0].Visible) != boost, "boost series toggled");
                app.Click("checkButton37");
                app.Until(() => app.Ui(() => chart.Series[23].Visible && !chart.Series[4].Visible), "preset 2");
                app.Ui(() => app.C<TabControl>("tab1").SelectedIndex = 1);
                Point label = app.Ui(() => app.C("label104").PointToScreen(new Point(5, 5)));
                bool map = app.Ui(() => chart.Series[10].Visible);
                // label104 is a Label, which has no PerformClick, so it is clicked with the real
                // mouse through xdotool.
                App.Xdo("mousemove " + label.X + " " + label.Y + " click 1");
                app.Until(() => app.Ui(() => chart.Series[10].Visible) != map, "map series toggled");
                // F4 and F5 match the 50 and 100 second zoom items; the third menu item sets 600.
                app.Key("F4");
                app.Until(() => app.Ui(() => axisX.MaxValue) == 50, "zoom 50");
                app.Key("F5");
                app.Until(() => app.Ui(() => axisX.MaxValue) == 100, "zoom 100");
                app.Menu("secondsToolStripMenuItem3");
                app.Until(() => app.Ui(() => axisX.MaxValue) == 600, "zoom 600");
                app.Set("boostSCALE", "80");
                app.Until(() => app.Ui(() => ((XYDiagram)chart.Diagram).AxisY.VisualRange.MaxValue) == 80, "y max 80");
                // Both menu items flip a check; WOT ONLY starts on, so afterwards ll_wotonly is
                // false and ll_boost_sample true.
                app.Menu("wOTONLYToolStripMenuItem");
                app.Menu("fastSampleBoostToolStripMenuItem");
                app.Until(() => app.Ui(() => !app.Field<bool>("ll_wotonly") && app.Field<bool>("ll_boost_sample")), "menu checks");
            }
        }

        [Fact]
        public void F6_exports_the_chart_as_jpeg()
        {
            using (var app = new App())
            {
                string file = Temp("rentero_chart.jpg");
                app.Key("F6");
                app.Answer("Picture Export", file);
                app.Until(() => File.Exists(file) && new FileInfo(file).Length > 0, "jpeg written");
                // A JPEG file always begins with the start-of-image marker FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2).ToArray());
            }
        }

        /// <summary>Logs every row (WOT ONLY off) for a while, then exports the log with F7.</summary>
        public static void LogAndExport(App app, string file)
        {
            // WOT ONLY starts on, so this one click turns it off and every row is kept.
            app.Menu("wOTONLYToolStripMenuItem");
            app.Key("F1");
            app.Until(() => app.Field<int>("dataPOS") > 20, "rows logged");
            Export(app, file);
        }

        public static void Export(App app, string file)
        {
            // F7 opens the save dialog; the title ending in Export Complete marks the file as
            // written.
            app.Key("F7");
            app.Answer("CSV Log Export", file);
            app.Until(() => app.Title.EndsWith("Export Complete"), "export");
        }

        [Fact]
        public void F7_exports_settings_and_one_row_per_sample()
        {
            using (var app = new App())
            {
                string file = Temp("rentero_log.csv");
                LogAndExport(app, file);
                string[] lines = File.ReadAllLines(file);
                Assert.StartsWith("5/250//1,", lines[1]);
                Assert.StartsWith("22.0,", lines[3]);
                Assert.StartsWith("timestamp,rpm,", lines[4]);
                // One data line per logged row, so the line count is dataPOS plus the five header
                // lines.
                Assert.Equal(app.Field<int>("dataPOS"), lines.Length - 5);
                Assert.All(lines.Skip(5), l => Assert.Equal(47, l.Split(',').Length));
            }
        }

        /// <summary>
        /// The same five header lines an export writes, with board and setting values that the load
        /// test reads back from the fields and the title.
        /// </summary>
        public const string Log = "Firmware,Interface,RENTERO_MAC_Address\n"
            + "7/1,8/1/25,,2.50,0.5,5,10,70,0,50,20,6,VIN0000001,NONE,0,,100,101,102,103,104,105,106,107,108,11.5,12.0,12.5,13.0,13.5,14.0,14.5,15.0,15.5,16.0,16.5,17.0\n"
            + "BoostSafety,PID Gain\n"
            + "20.0,30,0,100,0,15.0,18.0,20.0,0_2_ON,0,0,0,,50,51,52,53,54,55,56,57,58,59,60,61,,0,3000,7000,10,3,5,12\n"
            + "timestamp,rpm,ecu_psi\n";

        /// <summary>
        /// One row of 47 fields with tps in the sixth; the time is written with InvariantCulture so
        /// a comma culture cannot add a field.
        /// </summary>
        public static string Row(double time, int rpm, int tps) =>
            time.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + rpm + ",1.0,10.0,9.5," + tps
            + ",30,50,60,1,2000,15.0,14.0,12.1,650,1.0,20,95,11.8,3,50,41.2,50,1,0,0,1.5,0,0,0,0,0,104,30,9.4,3,60,0,0,11,12,13,14,15,16,350,340\n";

        [Fact]
        public void F8_loads_a_csv_log_into_the_settings_and_chart()
        {
            using (var app = new App(connect: false))
            {
                string file = Temp("rentero_load.csv");
                // the time value resets after the second row
                File.WriteAllText(file, Log + Row(0.25, 3000, 95) + Row(0.5, 3100, 95) + Row(0.25, 3200, 95) + Row(0.75, 3300, 95));
                app.Key("F8");
                app.Answer("Open", file);
                app.Until(() => app.Title.Contains("Firmware: 7/1"), "summary in the title");
                Assert.Contains("Options: 0_2_ON", app.Title);
                Assert.Equal("11.5", app.Text("rpm1500"));
                Assert.Equal("70", app.Text("feed_forward"));
                Assert.Equal("61", app.Text("cps7000"));
                Assert.True(Checked(app, "fud_bit2"));
                // tps 95 is above 40 in every row, so all four rows are charted.
                Assert.Equal(4, Points(app, 2));
                // After the reset the times keep rising: the rows read 0.25, 0.5, 0.25, 0.75 and
                // are expected as 0.25, 0.5, 1.5, 2.0.
                Assert.Equal(new[] { 0.25, 0.5, 1.5, 2.0 }, app.Field<LogPoint[]>("inDATA").Take(4).Select(p => p.timestamp));
            }
        }

        [Fact]
        public void Map_select_switches_the_board_map()
        {
            using (var app = new App())
            {
                // The fifth entry is expected to put the board on map 3, after which the box shows
                // Pick again.
                app.Ui(() => app.C<ComboBox>("map_select2").SelectedIndex = 4);
                app.Until(() => app.Text("map_select_ss") == "3", "board on map 3");
                Assert.Equal("Pick", app.Text("map_select2"));
            }
        }

        /// <summary>
        /// Reconnecting makes the form read every field back from the board.
        /// </summary>
        public static void Reconnect(App app)
        {
            app.Menu("disconnectToolStripMenuItem1");
            app.Until(() => app.Title.EndsWith("Disconnected"), "disconnected");
            app.Menu("connectToolStripMenuItem1");
            app.Until(() => app.Title.EndsWith("Connected"), "connected again");
        }

        /// <summary>Types the fields, saves them with the button, clears them and reads them back from the board.</summary>
        public static void SaveAndReadBack(App app, string button, string frame, params string[] fields)
        {
            // Fields come as name and value pairs, so their count must be even; with none, the
            // frame is only saved and read back.
            for (int i = 0; i < fields.Length; i += 2)
                app.Set(fields[i], fields[i + 1]);
            app.Click(button);
            app.Until(() => app.BoardSaid("saved " + frame + " frame"), frame + " frame stored");
            // Zeroed so that the values seen after reconnecting can only have come from the board.
            for (int i = 0; i < fields.Length; i += 2)
                app.Set(fields[i], "0");
            Reconnect(app);
            for (int i = 0; i < fields.Length; i += 2)
                Assert.Equal(fields[i] + "=" + fields[i + 1], fields[i] + "=" + app.Text(fields[i]));
        }

        [Fact]
        public void Save_settings_writes_the_R_frame_and_reads_back_equal()
        {
            using (var app = new App())
                SaveAndReadBack(app, "checkButton11", "R", "rpm1500", "12.5", "m1boostlimit", "20.0", "feed_forward", "70",
                    "boost_limit_1st", "15.0", "fuel3000", "110", "cps7000", "60", "meth_safety", "7");
        }

        [Fact]
        public void Save_wmi_settings_writes_the_T_frame_and_reads_back_equal()
        {
            using (var app = new App())
            {
                // The checkbox is set before saving and must still be checked after the T frame is
                // read back.
                app.Ui(() => app.C<CheckBox>("e85_bit0").Checked = true);
                SaveAndReadBack(app, "checkButton12", "T", "n1minpsi", "6.0", "n1minrpm", "3500", "methrange", "40", "n1minadvance", "9");
                Assert.True(Checked(app, "e85_bit0"));
            }
        }

        [Fact]
        public void Fault_codes_are_read_with_descriptions_and_cleared()
        {
            // The board reports these two codes; their descriptions come from codes.txt, whose
            // four-character code lines have their first space at index 4, the width
            // fill_code_array(4) keeps.
            using (var app = new App("--codes 2A82,29CD"))
            {
                app.Click("checkButton28");
                app.Until(() => app.Text("code_readout").Contains("2A82 Intake camshaft control, valve stuck")
                    && app.Text("code_readout").Contains("29CD Misfire detected, cylinder 1"), "codes listed");
                app.Click("checkButton29");
                app.Until(() => app.Text("code_readout") == "No Codes Found", "codes cleared");
            }
        }

        [Fact]
        public void Gauge_test_sends_speed_and_rpm()
        {
            using (var app = new App())
            {
                app.Set("speedo", "10");
                app.Set("tach", "40");
                app.Click("checkButton23");
                // The board echoes the speed and rpm it received in the gauge test command.
                app.Until(() => app.BoardSaid("gauge test speed 10 rpm 40"), "gauge test at the board");
            }
        }

        /// <summary>
        /// Writes Intel HEX data records of 16 bytes each at the given addresses, then the
        /// end-of-file record :00000001FF.
        /// </summary>
        public static string Hex(params int[] starts)
        {
            var hex = new StringBuilder();
            foreach (int start in starts)
            {
                // The checksum covers the byte count, both address bytes and the data; the record
                // type 00 adds nothing.
                int sum = 16 + (start >> 8) + (start & 255);
                hex.Append(":10" + start.ToString("X4") + "00");
                for (int i = 0; i < 16; i++)
                {
                    int b = (start + i * 7) & 255;
                    sum += b;
                    hex.Append(b.ToString("X2"));
                }
                // Two's complement of the sum modulo 256. For start 0x400: 16 + 4 + 0 = 20, the
                // data 0, 7, ..., 105 add 840, total 860, 860 % 256 = 92, 256 - 92 = 164, so A4;
                // the outer % 256 turns a sum divisible by 256 into 00.
                hex.Append(((256 - sum % 256) % 256).ToString("X2") + "\n");
            }
            string file = Temp("rentero_firmware.hex");
            File.WriteAllText(file, hex + ":00000001FF\n");
            return file;
        }

        [Fact]
        public void Firmware_upload_writes_each_block_and_restarts()
        {
            using (var app = new App())
            {
                // 64 records from 0x400 in steps of 16 cover addresses 1024 to 2047.
                string file = Hex(Enumerable.Range(0, 64).Select(i => 0x400 + i * 16).ToArray());
                app.Menu("loadMapToolStripMenuItem");
                // The directions message comes first and must be closed before the file dialog
                // opens.
                app.Answer("Firmware Upload Directions");
                app.Answer("Open", file);
                app.Until(() => app.BoardSaid("block 1984") && app.Title.EndsWith("Starting logging"), "upload and restart", 60);
                // 2048 is just past the data, so no block may be written there.
                Assert.False(app.BoardSaid("block 2048"));
            }
        }

        [Fact]
        public void Board_reset_waits_for_Y2_then_connects()
        {
            using (var app = new App(connect: false))
            {
                app.Set("commportB", app.Port);
                app.Click("checkButton38");
                // The reset message is answered, then the form must connect on its own and show
                // the board's Y2 reply in code_readout.
                app.Answer("Board Reset");
                app.Until(() => app.Title.EndsWith("Connected"), "connected after reset");
                Assert.Contains("Y2;", app.Text("code_readout"));
            }
        }

        [Fact]
        public void Map_load_delay_is_saved_when_the_box_is_left()
        {
            int delay;
            using (var app = new App(connect: false))
            {
                // Picks whichever of 30 and 31 differs from the current delay, so a change is seen
                // whatever an earlier run saved.
                delay = app.Field<int>("msDELAY") == 30 ? 31 : 30;
                app.Ui(() => { app.C<TabControl>("tab1").SelectedIndex = 2; app.C("maploaddelay").Focus(); });
                app.Set("maploaddelay", delay.ToString());
                // Leaving the box with Tab is what makes the form take and save the delay.
                app.Key("Tab");
                app.Until(() => app.Field<int>("msDELAY") == delay, "delay taken");
            }
            // A new App reads the saved delay back into the box.
            using (var app = new App(connect: false))
                Assert.Equal(delay.ToString(), app.Text("maploaddelay"));
        }

        [Fact]
        public void Region_rule_keeps_E85_bit6_off_in_the_States()
        {
            foreach (string culture in new[] { "en-US", "de-DE" })
            {
                // The culture is set on the form's UI thread before Form1 is built.
                using (var app = new App(culture: culture))
                {
                    bool us = culture == "en-US";
                    Assert.Equal(us ? "Blocked in USA" : "Passive Delete", app.Text("e85_bit6"));
                    Assert.Equal(!us, app.Ui(() => app.C("e85_bit6").Enabled));
                    app.Ui(() => app.C<CheckBox>("e85_bit6").Checked = true);
                    // Even with the box checked from code, saving and reading back must leave it
                    // off in en-US and on in de-DE.
                    SaveAndReadBack(app, "checkButton12", "T");
                    Assert.Equal(!us, Checked(app, "e85_bit6"));
                }
            }
        }

        [Fact]
        public void Resize_scales_the_controls()
        {
            using (var app = new App(connect: false))
            {
                Rectangle before = app.Ui(() => app.C("rpm").Bounds);
                app.Ui(() => app.Form.Size = new Size(1400, 900));
                app.Until(() => app.Ui(() => app.C("rpm").Left) > before.Left, "controls moved");
                // 1099 is the width the expected scale is measured from; a control 100 wide in a
                // form 1400 wide is expected at (int)(100 × 1400 / 1099) = 127.
                float scale = app.Ui(() => app.Form.Width / 1099f);
                Assert.Equal((int)(before.Width * scale), app.Ui(() => app.C("rpm").Width));
            }
        }

        [Fact]
        public void Quit_tells_the_board_B_and_closes()
        {
            using (var app = new App())
            {
                // Counts the stop commands the board logged, so one sent on connect is not taken
                // for the one sent on quit.
                Func<int> stops = () => { lock (app.Board) return app.Board.Count(l => l == "command 'B'"); };
                int before = stops();
                app.Menu("quitToolStripMenuItem");
                // The form is already closed when Dispose runs, whose Close call then meets an
                // InvalidOperationException it catches.
                app.Until(() => app.Form.IsDisposed && stops() == before + 1, "closed after B");
            }
        }
    }
}

/*
 * Menu, timer and checkbutton handlers on Form1 start, pause, clear and export a chart log, and
 * sample the form's text fields into the inDATA array. Starting opens Port1 if needed, resets the
 * byte buffer and counters, sends "CA", clears the chart and enables t2. loadtoarray writes one
 * record per call at dataPOS and calls the pause handler once the array is full. Pausing sends
 * three commands, stops t2, clears ll_logging_active and redraws with chartfromarray(0). dataPOS,
 * startTick, ll_logging_active and t2 are shared by these handlers.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using Bluegiga;
using System.Management;
using System.Timers;
using DevExpress.XtraCharts;

namespace RENTERO
{
    public partial class Form1 : Form
    {  
        //#################################
        // Methods
        //#################################
        

        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The three commands go out in this fixed order with a 500 ms sleep after each, so the
            // UI thread blocks for about 1.5 s before the flag and timer change.
            SERout("B");
            System.Threading.Thread.Sleep(500);
            SERout("#");
            System.Threading.Thread.Sleep(500);
            SERout("J");
            System.Threading.Thread.Sleep(500);
            // Clearing the flag tells the export handler not to pause again, and disabling t2
            // stops its ticks.
            this.ll_logging_active = false;
            this.t2.Enabled = false;
            chartfromarray(0);
        }

        /// <summary>
        /// Sends only "B" and stops t2; it leaves ll_logging_active true and does not redraw the
        /// chart.
        /// </summary>
        private void pauseToolStripMenuItem_Click2(object sender, EventArgs e)
        {
            SERout("B");
            this.t2.Enabled = false;
        }

        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The empty catch swallows any failure here, so logging just doesn't start and no
            // status is shown.
            try
            {
                // Opens the link only when Port1 is closed; if goOnline returns false, nothing
                // below runs and no state changes.
                if (!this.Port1.IsOpen)
                {
                    if (!this.goOnline())
                        return;
                }
                // Sets the first buffer_size bytes of byteIN to 46; if byteIN is shorter, the
                // index exception lands in the empty catch and logging doesn't start.
                for (int i1 = 0; i1 < buffer_size; ++i1)
                { byteIN[i1] = 46; }
                byte_counter = 0;
                byte_counter_end = 0;
                // "CA" is sent before the chart is cleared and before t2 starts.
                SERout("CA");
                // Calls the clear handler with null arguments. It also resets dataPOS, startTick
                // and the X axis, so the two resets below repeat part of its work.
                this.clearToolStripMenuItem_Click(null, null);
                status_update("Starting logging");
                startTick = 0.0;
                dataPOS = 0;
                // The flag is set before t2 is enabled; the export handler checks this flag to
                // decide whether to pause first.
                ll_logging_active = true;
                this.t2.Enabled = true;
            }
            catch { }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Resetting dataPOS makes the next loadtoarray record land at index 0 and overwrite
            // the earlier log.
            dataPOS = 0;
            // Clears series 0 through 45, so the chart must have at least 46 series. There is no
            // catch here, so a missing series throws to the caller; when called from the start
            // handler, its catch swallows it.
            chartControl1.Series[0].Points.Clear();
            chartControl1.Series[1].Points.Clear();
            chartControl1.Series[2].Points.Clear();
            chartControl1.Series[3].Points.Clear();
            chartControl1.Series[4].Points.Clear();
            chartControl1.Series[5].Points.Clear();
            chartControl1.Series[6].Points.Clear();
            chartControl1.Series[7].Points.Clear();
            chartControl1.Series[8].Points.Clear();
            chartControl1.Series[9].Points.Clear();
            chartControl1.Series[10].Points.Clear();
            chartControl1.Series[11].Points.Clear();
            chartControl1.Series[12].Points.Clear();
            chartControl1.Series[13].Points.Clear();
            chartControl1.Series[14].Points.Clear();
            chartControl1.Series[15].Points.Clear();
            chartControl1.Series[16].Points.Clear();
            chartControl1.Series[17].Points.Clear();
            chartControl1.Series[18].Points.Clear();
            chartControl1.Series[19].Points.Clear();
            chartControl1.Series[20].Points.Clear();
            chartControl1.Series[21].Points.Clear();
            chartControl1.Series[22].Points.Clear();
            chartControl1.Series[23].Points.Clear();
            chartControl1.Series[24].Points.Clear();
            chartControl1.Series[25].Points.Clear();
            chartControl1.Series[26].Points.Clear();
            chartControl1.Series[27].Points.Clear();
            chartControl1.Series[28].Points.Clear();
            chartControl1.Series[29].Points.Clear();
            chartControl1.Series[30].Points.Clear();
            chartControl1.Series[31].Points.Clear();
            chartControl1.Series[32].Points.Clear();
            chartControl1.Series[33].Points.Clear();
            chartControl1.Series[34].Points.Clear();
            chartControl1.Series[35].Points.Clear();
            chartControl1.Series[36].Points.Clear();
            chartControl1.Series[37].Points.Clear();
            chartControl1.Series[38].Points.Clear();
            chartControl1.Series[39].Points.Clear();
            chartControl1.Series[40].Points.Clear();
            chartControl1.Series[41].Points.Clear();
            chartControl1.Series[42].Points.Clear();
            chartControl1.Series[43].Points.Clear();
            chartControl1.Series[44].Points.Clear();
            chartControl1.Series[45].Points.Clear();
            // After startTick is reset, both the whole and the visual X range are set to
            // 0..dataRANGE, so the view starts from the first sample again.
            startTick=0;
            ((XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MinValue = 0;
            ((XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MinValue = 0;
            ((XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MaxValue = dataRANGE;
            ((XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MaxValue = dataRANGE;
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Pausing a running log first sends the three device commands and sleeps about 1.5
                // s before the dialog opens.
                if (ll_logging_active)
                {
                    this.pauseToolStripMenuItem_Click(null, null);
                }
                SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Title = "Picture Export";
                sfd.Filter = "JPG files (*.jpg)|*.jpg|All files (*.*)|*.*";
                // The default name uses hh, a 12-hour clock with no AM/PM marker, so 2:05 in the
                // morning and 2:05 in the afternoon give the same name; SaveFileDialog adds ".jpg"
                // by its default AddExtension behaviour.
                sfd.FileName = DateTime.Now.ToString("MMddyy_hhmm", System.Globalization.CultureInfo.InvariantCulture);
                sfd.FilterIndex = 1;
                sfd.RestoreDirectory = true;
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // The image is always written as JPEG, even when "All files" is chosen or
                    // another extension is typed.
                    chartControl1.ExportToImage(sfd.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            catch {
                // Any failure, from the pause or from the export, is reduced to the single status
                // text "ERROR".
                status_update("ERROR");
            }
        }

        private void pictureBox1_Click_1(object sender, EventArgs e)
        {

        }


        private void pwm_TextChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Visibility flips on every CheckedChanged call and ignores the new Checked value, so a
        /// series matches its button only if both start out agreeing.
        /// </summary>
        private void addToChart(int pos)
        {
            if (chartControl1.Series[pos].Visible)
                chartControl1.Series[pos].Visible = false;
            else
                chartControl1.Series[pos].Visible = true;
        }

        /// <summary>
        /// Button numbers don't follow series order; for example, checkButton2 drives series 0 and
        /// checkButton1 drives series 2.
        /// </summary>
        private void checkButton2_CheckedChanged(object sender, EventArgs e) //Boost
        { addToChart(0); }
        private void checkButton4_CheckedChanged(object sender, EventArgs e) //fuel
        { addToChart(1); }
        private void checkButton1_CheckedChanged(object sender, EventArgs e) //tps
        { addToChart(2); }
        private void checkButton5_CheckedChanged(object sender, EventArgs e) //clock
        { addToChart(3); }
        private void checkButton7_CheckedChanged(object sender, EventArgs e) //accel
        { addToChart(4); }
        private void checkButton3_CheckedChanged(object sender, EventArgs e) //DME Target Boost
        { addToChart(5); }
        private void checkButton9_CheckedChanged(object sender, EventArgs e) //DME Boost
        { addToChart(6); }
        private void checkButton6_CheckedChanged(object sender, EventArgs e) // RPM
        { addToChart(7); }
        private void checkButton8_CheckedChanged(object sender, EventArgs e) // IAT
        { addToChart(8); }
        private void checkButton13_CheckedChanged(object sender, EventArgs e) // AFR
        { addToChart(9); }
        private void checkButton15_CheckedChanged(object sender, EventArgs e) // FP
        { addToChart(10); }
        private void checkButton14_CheckedChanged(object sender, EventArgs e) // AVG IGN
        { addToChart(11); }
        private void checkButton16_CheckedChanged(object sender, EventArgs e) // IGN ADV
        { addToChart(12); }
        private void checkButton17_CheckedChanged(object sender, EventArgs e) // EGT
        { addToChart(13); }
        private void checkButton18_CheckedChanged(object sender, EventArgs e) // DME BT
        { addToChart(14); }
        private void checkButton19_CheckedChanged(object sender, EventArgs e) // METH
        { addToChart(15); }
        private void checkButton20_CheckedChanged(object sender, EventArgs e) // OIL TEMP
        { addToChart(16); }
        private void checkButton21_CheckedChanged(object sender, EventArgs e) // AFR2
        { addToChart(17); }
        private void checkButton22_CheckedChanged(object sender, EventArgs e) // FF PID
        { addToChart(18); }
        private void checkButton25_CheckedChanged(object sender, EventArgs e) // CPS
        { addToChart(19); }
        private void checkButton26_CheckedChanged(object sender, EventArgs e) // GEAR
        { addToChart(20); }
        private void checkButton27_CheckedChanged(object sender, EventArgs e) // KR_1
        { addToChart(21); }
        private void checkButton24_CheckedChanged(object sender, EventArgs e) // KR_2
        { addToChart(22); }


        private void timer2_Tick(object sender, EventArgs e)
        {
            // Sends "E" to the device on each tick, then shows whatever value bt_rssi holds at
            // that moment.
            SERout("E");
            this.bt_rssi_display.Text = bt_rssi.ToString();
            if (this.bluetooth_connected.Equals(true))
            {
                // The RSSI request for connection handle 0 is built by bglib and written to Port1,
                // and only while bluetooth_connected is true.
                bglib.SendCommand(Port1, bglib.BLECommandConnectionGetRssi(0));
            }
        }

        private void map_select_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "Pick" is the placeholder entry, so selecting it sends nothing.
            if (this.map_select2.Text.Equals("Pick"))
            {
                return;
            }
            else
            {
                // The text is parsed as an Int16 with the invariant culture, converted by
                // WordToAscii and prefixed with "M". Text that isn't a number, or is outside the
                // Int16 range, throws here; this handler has no catch.
                this.SERout("M" + this.WordToAscii(System.Convert.ToInt16(this.map_select2.Text, System.Globalization.CultureInfo.InvariantCulture)));
                // Resetting the text to "Pick" puts the selector back on its placeholder; if this
                // raises the event again, the check above returns at once.
                this.map_select2.Text = "Pick";
                // "$#CJ" is sent only after the map command and the reset.
                this.SERout("$#CJ");
            }
        }

        /// <summary>
        /// Reads the current text of the display controls and stores it as one record in
        /// inDATA[dataPOS]. If any parse fails, the empty catch ends the call. Fields written
        /// before the failure stay in that slot, but dataPOS and lc_lastrpm don't advance, so the
        /// next call overwrites the slot.
        /// </summary>
        private void loadtoarray()
        {
            try
            {
                // tps is parsed first because it drives the down_count gate; if the parse fails,
                // nothing else in the method runs.
                int tps_val = System.Convert.ToInt16(this.tps.Text, System.Globalization.CultureInfo.InvariantCulture);
                // With ll_wotonly off every call keeps down_count at 10; with it on, a tps above 40
                // refills it to 10 and anything at or below 40 counts it down by one per call.
                if (this.ll_wotonly.Equals(false))
                {
                    down_count = 10;
                }
                else if (tps_val > 40)
                {
                    down_count = 10;
                }
                else
                {
                    if (down_count > 0)
                        down_count--;
                }
                // The time base advances 0.25 per call while down_count is above zero, even on
                // calls that record nothing. Example with ll_wotonly on and tps dropping to 30
                // from a count of 10: calls one to nine leave counts 9 down to 1 and can still
                // record, and the tenth call reaches 0, so the clock freezes until tps rises above
                // 40.
                if (down_count > 0)
                    startTick += .25;
                // A sample is taken only when the rpm text differs from the previous call, reads
                // exactly "0", or ll_boost_sample is set, and the gate is still open. So repeated
                // rpm readings are skipped, and they leave 0.25 gaps in the timestamps.
                if ((!this.rpm.Text.Equals(this.lc_lastrpm) || this.rpm.Text.Equals("0") || this.ll_boost_sample) && down_count > 0)
                {
                    // The timestamp is the running startTick; for example, after eight advancing
                    // calls from a fresh start it is 2.0.
                    inDATA[dataPOS].timestamp = startTick;
                    inDATA[dataPOS].rpm = System.Convert.ToInt16(this.rpm.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].boost = System.Convert.ToDecimal(this.boost.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].tps = System.Convert.ToInt16(this.tps.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].iat = System.Convert.ToInt16(this.iat.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].fuel = System.Convert.ToInt16(this.fuel.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].pwm = System.Convert.ToInt16(this.pwm.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].clock = System.Convert.ToInt16(this.clock.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].accel = System.Convert.ToInt16(this.accel.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].fuelp = System.Convert.ToDecimal(this.fuelpressure.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].map = System.Convert.ToInt16(this.map_select_ss.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].dmeboost = System.Convert.ToDecimal(this.dmeboost.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].dmetarget = System.Convert.ToDecimal(this.dmetarget.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].ignadv = System.Convert.ToDecimal(this.ignadv.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].avgign = System.Convert.ToDecimal(this.avgign.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].afr = System.Convert.ToDecimal(this.afr.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].egt = System.Convert.ToDecimal(this.egt.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].dmebt = System.Convert.ToDecimal(this.dmebt.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].meth = System.Convert.ToInt16(this.meth.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].oiltemp = System.Convert.ToInt16(this.oiltemp.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].afr2 = System.Convert.ToDecimal(this.afr2.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].ffpid = System.Convert.ToInt16(this.ffpid.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].cps = System.Convert.ToDecimal(this.CPS.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].gear = System.Convert.ToInt16(this.gear.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_1 = System.Convert.ToDecimal(this.kr1.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_2 = System.Convert.ToDecimal(this.kr2.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_3 = System.Convert.ToDecimal(this.kr3.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_4 = System.Convert.ToDecimal(this.kr4.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_5 = System.Convert.ToDecimal(this.kr5.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_6 = System.Convert.ToDecimal(this.kr6.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].oilf = System.Convert.ToInt16(this.oilf.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].waterf = System.Convert.ToInt16(this.waterf.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].transf = System.Convert.ToInt16(this.transf.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].e85 = System.Convert.ToInt16(this.e85.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].boost2 = System.Convert.ToDecimal(this.boost2.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].trims2 = System.Convert.ToDecimal(this.trims2.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].mph = System.Convert.ToInt16(this.speed.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_7 = System.Convert.ToDecimal(this.kr7.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].kr_8 = System.Convert.ToDecimal(this.kr8.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux1 = System.Convert.ToInt16(this.aux1.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux2 = System.Convert.ToInt16(this.aux2.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux3 = System.Convert.ToInt16(this.aux3.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux4 = System.Convert.ToInt16(this.aux4.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux5 = System.Convert.ToInt16(this.aux5.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].aux6 = System.Convert.ToInt16(this.aux6.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].maf1 = System.Convert.ToInt16(this.maf1.Text, System.Globalization.CultureInfo.InvariantCulture);
                    inDATA[dataPOS].maf2 = System.Convert.ToInt16(this.maf2.Text, System.Globalization.CultureInfo.InvariantCulture);

                    // dataPOS moves past the slot just filled; when it reaches inDATA.Length, the
                    // pause handler stops t2 and clears the logging flag instead of wrapping
                    // around.
                    dataPOS++;
                    if (dataPOS.Equals(inDATA.Length))
                    { this.pauseToolStripMenuItem_Click(null, null); }
                }
                // lc_lastrpm is updated on every pass that parses without error, including passes
                // that recorded nothing, so the comparison above always uses the previous call's
                // rpm text.
                this.lc_lastrpm = this.rpm.Text;
            }
            catch { }
        }

    }
}

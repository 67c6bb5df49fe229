/*
 * Loads a saved comma-separated log into the form and also holds several small UI handlers. The
 * load handler first stops live logging. It then copies the settings rows at the top of the file
 * into the form's text boxes. Each data row after that is parsed into the shared inDATA array,
 * starting at index 0 and advancing dataPOS, and the result is drawn with chartfromarray(0). The
 * other handlers validate and store a delay setting, map function keys to menu actions, toggle the
 * ll_wotonly filter and redraw the chart, retry a serial reset handshake on Port1, and set the
 * chart's Y-axis maximum. Every status message goes to the window title through status_update.
 */
using DevExpress.XtraCharts;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace RENTERO
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs from the menu and from F8. It stops live data, lets the user pick a file, reads up
        /// to 10 settings blocks, and parses data rows until the file ends or inDATA is full. It
        /// then redraws the chart and puts a summary in the title. Parse errors inside a settings
        /// pass or a data row are swallowed so loading can carry on. Only failures outside those
        /// inner blocks reach the outer catch.
        /// </summary>
        private void loadToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // tempSTR holds the part of the current line not yet split off. Each field is cut from
            // its front into tempUNIT.
            string tempSTR = "";
            string optionsSTR = "";
            string outputSTR = "";
            string tempUNIT = "";
            // Used only by the data-row parser, for the position of the next comma in tempSTR.
            int nextCOMMA;
            // lastMS keeps the raw timestamp of the previous row and logMS the running adjusted
            // time. Both start at 0 for each load, so the first row's adjusted time equals its raw
            // value when that value is not negative.
            double lastMS = 0;
            double tempMS = 0;
            double logMS = 0;
            // This and the three steps after it run before the dialog opens, whatever the dialog
            // returns. Cancelling the dialog still leaves live logging stopped and the form
            // offline.
            SERout("B");
            ll_logging_active = false;
            // Disabling timer t2 stops its Tick handler, whatever that handler does, from running
            // while the file is read.
            t2.Enabled = false;
            goOffLine();
            // Catches what the inner handlers do not, such as failing to open the chosen file. In
            // that case the title shows a fixed error message and the chart is not redrawn.
            try
            {
                // Counts passes of the settings loop. The post-increment in the loop condition
                // allows passes numbered 0 through 9.
                int blockCOUNT = 0;
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                // FilterIndex is 1-based, so index 1 selects the CSV filter as the default.
                openFileDialog1.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes, so picking a file does not move relative paths used elsewhere.
                openFileDialog1.RestoreDirectory = true;
                // Any result other than OK skips all loading. The live-data stop above has already
                // happened by then.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Open throws if the file does not exist, and opening also fails if
                    // another process denies read access. Either exception lands in the outer
                    // catch.
                    FileStream reader = new FileStream(openFileDialog1.FileName, FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(reader);
                    // This first line is only tested by the loop condition below. If it is the
                    // TIME header or is 4 characters or shorter, no settings are read and data
                    // parsing starts on the line after it.
                    tempSTR = sr.ReadLine();
                    // Each pass parses one settings block: a general row, then a boost row, then
                    // it reads ahead to the next line with content. The loop ends at end of file,
                    // after 10 passes (blockCOUNT counts passes), on a line of 4 characters or fewer, or
                    // on a line starting with "TIME" in any case. That "TIME" header line is
                    // consumed here, so the data loop below starts on the first data row.
                    while (tempSTR != null && blockCOUNT++ < 10 && (tempSTR.Length > 4) && !tempSTR.Substring(0, 4).ToUpper().Equals("TIME"))
                    {
                        // A failure anywhere in a pass abandons the rest of that pass, keeping the
                        // boxes already filled. At end of file ReadLine returns null and .Length
                        // throws; tempSTR is then null, so the loop condition ends the settings
                        // loop.
                        try
                        {
                            // The line just tested by the loop condition is dropped here, not
                            // parsed. The general settings come from the next line that has
                            // content.
                            tempSTR = sr.ReadLine();
                            // Skips lines shorter than 4 characters and lines where IndexOf
                            // returns -1 or 0, meaning no comma or a comma in the first position.
                            // For example, ",1,2" is skipped but "A,1,2" is taken.
                            while (tempSTR.Length < 4 || tempSTR.IndexOf(",", 0) < 1)
                            {
                                tempSTR = sr.ReadLine();
                            }
                            // Splits at most 37 fields and stops early once the remainder is
                            // empty. A line ending in a comma therefore stops at its last real
                            // field, and an empty field in the middle, as in "a,,b", yields an
                            // empty tempUNIT and parsing carries on.
                            for (int i = 0; i < 37 && !tempSTR.Equals(""); i++)
                            {
                                // With no comma left, the whole remainder is the last field.
                                // Emptying tempSTR then ends the for loop.
                                if (tempSTR.IndexOf(",", 0).Equals(-1))
                                {
                                    tempUNIT = tempSTR;
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, tempSTR.IndexOf(",", 0));
                                    tempSTR = tempSTR.Substring(tempSTR.IndexOf(",", 0) + 1);
                                }
                                // Field indexes 4 and 15 have no case, so those values are split
                                // off and dropped. That keeps every later index lined up with its
                                // column.
                                switch (i)
                                {
                                    // The firmware text is shown as is. platform takes the integer
                                    // before the first '/', so "12/xyz" gives 12. A non-numeric
                                    // prefix throws and ends this pass, with the boxes set so far
                                    // kept.
                                    case 0:
                                        JB4firmware.Text = tempUNIT;
                                        if (tempUNIT.Contains("/"))
                                        {
                                            platform = Convert.ToInt16(tempUNIT.Substring(0, tempUNIT.IndexOf("/", 0)));
                                        }
                                        else
                                        {
                                            // A firmware value without '/' sets platform to 0.
                                            // Without this, platform would keep the value from an
                                            // earlier load.
                                            platform = 0;
                                        }
                                        break;
                                    case 1: JB4interface.Text = tempUNIT; break;
                                    case 2: JB4address.Text = tempUNIT; break;
                                    case 3: ambientv.Text = tempUNIT; break;
                                    case 5: m1lagfix.Text = tempUNIT; break;
                                    case 6: meth_trigger.Text = tempUNIT; break;
                                    case 7: feed_forward.Text = tempUNIT; break;
                                    case 8: meth_safety.Text = tempUNIT; break;
                                    case 9: m1methhard.Text = tempUNIT; break;
                                    case 10: methrange.Text = tempUNIT; break;
                                    case 11: n1minpsi.Text = tempUNIT; break;
                                    case 12: vin.Text = tempUNIT; break;
                                    // Column 13 is passed unchanged to parse_e85 instead of being
                                    // written to a text box.
                                    case 13: parse_e85(tempUNIT); break;
                                    case 14: virtual_ff_offset.Text = tempUNIT; break;
                                    case 16: fuel2500.Text = tempUNIT; break;
                                    case 17: fuel3000.Text = tempUNIT; break;
                                    case 18: fuel3500.Text = tempUNIT; break;
                                    case 19: fuel4000.Text = tempUNIT; break;
                                    case 20: fuel4500.Text = tempUNIT; break;
                                    case 21: fuel5000.Text = tempUNIT; break;
                                    case 22: fuel5500.Text = tempUNIT; break;
                                    case 23: fuel6000.Text = tempUNIT; break;
                                    case 24: fuel6500.Text = tempUNIT; break;
                                    case 25: rpm1500.Text = tempUNIT; break;
                                    case 26: rpm2000.Text = tempUNIT; break;
                                    case 27: rpm2500.Text = tempUNIT; break;
                                    case 28: rpm3000.Text = tempUNIT; break;
                                    case 29: rpm3500.Text = tempUNIT; break;
                                    case 30: rpm4000.Text = tempUNIT; break;
                                    case 31: rpm4500.Text = tempUNIT; break;
                                    case 32: rpm5000.Text = tempUNIT; break;
                                    case 33: rpm5500.Text = tempUNIT; break;
                                    case 34: rpm6000.Text = tempUNIT; break;
                                    case 35: rpm6500.Text = tempUNIT; break;
                                    case 36: rpm7000.Text = tempUNIT; break;
                                }
                            }
                            // Moves on to the boost row. It uses the same skip rules as above plus
                            // one more: a line starting with "Boost", case-sensitive, is passed
                            // over, so any such line is skipped whether or not it holds data.
                            tempSTR = sr.ReadLine();
                            while (tempSTR.Length < 4 || tempSTR.IndexOf(",", 0) < 1 || tempSTR.StartsWith("Boost"))
                            {
                                tempSTR = sr.ReadLine();
                            }
                            // Works like the general row but with at most 33 fields. Indexes 12
                            // and 25 have no case and are dropped.
                            for (int i = 0; i < 33 && !tempSTR.Equals(""); i++)
                            {
                                if (tempSTR.IndexOf(",", 0).Equals(-1))
                                {
                                    tempUNIT = tempSTR;
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, tempSTR.IndexOf(",", 0));
                                    tempSTR = tempSTR.Substring(tempSTR.IndexOf(",", 0) + 1);
                                }

                                switch (i)
                                {
                                    case 0: m1boostlimit.Text = tempUNIT; break;
                                    case 1: m1pidgain.Text = tempUNIT; break;
                                    case 2: m1throttle.Text = tempUNIT; break;
                                    case 3: open_loop.Text = tempUNIT; break;
                                    case 4: future_use_a.Text = tempUNIT; break;
                                    case 5: boost_limit_1st.Text = tempUNIT; break;
                                    case 6: boost_limit_2nd.Text = tempUNIT; break;
                                    case 7: boost_limit_3rd.Text = tempUNIT; break;
                                    // Field 8 goes through parse_fud, and its result is kept in
                                    // optionsSTR for the summary shown after loading.
                                    case 8: optionsSTR = parse_fud(tempUNIT); break;
                                    case 9: tmap_sensor.Text = tempUNIT; break;
                                    case 10: six_cyl_timing.Text = tempUNIT; break;
                                    case 11: last_safety.Text = tempUNIT; break;
                                    case 13: cps1500.Text = tempUNIT; break;
                                    case 14: cps2000.Text = tempUNIT; break;
                                    case 15: cps2500.Text = tempUNIT; break;
                                    case 16: cps3000.Text = tempUNIT; break;
                                    case 17: cps3500.Text = tempUNIT; break;
                                    case 18: cps4000.Text = tempUNIT; break;
                                    case 19: cps4500.Text = tempUNIT; break;
                                    case 20: cps5000.Text = tempUNIT; break;
                                    case 21: cps5500.Text = tempUNIT; break;
                                    case 22: cps6000.Text = tempUNIT; break;
                                    case 23: cps6500.Text = tempUNIT; break;
                                    case 24: cps7000.Text = tempUNIT; break;
                                    case 26: n1enabled.Text = tempUNIT; break;
                                    case 27: n1minrpm.Text = tempUNIT; break;
                                    case 28: n1maxrpm.Text = tempUNIT; break;
                                    case 29: n1ramprate.Text = tempUNIT; break;
                                    case 30: n1mingear.Text = tempUNIT; break;
                                    case 31: n1minadvance.Text = tempUNIT; break;
                                    case 32: n1minafr.Text = tempUNIT; break;


                                }
                            }
                            // Reads ahead to the next line with content. The outer while tests
                            // this line: a TIME line ends the settings loop, and any other line
                            // starts a new pass, whose first ReadLine discards it.
                            tempSTR = sr.ReadLine();
                            while (tempSTR.Length < 4 || tempSTR.IndexOf(",", 0) < 1)
                            {
                                tempSTR = sr.ReadLine();
                            }

                        }
                        catch
                        {
                        }
                    }

                    // Built from the text boxes after all passes. A setting missing from the file
                    // shows whatever its box already held, and Options is empty unless column 8 of
                    // a boost row was reached.
                    outputSTR = openFileDialog1.FileName + " Firmware: " + JB4firmware.Text + ", FF: "
                    + feed_forward.Text + ", OL: " + open_loop.Text + ", Options: " + optionsSTR + ", LS: " + last_safety.Text;
                  

                    // Data rows overwrite inDATA from index 0. Entries past the final dataPOS from
                    // an earlier, longer load are not cleared here.
                    dataPOS = 0;
                    // Called only after the settings blocks, so it runs after parse_fud has seen
                    // any column 8 value in the file.
                    setup_fud_prompts();
            

                    #region JBPARSE
                    // Stops at end of file or when dataPOS reaches the array length, so extra rows
                    // in a long file are ignored and no index goes out of range.
                    while (!sr.EndOfStream && dataPOS < inDATA.Length)
                    {
                        tempSTR = sr.ReadLine();
                        // Only lines longer than 40 characters count as data. Shorter or blank
                        // lines are skipped without using a slot.
                        if (!tempSTR.Equals("") && tempSTR.Length > 40)
                        {
                            try
                            {
                                // These optional trailing fields are zeroed first. If a row ends
                                // or fails before reaching one, it reads 0 and not a value left
                                // from an earlier load. Fields from timestamp through map are not
                                // reset this way.
                                inDATA[dataPOS].kr_1 = 0;
                                inDATA[dataPOS].kr_2 = 0;
                                inDATA[dataPOS].kr_3 = 0;
                                inDATA[dataPOS].kr_4 = 0;
                                inDATA[dataPOS].kr_5 = 0;
                                inDATA[dataPOS].kr_6 = 0;
                                inDATA[dataPOS].kr_7 = 0;
                                inDATA[dataPOS].kr_8 = 0;
                                inDATA[dataPOS].oilf = 0;
                                inDATA[dataPOS].waterf = 0;
                                inDATA[dataPOS].transf = 0;
                                inDATA[dataPOS].e85 = 0;
                                inDATA[dataPOS].boost2 = 0;
                                inDATA[dataPOS].trims2 = 0;
                                inDATA[dataPOS].mph = 0;
                                inDATA[dataPOS].aux1 = 0;
                                inDATA[dataPOS].aux2 = 0;
                                inDATA[dataPOS].aux3 = 0;
                                inDATA[dataPOS].aux4 = 0;
                                inDATA[dataPOS].aux5 = 0;
                                inDATA[dataPOS].aux6 = 0;
                                inDATA[dataPOS].maf1 = 0;
                                inDATA[dataPOS].maf2 = 0;

                                // Cleared for each row and set again only when the row's e85 field
                                // parses, further down.
                                e85.Text = "0";


                                // The first 22 fields, timestamp through cps, each need a comma
                                // after them. If one is missing, IndexOf gives -1, Substring
                                // throws, and the rest of the row is abandoned.
                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);

                                // InvariantCulture makes '.' the decimal separator on any system
                                // locale, so "1234.5" parses the same everywhere.
                                tempMS = Convert.ToDouble(tempUNIT, CultureInfo.InvariantCulture);
                                // Timestamps are made never to decrease. A forward step adds the
                                // raw difference. When the raw value is below lastMS, exactly 1
                                // is added. lastMS then takes the raw value, so the next raw
                                // value is compared against it. For example, raw 100, 150, 20, 30
                                // give 100, 150, 151, 161.
                                if (tempMS < lastMS)
                                {
                                    logMS += 1;
                                }
                                else
                                {
                                    logMS += (tempMS - lastMS);
                                }
                                lastMS = tempMS;
                                inDATA[dataPOS].timestamp = logMS;

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);

                                // The length check comes before the integer conversion, so any rpm
                                // text longer than five characters is turned into the fixed string
                                // "99999" before being converted.
                                if (tempUNIT.Length > 5)
                                {
                                    tempUNIT = "99999";
                                }
                                inDATA[dataPOS].rpm = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                // Each live readout box is set to "0" as its field is parsed.
                                // While a log is loaded these boxes show zero and do not show row
                                // values. map_select_ss and e85 are the exceptions.
                                rpm.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);

                                // Decimal fields accept fractions. Int16 fields such as tps below
                                // reject text like "12.5" with a FormatException, which abandons
                                // the row.
                                inDATA[dataPOS].dmeboost = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                dmeboost.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);

                                inDATA[dataPOS].dmetarget = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                dmetarget.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                // Each field is cut the same way: take the text before the next
                                // comma, then keep what follows it. The order of these statements
                                // must match the column order of the file.
                                inDATA[dataPOS].boost = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                boost.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                // Int16 conversion also throws on values outside -32768 to 32767.
                                // Any such failure leaves this row's later fields as they were
                                // before the row.
                                inDATA[dataPOS].tps = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                tps.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].iat = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                iat.Text = "0";
                                
                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].fuel = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                fuel.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].pwm = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                pwm.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].accel = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                accel.Text = "0";
                                
                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].fuelp = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                fuelpressure.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].ignadv = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                ignadv.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].avgign = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                avgign.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].afr = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                afr.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].egt = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                egt.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].dmebt = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                dmebt.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].meth = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                meth.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].oiltemp = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                oiltemp.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].afr2 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                afr2.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].gear = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                gear.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].ffpid = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                ffpid.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                inDATA[dataPOS].cps = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                CPS.Text = "0";

                                // From clock onward a field may be the last one on the line. With
                                // no comma left, the whole remainder is taken and tempSTR is
                                // emptied. The next conversion then gets "", throws, and leaves
                                // the reset defaults in place.
                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].clock = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                clock.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].map = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                // Unlike the other readouts, the raw map text is shown. After
                                // loading, the box holds the value from the last row that reached
                                // this field.
                                map_select_ss.Text = tempUNIT;

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                // Trailing fields from kr_1 on follow the same take-the-rest rule,
                                // so rows from logs with fewer columns still parse, with missing
                                // values left at the zeros set above.
                                inDATA[dataPOS].kr_1 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr1.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_2 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr2.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_3 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr3.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_4 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr4.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_5 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr5.Text = "0";


                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_6 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr6.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].oilf = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                oilf.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].waterf = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                waterf.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].transf = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                transf.Text = "0";


                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].e85 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                // Shows the parsed value instead of "0". After the loop it
                                // reflects the last row whose e85 field parsed.
                                e85.Text = inDATA[dataPOS].e85.ToString();

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                // boost2, trims2 and mph are stored without touching any readout
                                // box.
                                inDATA[dataPOS].boost2 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].trims2 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].mph = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                
                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                // kr_7 and kr_8 come after mph in the file even though kr_1 to
                                // kr_6 sit earlier. The file's order, not the numbering, decides
                                // where each one is read.
                                inDATA[dataPOS].kr_7 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr7.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].kr_8 = Convert.ToDecimal(tempUNIT, CultureInfo.InvariantCulture);
                                kr8.Text = "0";


                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                // The aux fields are integers. Only the zeroed defaults protect
                                // them when a row is shorter than the full column list.
                                inDATA[dataPOS].aux1 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux1.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].aux2 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux2.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].aux3 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux3.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].aux4 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux4.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].aux5 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux5.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].aux6 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                aux6.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                // maf1 and maf2 are the last stored fields. Anything after maf2 is
                                // not stored.
                                inDATA[dataPOS].maf1 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                maf1.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA == -1)
                                {
                                    tempUNIT = tempSTR.Substring(0);
                                    tempSTR = "";
                                }
                                else
                                {
                                    tempUNIT = tempSTR.Substring(0, nextCOMMA);
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                inDATA[dataPOS].maf2 = Convert.ToInt16(tempUNIT, CultureInfo.InvariantCulture);
                                maf2.Text = "0";

                                nextCOMMA = tempSTR.IndexOf(",", 0);
                                if (nextCOMMA > 1)
                                {
                                    tempSTR = tempSTR.Substring(nextCOMMA + 1);
                                }
                                else
                                {
                                    tempSTR = "";
                                }

                            }
                            catch
                            {

                            }
                            // Runs whether or not the row parsed fully. A long but malformed row
                            // still uses a slot, holding whatever was written before the failure.
                            dataPOS++;
                        }
                    }
                    #endregion
                    // Closing the StreamReader also closes the FileStream under it. This line runs
                    // only on the normal path.
                    sr.Close();

                    // The chart is redrawn from index 0 first, and the summary is shown in the
                    // title afterwards.
                    chartfromarray(0);
                    status_update(outputSTR);

                }

            }
            catch
            {
                status_update("Invalid CSV or file not available.");
            }
        }
        /// <summary>
        /// Parses the delay box as an integer. Values 0 through 255 go into msDELAY and into the
        /// delayMS application setting, which is saved to disk at once. Out-of-range or non-numeric
        /// text resets the box to "0", shows a message and moves focus back to the box. e.Cancel is
        /// never set.
        /// </summary>
        private void maploaddelay_TextChanged(object sender, CancelEventArgs e)
        {
            int delay = 0;


            try
            {
                // An empty box or non-numeric text throws FormatException here and goes to the
                // catch, the same as an out-of-range value.
                delay = Convert.ToInt16(maploaddelay.Text, CultureInfo.InvariantCulture);
                if (delay < 0 || delay > 255)
                {
                    maploaddelay.Text = "0";
                    MessageBox.Show("Valid input is 0-50");
                    maploaddelay.Focus();
                }
                else
                {
                    msDELAY = delay;
                    Properties.Settings.Default.delayMS = msDELAY;
                    // Save writes user-scoped settings so the delay survives a restart. Without it
                    // the change would last only until the program exits.
                    Properties.Settings.Default.Save();

                }
            }
            catch
            {
                maploaddelay.Text = "0";
                MessageBox.Show("Valid Upload Timeout is 0-50");
                maploaddelay.Focus();
            }
        }



        /// <summary>
        /// Maps function keys to existing handlers, passing null sender and arguments: F1 start, F2
        /// pause, F4 and F5 the two seconds items, F6 export, F7 export_excel, F8 the log load
        /// above. F3 and other keys do nothing here. The form only sees these keys before the
        /// focused control if its KeyPreview is on.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.F1))
            {
                startToolStripMenuItem_Click(null, null);
            }
            if (e.KeyCode.Equals(Keys.F2))
            {
                pauseToolStripMenuItem_Click(null, null);
            }
            if (e.KeyCode.Equals(Keys.F4))
            {
                secondsToolStripMenuItem_Click(null, null);
            }
            if (e.KeyCode.Equals(Keys.F5))
            {
                secondsToolStripMenuItem1_Click(null, null);
            }
            if (e.KeyCode.Equals(Keys.F6))
            {
                exportToolStripMenuItem_Click(null, null);
            }
            if (e.KeyCode.Equals(Keys.F7))
            {
                export_excel();
            }
            if (e.KeyCode.Equals(Keys.F8))
            {
                // Goes through the same path as the menu, so pressing F8 also stops live logging
                // before the file dialog opens.
                loadToolStripMenuItem_Click_1(null, null);
            }


        }

        /// <summary>
        /// Flips ll_wotonly and keeps the menu item's check mark in step with it. It then redraws
        /// the chart from index 0 so the changed filter takes effect on the data already loaded.
        /// </summary>
        private void wOTONLYToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ll_wotonly)
            {
                ll_wotonly = false;
                wOTONLYToolStripMenuItem.Checked = false;
            }
            else
            {
                ll_wotonly = true;
                wOTONLYToolStripMenuItem.Checked = true;
            }
            chartfromarray(0);
        }

        /// <summary>
        /// Runs a reset handshake over Port1. If the port is closed it is opened first at 8 data
        /// bits, no parity, one stop bit. After the user dismisses a prompt, it sends "UT" up to
        /// 750 times and stops once a read contains "Y2;". On success it waits 500 ms and calls
        /// goOnline.
        /// </summary>
        private void rbutton_CheckedChanged(object sender, EventArgs e)
        {
            string reply = "";
            int count = 0;
            code_readout.Text = "";
            try
            {
                if (!Port1.IsOpen)
                {
                    // find_port maps the text in commportB to a port name. A non-numeric baud box
                    // makes Convert.ToInt32 throw, which ends up in the catch with "Unable to open
                    // port".
                    Port1.PortName = find_port(commportB.Text);
                    Port1.BaudRate = Convert.ToInt32(baud.Text);
                    Port1.StopBits = StopBits.One;
                    Port1.DataBits = 8;
                    Port1.Parity = Parity.None;

                    Port1.Open();
                }
                // Clearing both buffers first keeps bytes left from earlier traffic from being
                // taken as the reply.
                Port1.DiscardOutBuffer();
                Port1.DiscardInBuffer();
                // The message box blocks until it is dismissed, and the 750-attempt window only
                // starts after that.
                MessageBox.Show("Power must be cycled to the RENTERO board within the timeframe.", "Board Reset");

                // Each attempt sleeps at least 1 ms, so the window lasts at least 750 ms plus the
                // send and read time of each attempt.
                for (count = 0; count < 750; count++)
                {
                    // The title shows the reply from the previous attempt, because reply is only
                    // updated after this line.
                    status_update("Attempting reset... " + (count + 1).ToString() + " / 750 " + reply);
                    SERout_FAST("UT");
                    // ReadExisting returns only what has arrived so far, possibly nothing. The
                    // match below looks only at this read, not at the text gathered in
                    // code_readout.
                    reply = Port1.ReadExisting();
                    code_readout.Text += reply;
                    // Refresh repaints the box right away. The loop never returns to the message
                    // loop, so without it the text would not appear until the loop ends.
                    code_readout.Refresh();

                    if (reply.Contains("Y2;"))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
                // count reaches 750 only when the loop ran out without breaking. A break leaves
                // count between 0 and 749.
                if (count == 750)
                {
                    status_update("Failed to reset board, try again");
                }
                else
                {
                    status_update("Attempting to connect");
                    // Blocks the UI thread for half a second before goOnline.
                    System.Threading.Thread.Sleep(500);
                    goOnline();
                }


            }
            catch
            {
                status_update("Unable to open port");
            }
        }
        /// <summary>
        /// Every status message in this file goes to the window title, after a fixed prefix. Each
        /// call replaces the whole title.
        /// </summary>
        private void status_update(string lc_msg)
        {
            this.Text = "JB4PRO " + lc_msg;
        }

        private void page1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Accepts a whole number from 0 to 100 as the chart's Y-axis maximum. It sets both
        /// WholeRange and VisualRange so the visible span follows the new limit. Out-of-range text
        /// resets the box to "50" and non-numeric text to "20". Setting Text raises TextChanged
        /// again, so the reset value is applied right away: typing "150" leads to 50 being applied,
        /// and only then is the message shown.
        /// </summary>
        private void boostSCALE_TextChanged(object sender, EventArgs e)
        {
            int temp = 0;
            try
            {
                temp = Convert.ToInt16(boostSCALE.Text, CultureInfo.InvariantCulture);
                if (temp < 0 || temp > 100)
                {
                    boostSCALE.Text = "50";
                    MessageBox.Show("Valid X Scaling Range is 0-100");
                    boostSCALE.Focus();
                }
                else
                {
                    // boost_SCALE keeps the accepted value for other code; the two axis lines
                    // below apply it to the chart straight away.
                    boost_SCALE = temp;
                    ((XYDiagram)chartControl1.Diagram).AxisY.WholeRange.MaxValue = boost_SCALE;
                    ((XYDiagram)chartControl1.Diagram).AxisY.VisualRange.MaxValue = boost_SCALE;
                }
            }
            catch
            {
                // Also reached when the box is empty, since Convert.ToInt16("") throws
                // FormatException. The nested TextChanged then applies 20 as the maximum.
                boostSCALE.Text = "20";
                MessageBox.Show("Valid X Scaling Range is 20-100");
                boostSCALE.Focus();
            }

        }
    }
}

/*
 * Sends settings, text and raw bytes to the connected board through Port1 or a Bluetooth path. It
 * also exports the current settings and logged samples to CSV, and converts packed flag bytes to
 * and from the checkbox grids. N2Osend reads the WMI/E85 fields, builds a 27-byte framed packet
 * with a checksum and hands it to SERoutBYTES, which, like SERout, paces output one unit at a time
 * with msDELAY2 sleeps. convert_to_bits turns a byte into a text list of its set bit positions.
 * export_excel writes that text into the CSV, and parse_fud and parse_e85 accept either that text
 * or a plain number and tick the matching checkboxes. set_zoom stores the shared dataRANGE, sets
 * the chart axes from it and redraws.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraCharts;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace RENTERO
{
    public partial class Form1 : Form
    {
		private void secondsToolStripMenuItem4_Click(object sender, EventArgs e)
        {
			// Selects a 150-sample chart window.
			set_zoom(150);
		}

		/// <summary>
		/// Sets the chart window to range samples, for the Zoom menu items and keys.
		/// </summary>
		private void set_zoom(int range)
		{
			// Stored in the shared dataRANGE, and both X ranges below are set from it, so a range
			// of 150 makes the whole and visible axis span 0 to 150.
			dataRANGE = range;

			((XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MinValue = 0;
			((XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MaxValue = dataRANGE;

			((XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MinValue = 0;
			((XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MaxValue = dataRANGE;

			// Redraws only after both axis ranges hold the new window.
			chartfromarray(0);
		}
        /// <summary>
        /// Frame layout: index 0 is the start byte 84, indices 1 to 24 hold twelve two-byte fields,
        /// index 25 is the checksum over 1 to 24 and index 26 is the end byte 36, 27 bytes in all.
        /// </summary>
        private void N2Osend(object sender, EventArgs e)
        {
			// When N2Ovalid rejects the fields, nothing is paused or sent.
			if (!N2Ovalid()) return;

			const byte DATA_START = 84;
			// Sized 100, but only the first 27 bytes are filled and sent.
			byte[] curBytes = new byte[100];
			byte[] eba = new byte[1];
			byte data_total = 0;

			curBytes[0] = DATA_START;

			pauseToolStripMenuItem_Click2(null, null);
			try
			{

				// The eight checkboxes are copied into e85_bits and then packed into the single
				// byte eba[0] for the frame.
				e85_bits[0] = e85_bit0.Checked;
				e85_bits[1] = e85_bit1.Checked;
				e85_bits[2] = e85_bit2.Checked;
				e85_bits[3] = e85_bit3.Checked;
				e85_bits[4] = e85_bit4.Checked;
				e85_bits[5] = e85_bit5.Checked;
				e85_bits[6] = e85_bit6.Checked;
				// Bit 6 has already been read into e85_bits, so clearing its checkbox here leaves
				// this frame unchanged and only affects the form afterwards.
				if (country.Text.Contains("States"))
				{
					e85_bit6.Checked = false; //we sneak this in so it doesnt enable on toggle
				}

				e85_bits[7] = e85_bit7.Checked;
				e85_bits.CopyTo(eba, 0);

				//wmi settings
				curBytes[1] = WordToBytes(Convert.ToInt32(Convert.ToDouble(n1minpsi.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
				// The minimum PSI goes out in the board's raw units, psi times the sensor factor,
				// which is how parse_data reads "P" back. Convert.ToInt32 on a double rounds to the
				// nearest integer, with halves going to even: 10.5 becomes 10 and 11.5 becomes 12.
				curBytes[2] = WordToBytes(Convert.ToInt32(Convert.ToDouble(n1minpsi.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
				// Convert.ToInt32 on text throws on blanks or decimals such as 2.5. Any throw
				// lands in the catch below, which shows Failed and returns before anything is
				// sent.
				curBytes[3] = WordToBytes(Convert.ToInt32(n1enabled.Text, CultureInfo.InvariantCulture))[0];
				curBytes[4] = WordToBytes(Convert.ToInt32(n1enabled.Text, CultureInfo.InvariantCulture))[1];
				// Both bytes of this field carry the same packed flag byte.
				curBytes[5] = eba[0]; //first 8 bits
				curBytes[6] = eba[0];
				curBytes[7] = WordToBytes(Convert.ToInt32(n1minrpm.Text, CultureInfo.InvariantCulture))[0];
				curBytes[8] = WordToBytes(Convert.ToInt32(n1minrpm.Text, CultureInfo.InvariantCulture))[1];
				curBytes[9] = WordToBytes(Convert.ToInt32(n1maxrpm.Text, CultureInfo.InvariantCulture))[0];
				curBytes[10] = WordToBytes(Convert.ToInt32(n1maxrpm.Text, CultureInfo.InvariantCulture))[1];
				curBytes[11] = WordToBytes(Convert.ToInt32(n1ramprate.Text, CultureInfo.InvariantCulture))[0];
				curBytes[12] = WordToBytes(Convert.ToInt32(n1ramprate.Text, CultureInfo.InvariantCulture))[1];
				curBytes[13] = WordToBytes(Convert.ToInt32(virtual_ff_offset.Text, CultureInfo.InvariantCulture))[0];
				curBytes[14] = WordToBytes(Convert.ToInt32(virtual_ff_offset.Text, CultureInfo.InvariantCulture))[1];
				curBytes[15] = WordToBytes(Convert.ToInt32(m1methhard.Text, CultureInfo.InvariantCulture))[0];
				curBytes[16] = WordToBytes(Convert.ToInt32(m1methhard.Text, CultureInfo.InvariantCulture))[1];
				curBytes[17] = WordToBytes(Convert.ToInt32(methrange.Text, CultureInfo.InvariantCulture))[0];
				curBytes[18] = WordToBytes(Convert.ToInt32(methrange.Text, CultureInfo.InvariantCulture))[1];
				curBytes[19] = WordToBytes(Convert.ToInt32(n1mingear.Text, CultureInfo.InvariantCulture))[0];
				curBytes[20] = WordToBytes(Convert.ToInt32(n1mingear.Text, CultureInfo.InvariantCulture))[1];
				curBytes[21] = WordToBytes(Convert.ToInt32(n1minafr.Text, CultureInfo.InvariantCulture))[0];
				curBytes[22] = WordToBytes(Convert.ToInt32(n1minafr.Text, CultureInfo.InvariantCulture))[1];
				curBytes[23] = WordToBytes(Convert.ToInt32(n1minadvance.Text, CultureInfo.InvariantCulture))[0];
				curBytes[24] = WordToBytes(Convert.ToInt32(n1minadvance.Text, CultureInfo.InvariantCulture))[1];

				// Example: if bytes 1 to 24 sum to 300, data_total wraps to 44, and 44 is what
				// goes into index 25.
				for (int i = 1; i < 25; i++)
					data_total += curBytes[i];
				// The checksum is the low 8 bits of the sum, which the byte data_total already holds.
				curBytes[25] = data_total;
			}
			catch
            {
				MessageBox.Show("Failed");
				return;
			}
			// The end byte is written once every field has parsed.
			curBytes[26] = 36;

			SERoutBYTES(curBytes, 27);
			status_update("WMI/E85 Settings Saved!");
		}
		/// <summary>
		/// Writes the string one character per write, sleeping msDELAY2 after each, either to Port1
		/// or through bluetooth_out. Nothing is sent unless Port1 reports open, even on the
		/// Bluetooth path.
		/// </summary>
		private void SERout(string lc_output)
		{
			try
			{
				if (Port1.IsOpen)
				{
					while (lc_output.Length > 0)
					{
						if (bluetooth_port.Equals(false))
						{
							Port1.Write(lc_output.Substring(0, 1));
						}
						else
						{
							// A dropped Bluetooth link ends the send quietly, leaving the rest
							// unsent with no status message.
							if (bluetooth_connected.Equals(false))
								return;
							// When a character fails, the link is reset and the loop moves on to
							// the next character, so the failed one is skipped rather than
							// retried.
							if (bluetooth_out(lc_output.Substring(0, 1)).Equals(false))
							{
								status_update("Failed to complete bluetooth output");
								reset_bluetooth();
							}
						}
						// Because each sent character is trimmed off, lc_output in the catch holds
						// only the part not yet sent.
						lc_output = lc_output.Substring(1);
						Thread.Sleep(msDELAY2);
					}
				}
			}
			catch
			{
				status_update("Failed to send output: " + lc_output);
			}

		}
		/// <summary>
		/// Sends the first tosend bytes of b, one per write with msDELAY2 between them, and only
		/// while Port1 reports open. A tosend larger than b.Length throws into the catch after the
		/// earlier bytes have already gone out.
		/// </summary>
		private void SERoutBYTES(byte[] b, int tosend)
		{
			// A one-byte buffer reused for every byte, since bluetooth_out_bytes takes an array.
			byte[] sendb = new byte[1];
			try
			{
				if (Port1.IsOpen)
				{
					for (int i = 0; i < tosend; i++)
					{
						if (bluetooth_port.Equals(true))
						{
							sendb[0] = b[i];
							bluetooth_out_bytes(sendb);
						}
						else
						{
							Port1.Write(b, i, 1);
						}
						Thread.Sleep(msDELAY2);
					}
				}
			}
			catch
			{
				status_update("Failed to send bytes " + b.ToString());
			}
		}
		/// <summary>
		/// Opens Port1 on demand from the commportB and baud fields with 8 data bits, no parity and
		/// one stop bit. It then writes the whole string in one call, with no pacing and no
		/// Bluetooth path. Any failure, including failure to open, is swallowed without a message.
		/// </summary>
		private void SERout_FAST(string lc_output)
		{
			try
			{
				if (!Port1.IsOpen)
				{
					Port1.PortName = find_port(commportB.Text);
					Port1.BaudRate = Convert.ToInt32(baud.Text);
					Port1.StopBits = StopBits.One;
					Port1.DataBits = 8;
					Port1.Parity = Parity.None;
					Port1.Open();
				}
				if (Port1.IsOpen)
				{
					Port1.Write(lc_output);
				}
			}
			catch
			{
			}
		}
		private void loadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			practice_write();
		}
		
		/// <summary>
		/// Writes two header-and-value pairs of settings rows, then a log header and one row per
		/// sample from index 0 to dataPOS minus 1. Any exception reports Unable to export CSV,
		/// while a cancelled dialog simply writes nothing.
		/// </summary>
		private void export_excel()
		{
			try
			{
				string data = "";
				byte[] eba = new byte[1];
				byte[] fud = new byte[1];
				if (ll_logging_active)
				{
					pauseToolStripMenuItem_Click(null, null);   //pause the session
				}
				SaveFileDialog saveFileD1;
				saveFileD1 = new SaveFileDialog();
				saveFileD1.Title = "CSV Log Export";
				saveFileD1.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
				saveFileD1.FilterIndex = 1;
				saveFileD1.RestoreDirectory = true;
				// The default name is the current time in yyMMdd_HHmm form, for example a time of
				// 14:05 ends in _1405.
				saveFileD1.FileName = DateTime.Now.ToString("yyMMdd_HHmm", CultureInfo.InvariantCulture);
				if (saveFileD1.ShowDialog() == DialogResult.OK)
				{
					// FileMode.Create overwrites an existing file of the same name.
					FileStream fileStream1 = new FileStream(saveFileD1.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter streamWriter1 = new StreamWriter(fileStream1);
					// Each flag set is packed into one byte so convert_to_bits can list it; for
					// example, a byte of 5 is written as 0_2_ON.
					e85_bits.CopyTo(eba, 0);
					fud_bits.CopyTo(fud, 0);
					streamWriter1.WriteLine("Firmware,Interface,RENTERO_MAC_Address,TMAP_V,Learned_Ign,DWP,MethTriggerMode,FF,MethSafeMode,MethAdd,MethScale,MethPSI,VIN,E85_Setup,VFF_Offset,,fuel_30,fuel_35,fuel_40,fuel_45,fuel_50,fuel_55,fuel_60,fuel_65,fuel_70,map6_15,map6_20,map6_25,map6_30,map6_35,map6_40,map6_45,map6_50,map6_55,map6_60,map6_65,map6_70");

                    // Values are written exactly as typed, so a comma inside a field would shift the
                    // columns.
                    data = JB4firmware.Text + "," + JB4interface.Text + "," + JB4address.Text + "," + ambientv.Text + "," + avgigndrop.Text + "," + m1lagfix.Text + "," + meth_trigger.Text + "," + feed_forward.Text + "," + meth_safety.Text + "," + m1methhard.Text + "," + methrange.Text + "," + n1minpsi.Text;
                    // After the empty column that follows VFF_Offset, the nine fuel fields fill
                    // the fuel_ columns and the twelve rpm fields fill the map6_ columns, in
                    // order.
                    data += "," + vin.Text + "," + convert_to_bits(eba[0].ToString()) + "," + virtual_ff_offset.Text + ",," + fuel2500.Text + "," + fuel3000.Text + "," + fuel3500.Text + "," + fuel4000.Text + "," + fuel4500.Text + "," + fuel5000.Text + "," + fuel5500.Text + "," + fuel6000.Text + "," + fuel6500.Text;
                    data += "," + rpm1500.Text + "," + rpm2000.Text + "," + rpm2500.Text + "," + rpm3000.Text + "," + rpm3500.Text + "," + rpm4000.Text + "," + rpm4500.Text + "," + rpm5000.Text + "," + rpm5500.Text + "," + rpm6000.Text + "," + rpm6500.Text + "," + rpm7000.Text;
                    streamWriter1.WriteLine(data);

                    streamWriter1.WriteLine("BoostSafety,PID Gain,AutoShiftRed,Fuel_OL,FUA,1st_limiter,2nd_limiter,3rd_limiter,Options,N20_TMAP,6CylMode,LastSafety,,duty_15,duty_20,duty_25,duty_30,duty_35,duty_40,duty_45,duty_50,duty_55,duty_60,duty_65,duty_70,,et_enabled,et_n1minrpm,et_n1maxrpm,et_n1ramprate,et_n1mingear,et_n1minadv,et_n1minafr");

                    // The Options column holds the fud flag byte in the same bit-list text as
                    // E85_Setup.
                    data = m1boostlimit.Text + "," + m1pidgain.Text + "," + m1throttle.Text + "," + open_loop.Text + "," + future_use_a.Text + "," + boost_limit_1st.Text + "," + boost_limit_2nd.Text + "," + boost_limit_3rd.Text + "," + convert_to_bits(fud[0].ToString()) + "," + tmap_sensor.Text + "," + six_cyl_timing.Text + "," + last_safety.Text;
                    data += ",," + cps1500.Text + "," + cps2000.Text + "," + cps2500.Text + "," + cps3000.Text + "," + cps3500.Text + "," + cps4000.Text + "," + cps4500.Text + "," + cps5000.Text + "," + cps5500.Text + "," + cps6000.Text + "," + cps6500.Text + "," + cps7000.Text;
                    data += ",," + n1enabled.Text + "," + n1minrpm.Text + "," + n1maxrpm.Text + "," + n1ramprate.Text + "," + n1mingear.Text + "," + n1minadvance.Text + "," + n1minafr.Text;
                    streamWriter1.WriteLine(data);
					streamWriter1.WriteLine("timestamp,rpm,ecu_psi,target,boost,pedal,iat,fuelen,wgdc,throttle,fp_h,ign_1,avg_ign,calc_torque,trims,dme_bt,meth,fp_l,afr,gear,ff,load,clock,map,afr2,ign_2,ign_3,ign_4,ign_5,ign_6,oilf,waterf,transf,e85,boost2,trims2,mph,ign_7,ign_8,aux_1,aux_2,aux_3,aux_4,aux_5,aux_6,maf,maf2");

					// Sample columns pair with the header by position only, and the header names
					// differ from the field names; for example, ecu_psi carries dmeboost and pedal
					// carries tps.
					for (int i = 0; i < dataPOS; i++)
					{
						// The invariant culture keeps a period as the decimal separator, so commas
						// in the file only ever separate columns.
						data = inDATA[i].timestamp.ToString("0.0.##", CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].rpm.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].dmeboost.ToString("0.0.##", CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].dmetarget.ToString("0.0.##", CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].boost.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].tps.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].iat.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].fuel.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].pwm.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].accel.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].fuelp.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].ignadv.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].avgign.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].afr.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].egt.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].dmebt.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].meth.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].oiltemp.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].afr2.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].gear.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].ffpid.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].cps.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].clock.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].map.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_1.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_2.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_3.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_4.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_5.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].kr_6.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].oilf.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].waterf.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].transf.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].e85.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].boost2.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].trims2.ToString(CultureInfo.InvariantCulture) + ",";
						data += inDATA[i].mph.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].kr_7.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].kr_8.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux1.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux2.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux3.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux4.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux5.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].aux6.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].maf1.ToString(CultureInfo.InvariantCulture) + ",";
                        data += inDATA[i].maf2.ToString(CultureInfo.InvariantCulture);
                        streamWriter1.WriteLine(data);
					}
					// Close flushes the writer and releases the file, and it runs only after every
					// row has been written.
					streamWriter1.Close();
					status_update("Export Complete");
				}
			}
			catch
			{
				status_update("Unable to export CSV");
			}
			
		}
		/// <summary>
		/// Parses the text as a byte and lists the set bit positions, lowest first, joined by
		/// underscores with _ON appended: 5 gives 0_2_ON and 0 gives NONE. Text that is not a whole
		/// number from 0 to 255 makes Convert.ToByte throw to the caller.
		/// </summary>
		private string convert_to_bits(string input)
        {
			string output = "";
			// A BitArray built from a byte puts the least significant bit at index 0.
			BitArray bits = new BitArray(new byte[] { Convert.ToByte(input) });
			for (int i = 0; i < 8; i++)
			{
				if (bits[i])
				{
					if (!output.Equals("")) output += "_";
					output += i.ToString();
				}
			}
			if (output.Equals("")) output = "NONE";
			else output += "_ON";
			return output;
		}
		/// <summary>
		/// Accepts either a number from 0 to 255 or the text made by convert_to_bits, ticks
		/// fud_bit0 to fud_bit7 by which digits appear, and returns the text form. For example, 10
		/// becomes 1_3_ON and ticks bits 1 and 3.
		/// </summary>
		private string parse_fud(string input)
        {
			try
			{
				byte b;
				if (byte.TryParse(input, NumberStyles.Integer, null, out b))
				{
					input = convert_to_bits(input);
				}

				// Matching single digits works because positions only run from 0 to 7, and NONE
				// and _ON contain no digits, so NONE clears every box.
				fud_bit0.Checked = input.Contains("0");
				fud_bit1.Checked = input.Contains("1");
				fud_bit2.Checked = input.Contains("2");
				fud_bit3.Checked = input.Contains("3");
				fud_bit4.Checked = input.Contains("4");
				fud_bit5.Checked = input.Contains("5");
				fud_bit6.Checked = input.Contains("6");
				fud_bit7.Checked = input.Contains("7");
				return input;
			}
			catch
            {
				// On a throw, for example null input reaching Contains, the input is returned
				// unchanged.
				return input;
			}
        }
		/// <summary>
		/// Decodes the same way as parse_fud but sets the e85_bit checkboxes, returns nothing and
		/// ignores any failure.
		/// </summary>
		private void parse_e85(string input)
        {
			try
			{
				byte b;
				if (byte.TryParse(input, NumberStyles.Integer, null, out b))
				{
					input = convert_to_bits(input);
				}

				e85_bit0.Checked = input.Contains("0");
				e85_bit1.Checked = input.Contains("1");
				e85_bit2.Checked = input.Contains("2");
				e85_bit3.Checked = input.Contains("3");
				e85_bit4.Checked = input.Contains("4");
				e85_bit5.Checked = input.Contains("5");
				e85_bit6.Checked = input.Contains("6");
				e85_bit7.Checked = input.Contains("7");
			}
			catch
            {
			}
        }
    }
}

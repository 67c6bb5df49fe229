/*
 * Builds one serial frame from the values typed into the settings form and sends it with
 * SERoutBYTES. If MAP1valid passes, the handler picks a boost scale from the sensor field and
 * packs the toggles into one byte. It then fills a 100-byte buffer that starts with 'R'.
 * JB4PRO_system chooses the layout: either the 13 boost values as two-byte words in a 64-byte
 * frame, or the same values as single bytes in a 51-byte frame. Both frames put a sum-mod-256
 * checksum after the data and a closing '#' after that, and each save overwrites scale_boost and
 * fud_bits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DevExpress.XtraCharts;

namespace RENTERO
{
    public partial class Form1
    {
        /// <summary>
        /// CheckedChanged fires on both transitions, so checking and unchecking the button each
        /// start a save; nothing here reads the button's Checked state.
        /// </summary>
        private void checkButton11_CheckedChanged(object sender, EventArgs e)
        {
            // A false result ends the handler before the status text changes and before anything
            // is paused, parsed or sent.
            if (MAP1valid() == false)
            {
                return;
            }
            status_update("Saving settings....");
            // One byte is enough because the eight toggles in fud_bits are copied into it and
            // travel as a single frame byte.
            byte[] send_fud = new byte[1];
            // Running total for the checksum. An int cannot overflow here, since at most 61 bytes
            // of 255 each are added, which is 15555.
            int checksum = 0;
            // Sized above both frame lengths (64 and 51). The unused bytes stay zero and fall
            // outside the length passed to SERoutBYTES.
            byte[] tx_bytes = new byte[100];
            // The leading 'R' is left out of both checksum loops, which start at index 1.
            tx_bytes[0] = (byte)'R';
            // Called with null sender and arguments before any form value is read, so it runs even
            // when a later parse fails and nothing is sent.
            pauseToolStripMenuItem_Click2(null, null);

            /* MD200 is the zero boost tpsnsor */
            /* PRO100 is 10 psi tpsnsor */
            /* PRO165 is 16.5 psi tpsnsor */

            /* we record all cals in MD200 mode so we need to convert to the corect mode before tuning */
            if (tmap_sensor.Text.Equals("1"))
            {
                /* 1 for PRO100, 10 psi sensor */
                scale_boost = 7.045;
            }
            else if (tmap_sensor.Text.Equals("2"))
            {
                /* 2 for PRO165, 16.5 psi sensor */
                scale_boost = 5.909;
            }
            else if (tmap_sensor.Text.Equals("3"))
            {
                /* 3 for MD200 0 psi sensor */
                scale_boost = 4.39;
            }
            else
            {
                // Any text other than exactly "1", "2" or "3" lands here, an empty field included.
                // Such text is still parsed later as the sensor byte, so a non-numeric entry ends
                // in the catch block and nothing is sent.
                scale_boost = 10.0;
            }

            /* encode the rentero fud with all the toggles (7 is not used in the RENTERO) */
            fud_bits[0] = fud_bit0.Checked;
            fud_bits[1] = fud_bit1.Checked;
            fud_bits[2] = fud_bit2.Checked;
            fud_bits[3] = fud_bit3.Checked;
            fud_bits[4] = fud_bit4.Checked;
            fud_bits[5] = fud_bit5.Checked;
            fud_bits[6] = fud_bit6.Checked;
            fud_bits[7] = fud_bit7.Checked;
            // The eight toggle values are copied as they stand into the single byte of send_fud,
            // which both layouts place in the frame.
            fud_bits.CopyTo(send_fud, 0);
            // Both branches read the same form fields in the same order. They differ in boost
            // width and rounding, and therefore every later field sits 13 indices lower in the
            // other layout.
            if (JB4PRO_system == true)
            {
                /* need to scale the actual boost values to the 0.0PSI equivalent later since all cals are recorded to
                 * the MD200 mode eeprom. only for beware and mpc fuds, not for mpvi which is only used for the RENTERO. in
                 * MPC and UDP mode all the boost values in the eeprom are divided down by 1.61 to scale between 0 and
                 * 10 psi */
                try
                {
                    // Each boost entry is parsed with the invariant culture, so '.' is the decimal
                    // mark whatever the PC's locale. It is multiplied by scale_boost and rounded
                    // by Convert.ToInt32 to the nearest integer, ties to even. WordToBytes splits
                    // the result: element [0] goes to the odd index and [1] to the next. For
                    // example, "8.5" with sensor "1" gives 8.5 * 7.045 = 59.8825, sent as the word
                    // 60.
                    tx_bytes[1] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm1500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[2] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm1500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    // The remaining RPM points follow in steps of 500 up to 7000, each taking two
                    // consecutive bytes, so rpm7000 ends at index 24.
                    tx_bytes[3] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm2000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[4] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm2000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[5] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm2500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[6] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm2500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[7] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm3000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[8] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm3000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[9] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm3500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[10] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm3500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[11] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm4000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[12] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm4000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[13] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm4500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[14] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm4500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[15] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm5000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[16] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm5000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[17] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm5500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[18] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm5500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[19] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm6000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[20] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm6000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[21] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm6500.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[22] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm6500.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    tx_bytes[23] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm7000.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[24] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(rpm7000.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    // The m1boostlimit word fills indices 25 and 26, the last of the 13 two-byte
                    // boost values; from index 27 on, every field is one byte.
                    tx_bytes[25] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(m1boostlimit.Text, CultureInfo.InvariantCulture) * scale_boost))[0];
                    tx_bytes[26] = this.WordToBytes(Convert.ToInt32(Convert.ToDouble(m1boostlimit.Text, CultureInfo.InvariantCulture) * scale_boost))[1];
                    // Plain integer fields are converted with Convert.ToInt32 on the text. That
                    // call throws for decimals such as "2.5" or for an empty field, which sends
                    // control to the catch block. The int is then cast to byte with no range
                    // check, so with unchecked arithmetic, the C# default, 300 wraps to 44 and -1
                    // to 255.
                    tx_bytes[27] = (byte)(Convert.ToInt32(feed_forward.Text, CultureInfo.InvariantCulture));
                    tx_bytes[28] = (byte)(Convert.ToInt32(meth_trigger.Text, CultureInfo.InvariantCulture));
                    // The gear limits are multiplied before they are rounded, as in the MD200
                    // branch. For example, 12.4 * 7.045 = 87.358 becomes 87.
                    tx_bytes[29] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_1st.Text, CultureInfo.InvariantCulture) * scale_boost));
                    tx_bytes[30] = (byte)(Convert.ToInt32(future_use_a.Text, CultureInfo.InvariantCulture));
                    tx_bytes[31] = (byte)(Convert.ToInt32(m1lagfix.Text, CultureInfo.InvariantCulture));
                    // The toggle byte built from fud_bits sits at index 32 in this layout.
                    tx_bytes[32] = send_fud[0];
                    tx_bytes[33] = (byte)(Convert.ToInt32(m1pidgain.Text, CultureInfo.InvariantCulture));
                    tx_bytes[34] = (byte)(Convert.ToInt32(open_loop.Text, CultureInfo.InvariantCulture));
                    tx_bytes[35] = (byte)(Convert.ToInt32(m1throttle.Text, CultureInfo.InvariantCulture));
                    // The second-gear limit here and the third-gear limit at index 39 are one
                    // scaled byte each, not a word, so a scaled result above 255 wraps in the
                    // cast.
                    tx_bytes[36] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_2nd.Text, CultureInfo.InvariantCulture) * scale_boost));
                    tx_bytes[37] = (byte)(Convert.ToInt32(meth_safety.Text, CultureInfo.InvariantCulture));
                    // The sensor selector that chose scale_boost also travels in the frame, at
                    // index 38, parsed as an integer rather than compared as text.
                    tx_bytes[38] = (byte)(Convert.ToInt32(tmap_sensor.Text, CultureInfo.InvariantCulture));
                    tx_bytes[39] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_3rd.Text, CultureInfo.InvariantCulture) * scale_boost));
                    /* 2750RPM is now used as the transition RPM vs the old 2500RPM value */
                    tx_bytes[40] = (byte)(Convert.ToInt32(fuel2500.Text, CultureInfo.InvariantCulture));
                    // The fuel entries fill indices 40 to 48, nine bytes running from fuel2500 to
                    // fuel6500.
                    tx_bytes[41] = (byte)(Convert.ToInt32(fuel3000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[42] = (byte)(Convert.ToInt32(fuel3500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[43] = (byte)(Convert.ToInt32(fuel4000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[44] = (byte)(Convert.ToInt32(fuel4500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[45] = (byte)(Convert.ToInt32(fuel5000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[46] = (byte)(Convert.ToInt32(fuel5500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[47] = (byte)(Convert.ToInt32(fuel6000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[48] = (byte)(Convert.ToInt32(fuel6500.Text, CultureInfo.InvariantCulture));
                    /* timing offset is not used in the RENTERO */
                    tx_bytes[49] = (byte)(Convert.ToInt32(six_cyl_timing.Text, CultureInfo.InvariantCulture));
                    // Twelve cps entries, cps1500 through cps7000, fill indices 50 to 61; cps7000
                    // is the last data byte before the checksum.
                    tx_bytes[50] = (byte)(Convert.ToInt32(cps1500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[51] = (byte)(Convert.ToInt32(cps2000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[52] = (byte)(Convert.ToInt32(cps2500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[53] = (byte)(Convert.ToInt32(cps3000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[54] = (byte)(Convert.ToInt32(cps3500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[55] = (byte)(Convert.ToInt32(cps4000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[56] = (byte)(Convert.ToInt32(cps4500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[57] = (byte)(Convert.ToInt32(cps5000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[58] = (byte)(Convert.ToInt32(cps5500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[59] = (byte)(Convert.ToInt32(cps6000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[60] = (byte)(Convert.ToInt32(cps6500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[61] = (byte)(Convert.ToInt32(cps7000.Text, CultureInfo.InvariantCulture));
                    /* 63 bytes are sent to the []emcu */
                    for (int i = 1; i < 62; i++)
                    {
                        // Sums indices 1 to 61, so both the header 'R' and the terminator are
                        // excluded.
                        checksum += tx_bytes[i];
                    }
                    // Keeps the low eight bits of the sum. For a total of 1000, the checksum byte
                    // is 1000 % 256 = 232.
                    tx_bytes[62] = (byte)(checksum % 256);
                }
                catch
                {
                    // After this message nothing is sent, and the status does not report a save.
                    MessageBox.Show("Failed Settings Save");
                    // Returns before tx_bytes[63] is set, so a parse failure in any field sends no
                    // partial frame.
                    return;
                }
                /* special terminating byte, only need 1 not 64 at this end (64 bytes are sent to kernel, 63 bytes are
                 * sent to the emcu and le terminating byte doesnt get sent since TunerPro identifies the end of the
                 * transmission
                 */
                tx_bytes[63] = (byte)'#';
                // The length of 64 covers the header at 0, data at 1 to 61, the checksum at 62 and
                // '#' at 63.
                this.SERoutBYTES(tx_bytes, 64);
            }
            else
            {
                try
                {
                    /* MD200 mode */
                    /* if we are using a non-MD200 fud, then scale the boost down for the MD200's eeprom */
                    tx_bytes[1] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm1500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[2] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm2000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[3] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm2500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[4] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm3000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[5] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm3500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[6] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm4000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[7] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm4500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[8] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm5000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[9] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm5500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[10] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm6000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[11] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm6500.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[12] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(rpm7000.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    // m1boostlimit lands at index 13, closing the 13 boost bytes. The fields after
                    // it keep the JB4PRO layout's order, each 13 indices lower.
                    tx_bytes[13] = (byte)(Convert.ToInt32(Math.Round(Convert.ToDouble(m1boostlimit.Text, CultureInfo.InvariantCulture), 1)*scale_boost));
                    tx_bytes[14] = (byte)(Convert.ToInt32(feed_forward.Text, CultureInfo.InvariantCulture));
                    tx_bytes[15] = (byte)(Convert.ToInt32(meth_trigger.Text, CultureInfo.InvariantCulture));
                    tx_bytes[16] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_1st.Text, CultureInfo.InvariantCulture) * scale_boost));
                    tx_bytes[17] = (byte)(Convert.ToInt32(future_use_a.Text, CultureInfo.InvariantCulture));
                    tx_bytes[18] = (byte)(Convert.ToInt32(m1lagfix.Text, CultureInfo.InvariantCulture));
                    // The same toggle byte as in the other layout, here at index 19.
                    tx_bytes[19] = send_fud[0];
                    tx_bytes[20] = (byte)(Convert.ToInt32(m1pidgain.Text, CultureInfo.InvariantCulture));
                    tx_bytes[21] = (byte)(Convert.ToInt32(open_loop.Text, CultureInfo.InvariantCulture));
                    tx_bytes[22] = (byte)(Convert.ToInt32(m1throttle.Text, CultureInfo.InvariantCulture));
                    tx_bytes[23] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_2nd.Text, CultureInfo.InvariantCulture) * scale_boost));
                    tx_bytes[24] = (byte)(Convert.ToInt32(meth_safety.Text, CultureInfo.InvariantCulture));
                    // The sensor selector is sent at index 25; as in the other layout, it is
                    // parsed as an integer and not compared as text.
                    tx_bytes[25] = (byte)(Convert.ToInt32(tmap_sensor.Text, CultureInfo.InvariantCulture));
                    tx_bytes[26] = (byte)(Convert.ToInt32(Convert.ToDouble(boost_limit_3rd.Text, CultureInfo.InvariantCulture) * scale_boost));
                    /* 2750RPM is now used as the transition RPM vs the old 2500RPM value */
                    tx_bytes[27] = (byte)(Convert.ToInt32(fuel2500.Text, CultureInfo.InvariantCulture));
                    // The fuel entries fill indices 27 to 35 in this layout.
                    tx_bytes[28] = (byte)(Convert.ToInt32(fuel3000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[29] = (byte)(Convert.ToInt32(fuel3500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[30] = (byte)(Convert.ToInt32(fuel4000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[31] = (byte)(Convert.ToInt32(fuel4500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[32] = (byte)(Convert.ToInt32(fuel5000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[33] = (byte)(Convert.ToInt32(fuel5500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[34] = (byte)(Convert.ToInt32(fuel6000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[35] = (byte)(Convert.ToInt32(fuel6500.Text, CultureInfo.InvariantCulture));
                    /* timing offset is not used in the RENTERO */
                    tx_bytes[36] = (byte)(Convert.ToInt32(six_cyl_timing.Text, CultureInfo.InvariantCulture));
                    // The cps entries fill indices 37 to 48, and cps7000 at 48 is the last data
                    // byte.
                    tx_bytes[37] = (byte)(Convert.ToInt32(cps1500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[38] = (byte)(Convert.ToInt32(cps2000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[39] = (byte)(Convert.ToInt32(cps2500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[40] = (byte)(Convert.ToInt32(cps3000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[41] = (byte)(Convert.ToInt32(cps3500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[42] = (byte)(Convert.ToInt32(cps4000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[43] = (byte)(Convert.ToInt32(cps4500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[44] = (byte)(Convert.ToInt32(cps5000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[45] = (byte)(Convert.ToInt32(cps5500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[46] = (byte)(Convert.ToInt32(cps6000.Text, CultureInfo.InvariantCulture));
                    tx_bytes[47] = (byte)(Convert.ToInt32(cps6500.Text, CultureInfo.InvariantCulture));
                    tx_bytes[48] = (byte)(Convert.ToInt32(cps7000.Text, CultureInfo.InvariantCulture));
                    // Covers indices 1 through 48, which is every data byte of this layout, with
                    // the header 'R' left out.
                    for (int i = 1; i < 49; i++)
                    {
                        checksum += tx_bytes[i];
                    }
                    // Uses the same mod-256 reduction as the other layout and sits directly after
                    // the last cps byte.
                    tx_bytes[49] = (byte)(checksum % 256);
                }
                catch
                {
                    // Any parse error in this layout ends here. The partly filled buffer is
                    // dropped, and no byte of it is sent.
                    MessageBox.Show("Failed");
                    return;
                }
                /* special terminating byte, only need 1 not 50 at this end */
                tx_bytes[50] = (byte)'#';
                // The 51 bytes are the header at 0, data at 1 to 48, the checksum at 49 and '#' at
                // 50.
                this.SERoutBYTES(tx_bytes, 51);
            }
            // Shown after either branch, once its frame has been sent.
            status_update("Settings Saved!");
        }
    }
}

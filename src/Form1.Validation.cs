/*
 * Checks the map settings typed into the form, converts integers into two-character and two-byte
 * big-endian forms, and handles the export, load, quit, connect and disconnect menu items.
 * MAP1valid parses each text box with invariant-culture rules, so '.' is the decimal separator
 * whatever the Windows locale, and stops at the first out-of-range value. The rpm targets and the
 * boost failsafe share one upper limit chosen from the sensor text and the Pro flag, while the
 * other fields have fixed ranges. The load handler makes sure the port is open, going online first
 * if needed, before it calls practice_write.
 */
using System;
using System.Windows.Forms;

namespace RENTERO {
    partial class Form1 {
        /// <summary>
        /// Returns true only when every field passes. The first failing field shows a message box,
        /// takes the focus and makes the method return false, so later fields are not checked and
        /// the user corrects one value at a time. Text that is empty or not a number makes Convert
        /// throw a FormatException instead of returning false, so callers get an exception, not a
        /// message.
        /// </summary>
        private bool MAP1valid() {
            // Holds the whole-number fields parsed with ToInt16. That parse accepts no fraction,
            // so "12.5" throws, and values outside -32768..32767 throw OverflowException before
            // any range check runs.
            int x;
            // Upper limit shared by the twelve rpm targets and the boost failsafe, set by the
            // branches below.
            decimal y;
            // The sensor and platform branches pick a limit for y that keeps a scaled rpm target
            // or boost failsafe within one byte of the standard frame. The Pro frame gives them
            // two bytes each, so on a Pro board they are checked against 0-60.
            if (tmap_sensor.Text.Equals("1")) {
                // The sensor text must match exactly, so " 1" or "01" falls through to the later
                // branches. With this limit, 36.1 passes and 36.2 fails.
                y = 36.1m;
            }
            else if (tmap_sensor.Text.Equals("2")) {
                // With sensor "2" on a non-Pro board, a target of 43 passes and 43.5 fails.
                y = 43m;
            }
            else if (platform == 10 || platform == 32 || platform == 5) {
                y = 25m;
            }
            else {
                y = 25m;
            }
            // The Pro flag overrides whatever the sensor branches chose. The int 60 converts to
            // 60m, so messages show "0 - 60".
            if (JB4PRO_system) y = 60;
            // Decimal fields accept fractions such as "12.5". Both bounds are inclusive, so 0 and
            // 100 pass and 100.01 fails.
            decimal t = Convert.ToDecimal(cps1500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100) {
                MessageBox.Show("Valid range is 0-100");
                cps1500.Focus();
                return false;
            }
            t= Convert.ToDecimal(cps2000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps2000.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps2500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps2500.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps3000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps3000.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps3500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps3500.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps4000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps4000.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps4500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps4500.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps5000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps5000.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps5500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps5500.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps6000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps6000.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps6500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps6500.Focus();
                return false;
            }
            t = Convert.ToDecimal(cps7000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                cps7000.Focus();
                return false;
            }
            // The third boost limit is held to the same 0-255 range as the other gear limits
            // checked near the end.
            t = Convert.ToDecimal(boost_limit_3rd.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 255)
            {
                MessageBox.Show("Valid range is 0-255");
                boost_limit_3rd.Focus();
                return false;
            }
            // The fuel fields from 2500 to 6500 rpm share a 0-200 range. A value such as 200.5
            // fails and focuses that field.
            t = Convert.ToDecimal(fuel2500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel2500.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel3000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel3000.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel3500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel3500.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel4000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel4000.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel4500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel4500.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel5000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel5000.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel5500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel5500.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel6000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel6000.Focus();
                return false;
            }
            t = Convert.ToDecimal(fuel6500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                fuel6500.Focus();
                return false;
            }

            // The timing field uses the same 0-200 range as the fuel fields before it.
            t = Convert.ToDecimal(six_cyl_timing.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 200)
            {
                MessageBox.Show("Valid range is 0-200");
                six_cyl_timing.Focus();
                return false;
            }

            // The rpm targets use the limit y, and the message shows it, for example "Valid
            // 1500rpm target is 0 - 25".
            t = Convert.ToDecimal(rpm1500.Text, System.Globalization.CultureInfo.InvariantCulture);
            // Unlike the fixed ranges above, this bound comes from y. For example, with sensor "1"
            // and no Pro board, 37 fails and shows "Valid 1500rpm target is 0 - 36.1", with the
            // form's string form as the caption.
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 1500rpm target is 0 - " + y, this.ToString());
                rpm1500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm2000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 2000rpm target is 0 - " + y, this.ToString());
                rpm2000.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm2500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 2500rpm target is 0 - " + y, this.ToString());
                rpm2500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm3000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 3000rpm target is 0 - " + y, this.ToString());
                rpm3000.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm3500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 3500rpm target is 0 - " + y, this.ToString());
                rpm3500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm4000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 4000rpm target is 0 - " + y, this.ToString());
                rpm4000.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm4500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 4500rpm target is 0 - " + y, this.ToString());
                rpm4500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm5000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 5000rpm target is 0 - " + y, this.ToString());
                rpm5000.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm5500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 5500rpm target is 0 - " + y, this.ToString());
                rpm5500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm6000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 6000rpm target is 0 - " + y, this.ToString());
                rpm6000.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm6500.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 6500rpm target is 0 - " + y, this.ToString());
                rpm6500.Focus();
                return false;
            }
            t = Convert.ToDecimal(rpm7000.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid 7000rpm target is 0 - " + y, this.ToString());
                rpm7000.Focus();
                return false;
            }

            // From here on, fields parsed into x must be whole numbers. An entry of "50" passes,
            // "50.0" throws.
            x = Convert.ToInt16(meth_trigger.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                meth_trigger.Focus();
                return false;
            }

            // Uses the same 0-100 whole-number range as the trigger field.
            x = Convert.ToInt16(m1lagfix.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                m1lagfix.Focus();
                return false;
            }

            // The failsafe is parsed as a decimal and shares y with the rpm targets. With sensor
            // "2" and no Pro board, 44 fails with "Valid boost safety failsafe is 0 - 43".
            t = Convert.ToDecimal(m1boostlimit.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > y)
            {
                MessageBox.Show("Valid boost safety failsafe is 0 - " + y, this.ToString());
                m1boostlimit.Focus();
                return false;
            }

            // Feed forward and open loop fuel both allow 0-150, with their own messages.
            x = Convert.ToInt16(feed_forward.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 150)
            {
                MessageBox.Show("Valid ffmax range is 0-150");
                feed_forward.Focus();
                return false;
            }

            // The 0-255 range matches the span of one byte.
            x = Convert.ToInt16(future_use_a.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 255)
            {
                MessageBox.Show("Valid range is 0-255");
                future_use_a.Focus();
                return false;
            }

            x = Convert.ToInt16(open_loop.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 150)
            {
                MessageBox.Show("Valid open loop fuel setting is 0-150");
                open_loop.Focus();
                return false;
            }

            // Safety field limited to 0-100 like the trigger field.
            x = Convert.ToInt16(meth_safety.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                meth_safety.Focus();
                return false;
            }

            // Throttle and pid gain both allow 0-255. Only the gain's message names the setting.
            x = Convert.ToInt16(m1throttle.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 255)
            {
                MessageBox.Show("Valid range is 0-255");
                m1throttle.Focus();
                return false;
            }

            x = Convert.ToInt16(m1pidgain.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 255)
            {
                MessageBox.Show("Valid pidgain range is 0-255");
                m1pidgain.Focus();
                return false;
            }
            x = Convert.ToInt16(meth_safety.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (x < 0 || x > 100)
            {
                MessageBox.Show("Valid range is 0-100");
                meth_safety.Focus();
                return false;
            }

            
            // The three gear boost limits are decimals in 0-255, so a fractional value such as
            // 254.5 passes this check.
            t = Convert.ToDecimal(boost_limit_1st.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 255)
            {
                MessageBox.Show("Valid range is 0 - 255");
                boost_limit_1st.Focus();
                return false;
            }
            t = Convert.ToDecimal(boost_limit_2nd.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 255)
            {
                MessageBox.Show("Valid range is 0 - 255");
                boost_limit_2nd.Focus();
                return false;
            }
            t = Convert.ToDecimal(boost_limit_3rd.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (t < 0 || t > 255)
            {
                MessageBox.Show("Valid range is 0 - 255");
                boost_limit_3rd.Focus();
                return false;
            }
            // Reached only after every field above has parsed and fallen inside its range.
            return true;
        }

        /// <summary>
        /// Builds a hex string by appending each character's UTF-16 code in uppercase hex. Codes
        /// are not zero-padded, so "AB" gives "4142" while "\tA" gives "941", and the output length
        /// is not always twice the input length.
        /// </summary>
        private string ConvertAsciiToHex(string txt) {
            string hex_out = "";
            for (int i = 0; i < txt.Length; i++) {
                // Converting a char to int yields its UTF-16 code unit. For example, 'A' gives 65.
                int value = Convert.ToInt32(txt[i]);
             // The "X" format emits as many digits as the value needs, with no leading zeros.
             hex_out += value.ToString("X");
            }
            return hex_out;
        }

        /// <summary>
        /// Splits an integer into a high and a low part and returns them as a two-character string,
        /// high first. For example, 300 gives the characters with codes 1 and 44.
        /// </summary>
        private string WordToAscii(int input) {
            int high;
            int low;
            // Above 255, high is the quotient by 256 and low is the remainder, so 300 splits into
            // 1 and 300 - 256 = 44. At 255 or below, high is 0 and low is the input itself.
            if(input > 255) {
                high = input / 256;
                low = (input - (high * 0x100));
            } else {
                high = 0;
                low = input;
            }
            // Convert.ToChar throws OverflowException for ints below 0 or above 65535, so negative
            // input fails here, as does input large enough to give a high part past 65535.
            char h = Convert.ToChar(high);
            char l = Convert.ToChar(low);
            return h.ToString() + l.ToString();
        }
        /// <summary>
        /// Performs the same high-then-low split as WordToAscii but returns raw bytes, so 300 gives
        /// {1, 44} and 255 gives {0, 255}.
        /// </summary>
        private byte[] WordToBytes(int input) {
            int high;
            int low;
            if (input > 255) {
                high = input / 256;
                low = (input - (high * 0x100));
            } else {
                high = 0;
                low = input;
            }
            // The byte casts keep only the low 8 bits, so the pair equals the input only for
            // 0-65535. For example, 70000 gives a high part of 273, which is stored as 17.
            return new byte[] { (byte)high, (byte)low };
        }

        /// <summary>
        /// Both CSV export menu handlers call export_excel, so either item produces the same
        /// export.
        /// </summary>
        private void exportToCSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            export_excel();
        }

        private void exportToCSVToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            export_excel();
        }

        private void loadMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Connects only when the port is closed. If goOnline reports failure, the handler
            // returns before practice_write runs.
            if (!Port1.IsOpen)
            {
                if (!goOnline()) return;
            }
           practice_write();
        }

        /// <summary>
        /// Close raises the form's closing events before the window closes.
        /// </summary>
        private void quitToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Connects without writing anything. The result of goOnline is ignored here, unlike in the
        /// load handler.
        /// </summary>
        private void connectToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            goOnline();
        }

        /// <summary>
        /// Disconnects through goOffLine, the counterpart of the connect handler.
        /// </summary>
        private void disconnectToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            goOffLine();
        }
    }
}

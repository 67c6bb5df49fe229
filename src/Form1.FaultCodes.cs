/*
 * Event handlers that drive a serial-connected device. One sends a single "D" command. Another
 * sends an "F" frame built from two range-checked text fields. A third requests fault codes with
 * "G", splits the reply into fixed-width codes and looks each one up. The last sends "H", waits,
 * then reruns the fault-code read to show what remains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Windows.Forms;

using DevExpress.XtraEditors;



namespace RENTERO {
    public partial class Form1 : Form {

        private void checkButton23_CheckedChanged(object sender, EventArgs e) {
            SERout("D");
        }



        private void checkButton23_CheckedChanged_1(object sender, EventArgs e) {
            try {
                // Non-numeric or out-of-Int16 text throws here and is caught below, so the status
                // shows "Failed".
                int speed = Convert.ToInt16(speedo.Text, CultureInfo.InvariantCulture);
                byte[] data = new byte[100];
                data[0] = (byte)'F';
                if (speed < 0 || speed > 15) {
                    speedo.Text = "0";
                    MessageBox.Show("Valid range is 0-15");
                    speedo.Focus();
                    return;
                }
                data[1] = (byte)speed;
                int rpm = Convert.ToInt16(tach.Text, CultureInfo.InvariantCulture);
                // The allowed rpm range depends on speed: speeds 0-7 other than 3 allow 0-8, while
                // speed 3 and speeds 8-15 allow 0-80. For example, speed 3 with rpm 50 is
                // accepted, but speed 2 with rpm 50 is rejected.
                if ((speed < 8) && (speed != 3)) {
                    if (rpm < 0 || rpm > 8) {
                        tach.Text = "0";
                        MessageBox.Show("Valid range is 0-8");
                        tach.Focus();
                        return;
                    }
                } else {
                    if (rpm < 0 || rpm > 80) {
                        tach.Text = "0";
                        MessageBox.Show("Valid range is 0-80");
                        tach.Focus();
                        return;
                    }
                }
                data[2] = (byte)rpm;
                SERoutBYTES(data, 3);
                // The bytes print as decimal numbers, so speed 5 with rpm 2 shows "Sent: 7052".
                status_update("Sent: " + data[0].ToString() + data[1].ToString() + data[2].ToString());
            } catch {
                status_update("Failed");
            }
        }

        private void checkButton28_CheckedChanged(object sender, EventArgs e) {
            int spacing = 4;

            // make sure we are online
            if (Port1.IsOpen == false) {
                if (goOnline() == false) {
                    return;
                }
            }

            // fill the array
            List<int> three_char_break_codes = new List<int> { 1, 2, 3, 4, 7, 8, 10, 11, 12, 19, 41, 46, 48, 58, 59, 63,
                64, 65, 68, 24, 158, 159, 168, 640};
            // The listed platforms use a code width of 6 characters; all other platforms use 4.
            if (three_char_break_codes.Contains(platform)) {
                spacing = 6;
            }
            // The code table is rebuilt only when the stored width differs from the one needed
            // now.
            if (current_code_array.Equals(spacing) == false) {
                fill_code_array(spacing);
                current_code_array = spacing;
            }

            code_readout.Text = "Checking codes...";
            // The readout is repainted now because the serial read that follows keeps the UI
            // thread busy.
            code_readout.Refresh();
            pauseToolStripMenuItem_Click2(null, null);
            string fault_codes = read_string("G");
            // A reply of just ";" means the device has no codes. An empty reply means the read
            // failed.
            if (fault_codes.Equals(";")) {
                code_readout.Text = "No Codes Found";
            } else if (fault_codes.Equals("")) {
                code_readout.Text = "Read Failed";
            } else {
                string result_text = "";
                String current_code = "";
                // Chunks are taken only while more than one width remains. With width 4, a
                // 9-character reply yields codes from characters 0-3 and 4-7, and the final
                // character is dropped.
                for (; fault_codes.Length > spacing; fault_codes = fault_codes.Substring(spacing)) {
                    current_code = fault_codes.Substring(0, spacing);
                    current_code = current_code.Trim();
                    result_text += search_code(current_code) + Environment.NewLine;
                }
                code_readout.Text = result_text;
            }
        }

        private void checkButton29_CheckedChanged(object sender, EventArgs e) {
            code_readout.Text = "Deleting all codes...";
            code_readout.Refresh();
            SERout("H");
            // This blocks the UI thread for 1.5 seconds before the codes are read back.
            System.Threading.Thread.Sleep(1500);
            checkButton28_CheckedChanged(null, null);
        }
    }
}

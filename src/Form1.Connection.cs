/*
 * Connects the form to a device over a serial port, checks it with a two-byte handshake, then
 * starts two timers whose ticks keep reading data. goOnline configures and opens Port1 from the UI
 * fields, goOffLine stops the timers and closes the port, and the menu handlers only call these
 * two. Each failing path of goOnline closes the port again, and timer1_Tick reads only while t1 is
 * enabled.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Management;
using System.Timers;
using System.Threading;

namespace RENTERO
{
    public partial class Form1 : Form
    {
        private bool goOnline()
        {
            try
            {
                // An open port cannot be reconfigured, so it is closed first and given a second to
                // release.
                if (Port1.IsOpen)
                {
                    status_update("Closing port...");
                    Port1.Close();
                    Thread.Sleep(1000);
                }
                startTick = 0;

                bluetooth_port = false;
                Port1.PortName = find_port(commportB.Text);
                // Convert.ToInt32 throws on non-numeric baud text, which lands in the catch below.
                Port1.BaudRate = Convert.ToInt32(baud.Text);
                Port1.Handshake = System.IO.Ports.Handshake.None;
                Port1.StopBits = System.IO.Ports.StopBits.One;
                Port1.DataBits = 8;
                Port1.Parity = System.IO.Ports.Parity.None;
                Port1.ReadTimeout = 5000;
                Port1.WriteTimeout = 5000;
                status_update("Opening port " + Port1.PortName);
                Port1.Open();

                if (Port1.IsOpen)
                {
                    SERout("BBB");
                    Thread.Sleep(500);
                    int R1 = read_single_byte("E");
                    int R2 = read_single_byte("E");
                    // Both handshake bytes must be 72 or 59 in either order; for example 72 then
                    // 59 passes, while 72 then 0 fails.
                    bool read_ok = (R1.Equals(72) || R1.Equals(59)) && (R2.Equals(72) || R2.Equals(59));

                    if (read_ok == false)
                    {
                        status_update("Failed to communicate with RENTERO: " + Port1.PortName);
                        reset_bluetooth();
                        Port1.DiscardInBuffer();
                        Port1.Close();
                        return false;
                    }

                    t1.Enabled = true;
                    ll_logging_active = true;
                    t2.Enabled = true;
                    // Read position and byte counters restart at zero so the new session is not
                    // parsed from old positions.
                    dataPOS = 0;
                    byte_counter = 0;
                    byte_counter_end = 0;
            
                    clearToolStripMenuItem_Click(null, null);

                    // A 59 in either byte ends setup here; the connection counts as made, but the
                    // "$#CJ" and "A" requests, the "Connected" status and the settings save are
                    // skipped.
                    if (R1.Equals(59) || R2.Equals(59))
                    {
                        return true;
                    }
                    SERout("$#CJ");
                    parse_data();
                    SERout("A");
                    parse_data();
                    status_update("Connected");

                    if (bluetooth_connected.Equals(true))
                    {
                        JB4address.Text = ByteArrayToHexString(mac_address);
                        Properties.Settings.Default.JB4address = JB4address.Text;
                        Properties.Settings.Default.Save();
                    }
                    // The port text is saved only after the full exchange, so a failed attempt
                    // keeps the previously saved port.
                    Properties.Settings.Default.comm_port = commportB.Text;
                    Properties.Settings.Default.Save();
                    return true;
                }
                status_update("Failed to communicate with RENTERO: " + Port1.PortName);
                return false; //port not opened properly
            }
            catch
            {
                // A failure after the port opened closes it and stops the timers again.
                goOffLine();
                status_update("Failed port not found or busy: " + Port1.PortName);
                return false; //port not opened properly
            }
        }

        private void goOffLine()
        {
            if (Port1.IsOpen)
            {
                status_update("Disconnected");
                // Timers stop before the port closes; a tick already queued then finds t1 stopped
                // and reads nothing from the closed port.
                t1.Enabled = false;
                t2.Enabled = false;
                // "B" is written while the port is still open, before any Bluetooth reset and the
                // close.
                SERout("B");
                if (bluetooth_port.Equals(true))
                    reset_bluetooth();
                Port1.Close();
            }
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            goOnline();
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            goOffLine();
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            if (!t1.Enabled) return;
            try
            {
                // An exception from parsing or loading is swallowed, so a bad read only skips this
                // tick and the timer keeps firing.
                parse_data();           //get new data
                loadtoarray();          //load pids to array             
            }
            catch { }
        }

    }
}

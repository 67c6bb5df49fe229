using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace RENTERO
{
    /// <summary>
    /// Watches the serial ports and hands the new list to the form when ports come and go. Mono
    /// has no WMI events, so the port names are polled once a second on the UI thread.
    /// </summary>
    public class SerialPortWatcher
    {
        private Form1 form;
        private string[] last_ports;
        private Timer poll = new Timer();

        public void setForm1(Form1 f)
        {
            form = f;
            last_ports = SerialPort.GetPortNames();
            poll.Interval = 1000;
            poll.Tick += new EventHandler(poll_Tick);
            poll.Start();
        }

        private void poll_Tick(object sender, EventArgs e)
        {
            // stop once the form is gone
            if (form.IsDisposed)
            {
                poll.Stop();
                return;
            }
            string[] ports = SerialPort.GetPortNames();
            if (ports.SequenceEqual(last_ports))
                return;
            last_ports = ports;
            form.updateCOMPorts((string[])ports.Clone());
        }
    }
}

/*
 * Loads an Intel HEX firmware image into a 64 KB buffer and sends it to the device over Port1 in
 * 64-byte blocks, then checks a device-reported sum against one computed from the file. The device
 * is driven by short text commands through SERout, and its replies are read by read_single_byte
 * and read_string. Both helpers poll either Port1 or the Bluetooth receive counters
 * byte_counter_end and byteIN, depending on bluetooth_port. N2Ovalid separately checks that a set
 * of form fields parse and fall within fixed ranges.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.IO.Ports;
using System.Text;
using System.Management;
using System.Globalization;
using System.Linq;

namespace RENTERO
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		#region Firmware Programmer - 26K80 / Verify Mapping

		//##** 26K80 Firmware Programming
		private void practice_write()
		{
			string s;
			string s1;
			int databyte;
			int NumStart = 0;
			bool Completed = false;
			int loops = 0;
			int checksum = 0;
			int wchksum = 0;
			int bootcount = 0;
			int BootSize = 0;
			int BootStart;
			int BootEnd;
			int BytesPer = 64;
			// Every byte starts at 0xFF, so gaps the file leaves are sent as 0xFF and count as 255
			// each in wchksum.
			byte[] fwbuffer = new byte[65536];
			
			for (int i = 0; i < fwbuffer.Length; i++)
			{
				fwbuffer[i] = 0xFF;
			}

			// Pause logging and clear any errors
			pauseToolStripMenuItem_Click2(null, null);
			clearToolStripMenuItem_Click(null, null);
			
			MessageBox.Show("To upload firmware ignition/dash lights should be on but engine off. In some cases it may be necessary to use the AC power cord with your laptop to maintain connection throughout the upload process. If the upload process fails your RENTERO will be without firmware so do not attempt to operate the vehcile until you complete the firmware upload process.", "Firmware Upload Directions");
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Filter = "RENTERO Firmware|*.hex;*.rentero|All files (*.*)|*.*";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.RestoreDirectory = true;
            
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				FileStream fsread = new FileStream(openFileDialog1.FileName, FileMode.Open, FileAccess.Read);
				StreamReader fr = new StreamReader(fsread);

				// Read Hex File
				while (fr.EndOfStream == false)
				{
					s = fr.ReadLine();
					// Lines without ':' are skipped. Fields are then read as byte count, 16-bit
					// address and record type, each in hex, with data starting at column 9.
					if (s.StartsWith(":") == false) { continue; }
					int length = Convert.ToInt16(s.Substring(1, 2), 16);
					int start = Convert.ToInt32(s.Substring(3, 4), 16);
					int type = Convert.ToInt16(s.Substring(7, 2), 16);
					// The skipped addresses match BootStart blocks of 64 bytes: 32*64 = 2048 and
					// 16*64 = 1024. Such records are neither stored nor summed.
					if (start >= (JB4PRO_system == true ? 2048 : 1024))
					{
						if (length > 0)
							s1 = s.Substring(9, length * 2);
						else
							s1 = "";
						// Only type 0 (data) records are stored. checksum sums the stored bytes
						// and loops counts them, and NumStart keeps the highest record start
						// address seen.
						if (type == 0)
						{
							for (int j = 0; j < length; j++)
							{
								fwbuffer[start + j] = (byte)Convert.ToInt32(s1.Substring(j * 2, 2), 16);
								checksum += fwbuffer[start + j];
								if (start > NumStart)
									NumStart = start;
								loops++;
							}
						}
					}
				}
				fr.Close();
				
				status_update("Loading HEX");
				Stopwatch sw = Stopwatch.StartNew();
				this.Refresh();
				// The firmware is cleared by sending "ZY", waiting 1.5 s and sending "E". "U" then
				// asks for the result: 0x55 means erased, 0 means no reply arrived, and any other
				// value aborts.
				SERout("ZY");                               
				Thread.Sleep(1500);
				s = read_string("E");
				if (JB4PRO_system == true)
				{
					BootStart = 32;
					BootEnd = 1020;
					// The expected device sum is the file bytes plus 255 for every unwritten byte.
					// For the PRO range, 988 blocks of 64 give 63232 bytes; a file with 40000 data
					// bytes adds (63232 - 40000) * 255.
					wchksum = checksum + ((63232 - loops) * 255);
				}
				else
				{
					BootStart = 16;
					BootEnd = 1020;
					wchksum = checksum + ((31744 - loops) * 255);
				}
				// Gives the last block to send, relative to BootStart. For example, NumStart 40000
				// gives 40000/64 = 625, minus 32 = 593.
				BootSize = NumStart / BytesPer - BootStart;
				databyte = read_single_byte("U");
				if (databyte.Equals(0))
				{
					MessageBox.Show("Delete Time Out. Firmware not erased on RENTERO.");
					return;
				}
				else if (databyte.Equals(0x55))
				{
					while (Completed.Equals(false))
					{
						// Each attempt starts with "V" and needs 0x46 back. Any other reply leaves
						// this loop and goes straight on to checksum verification.
						databyte = read_single_byte("V");
						if (!databyte.Equals(0x46))
							break;
						for (int i = BootStart; i < BootEnd; i++)
						{
							// Block i covers fwbuffer bytes i*64 to i*64+63. The device must
							// answer each block with 0x46, otherwise the attempt stops.
							Port1.Write(fwbuffer, i * BytesPer, BytesPer);
							databyte = read_single_byte("");
							status_update("Writing 26K80 " + (i - BootStart).ToString() + "/" + BootSize.ToString() + " STATUS: " + databyte.ToString());
							this.Refresh();
							if (!databyte.Equals(0x46))
								break;
							if (i - BootStart >= BootSize)
							{
								Completed = true;
								break;
							}
						}
						if (Completed.Equals(false))
						{
							status_update("Upload failed. Starting again. " + databyte.ToString());
							Thread.Sleep(2000);
							// bootcount goes 0, 1, 2, 3 across failures, and the fifth failure
							// returns, so at most four full attempts run.
							if (bootcount > 2)
							{
								status_update("Failed to load firmware");
								return;
							}
							bootcount++;
						}
					}
					#region check download
					status_update("Verifying Checksum");
					Thread.Sleep(5000);
					int cksum = 0;
					bool readyNow = false;
					int num_checks = 0;
					while (num_checks < 5)
					{
						// The reply is expected as decimal digits followed by 'W'. When parsing
						// fails, or 'W' is missing or first, cksum keeps its previous value, and
						// up to five reads run at 1 s intervals.
						s = read_string("W");
						int w_pos = s.IndexOf("W");
						if (w_pos > 0)
						{
							try
							{
								cksum = Convert.ToInt32(s.Substring(0, w_pos));
							}
							catch { /* nothing to do here */ }
						}
						if (wchksum.Equals(cksum))
						{
							readyNow = true;
							break;
						}
						num_checks++;
						Thread.Sleep(1000);
						status_update("Verifying Checksum" + num_checks.ToString());
					}
					if (readyNow.Equals(false))
					{
						MessageBox.Show("Failed Checksum Testing File:" + wchksum.ToString() + ", Read:" + cksum.ToString() + ", Delta:" + (wchksum - cksum).ToString(), "Error Unable To Load");
						return;
					}
					#endregion
					status_update("Rebooting RENTERO");
					Thread.Sleep(1500);
					SERout("YX");
					Port1.DiscardInBuffer();
					sw.Stop();
					// TimeSpan formats as hh:mm:ss.fffffff, so characters 3 to 7 give mm:ss.
					status_update("Update Complete in " + sw.Elapsed.ToString().Substring(3, 5));
					startToolStripMenuItem_Click(null, null); // start listening for map updates.
				}
				else
				{
					MessageBox.Show("Delete Failed. Status " + databyte);
					return;
				}
			}
		}
	
		//##** This code looks for return data and breaks after a certain amount of time
		private int read_single_byte(string send)
		{
			int msg = 0;
			int count = 0;

			try
			{
				// Resetting the Bluetooth counters makes the reply count from byteIN[0]. On
				// serial, discarding the input buffer ensures the first character read belongs to
				// this reply. Both happen even when send is empty, as after a raw block write.
				if (bluetooth_port.Equals(true))
				{
					byte_counter = 0;
					byte_counter_end = 0;
				}
				else
				{
					Port1.DiscardInBuffer();
				}

				if (!send.Equals("")) SERout(send);

				// Polls up to 100 times at 20 ms, about 2 s, and stops as soon as any reply byte
				// is present.
				for (; count++ < 100; Thread.Sleep(20))
				{
					if (bluetooth_port.Equals(true) && (byte_counter_end > 0))
					{
						break;
					}
					if (Port1.BytesToRead > 0)
					{
						break;
					}
				}

				// A Bluetooth reply lands at byteIN[0]; with nothing received the answer is 0, as
				// after a serial read timeout.
				if (bluetooth_port.Equals(true)) msg = byte_counter_end > 0 ? byteIN[0] : 0;
				else msg = Port1.ReadChar();

				if (msg.Equals(""))
					return 0;

				return msg;
			}
			catch
			{
				return 0;
			}
		}

		//##** This code looks for return data and breaks after a certain amount of time
		private string read_string(string send)
		{
			int count = 0;
			
			// With an empty send nothing is cleared, so data that has already arrived is returned.
			if (!send.Equals(""))
			{
				if (bluetooth_port.Equals(true))
				{
					byte_counter = 0;
					byte_counter_end = 0;
				}
				else
				{
					Port1.DiscardInBuffer();
				}
				SERout(send);
			}
			// Fixed 500 ms delay, then up to 200 polls of 25 ms before reading whatever has
			// arrived. When all 200 polls find nothing, the answer is empty.
			Thread.Sleep(500);

			for (; count++ < 200; Thread.Sleep(25))
			{
				if (bluetooth_port.Equals(true) && (byte_counter_end > 0))
				{
					break;
				}
				if (Port1.BytesToRead > 0)
				{
					break;
				}
			}

			// count reaches 201 only when all 200 polls ran without a break, because the final
			// failed count++ < 200 test still increments it.
			if (count.Equals(201))
			{
				return "";
			}
			else
			{
				if (bluetooth_port.Equals(true))
				{
					byte[] written_bytes = new byte[byte_counter_end];
					// Only the byte_counter_end bytes received since the reset are decoded as
					// ASCII.
					Buffer.BlockCopy(byteIN, 0, written_bytes, 0, byte_counter_end); // copy bytes from array
					return System.Text.Encoding.ASCII.GetString(written_bytes);
				}
				else
				{
					return Port1.ReadExisting();
				}
			}
		}
		#endregion

		#region Check Values

		/// <summary>
		/// Checks the N2O fields in a fixed order. The first failure shows its range, focuses that
		/// field and returns false; true means every field passed.
		/// </summary>
		private bool N2Ovalid()
		{
			int i;
			int tx;
			decimal d, psimax;
			
			// The limit tx for m1methhard is 140 when tmap_sensor reads "1" or "2", and 80
			// otherwise.
			if (tmap_sensor.Text.Equals("1"))
			{
				tx = 140;
				psimax = new decimal(36.1);
			}
			else if (tmap_sensor.Text.Equals("2"))
			{
				tx = 140;
				psimax = new decimal(43);
			}
			else
			{
				tx = 80;
				psimax = new decimal(20);
			}

			psimax = new decimal(60); // temp 60

			// Text that is not a number in invariant format ('.' as decimal separator), and values
			// outside Int32 or Int16 range, throw and land in the catch.
			try
			{
				i = Convert.ToInt32(n1enabled.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					n1enabled.Focus();
					return false;
				}
				// Decimal fields accept fractions such as 12.5, while the Int16 fields below
				// reject them.
				d = Convert.ToDecimal(n1minpsi.Text, CultureInfo.InvariantCulture);
				if (d < 0 || d > psimax)
				{
					MessageBox.Show("Valid range is 0-" + psimax.ToString());
					n1minpsi.Focus();
					return false;
				}
				d = Convert.ToDecimal(n1minrpm.Text, CultureInfo.InvariantCulture);
				if (d < 0 || d > 10000)
				{
					MessageBox.Show("Valid range is 0-10000rpm");
					n1minrpm.Focus();
					return false;
				}
				d = Convert.ToDecimal(n1maxrpm.Text, CultureInfo.InvariantCulture);
				if (d < 0 || d > 10000)
				{
					MessageBox.Show("Valid range is 0-10000rpm");
					n1maxrpm.Focus();
					return false;
				}
				d = Convert.ToDecimal(n1ramprate.Text, CultureInfo.InvariantCulture);
				if (d < 0 || d > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					n1ramprate.Focus();
					return false;
				}
				d = Convert.ToDecimal(virtual_ff_offset.Text, CultureInfo.InvariantCulture);
				if (d < 0 || d > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					virtual_ff_offset.Focus();
					return false;
				}
				i = Convert.ToInt16(m1methhard.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > tx)
				{
					MessageBox.Show("Valid range is 0-" + tx.ToString());
					m1methhard.Focus();
					return false;
				}
				i = Convert.ToInt16(methrange.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					methrange.Focus();
					return false;
				}
				i = Convert.ToInt16(n1minafr.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					n1minafr.Focus();
					return false;
				}
				i = Convert.ToInt16(n1minadvance.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					n1minadvance.Focus();
					return false;
				}
				i = Convert.ToInt16(n1mingear.Text, CultureInfo.InvariantCulture);
				if (i < 0 || i > 255)
				{
					MessageBox.Show("Valid range is 0-255");
					n1mingear.Focus();
					return false;
				}
			}
			catch
			{
				// Reports any parse failure without naming the field, and nothing is focused.
				MessageBox.Show("Invalid Value -- Threw Exception");
				return false;
			}
			return true;
		}
		#endregion
	}
}

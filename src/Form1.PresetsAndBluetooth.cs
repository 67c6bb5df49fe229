/*
 * Handles part of the form's chart, firmware-option and Bluetooth work. Checkbox handlers pass
 * fixed series indexes to addToChart, and two preset handlers set the visibility of series 0 to 45
 * directly. setup_fud_prompts relabels eight option-bit controls from the firmware text or the
 * platform number. The BGLib (Bluegiga BLE) code talks over Port1 and shares its state through
 * fields. Incoming attribute values are written into the ring buffer byteIN at byte_counter_end.
 * Outgoing writes are gated by bt_send_in_progress, which the send methods set and the
 * procedure-completed event clears. Writes address bt_service, which in this code only the
 * group-found event sets.
 */
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using DevExpress.XtraCharts;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace RENTERO
{
  public partial class Form1 : Form
  {
    /// <summary>
    /// Returns the first entry of code_array that begins with lc_code, so the array's order decides
    /// between several matches. For example, "P01" returns the first entry starting with "P01",
    /// even when a later entry matches it more exactly. An empty lc_code matches the first entry,
    /// since every string starts with "".
    /// </summary>
    private string search_code(string lc_code)
    {
      for (int index = 0; index < this.code_array.Length; ++index)
      {
        if (this.code_array[index].StartsWith(lc_code))
          return this.code_array[index];
      }
      // Reached when no entry matches or code_array is empty, so the caller always gets text, e.g.
      // "P0123 No Description Found".
      return lc_code + " No Description Found";
    }

    private void chartControl1_MouseClick(object sender, MouseEventArgs e)
    {
    }

    private void validate_interface()
    {
    }

    /// <summary>
    /// These one-line handlers differ only in the index they pass, and indexes do not follow
    /// button-name order: checkButton43 passes 34 while checkButton44 passes 33. Each handler runs
    /// on every CheckedChanged, whether the button was checked or unchecked.
    /// </summary>
    private void checkButton30_CheckedChanged(object sender, EventArgs e) => this.addToChart(23);

    private void checkButton31_CheckedChanged(object sender, EventArgs e) => this.addToChart(24);

    private void checkButton32_CheckedChanged(object sender, EventArgs e) => this.addToChart(25);

    private void checkButton33_CheckedChanged(object sender, EventArgs e) => this.addToChart(26);

    private void checkButton34_CheckedChanged(object sender, EventArgs e) => this.addToChart(27);

    private void checkButton35_CheckedChanged(object sender, EventArgs e) => this.addToChart(28);

    private void checkButton17_CheckedChanged_1(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Preset view that ignores the button's checked state and leaves exactly series 0, 1, 2, 5, 7,
    /// 9, 12 and 20 visible. Every one of indexes 0 to 45 is written, so the chart must hold at
    /// least 46 series.
    /// </summary>
    private void checkButton36_CheckedChanged(object sender, EventArgs e)
    {
      this.chartControl1.Series[0].Visible = true;
      this.chartControl1.Series[1].Visible = true;
      this.chartControl1.Series[2].Visible = true;
      this.chartControl1.Series[3].Visible = false;
      this.chartControl1.Series[4].Visible = false;
      this.chartControl1.Series[5].Visible = true;
      this.chartControl1.Series[6].Visible = false;
      this.chartControl1.Series[7].Visible = true;
      this.chartControl1.Series[8].Visible = false;
      this.chartControl1.Series[9].Visible = true;
      this.chartControl1.Series[10].Visible = false;
      this.chartControl1.Series[11].Visible = false;
      this.chartControl1.Series[12].Visible = true;
      this.chartControl1.Series[13].Visible = false;
      this.chartControl1.Series[14].Visible = false;
      this.chartControl1.Series[15].Visible = false;
      this.chartControl1.Series[16].Visible = false;
      this.chartControl1.Series[17].Visible = false;
      this.chartControl1.Series[18].Visible = false;
      this.chartControl1.Series[19].Visible = false;
      this.chartControl1.Series[20].Visible = true;
      this.chartControl1.Series[21].Visible = false;
      this.chartControl1.Series[22].Visible = false;
      this.chartControl1.Series[23].Visible = false;
      this.chartControl1.Series[24].Visible = false;
      this.chartControl1.Series[25].Visible = false;
      this.chartControl1.Series[26].Visible = false;
      this.chartControl1.Series[27].Visible = false;
      this.chartControl1.Series[28].Visible = false;
      this.chartControl1.Series[29].Visible = false;
      this.chartControl1.Series[30].Visible = false;
      this.chartControl1.Series[31].Visible = false;
      this.chartControl1.Series[32].Visible = false;
      this.chartControl1.Series[33].Visible = false;
      this.chartControl1.Series[34].Visible = false;
      this.chartControl1.Series[35].Visible = false;
      this.chartControl1.Series[36].Visible = false;
      this.chartControl1.Series[37].Visible = false;
      this.chartControl1.Series[38].Visible = false;
      this.chartControl1.Series[39].Visible = false;
      this.chartControl1.Series[40].Visible = false;
      this.chartControl1.Series[41].Visible = false;
      this.chartControl1.Series[42].Visible = false;
      this.chartControl1.Series[43].Visible = false;
      this.chartControl1.Series[44].Visible = false;
      this.chartControl1.Series[45].Visible = false;
    }

    /// <summary>
    /// Wider preset than checkButton36: the same eight series plus 3, 11, 15, 23 to 28 and 33,
    /// giving 18 visible. It also writes all 46 indexes, so it fully replaces whatever visibility
    /// was set before.
    /// </summary>
    private void checkButton37_CheckedChanged(object sender, EventArgs e)
    {
      this.chartControl1.Series[0].Visible = true;
      this.chartControl1.Series[1].Visible = true;
      this.chartControl1.Series[2].Visible = true;
      this.chartControl1.Series[3].Visible = true;
      this.chartControl1.Series[4].Visible = false;
      this.chartControl1.Series[5].Visible = true;
      this.chartControl1.Series[6].Visible = false;
      this.chartControl1.Series[7].Visible = true;
      this.chartControl1.Series[8].Visible = false;
      this.chartControl1.Series[9].Visible = true;
      this.chartControl1.Series[10].Visible = false;
      this.chartControl1.Series[11].Visible = true;
      this.chartControl1.Series[12].Visible = true;
      this.chartControl1.Series[13].Visible = false;
      this.chartControl1.Series[14].Visible = false;
      this.chartControl1.Series[15].Visible = true;
      this.chartControl1.Series[16].Visible = false;
      this.chartControl1.Series[17].Visible = false;
      this.chartControl1.Series[18].Visible = false;
      this.chartControl1.Series[19].Visible = false;
      this.chartControl1.Series[20].Visible = true;
      this.chartControl1.Series[21].Visible = false;
      this.chartControl1.Series[22].Visible = false;
      this.chartControl1.Series[23].Visible = true;
      this.chartControl1.Series[24].Visible = true;
      this.chartControl1.Series[25].Visible = true;
      this.chartControl1.Series[26].Visible = true;
      this.chartControl1.Series[27].Visible = true;
      this.chartControl1.Series[28].Visible = true;
      this.chartControl1.Series[29].Visible = false;
      this.chartControl1.Series[30].Visible = false;
      this.chartControl1.Series[31].Visible = false;
      this.chartControl1.Series[32].Visible = false;
      this.chartControl1.Series[33].Visible = true;
      this.chartControl1.Series[34].Visible = false;
      this.chartControl1.Series[35].Visible = false;
      this.chartControl1.Series[36].Visible = false;
      this.chartControl1.Series[37].Visible = false;
      this.chartControl1.Series[38].Visible = false;
      this.chartControl1.Series[39].Visible = false;
      this.chartControl1.Series[40].Visible = false;
      this.chartControl1.Series[41].Visible = false;
      this.chartControl1.Series[42].Visible = false;
      this.chartControl1.Series[43].Visible = false;
      this.chartControl1.Series[44].Visible = false;
      this.chartControl1.Series[45].Visible = false;
    }

    private void label1_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Picks one label set by testing, in this order, firmware prefixes 30, 58/, 50/, 32/, 21/ and
    /// 22/, then platform 10 or 12, platform 13, platform 4, and last firmware 7/ and 46/. The
    /// first match wins. For example, firmware "7/..." on platform 4 gets the platform 4 labels.
    /// </summary>
    private void setup_fud_prompts()
    {
      // Unlike the other firmware tests this prefix has no slash, so any text beginning "30"
      // matches, including "30/" and "301...".
      if (this.JB4firmware.Text.StartsWith("30"))
      {
        this.fud_bit0.Text = "0: Disable Wheel Controls";
        this.fud_bit1.Text = "1: Disable WG Adaption";
        this.fud_bit2.Text = "2: Boost Cold Start";
        this.fud_bit3.Text = "3: PI Tip In Increase";
        this.fud_bit4.Text = "4: No Longer Active";
        this.fud_bit5.Text = "5: Block Antilag From Brake";
        this.fud_bit6.Text = "6: Disable O2 pressure factor";
        this.fud_bit7.Text = "7: Disable O2 adaption resets";
      }
      else if (this.JB4firmware.Text.StartsWith("58/"))
      {
        this.fud_bit0.Text = "0: Disable BC In Dash Menu";
        this.fud_bit1.Text = "1: Disable Wastegate Adaption";
        this.fud_bit2.Text = "2: Full Time IAT Spoofing";
        this.fud_bit3.Text = "3: Allow Targets Below DMEBT";
        this.fud_bit4.Text = "4: Disable Startup Sweep";
        this.fud_bit5.Text = "5: Disable Safety Systems";
        this.fud_bit6.Text = "6: BEF Loaded";
        this.fud_bit7.Text = "7: Slow Speed CANbus";
      }
      else if (this.JB4firmware.Text.StartsWith("50/"))
      {
        this.fud_bit0.Text = "0: Enable Fuel Wires";
        this.fud_bit1.Text = "1: Test AFR Algorithm";
        this.fud_bit2.Text = "2: Disable Warmup Protection";
        this.fud_bit3.Text = "3: Read IAT internally";
        this.fud_bit4.Text = "4: Disable RENTERO Safety Systems";
        this.fud_bit5.Text = "5: Disable EWG Control";
        this.fud_bit6.Text = "6: Select for RS Models";
        this.fud_bit7.Text = "7: Linear Pedal Mapping";
      }
      else if (this.JB4firmware.Text.StartsWith("32/"))
      {
        this.fud_bit0.Text = "0: Disable Wheel Controls";
        this.fud_bit1.Text = "1: Disable Wastegate Adaption";
        this.fud_bit2.Text = "2: Water Temp for Warmup Safety";
        this.fud_bit3.Text = "3: Disable Open Loop Fuel Learning";
        this.fud_bit4.Text = "4: No Longer Active";
        this.fud_bit5.Text = "5: Block Antilag From Brake";
        this.fud_bit6.Text = "6: Disable RPM FF Gain for Hybrids";
        this.fud_bit7.Text = "7: Alternative Anti-Rattle Logic";
      }
      else if (this.JB4firmware.Text.StartsWith("21/"))
      {
        this.fud_bit0.Text = "0: Disable Fuel Control";
        this.fud_bit1.Text = "1: Enable Manual Fuel Mapping";
        this.fud_bit2.Text = "2: Disable Warmup Protection";
        this.fud_bit3.Text = "3: Slow Speed CANbus";
        this.fud_bit4.Text = "4: Disable RENTERO Safety Systems";
        this.fud_bit5.Text = "5: Disable EWG Control";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: Linear Pedal Mapping";
      }
      else if (this.JB4firmware.Text.StartsWith("22/"))
      {
        this.fud_bit0.Text = "0: Disable CANbus";
        this.fud_bit1.Text = "1: Test fix for 04DB Fault";
        this.fud_bit2.Text = "2: Disable Warmup Protection";
        this.fud_bit3.Text = "3: Allow Targets Below DMEBT";
        this.fud_bit4.Text = "4: Disable RENTERO Safety Systems";
        this.fud_bit5.Text = "5: Standard CANbus data only";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: More aggressive pedal mapping";
      }
      else if (this.platform.Equals(10) || this.platform.Equals(12))
      {
        this.fud_bit0.Text = "0: Disable in dash BC button controls";
        this.fud_bit1.Text = "1: F10 dash compatibility mode";
        this.fud_bit2.Text = "2: Disable Warmup Protection";
        this.fud_bit3.Text = "3: Disable FF adaption";
        this.fud_bit4.Text = "4: Disable startup gauge sweep";
        this.fud_bit5.Text = "5: Test Duty Bias Learning Algorithm";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: Slow speed CANbus";
      }
      else if (this.platform.Equals(13))
      {
        this.fud_bit0.Text = "0: Disable in dash BC button controls";
        this.fud_bit1.Text = "1: F10 dash compatibility mode";
        this.fud_bit2.Text = "2: ";
        this.fud_bit3.Text = "3: ";
        this.fud_bit4.Text = "4: Disable startup gauge sweep";
        this.fud_bit5.Text = "5: Disable RENTERO Safety Systems";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: Slow speed CANbus";
      }
      else if (this.platform.Equals(4))
      {
        this.fud_bit0.Text = "0: Disable in dash BC button controls";
        this.fud_bit1.Text = "1: Disable FF Learning";
        this.fud_bit2.Text = "2: Boost cold start fuel";
        this.fud_bit3.Text = "3: Slow Speed CANbus";
        this.fud_bit4.Text = "4: Disable startup gauge sweep";
        this.fud_bit5.Text = "5: Disable EWG Control";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: Disable EGT FF Gain";
      }
      else if (this.JB4firmware.Text.StartsWith("7/"))
      {
        this.fud_bit0.Text = "0: Disable BC in dash menu";
        this.fud_bit1.Text = "1: Disable FF Learning";
        this.fud_bit2.Text = "2: X5M/X6M BC Mode";
        this.fud_bit3.Text = "3: Block Targets Below DMEBT";
        this.fud_bit4.Text = "4: Slow speed CANbus";
        this.fud_bit5.Text = "5: Disable safety systems";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: ";
      }
      else
      {
        // When nothing matches, the method returns without touching the labels, so whatever text
        // they held before stays in place.
        if (!this.JB4firmware.Text.StartsWith("46/"))
          return;
        this.fud_bit0.Text = "0: Disable BC in dash menu";
        this.fud_bit1.Text = "1: Disable FF Learning";
        this.fud_bit2.Text = "2: Full Time IAT Spoofing";
        this.fud_bit3.Text = "3: Block lower targets";
        this.fud_bit4.Text = "4: Disable Startup Sweep";
        this.fud_bit5.Text = "5: Disable safety systems";
        this.fud_bit6.Text = "6: Non-Factory Flash Loaded";
        this.fud_bit7.Text = "7: ";
      }
    }

    private void checkButton40_CheckedChanged(object sender, EventArgs e) => this.addToChart(29);

    private void checkButton41_CheckedChanged(object sender, EventArgs e) => this.addToChart(30);

    private void checkButton42_CheckedChanged(object sender, EventArgs e) => this.addToChart(31);

    private void label104_Click(object sender, EventArgs e) => this.addToChart(10);

    private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
    }

    /// <summary>
    /// Flips ll_boost_sample and keeps the menu item's check mark equal to it.
    /// </summary>
    private void fastSampleBoostToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (this.ll_boost_sample)
      {
        this.ll_boost_sample = false;
        this.fastSampleBoostToolStripMenuItem.Checked = false;
      }
      else
      {
        this.ll_boost_sample = true;
        this.fastSampleBoostToolStripMenuItem.Checked = true;
      }
      // Called after the flag changes, so chartfromarray sees the new value.
      this.chartfromarray(0);
    }

    private void checkButton15_CheckedChanged_1(object sender, EventArgs e) => this.addToChart(32);

    private void label55_Click(object sender, EventArgs e)
    {
    }

    private void checkButton43_CheckedChanged(object sender, EventArgs e) => this.addToChart(34);

    private void checkButton44_CheckedChanged(object sender, EventArgs e) => this.addToChart(33);

    private void checkButton45_CheckedChanged(object sender, EventArgs e) => this.addToChart(35);

    /// <summary>
    /// Each byte becomes two lowercase hex digits, and the whole string is then uppercased. For
    /// example, {0x0A, 0xFF} gives "0aff" and then "0AFF". The capacity is the exact output length,
    /// and an empty array gives "".
    /// </summary>
    private string ByteArrayToHexString(byte[] ba)
    {
      StringBuilder stringBuilder = new StringBuilder(ba.Length * 2);
      foreach (byte num in ba)
        stringBuilder.AppendFormat("{0:x2}", num);
      return stringBuilder.ToString().ToUpper();
    }

    private void checkButton51_CheckedChanged(object sender, EventArgs e) => this.addToChart(36);

    private void checkButton52_CheckedChanged(object sender, EventArgs e) => this.addToChart(37);

    private void checkButton50_CheckedChanged(object sender, EventArgs e) => this.addToChart(38);

    private void checkButton49_CheckedChanged(object sender, EventArgs e) => this.addToChart(39);

    private void checkButton48_CheckedChanged(object sender, EventArgs e) => this.addToChart(40);

    private void checkButton47_CheckedChanged(object sender, EventArgs e) => this.addToChart(41);

    private void checkButton46_CheckedChanged(object sender, EventArgs e) => this.addToChart(42);

    private void checkButton39_CheckedChanged(object sender, EventArgs e) => this.addToChart(43);

    private void checkButton53_CheckedChanged(object sender, EventArgs e) => this.addToChart(44);

    private void checkButton54_CheckedChanged(object sender, EventArgs e) => this.addToChart(45);

    private void commportB_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    private void maploaddelay_TextChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Only a group whose end handle is 0xFFFF is used, which is the group running to the end of
    /// the handle range; any other group is ignored. The stored handle is its start plus 2, e.g.
    /// start 0x0020 gives 0x0022. The ushort cast wraps when start is above 65533.
    /// </summary>
    public void ATTClientGroupFoundEvent(object sender, GroupFoundEventArgs e)
    {
      if (!e.end.Equals(ushort.MaxValue))
        return;
      this.bt_service = (ushort) (e.start + 2);
    }

    /// <summary>
    /// Appends each received byte at byte_counter_end and wraps that index to 0 on reaching
    /// buffer_size. For example, with buffer_size 4 and the index at 3, two bytes land at 3 and
    /// then 0, leaving the index at 1. byteIN must hold at least buffer_size bytes.
    /// </summary>
    public void ATTClientAttributeValueEvent(object sender, AttributeValueEventArgs e)
    {
      for (int index = 0; index < e.value.Length; ++index)
      {
        this.byteIN[this.byte_counter_end++] = e.value[index];
        if (this.byte_counter_end.Equals(this.buffer_size))
          this.byte_counter_end = 0;
      }
    }

    /// <summary>
    /// Does nothing while Port1 is closed, and in that case bluetooth_connected keeps its old
    /// value.
    /// </summary>
    private void reset_bluetooth()
    {
      if (!this.Port1.IsOpen)
        return;
      // Sent in this order: disconnect connection handle 0, end any running GAP procedure, then
      // set GAP mode 0, 0.
      this.bglib.SendCommand(this.Port1, this.bglib.BLECommandConnectionDisconnect(0));
      this.bglib.SendCommand(this.Port1, this.bglib.BLECommandGAPEndProcedure());
      this.bglib.SendCommand(this.Port1, this.bglib.BLECommandGAPSetMode(0, 0));
      this.bluetooth_connected = false;
    }

    /// <summary>
    /// Sends "B" over SERout while the port is still open, before reset_bluetooth sends its BLE
    /// commands, which check the port again themselves.
    /// </summary>
    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (this.Port1.IsOpen)
        this.SERout("B");
      this.reset_bluetooth();
    }

    /// <summary>
    /// Encodes the text as ASCII, where characters outside ASCII become '?'. It then waits for the
    /// previous write to complete, polling 50 times at 20 ms, about one second in all. On timeout
    /// it returns false without sending.
    /// </summary>
    private bool bluetooth_out(string lc_output)
    {
      byte[] bytes = Encoding.ASCII.GetBytes(lc_output);
      int num = 50;
      while (this.bt_send_in_progress.Equals(true))
      {
        --num;
        Thread.Sleep(20);
        if (num.Equals(0))
          return false;
      }
      // The flag is set before the write and cleared only by ATTClientProcedureCompletedEvent. If
      // that event never arrives, every later call waits the full second and returns false.
      this.bt_send_in_progress = true;
      // Writes to connection handle 0 at the attribute handle held in bt_service.
      this.bglib.SendCommand(this.Port1, this.bglib.BLECommandATTClientAttributeWrite(0, this.bt_service, bytes));
      return true;
    }

    /// <summary>
    /// Same wait-then-write sequence as bluetooth_out, but it sends the given bytes unchanged and
    /// shares the same bt_send_in_progress gate, so the two methods never overlap writes.
    /// </summary>
    private bool bluetooth_out_bytes(byte[] lc_output)
    {
      int num = 50;
      while (this.bt_send_in_progress.Equals(true))
      {
        --num;
        Thread.Sleep(20);
        if (num.Equals(0))
          return false;
      }
      this.bt_send_in_progress = true;
      this.bglib.SendCommand(this.Port1, this.bglib.BLECommandATTClientAttributeWrite(0, this.bt_service, lc_output));
      return true;
    }

    /// <summary>
    /// Builds a port name from the digits from the last "COM" in the text on, or from every digit
    /// when there is none, kept in their order, so "CP2102 USB to UART (COM12)" gives "COM12".
    /// </summary>
    private string find_port(string lc_input)
    {
      string str = "COM";
      try
      {
        // Math.Max turns the -1 returned when there is no "COM" into 0, so the whole string is
        // scanned. Digits anywhere after that point are joined, so "COM3 (2)" gives "COM32".
        for (int index = Math.Max(0, lc_input.LastIndexOf("COM")); index < lc_input.Length; ++index)
        {
          if (char.IsDigit(lc_input[index]))
            str += lc_input[index].ToString();
        }
      }
      catch
      {
      }
      // When no digit was found, or the input was null and the catch above swallowed the
      // exception, the result falls back to "COM1".
      if (str.Equals("COM"))
        str += "1";
      return str;
    }

    /// <summary>
    /// Clears the send gate on every procedure-completed event, whatever e holds, letting the next
    /// bluetooth_out or bluetooth_out_bytes call proceed.
    /// </summary>
    public void ATTClientProcedureCompletedEvent(
      object sender,
      Bluegiga.BLE.Events.ATTClient.ProcedureCompletedEventArgs e)
    {
      this.bt_send_in_progress = false;
    }

    /// <summary>
    /// The components container is disposed only on an explicit dispose (disposing true). The base
    /// class then releases the form itself.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }
  }
}

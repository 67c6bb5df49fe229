/*
 * Drains bytes from the serial port into the byteIN ring buffer. It then splits the buffered
 * stream into records, each made of one identifier character and a body, and writes each decoded
 * value into a form control. Most bodies are runs of ASCII digits, '.' and '/', ended by the next
 * identifier. A 'Z' body is a fixed 12-byte text, and an 'a' body is a fixed binary map block
 * whose length depends on JB4PRO_system. The read index byte_counter only moves past a record once
 * its whole body is present, so a partial record is parsed again from its identifier on a later
 * call.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.IO.Ports;
using System.Globalization;
using System.Threading;
using DevExpress.XtraCharts;
using System.Management;
using System.Runtime.InteropServices;

namespace RENTERO
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Called repeatedly. Each call decodes whatever complete records are buffered and returns
        /// quietly at the first incomplete one. Any conversion failure is caught at the end and
        /// reported through status_update with the identifier and body of the record that failed.
        /// </summary>
        private void parse_data()
        {
            //
            // Parse incoming data
            // Each value is sent with an identifier character followed by its body.
            //

            int read_pos = 0;
            int unread = 0;
            // Keeps the index of the identifier byte so the 'a' branch can read its map fields by
            // offset after the read index has already moved past them.
            int id_pos;
            // Divisor for the standard map block only. Unlike scale_boost, it is a local and is
            // not kept after the call.
            double map_scale;

            // Holds the 12 VIN bytes of a 'Z' record until they are turned into ASCII text.
            byte[] tempz = new byte[12];

            // One-byte scratch arrays: tempbyte holds the identifier and tempbytes each body byte
            // as it is appended to String1.
            byte[] tempbytes = new byte[1];
            byte[] tempbyte = new byte[1];

            // Both are declared outside the try so the catch can name the record that failed.
            String String1 = "";
            String tempbuf = "";

            // Picks the boost divisor from the sensor code in tmap_sensor, which an earlier 'a'
            // record may have written. For example, a raw 150 with code "2" gives 150 / 5.909 =
            // 25.4; an empty or unknown code falls back to 10.
            if (tmap_sensor.Text.Equals("1"))               // 7 LBS (for 1st gen RENTERO)
            {
                scale_boost = 7.045;
            }
            else if (tmap_sensor.Text.Equals("2"))               // 10 LBS
            {
                scale_boost = 5.909;
            }
            else if (tmap_sensor.Text.Equals("3"))          // 15 LBS
            {
                scale_boost = 4.39;
            }
            else                                            // default
            {
                scale_boost = 10;
            }

            // One bad body throws out of the whole loop, so the records after it wait in the
            // buffer for the next call.
            try
            {
                //
                // Serial Inbound (rx)
                //
                if (bluetooth_port.Equals(false))
                {
                    // Only runs when bluetooth_port is false. In that case, every byte the serial
                    // driver holds is copied to byteIN at the write index byte_counter_end.
                    // Otherwise the parser works only on what is already in byteIN.
                    while (Port1.BytesToRead > 0)                                               // Bytes available in Rx buffer?
                    {
                        byteIN[byte_counter_end] = (byte)Port1.ReadByte();                        // Yes, fetch one byte
                        unread++;
                        byte_counter_end++;
                        // Wraps the write index, so positions in byteIN stay within 0 to
                        // buffer_size - 1.
                        if (byte_counter_end.Equals(buffer_size))
                         {
                             byte_counter_end = 0;
                         }
                    }
                }




                // The count of unprocessed bytes runs from the read index to the write index,
                // across the wrap of the ring buffer. The "a" and "Z" length checks rely on this
                // count.
                unread = (byte_counter_end - byte_counter + buffer_size) % buffer_size;          // bytes still unprocessed by parser?

                // Each pass decodes one record starting at the read index. The loop ends when the
                // read index meets the write index, or when a branch returns on incomplete data.
                while (!(byte_counter == byte_counter_end))                                 // decode even when Rx buffer is empty
                {
                    // read_pos is a working copy of the read index. An early return in any branch
                    // leaves byte_counter on the identifier, so the whole record is read again
                    // next time.
                    read_pos = byte_counter;

                    tempbyte[0] = byteIN[read_pos];       // id letter
                    // The identifier is decoded as a one-character string so it can be matched
                    // against the string literals in the dispatch below.
                    tempbuf = System.Text.Encoding.UTF8.GetString(tempbyte);
                    id_pos = read_pos;            // point to id letter

                    String1 = "";                                // body
                    // Steps past the identifier, wrapping at buffer_size like every other index
                    // move in this loop.
                    read_pos++;
                    unread--;
                    if (read_pos.Equals(buffer_size))
                    {
                        read_pos = 0;
                    }


                    if (tempbuf.Equals("a"))
                    {
                        int map_size;
                        // A Pro map block carries 48 bytes after the letter and a standard one
                        // carries 36. The block is only skipped here. The fields are read later
                        // from offsets of id_pos, the letter's position, wrapped at
                        // buffer_size.
                        map_size = JB4PRO_system ? 48 : 36;
                        // For example, with a standard block and only 20 bytes buffered after the
                        // letter, the method returns and byte_counter still points at the 'a'.
                        if (unread < map_size)
                        {
                            return;                                     // not complete data
                        }

                        // Advances over the map block byte by byte so the read index wraps
                        // correctly at buffer_size and the unread count drops with it.
                        for (int it = 0; it < map_size; it++)
                        {
                            read_pos++;
                            unread--;
                            if (read_pos.Equals(buffer_size))
                            {
                                read_pos = 0;
                            }
                        }
                    }

                    else if (tempbuf.Equals("Z"))                                   // VIN #
                    {
                        // The VIN body is always exactly 12 bytes of any value, so it cannot be
                        // ended by a following identifier and its length is checked up front.
                        if (unread < 12)
                        {
                            return;                                     // not complete data
                        }

                        for (int it = 0; it < 12; it++)
                        {
                            // Reads, then advances the index; the wrap check just below keeps the
                            // next read inside the ring.
                            tempz[it] = byteIN[read_pos++];
                            unread--;
                            // Zero and 255 bytes become spaces, so an unset or short VIN still
                            // gives a 12-character string.
                            if ((tempz[it] == 0) || (tempz[it] == 255))
                            {
                                tempz[it] = 0x20;
                            }
                            if (read_pos.Equals(buffer_size))
                            {
                                read_pos = 0;
                            }
                        }
                        // ASCII decoding maps each of the 12 bytes to one character.
                        String1 = System.Text.Encoding.ASCII.GetString(tempz);
                    }

                    else
                    {
                        // Collects body bytes until the first byte outside '.' (46) to '9' (57).
                        // That byte is left unread and becomes the next record's identifier. For
                        // example, "A3500B12" yields id 'A' with body "3500", then id 'B'.
                        while (true)                                            // real number
                        {
                            // A numeric body can only end at a following identifier. When the
                            // buffered data runs out mid-body, the method returns and waits, so
                            // the last value in the buffer is decoded only after the next
                            // identifier arrives.
                            if (read_pos == byte_counter_end)
                            {
                                return;                                         // not complete data
                            }
                            // '-' (45) lies outside this range, so bodies carry no sign and '-'
                            // can serve as an identifier.
                            if ((byteIN[read_pos] < 46) || (byteIN[read_pos] > 57))          // is ASCII digit, '.' or '/'?
                            {
                                break;                                          // no more digits of real number
                            }

                            tempbytes[0] = byteIN[read_pos];
                            // An identifier followed directly by another identifier leaves String1
                            // empty. The branches that convert an empty body then throw, and the
                            // catch reports them.
                            String1 = String1 + System.Text.Encoding.UTF8.GetString(tempbytes);

                            read_pos++;
                            unread--;
                            if (read_pos.Equals(buffer_size))
                            {
                                read_pos = 0;
                            }
                        }
                    }
                    // The read index is committed only after the whole body is read. Because this
                    // happens before the conversions below, a record whose conversion throws is
                    // not parsed again.
                    byte_counter = read_pos;   // update buffer pointer

                    // Assign .text value to a form control object. We use the identifier to let us know what object it will be sent to.
                    // If assigning Int32 values always run it through the Convert method or you will get the ASCII decimal that represents your text.
                    //
                    if (tempbuf.Equals("A"))                                  // RPM
                    {
                        // Bodies shown as received are copied to their control unchanged; the same
                        // applies to the other plain assignments below.
                        rpm.Text = String1;
                    }
                    else if (tempbuf.Equals("B"))                                  // MAP - Manifold Absolute Pressue
                    {
                        // Raw boost is divided by scale_boost and rounded to one decimal; for
                        // example, 200 with the default divisor shows 20.0. Invariant culture
                        // keeps '.' as the separator whatever the system locale.
                        boost.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("j"))                                  // MAP - Manifold Absolute Pressure (2)
                    {
                        // Uses the same scaling as the first boost reading, so the two are
                        // comparable.
                        boost2.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("C"))                                  // TPS
                    {
                        tps.Text = String1;
                    }
                    else if (tempbuf.Equals("F"))                                  // Map select
                    {
                        // Only a changed map number updates the control and posts a status
                        // message, so repeated reports of the same map add no messages.
                        if (!map_select_ss.Text.Equals(String1))
                        {
                            map_select_ss.Text = String1;
                            status_update("Current map is " + map_select_ss.Text);
                        }
                    }
                    else if (tempbuf.Equals("G"))                                   // IAT
                    {
                        iat.Text = String1;
                    }
                    else if (tempbuf.Equals("<"))                                  // Water Fan
                    {
                        waterf.Text = String1;
                    }
                    else if (tempbuf.Equals(">"))                                  // Oil Fan
                    {
                        oilf.Text = String1;
                    }
                    else if (tempbuf.Equals("f"))                                  // E85
                    {
                        e85.Text = String1;
                    }
                    else if (tempbuf.Equals("e"))                                  // Transmission Temperature
                    {
                        // Multiplies the raw value by 1.8, subtracts 40 and rounds to a whole
                        // number; for example, 100 gives 140.
                        transf.Text = (Convert.ToInt16((Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) * 1.8) - 40)).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("H"))                                   // System clock interval
                    {
                        // The first reading, or one lower than the last, only sets the baseline,
                        // and no interval is shown for it.
                        if ((ln_lastCLOCK == 0) || (Convert.ToInt32(String1, System.Globalization.CultureInfo.InvariantCulture) < ln_lastCLOCK))
                        {
                            ln_lastCLOCK = Convert.ToInt32(String1, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Otherwise shows the difference from the previous reading, then makes
                            // the new reading the baseline. For example, 1000 then 1250 shows 250.
                            clock.Text = (Convert.ToInt32(String1, System.Globalization.CultureInfo.InvariantCulture) - ln_lastCLOCK).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            ln_lastCLOCK
                                = Convert.ToInt32(String1, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (tempbuf.Equals("D"))                                   // PWM - wastegate open time
                    {   // (X) / 255 * 100 = PWM
                        // 0.3921568 is 100 / 255, so a raw 0–255 value becomes a percentage: 255
                        // gives 100 and 128 gives 50.
                        pwm.Text = Convert.ToInt16(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) * 0.3921568).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("E"))                                  // Fuel
                    {
                        fuel.Text = String1;
                    }
                    else if (tempbuf.Equals("&"))                                  // Exhaust Gas Temperature
                    {
                        // Parsed as decimal and rounded to one decimal place; for example,
                        // "812.46" shows 812.5.
                        egt.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture), 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("k"))                                  // Trims (2)
                    {
                        // Uses the same decimal parsing and one-place rounding as the temperature
                        // above.
                        trims2.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture), 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("!"))                                  // Transmission Gear
                    {
                        gear.Text = String1;
                    }
                    else if (tempbuf.Equals("l"))                                  // Speed
                    {
                        // Divides by 1.61 and rounds to a whole number; for example, 100 gives 62.
                        speed.Text = Convert.ToInt16(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / 1.61).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("^"))                                  // AFR
                    {
                        afr.Text = String1;
                    }
                    else if (tempbuf.Equals("%"))                                  // Methanol
                    {
                        meth.Text = String1;
                    }
                    else if (tempbuf.Equals("$"))                                  // Oil Temperature
                    {
                        oiltemp.Text = String1;
                    }
                    else if (tempbuf.Equals("-"))                                  // Fuel Trim
                    {
                        // Divides by 2.55, mapping 0–255 onto 0–100; for example, 51 gives 20.
                        ffpid.Text = (Convert.ToInt16(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / 2.55)).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals(":"))                                  // Air Fuel Ratio
                    {
                        // The raw value is in tenths: 147 shows 14.7.
                        afr2.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("Y"))                                  // Firmware upload required
                    {
                        // The Enabled flags of t1 and t2 are cleared before the message is posted.
                        t1.Enabled = false;
                        t2.Enabled = false;


                        // A body of "2" sets JB4PRO_system, and any other body clears it. This
                        // also decides whether later map blocks are read as 48 or 36 bytes.
                        if (String1.Equals("2"))
                        {
                            status_update("*** ERROR: UPLOAD JB4PRO FIRMWARE");
                            JB4PRO_system = true;
                        }
                        else
                        {
                            status_update("*** ERROR: UPLOAD RENTERO FIRMWARE");
                            JB4PRO_system = false;
                        }


                        // Blocks the calling thread for one second before pending input is
                        // dropped. On the serial path, bytes that arrive during the pause are
                        // dropped with the rest.
                        System.Threading.Thread.Sleep(1000);

                        // When not connected, input is dropped at the serial driver, and bytes
                        // already in byteIN are still parsed. Otherwise the read index jumps to
                        // the write index, which empties the ring and also ends the parse loop.
                        if (bluetooth_connected.Equals(false))
                        {
                            Port1.DiscardInBuffer();
                        }
                        else
                        {
                            byte_counter = byte_counter_end;
                        }



                    }


                    else if (tempbuf.Equals("L"))                                  // Analog input test
                    {
                        // Scales a raw 0–1023 reading to 0–5 with two decimals; for example, 512
                        // gives 2.50.
                        ambientv.Text = ((Convert.ToDouble(String1)) / 1023 * 5).ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
                    }


                    else if (tempbuf.Equals("M"))                                   // DME Boost
                    {
                        // The raw value is in tenths: 185 shows 18.5.
                        dmeboost.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals(")"))                                  // Ignition Advance (Real timing)
                    {
                        // Raw values above 500 are shown as the fixed text "50.0"; others are
                        // tenths, so 235 shows 23.5.
                        if (Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) > 500)		// Filter out noise created by ignition spark
                            ignadv.Text = "50.0";
                        else
                            ignadv.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("("))                                  // Average Ignition Advance
                    {
                        // Uses the same clamp above 500 and the same tenths scaling as the
                        // real-time advance.
                        if (Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) > 500)		// Filter out noise created by ignition spark
                            avgign.Text = "50.0";
                        else
                            avgign.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("z"))                                  // Average Ignition Drop
                    {
                        // Uses the same clamp and tenths scaling as the two advance readings
                        // above.
                        if (Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) > 500)		// Filter out noise created by ignition spark
                            avgigndrop.Text = "50.0";
                        else
                            avgigndrop.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }


                    else if (tempbuf.Equals("*"))                                   // DME Boost Tube
                    {
                        // The raw value is in tenths, as for the other DME boost reading.
                        dmebt.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("N"))                                 // Boost Target
                    {
                        // The target uses scale_boost like the measured boost, so the two are
                        // shown on the same scale.
                        dmetarget.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("Z"))                                 	// VIN
                    {
                        // The text was already built from the fixed 12-byte body during the read
                        // step; here it is only displayed.
                        vin.Text = String1;
                    }

                    else if (tempbuf.Equals("a"))                                   // Boost Map
                    {

                        // Map fields are read straight from byteIN by offset from id_pos, each
                        // wrapped with % buffer_size, after the read index has already moved past
                        // the block.
                        if (JB4PRO_system)
                        {
                            // In the PRO layout the sensor code sits at offset 25. It also
                            // replaces scale_boost, so boost records decoded after this one in the
                            // same call use the new divisor.
                            tmap_sensor.Text = byteIN[(id_pos + 25) % buffer_size].ToString();

                            if (tmap_sensor.Text.Equals("1"))               // 7 LBS (for 1st gen RENTERO)
                            {
                                scale_boost = 7.045;
                            }
                            else if (tmap_sensor.Text.Equals("2"))               // 10 LBS
                            {
                                scale_boost = 5.909;
                            }
                            else if (tmap_sensor.Text.Equals("3"))          // 15 LBS
                            {
                                scale_boost = 4.39;
                            }
                            else                                            // default
                            {
                                scale_boost = 10;
                            }

                            // Each PRO boost cell is two bytes, high byte first. For example,
                            // bytes 1 and 44 give 1 * 256 + 44 = 300, which shows 30.0 with the
                            // default divisor. Twelve cells fill offsets 1 to 24.
                            rpm1500.Text = Math.Round(((byteIN[(id_pos + 1) % buffer_size] * 256) + byteIN[(id_pos + 2) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm2000.Text = Math.Round(((byteIN[(id_pos + 3) % buffer_size] * 256) + byteIN[(id_pos + 4) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm2500.Text = Math.Round(((byteIN[(id_pos + 5) % buffer_size] * 256) + byteIN[(id_pos + 6) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm3000.Text = Math.Round(((byteIN[(id_pos + 7) % buffer_size] * 256) + byteIN[(id_pos + 8) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm3500.Text = Math.Round(((byteIN[(id_pos + 9) % buffer_size] * 256) + byteIN[(id_pos + 10) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm4000.Text = Math.Round(((byteIN[(id_pos + 11) % buffer_size] * 256) + byteIN[(id_pos + 12) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm4500.Text = Math.Round(((byteIN[(id_pos + 13) % buffer_size] * 256) + byteIN[(id_pos + 14) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm5000.Text = Math.Round(((byteIN[(id_pos + 15) % buffer_size] * 256) + byteIN[(id_pos + 16) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm5500.Text = Math.Round(((byteIN[(id_pos + 17) % buffer_size] * 256) + byteIN[(id_pos + 18) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm6000.Text = Math.Round(((byteIN[(id_pos + 19) % buffer_size] * 256) + byteIN[(id_pos + 20) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm6500.Text = Math.Round(((byteIN[(id_pos + 21) % buffer_size] * 256) + byteIN[(id_pos + 22) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm7000.Text = Math.Round(((byteIN[(id_pos + 23) % buffer_size] * 256) + byteIN[(id_pos + 24) % buffer_size]) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            // The third-gear limit is a single byte at offset 26, scaled by the
                            // same divisor.
                            boost_limit_3rd.Text = Math.Round(byteIN[(id_pos + 26) % buffer_size] / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);

                            // Offsets 27 to 35 hold fuel cells, 36 the six-cylinder timing value
                            // and 37 to 48 the cps cells. All are shown as raw byte values, and 48
                            // is the last byte of the block.
                            fuel2500.Text = byteIN[(id_pos + 27) % buffer_size].ToString();
                            fuel3000.Text = byteIN[(id_pos + 28) % buffer_size].ToString();
                            fuel3500.Text = byteIN[(id_pos + 29) % buffer_size].ToString();
                            fuel4000.Text = byteIN[(id_pos + 30) % buffer_size].ToString();
                            fuel4500.Text = byteIN[(id_pos + 31) % buffer_size].ToString();
                            fuel5000.Text = byteIN[(id_pos + 32) % buffer_size].ToString();
                            fuel5500.Text = byteIN[(id_pos + 33) % buffer_size].ToString();
                            fuel6000.Text = byteIN[(id_pos + 34) % buffer_size].ToString();
                            fuel6500.Text = byteIN[(id_pos + 35) % buffer_size].ToString();
                            six_cyl_timing.Text = byteIN[(id_pos + 36) % buffer_size].ToString();

                            cps1500.Text = byteIN[(id_pos + 37) % buffer_size].ToString();
                            cps2000.Text = byteIN[(id_pos + 38) % buffer_size].ToString();
                            cps2500.Text = byteIN[(id_pos + 39) % buffer_size].ToString();
                            cps3000.Text = byteIN[(id_pos + 40) % buffer_size].ToString();
                            cps3500.Text = byteIN[(id_pos + 41) % buffer_size].ToString();
                            cps4000.Text = byteIN[(id_pos + 42) % buffer_size].ToString();
                            cps4500.Text = byteIN[(id_pos + 43) % buffer_size].ToString();
                            cps5000.Text = byteIN[(id_pos + 44) % buffer_size].ToString();
                            cps5500.Text = byteIN[(id_pos + 45) % buffer_size].ToString();
                            cps6000.Text = byteIN[(id_pos + 46) % buffer_size].ToString();
                            cps6500.Text = byteIN[(id_pos + 47) % buffer_size].ToString();
                            cps7000.Text = byteIN[(id_pos + 48) % buffer_size].ToString();

                        }

                        else
                        {

                            // In the standard layout each boost cell is one byte at offsets 1 to
                            // 12. The sensor code is at 13, the third-gear limit at 14, fuel cells
                            // at 15 to 23, timing at 24 and cps cells at 25 to 36, the block's
                            // last byte.
                            tmap_sensor.Text = byteIN[(id_pos + 13) % buffer_size].ToString();

                            // The divisor goes into the local map_scale, so scale_boost is
                            // unchanged until the next call recomputes it from the code just
                            // written to tmap_sensor.
                            if (tmap_sensor.Text.Equals("1"))               // 7 LBS (for 1st gen RENTERO)
                            {
                                map_scale = 7.045;
                            }
                            else if (tmap_sensor.Text.Equals("2"))               // 10 LBS
                            {
                                map_scale = 5.909;
                            }
                            else if (tmap_sensor.Text.Equals("3"))          // 15 LBS
                            {
                                map_scale = 4.39;
                            }
                            else                                            // default
                            {
                                map_scale = 10;
                            }

                            // For example, a byte of 150 with sensor code "3" gives 150 / 4.39 =
                            // 34.2.
                            rpm1500.Text = Math.Round(byteIN[(id_pos + 1) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm2000.Text = Math.Round(byteIN[(id_pos + 2) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm2500.Text = Math.Round(byteIN[(id_pos + 3) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm3000.Text = Math.Round(byteIN[(id_pos + 4) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm3500.Text = Math.Round(byteIN[(id_pos + 5) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm4000.Text = Math.Round(byteIN[(id_pos + 6) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm4500.Text = Math.Round(byteIN[(id_pos + 7) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm5000.Text = Math.Round(byteIN[(id_pos + 8) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm5500.Text = Math.Round(byteIN[(id_pos + 9) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm6000.Text = Math.Round(byteIN[(id_pos + 10) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm6500.Text = Math.Round(byteIN[(id_pos + 11) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            rpm7000.Text = Math.Round(byteIN[(id_pos + 12) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                            boost_limit_3rd.Text = Math.Round(byteIN[(id_pos + 14) % buffer_size] / map_scale, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);

                            // Fuel, timing and cps cells are shown as raw byte values, with no
                            // scaling.
                            fuel2500.Text = byteIN[(id_pos + 15) % buffer_size].ToString();
                            fuel3000.Text = byteIN[(id_pos + 16) % buffer_size].ToString();
                            fuel3500.Text = byteIN[(id_pos + 17) % buffer_size].ToString();
                            fuel4000.Text = byteIN[(id_pos + 18) % buffer_size].ToString();
                            fuel4500.Text = byteIN[(id_pos + 19) % buffer_size].ToString();
                            fuel5000.Text = byteIN[(id_pos + 20) % buffer_size].ToString();
                            fuel5500.Text = byteIN[(id_pos + 21) % buffer_size].ToString();
                            fuel6000.Text = byteIN[(id_pos + 22) % buffer_size].ToString();
                            fuel6500.Text = byteIN[(id_pos + 23) % buffer_size].ToString();
                            six_cyl_timing.Text = byteIN[(id_pos + 24) % buffer_size].ToString();

                            cps1500.Text = byteIN[(id_pos + 25) % buffer_size].ToString();
                            cps2000.Text = byteIN[(id_pos + 26) % buffer_size].ToString();
                            cps2500.Text = byteIN[(id_pos + 27) % buffer_size].ToString();
                            cps3000.Text = byteIN[(id_pos + 28) % buffer_size].ToString();
                            cps3500.Text = byteIN[(id_pos + 29) % buffer_size].ToString();
                            cps4000.Text = byteIN[(id_pos + 30) % buffer_size].ToString();
                            cps4500.Text = byteIN[(id_pos + 31) % buffer_size].ToString();
                            cps5000.Text = byteIN[(id_pos + 32) % buffer_size].ToString();
                            cps5500.Text = byteIN[(id_pos + 33) % buffer_size].ToString();
                            cps6000.Text = byteIN[(id_pos + 34) % buffer_size].ToString();
                            cps6500.Text = byteIN[(id_pos + 35) % buffer_size].ToString();
                            cps7000.Text = byteIN[(id_pos + 36) % buffer_size].ToString();
                        }


                    }

                    else if (tempbuf.Equals("n"))                                  // Future Use A
                    {
                        future_use_a.Text = String1;
                    }
                    else if (tempbuf.Equals("p"))                                  // Methanol PID Gain
                    {
                        // Methanol settings from here on are shown as received, apart from the
                        // boost limit, which is scaled.
                        m1pidgain.Text = String1;
                    }
                    else if (tempbuf.Equals("r"))                                  // Methanol Throttle
                    {
                        m1throttle.Text = String1;
                    }
                    else if (tempbuf.Equals("s"))                                  // Methanol Lag Fix
                    {
                        m1lagfix.Text = String1;
                    }
                    else if (tempbuf.Equals("t"))                                  // Boost Limit
                    {
                        // Boost limits share scale_boost with the live boost readings.
                        m1boostlimit.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tempbuf.Equals("u"))                                  // Feed Forward
                    {
                        feed_forward.Text = String1;
                    
                    }

                    else if (tempbuf.Equals("v"))                                  // Boost Limit 1st Gear
                    {
                        // Uses the same scale_boost division as the other boost limits.
                        boost_limit_1st.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("x"))                                  // Boost Limit 2nd Gear
                    {
                        boost_limit_2nd.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("w"))                                 // Methanol Hard Limit
                    {
                        m1methhard.Text = String1;
                    }

                    else if (tempbuf.Equals("@"))                                 // Meth Range
                    {
                        methrange.Text = String1;
                    }

                    else if (tempbuf.Equals("m"))                                 // Meth Trigger
                    {
                        meth_trigger.Text = String1;
                    }

                    else if (tempbuf.Equals("o"))                                  // Fuel Up Down Bits
                    {
                        // The body is parsed as a 0–255 byte and split into bits, with bit 0 the
                        // lowest. For example, 5 checks fud_bit0 and fud_bit2 and clears the rest.
                        // A body above 255 throws and is reported by the catch.
                        fud_bits = new BitArray(new byte[] { Convert.ToByte(String1) });                   // Load the byte into a BitArray

                        if (fud_bits[0] == true)
                        {
                            fud_bit0.Checked = true;
                        }
                        else
                        {
                            fud_bit0.Checked = false;
                        }

                        if (fud_bits[1] == true)
                        {
                            fud_bit1.Checked = true;
                        }
                        else
                        {
                            fud_bit1.Checked = false;
                        }

                        if (fud_bits[2] == true)
                        {
                            fud_bit2.Checked = true;
                        }
                        else
                        {
                            fud_bit2.Checked = false;
                        }

                        if (fud_bits[3] == true)
                        {
                            fud_bit3.Checked = true;
                        }
                        else
                        {
                            fud_bit3.Checked = false;
                        }

                        if (fud_bits[4] == true)
                        {
                            fud_bit4.Checked = true;
                        }
                        else
                        {
                            fud_bit4.Checked = false;
                        }

                        if (fud_bits[5] == true)
                        {
                            fud_bit5.Checked = true;
                        }
                        else
                        {
                            fud_bit5.Checked = false;
                        }

                        if (fud_bits[6] == true)
                        {
                            fud_bit6.Checked = true;
                        }
                        else
                        {
                            fud_bit6.Checked = false;
                        }

                        if (fud_bits[7] == true)
                        {
                            fud_bit7.Checked = true;
                        }
                        else
                        {
                            fud_bit7.Checked = false;
                        }

                        // Runs only after all eight boxes hold the bits of the new byte.
                        setup_fud_prompts();

                    }

                    else if (tempbuf.Equals("X"))                                  // Fuel Pressure
                    {
                        fuelpressure.Text = String1;
                    }

                    else if (tempbuf.Equals("q"))                                  // Firmware
                    {
                        // The body also carries platform and board numbers. For example,
                        // "12/3//15" gives platform 12 (the text before the first '/') and board
                        // type 15 (the text after "//").
                        JB4firmware.Text = String1;

                        
                        if (String1.Contains("/"))
                        {
                            // Throws into the catch if the text before the first '/' is not a
                            // number.
                            platform = Convert.ToInt16((String1.Substring(0, String1.IndexOf("/", 0))));               // Platform
                        }

                        else
                        {
                            platform = 0;
                        }

                        if(String1.Contains("//"))
                        {
                            // Everything after the first "//" must parse as a number.
                            board_type = Convert.ToInt16((String1.Substring(String1.IndexOf("//") + 2)));              // Board type
                        }

                        else
                        {
                            board_type = 0;
                        }


                        // Board type 15 sets JB4PRO_system, which switches map blocks to the
                        // 48-byte layout. Map blocks decoded before this record used whichever
                        // length the flag held at the time.
                        if(board_type == 15) //15 Version
                        {
                            JB4PRO_system = true;
                        }

                        else
                        {
                            JB4PRO_system = false;
                        }

                    }

                    else if (tempbuf.Equals("P"))                                  // N/A Download Min Boost
                    {
                        // Scaled by scale_boost like the other boost values.
                        n1minpsi.Text = Math.Round(Convert.ToDouble(String1, System.Globalization.CultureInfo.InvariantCulture) / scale_boost, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture); ;
                    }

                    else if (tempbuf.Equals("Q"))                                  // N/A Download Enabled
                    {
                        n1enabled.Text = String1;
                    }

                    else if (tempbuf.Equals("R"))                                  // E85                 
                    {
                        // Parsed and split into bits the same way as the fuel bits, with bit 0 the
                        // lowest.
                        e85_bits = new BitArray(new byte[] { Convert.ToByte(String1) });                   // Load the byte into a BitArray

                        if (e85_bits[0] == true)
                        {
                            e85_bit0.Checked = true;
                        }
                        else
                        {
                            e85_bit0.Checked = false;
                        }

                        if (e85_bits[1] == true)
                        {
                            e85_bit1.Checked = true;
                        }
                        else
                        {
                            e85_bit1.Checked = false;
                        }

                        if (e85_bits[2] == true)
                        {
                            e85_bit2.Checked = true;
                        }
                        else
                        {
                            e85_bit2.Checked = false;
                        }

                        if (e85_bits[3] == true)
                        {
                            e85_bit3.Checked = true;
                        }
                        else
                        {
                            e85_bit3.Checked = false;
                        }

                        if (e85_bits[4] == true)
                        {
                            e85_bit4.Checked = true;
                        }
                        else
                        {
                            e85_bit4.Checked = false;
                        }

                        if (e85_bits[5] == true)
                        {
                            e85_bit5.Checked = true;
                        }
                        else
                        {
                            e85_bit5.Checked = false;
                        }

                        if (e85_bits[6] == true)
                        {
                            e85_bit6.Checked = true;
                        }
                        else
                        {
                            e85_bit6.Checked = false;
                        }

                        if (e85_bits[7] == true)
                        {
                            e85_bit7.Checked = true;
                        }
                        else
                        {
                            e85_bit7.Checked = false;
                        }

                        // When the country text contains "States", bit 6 is shown unchecked
                        // whatever the received byte says.
                        if(country.Text.Contains("States"))
                        {
                            e85_bit6.Checked = false;
                        }
                    }

                    else if (tempbuf.Equals("S"))                                  // N/A Download Min RPM
                    {
                        n1minrpm.Text = String1;
                    }

                    else if (tempbuf.Equals("T"))                                  // N/A Download Max RPM
                    {
                        n1maxrpm.Text = String1;
                    }

                    else if (tempbuf.Equals("U"))                                  // N/A Download Ramp Rate
                    {
                        n1ramprate.Text = String1;
                    }

                    else if (tempbuf.Equals("V"))                                  // Virtual FF Offset
                    {
                        virtual_ff_offset.Text = String1;
                    }

                    else if (tempbuf.Equals("+"))                                  // OPEN LOOP
                    {
                        open_loop.Text = String1;
                    }

                    else if (tempbuf.Equals("`"))                                  // Meth safety
                    {
                        meth_safety.Text = String1;
                    }

                    else if (tempbuf.Equals("="))                                 // CPS
                    {
                        // The raw value is in tenths: 125 shows 12.5.
                        CPS.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("#"))                                  // Last safety
                    {
                        // Safety values are shown as received.
                        last_safety.Text = String1;
                    }

                    else if (tempbuf.Equals("W"))                              // Accel
                    {
                        accel.Text = String1;
                    }

                    else if (tempbuf.Equals("{"))                              // Minimum Boost Gear
                    {
                        n1mingear.Text = String1;
                    }

                    else if (tempbuf.Equals("}"))                              // Minimum Boost AFR
                    {
                        n1minafr.Text = String1;
                    }

                    else if (tempbuf.Equals("|"))                              // Minimum Boost Advance
                    {
                        n1minadvance.Text = String1;
                    }

                    else if (tempbuf.Equals("~"))                              // KR1
                    {
                        // KR1 to KR8 all arrive as tenths; for example, 25 shows 2.5.
                        kr1.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("I"))                              // KR2
                    {
                        kr2.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("J"))                              // KR3
                    {
                        kr3.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("O"))                              // KR4
                    {
                        kr4.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("K"))                              // KR5
                    {
                        kr5.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("y"))                              // KR6
                    {
                        kr6.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("["))                              // KR7
                    {
                        kr7.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("\\"))                             // KR8
                    {
                        kr8.Text = Math.Round(Convert.ToDecimal(String1, System.Globalization.CultureInfo.InvariantCulture) / 10, 1).ToString("0.0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    else if (tempbuf.Equals("]"))                              // AUX1
                    {
                        // AUX1 to AUX6 are shown as received.
                        aux1.Text = String1;
                    }

                    else if (tempbuf.Equals("_"))                              // AUX2
                    {
                        aux2.Text = String1;
                    }

                    else if (tempbuf.Equals("b"))                              // AUX3
                    {
                        aux3.Text = String1;
                    }

                    else if (tempbuf.Equals("c"))                              // AUX4
                    {
                        aux4.Text = String1;
                    }

                    else if (tempbuf.Equals("d"))                              // AUX5
                    {
                        aux5.Text = String1;
                    }

                    else if (tempbuf.Equals("g"))                              // AUX6
                    {
                        aux6.Text = String1;
                    }

                    else if (tempbuf.Equals("h"))                              // MAF1
                    {
                        // Both MAF values are shown as received.
                        maf1.Text = String1;
                    }

                    else if (tempbuf.Equals("i"))                              // MAF2
                    {
                        maf2.Text = String1;
                    }
                    
                }

            }
            catch
            {
                // Catches any exception from the receive or parse loop. When a conversion fails,
                // byte_counter is already past that record, so the next call resumes with the
                // record after it.
                status_update("Error loading settings. ID: " + tempbuf + " Body:" + String1);
            }
            finally
            {
            }
        }
    }
}

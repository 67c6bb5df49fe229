using System;
using System.IO;
using System.Windows.Forms;

namespace RENTERO
{
    public partial class Form1 : Form
    {
        // Zoom menu items and keys F4 / F5, beside secondsToolStripMenuItem4_Click
        private void secondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            set_zoom(50);
        }

        private void secondsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            set_zoom(100);
        }

        private void secondsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            set_zoom(300);
        }

        private void secondsToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            set_zoom(600);
        }

        /// <summary>
        /// Loads the fault codes of one width (4 or 6 characters) from codes.txt beside the
        /// program, one "CODE description" a line. Entries past the last code are left "" so
        /// search_code can read all 5000.
        /// </summary>
        private void fill_code_array(int spacing)
        {
            int count = 0;
            for (int i = 0; i < code_array.Length; i++)
            {
                code_array[i] = "";
            }
            try
            {
                foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "codes.txt")))
                {
                    if (line.IndexOf(" ").Equals(spacing) && count < code_array.Length)
                    {
                        code_array[count++] = line;
                    }
                }
            }
            catch
            {
                status_update("Unable to read fault code list");
            }
        }

        /// <summary>
        /// Charts only the rows from startPOS that the WOT rule of loadtoarray keeps: rows with tps
        /// above 40 and the nine rows after each drop. The kept rows are charted by chartfromarray
        /// with the filter off, then the whole log is put back.
        /// </summary>
        private void chartfromarray_wot(int startPOS)
        {
            LogPoint[] all_rows = inDATA;
            int all_count = dataPOS;
            LogPoint[] wot_rows = new LogPoint[all_rows.Length];
            int wot_count = 0;
            int rows_left = 0;
            for (int i = startPOS; i < all_count; i++)
            {
                if (all_rows[i].tps > 40)
                    rows_left = 10;
                else if (rows_left > 0)
                    rows_left--;
                if (rows_left > 0)
                    wot_rows[wot_count++] = all_rows[i];
            }
            inDATA = wot_rows;
            dataPOS = wot_count;
            ll_wotonly = false;
            try
            {
                chartfromarray(0);
            }
            finally
            {
                inDATA = all_rows;
                dataPOS = all_count;
                ll_wotonly = true;
            }
        }
    }
}

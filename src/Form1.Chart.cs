/*
 * Rebuilds a chart of 46 series from the sample records held in inDATA. Unless ll_wotonly sends
 * the work to chartfromarray_wot, it first sets ll_logging_active to false and t2.Enabled to
 * false. It then empties every series and walks the records from index 0 up to dataPOS, adding one
 * point per channel at the record's timestamp, with some channels rescaled on the way. Once
 * timestamps come near dataRANGE, it widens the X axis ranges. Progress and failure are reported
 * through status_update, and the return value tells the caller how many records were charted.
 */
using System.Timers;
using System.Windows.Forms;
using System.Management;
using System.Globalization;

namespace RENTERO
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Two different results come back: the ll_wotonly branch always returns 1, while the
        /// normal branch returns the count of records plotted. A caller cannot read both the same
        /// way.
        /// </summary>
        private int chartfromarray(int startPOS)
        {
            // The flag is checked before any state changes, so the ll_wotonly path leaves
            // ll_logging_active, t2 and the current series exactly as they were.
            if (ll_wotonly == true)
            {
                // startPOS is passed through only on this path; the normal branch below always
                // starts from record 0.
                chartfromarray_wot(startPOS);
                return 1;
            }
            else
            {
                // ctr is both the read index into inDATA and the running count that is returned.
                // xaxis_ts keeps the last timestamp read, for the axis check further down.
                int ctr = 0;
                double xaxis_ts = 0;
                // Both assignments happen before the try block, so they stay in effect even when
                // charting fails and the catch path returns early.
                ll_logging_active = false;
                t2.Enabled = false;

                try
                {
                    {
                        // clear series
                        chartControl1.Series[0].Points.Clear();
                        // Series 0 through 45 are all cleared, matching the 46 series filled in
                        // the loop. Without this, a second call would append a full copy of the
                        // data onto the old points.
                        chartControl1.Series[1].Points.Clear();
                        chartControl1.Series[2].Points.Clear();
                        chartControl1.Series[3].Points.Clear();
                        chartControl1.Series[4].Points.Clear();
                        chartControl1.Series[5].Points.Clear();
                        chartControl1.Series[6].Points.Clear();
                        chartControl1.Series[7].Points.Clear();
                        chartControl1.Series[8].Points.Clear();
                        chartControl1.Series[9].Points.Clear();
                        chartControl1.Series[10].Points.Clear();
                        chartControl1.Series[11].Points.Clear();
                        chartControl1.Series[12].Points.Clear();
                        chartControl1.Series[13].Points.Clear();
                        chartControl1.Series[14].Points.Clear();
                        chartControl1.Series[15].Points.Clear();
                        chartControl1.Series[16].Points.Clear();
                        chartControl1.Series[17].Points.Clear();
                        chartControl1.Series[18].Points.Clear();
                        chartControl1.Series[19].Points.Clear();
                        chartControl1.Series[20].Points.Clear();
                        chartControl1.Series[21].Points.Clear();
                        chartControl1.Series[22].Points.Clear();
                        chartControl1.Series[23].Points.Clear();
                        chartControl1.Series[24].Points.Clear();
                        chartControl1.Series[25].Points.Clear();
                        chartControl1.Series[26].Points.Clear();
                        chartControl1.Series[27].Points.Clear();
                        chartControl1.Series[28].Points.Clear();
                        chartControl1.Series[29].Points.Clear();
                        chartControl1.Series[30].Points.Clear();
                        chartControl1.Series[31].Points.Clear();
                        chartControl1.Series[32].Points.Clear();
                        chartControl1.Series[33].Points.Clear();
                        chartControl1.Series[34].Points.Clear();
                        chartControl1.Series[35].Points.Clear();
                        chartControl1.Series[36].Points.Clear();
                        chartControl1.Series[37].Points.Clear();
                        chartControl1.Series[38].Points.Clear();
                        chartControl1.Series[39].Points.Clear();
                        chartControl1.Series[40].Points.Clear();
                        chartControl1.Series[41].Points.Clear();
                        chartControl1.Series[42].Points.Clear();
                        chartControl1.Series[43].Points.Clear();
                        chartControl1.Series[44].Points.Clear();
                        chartControl1.Series[45].Points.Clear();

                        // BeginInit and EndInit bracket the bulk insert, so the chart takes in the
                        // whole batch of points before it applies them rather than updating after
                        // every point.
                        chartControl1.BeginInit();

                        // The loop runs over indexes 0 to dataPOS minus 1. If dataPOS is zero or
                        // negative, no point is added, the series stay empty, and 0 is returned.
                        while (ctr < dataPOS)
                        {
                            // Every series uses the same X value for a given record, so the
                            // channels stay aligned in time on a shared axis.
                            xaxis_ts = inDATA[ctr].timestamp;
                            chartControl1.Series[0].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].boost));                             // boost 
                            // The channels multiplied by 100 are tps, pwm, fuel, accel, afr, meth,
                            // ffpid and e85. For example, a stored tps of 0.45 is plotted as 45.
                            chartControl1.Series[1].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].tps * 100));                         // TPS
                            chartControl1.Series[2].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].rpm));                               // RPM
                            chartControl1.Series[3].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].pwm * 100));                             // PWM
                            chartControl1.Series[4].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].fuel * 100));                         // FUEL
                            // This and the other channels divided by 10 are stored in tenths. The
                            // float divisor keeps the fraction. Example: an iat of 253 is plotted as
                            // 25.3.
                            chartControl1.Series[5].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].iat / 10f));           // IAT
                            // Channels with no factor, such as dmeboost, dmetarget, clock, map and
                            // the kr_ values, are plotted exactly as stored.
                            chartControl1.Series[6].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].dmeboost));                          // DME Boost
                            chartControl1.Series[7].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].dmetarget));                         // DME Target
                            chartControl1.Series[8].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].clock));                             // Clock
                            chartControl1.Series[9].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].accel * 100));                        // ACCEL
                            chartControl1.Series[10].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].map));   		                    // Map
                            chartControl1.Series[11].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].fuelp));	                        // Fuel Pressure
                            chartControl1.Series[12].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].ignadv));	                        // Ignition Advance
                            chartControl1.Series[13].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].avgign));	                    // Avg Ignition
                            chartControl1.Series[14].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].afr * 100));	                        // AFR
                            chartControl1.Series[15].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].egt));		                        // EGT
                            chartControl1.Series[16].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].dmebt));		                        // DME BT
                            chartControl1.Series[17].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].meth * 100));	                    // Meth
                            chartControl1.Series[18].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].oiltemp / 10f));	            // Oil Temp
                            chartControl1.Series[19].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].gear));	                        // Gear
                            chartControl1.Series[20].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].afr2));	                        // AFR2
                            chartControl1.Series[21].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].ffpid * 100));	                    // FFPID
                            // cps is the only channel passed through an explicit float cast. Its
                            // value goes into the point without any scaling.
                            chartControl1.Series[22].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, (float)inDATA[ctr].cps));	        // CPS
                            chartControl1.Series[23].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_1));                            // KR 1
                            chartControl1.Series[24].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_2));                            // KR 2
                            chartControl1.Series[25].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_3));                            // KR 3 
                            chartControl1.Series[26].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_4));                            // KR 4 
                            chartControl1.Series[27].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_5));                            // KR 5 
                            chartControl1.Series[28].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_6));                            // KR 6 
                            chartControl1.Series[29].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].oilf / 10f));	            // Oil F
                            chartControl1.Series[30].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].waterf / 10f));	            // Water F
                            chartControl1.Series[31].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].transf / 10f));	            // Trans F
                            chartControl1.Series[32].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].e85 * 100));	                    // E85
                            chartControl1.Series[33].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].trims2));	                        // Trims2
                            chartControl1.Series[34].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].boost2));	                        // Boost2
                            chartControl1.Series[35].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].mph / 10f));	                // MPH
                            chartControl1.Series[36].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_7));	                            // KR7
                            chartControl1.Series[37].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].kr_8));	                            // KR8
                            chartControl1.Series[38].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux1 / 10f));	        // Aux1
                            chartControl1.Series[39].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux2 / 10f));	        // Aux2
                            chartControl1.Series[40].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux3 / 10f));	        // Aux3
                            chartControl1.Series[41].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux4 / 10f));	        // Aux4
                            chartControl1.Series[42].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux5 / 10f));	        // Aux5
                            chartControl1.Series[43].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].aux6 / 10f));	        // Aux6
                            chartControl1.Series[44].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].maf1 / 10f));	        // MAF1
                            chartControl1.Series[45].Points.Add(new DevExpress.XtraCharts.SeriesPoint(xaxis_ts, inDATA[ctr].maf2 / 10f));	        // MAF2

                            // This check runs for every record, not once. As soon as a timestamp
                            // is more than two units below dataRANGE, the axes are reset. For
                            // example, with dataRANGE 60 and a timestamp of 58.5, the whole range
                            // becomes 0 to 60.5 and the visible window becomes 0 to 60. Each later
                            // record that also qualifies writes the ranges again, so the final
                            // whole range follows the last qualifying timestamp plus 2. If no
                            // timestamp passes the threshold, the axis ranges are not changed
                            // here.
                            if (xaxis_ts > (dataRANGE - 2))
                            {
                                ((DevExpress.XtraCharts.XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MinValue = 0;
                                ((DevExpress.XtraCharts.XYDiagram)chartControl1.Diagram).AxisX.WholeRange.MaxValue = xaxis_ts + 2;
                                ((DevExpress.XtraCharts.XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MinValue = 0;
                                ((DevExpress.XtraCharts.XYDiagram)chartControl1.Diagram).AxisX.VisualRange.MaxValue = dataRANGE;
                            }

                            // ctr is increased only after all 46 points and the axis update for
                            // this record have succeeded. If an exception is thrown while this
                            // record's points are being added, that record is not counted.
                            ++ctr;
                            // The counts are formatted with the invariant culture, so the progress
                            // text looks the same whatever the regional settings. The message is
                            // sent once per record, giving dataPOS updates in total.
                            status_update("Loading " + ctr.ToString(CultureInfo.InvariantCulture) + " of " + dataPOS.ToString(CultureInfo.InvariantCulture));
                        }

                        // EndInit closes the BeginInit above and lets the chart apply the points
                        // added in the loop.
                        chartControl1.EndInit();
                    }
                }
                catch
                {
                    // Every exception in the clear, insert or axis steps lands here. The points
                    // added before the failure stay in their series, and no further records are
                    // read.
                    status_update("Failed to chart");
                }

                // After a failure this is the number of records fully processed before the
                // exception. After a complete run it equals dataPOS, assuming dataPOS is not
                // negative.
                return ctr;
            }
        }
    }
}

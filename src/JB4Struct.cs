/*
 * Defines three value types that only carry data. LogPoint holds one logged sample of integer,
 * double and decimal readings. ControlPoint holds a position, a size and a font setting.
 * BlueToothAdapters pairs a name with an address byte array. None has any member beyond a
 * constructor that copies its arguments into fields, so they share no state and need no call
 * order.
 */
namespace RENTERO
{
    public struct LogPoint
    {
        public int rpm;
        public int tps;
        public int iat;
        public int pwm;
        public int fuel;
        public int map;
        public int timer1;
        public int accel;
        public int meth;
        public int oiltemp;
        public int oilf;
        public int waterf;
        public int transf;
        public int mph;
        public int clock;
        public int gear;
        public int ffpid;
        public int e85;


        public double timestamp;


        public decimal boost;
        public decimal dmetarget;
        public decimal dmeboost;
        public decimal ignadv;
        public decimal fuelp;
        public decimal afr;
        public decimal avgign;
        public decimal dmebt;
        public decimal egt;
        public decimal afr2;
        public decimal cps;
        public decimal kr_1;
        public decimal kr_2;
        public decimal kr_3;
        public decimal kr_4;
        public decimal kr_5;
        public decimal kr_6;
        public decimal kr_7;
        public decimal kr_8;
        public decimal boost2;
        public decimal trims2;


        public int aux1;
        public int aux2;
        public int aux3;
        public int aux4;
        public int aux5;
        public int aux6;
        public int maf1;
        public int maf2;

        /// <summary>
        /// Parameters are positional, and their order does not follow the field order: the decimal
        /// d7 comes after p10, and p20, p21, d23 and d24 fill decimal fields among the ints.
        /// Callers must match this exact order, because many neighbouring parameters share a type
        /// and a swap would still compile.
        /// </summary>
        public LogPoint(decimal d1, decimal d2, decimal d3, decimal d4, decimal d5, decimal d6, decimal d8, decimal d9, decimal d10, decimal d11, decimal d12, decimal d13, decimal d14, decimal d15, int p1, int p2, int p3, int p4, int p5, int p6, int p7, double p8, int p9
            , int p10, decimal d7, int p11, int p12, int p13, int p14, int p15, int p16, int p17, int p18, int p19, decimal p20, decimal p21, int p22, decimal d23, decimal d24, int p25, int p26, int p27, int p28, int p29, int p30, int p31, int p32)
        {
            boost = d1;
            rpm = p1;
            tps = p2;
            iat = p3;
            pwm = p4;
            fuel = p5;
            map = p6;
            clock = p7;
            // timestamp is the only double field and comes from p8, while clock takes the int p7
            // just before it.
            timestamp = p8;
            dmetarget = d2;
            dmeboost = d3;
            timer1 = p9;
            accel = p10;
            // p11 is an int, widened implicitly to fill the decimal fuelp.
            fuelp = p11;
            ignadv = d4;
            afr = d5;
            avgign = d6;
            // d7 is written to both egt and dmebt, so after construction the two fields always
            // hold the same value.
            egt = d7;
            dmebt = d7;
            // Parameters p12 to p15 are not assigned in field order: p12 goes to meth, p13 to
            // ffpid, p14 to oiltemp and p15 to gear.
            meth = p12;
            oiltemp = p14;
            gear = p15;
            ffpid = p13;
            afr2 = d8;
            cps = d9;
            kr_1 = d10;
            kr_2 = d11;
            kr_3 = d12;
            kr_4 = d13;
            kr_5 = d14;
            kr_6 = d15;
            oilf = p16;
            waterf = p17;
            transf = p18;
            e85 = p19;
            boost2 = p20;
            trims2 = p21;
            mph = p22;
            kr_7 = d23;
            kr_8 = d24;
            aux1 = p25;
            aux2 = p26;
            aux3 = p27;
            aux4 = p28;
            aux5 = p29;
            aux6 = p30;
            maf1 = p31;
            maf2 = p32;
        }
    }

    public struct ControlPoint
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public float FontSize;
        public bool FontBold;
        /// <summary>
        /// Each argument goes straight into its field with no range checks, so negative sizes or a
        /// zero font size are kept as given.
        /// </summary>
        public ControlPoint(int dx, int dy, int dwidth, int dheight, float dfont, bool dfontbold)
        {
            x = dx;
            y = dy;
            width = dwidth;
            height = dheight;
            FontSize = dfont;
            FontBold = dfontbold;
        }
    }

    public struct BlueToothAdapters
    {
        public string name;
        /// <summary>
        /// The constructor stores the array reference it receives, so later changes to the caller's
        /// array show through this field and through any copies of the struct.
        /// </summary>
        public byte[] address;
        public BlueToothAdapters(string dname, byte[] daddress)
        {
            name = dname;
            address = daddress;
        }
    
    }


}

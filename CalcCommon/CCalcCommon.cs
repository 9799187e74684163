/*
 * Holds the shared base of the calculators as one partial class: a SQLite connection set by
 * SetDataSource and opened by OpenDBConnection, and static query wrappers that pass straight to
 * DataAccess with positional parameters. Init methods load the pipe and ASME rating tables into
 * DataTables once. Lookups such as GetPipeData and IsANSIRatingClassOK then filter those cached
 * tables in memory, so the Init calls must come first. Interpolation, gas and liquid density,
 * tolerance-based comparisons and null-tolerant conversions are reused throughout, and two lookups
 * translate ids to and from the outside sizing program through a mapping table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using CalcCommon.ADO.Common;

namespace CalcCommon
{
    /// <summary>
    /// Base of the calculators: the data source, data access, messages, pipe and size data, the
    /// id map of the outside sizing program, and shared helpers.
    /// </summary>
    public partial class CCalcCommon
    {
        /// <summary>
        /// Absolute tolerance used by eq, gt, gte, lt and lte, so values closer than 1e-9 count as
        /// equal whatever their magnitude.
        /// </summary>
        public const double TOLERANCE = 1.0e-9;

        /// <summary>
        /// Public so callers can close it; GetDataTable and GetScalar open it for a call only when
        /// it is closed, and they leave an open one open.
        /// </summary>
        public DbConnection dataConn;
        protected object[] parms;
        protected DataTable dtPipeData;
        protected DataTable dtSizeIdData;
        protected DataTable dtASMEData;

        #region Data source

        /// <summary>Opens the calculator's data file, a SQLite database.</summary>
        public void SetDataSource(string sourceFile)
        {
            // FailIfMissing makes Open fail when the file does not exist, rather than creating an
            // empty database; the connection is only built here and is opened later.
            dataConn = new SQLiteConnection("Data Source=" + sourceFile + ";FailIfMissing=True");
        }

        public void SetOleDBDataSource(string sourceFile)
        {
            // A second entry point that builds the same SQLite connection as SetDataSource.
            SetDataSource(sourceFile);
        }

        /// <summary>Opens the connection; returns "" or the error text.</summary>
        public string OpenDBConnection()
        {
            try
            {
                // A missing connection or a failed Open is reported as text instead of an
                // exception, so the caller tests for an empty string.
                if (dataConn == null) return "No data source has been set.";
                if (dataConn.State != ConnectionState.Open) dataConn.Open();
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public void SetParms(object[] parmsIn)
        {
            parms = parmsIn;
        }

        public static DataTable GetDataTable(DbConnection conn, string sql)
        {
            return DataAccess.GetDataTable(conn, sql, null);
        }

        public static DataTable GetDataTable(DbConnection conn, string sql, object[] parms)
        {
            return DataAccess.GetDataTable(conn, sql, parms);
        }

        public static object GetScalar(DbConnection conn, string sql)
        {
            return DataAccess.GetScalar(conn, sql, null);
        }

        public static object GetScalar(DbConnection conn, string sql, object[] parms)
        {
            return DataAccess.GetScalar(conn, sql, parms);
        }

        #endregion

        #region Messages

        public void InitMessaging(ref CalcMessageList msgList)
        {
            // ref lets the caller's variable receive a fresh, empty list, replacing any earlier
            // one.
            msgList = new CalcMessageList();
            msgList.Init();
        }

        public struct CalcMessage
        {
            public int msgId;
            public bool isError;
            public string[] msgParams;
            public string msgText;
        }

        /// <summary>Errors and warnings, each with its id and the parameters of its text.</summary>
        public class CalcMessageList
        {
            public List<CalcMessage> messages;

            public void Init()
            {
                messages = new List<CalcMessage>();
            }

            public void AddMessage(int msgId, bool isError, params string[] msgParams)
            {
                AddMessage(msgId, isError, msgParams, "");
            }

            public void AddMessage(int msgId, bool isError, string[] msgParams, string msgText)
            {
                // The list is created on first use, so Init is optional before AddMessage.
                if (messages == null) Init();
                messages.Add(new CalcMessage { msgId = msgId, isError = isError, msgParams = msgParams, msgText = msgText });
            }

            /// <summary>
            /// HasErrors and HasWarnings tolerate a list that was never created; GetErrors and
            /// GetWarnings read messages directly and need Init or AddMessage to have run first.
            /// </summary>
            public bool HasErrors() { return messages != null && messages.Any(m => m.isError); }
            public bool HasWarnings() { return messages != null && messages.Any(m => !m.isError); }
            public List<CalcMessage> GetErrors() { return messages.Where(m => m.isError).ToList(); }
            public List<CalcMessage> GetWarnings() { return messages.Where(m => !m.isError).ToList(); }

            public int IndexOfWarning(int msgId)
            {
                // The index counts within the warnings-only list, not within messages, and is -1
                // when the id is absent.
                return GetWarnings().FindIndex(m => m.msgId == msgId);
            }

            public CalcMessageList GetCopy()
            {
                // The new list holds copies of the message structs, but their msgParams arrays are
                // shared with the original.
                return new CalcMessageList { messages = new List<CalcMessage>(messages ?? new List<CalcMessage>()) };
            }
        }

        #endregion

        #region Pipe, size and rating data

        public struct PipeData
        {
            public int sizeId;
            public int scheduleId;
            public TValue size;
            public TValue od;
            public TValue wallThickness;
            public TValue id;
            /// <summary>
            /// Each access converts again; an unassigned value is returned unchanged by ConvertTo,
            /// so an unknown pipe reads 0.
            /// </summary>
            public double size_in { get { return size.ConvertTo(UOM.inch).value; } }
            public double size_mm { get { return size.ConvertTo(UOM.mm).value; } }
            public double id_in { get { return id.ConvertTo(UOM.inch).value; } }
            public double wallThickness_mm { get { return wallThickness.ConvertTo(UOM.mm).value; } }
        }

        public struct SizeIdData
        {
            public int sizeId;
            public string sizeRef;
            public double size_in;
            public double size_mm;
            public double inlet_size_in;
            public double inlet_size_mm;
        }

        public void InitPipeData()
        {
            // Loads the whole pipe table once; GetPipeData filters this cached copy, so this must
            // run before any GetPipeData call.
            dtPipeData = GetDataTable(dataConn, "SELECT PIPE_SIZE_ID, PIPE_SCHEDULE_ID, NOMINAL_SIZE_IN, OD_IN, WALL_THICKNESS_IN FROM PIPE_DATA_M;");
        }

        /// <summary>Nominal size, OD, wall and ID of a pipe; an unknown pipe gives zeros.</summary>
        public PipeData GetPipeData(int sizeId, int scheduleId)
        {
            PipeData pd = new PipeData { sizeId = sizeId, scheduleId = scheduleId };
            // A DataTable filter expression; only the first matching row is used.
            DataRow[] rows = dtPipeData.Select("PIPE_SIZE_ID = " + sizeId + " AND PIPE_SCHEDULE_ID = " + scheduleId);
            // With no row, size, od, wall and id stay unassigned with value 0.
            if (rows.Length == 0) return pd;
            double od = ConvertToDouble(rows[0]["OD_IN"]);
            double wall = ConvertToDouble(rows[0]["WALL_THICKNESS_IN"]);
            pd.size.Assign(ConvertToDouble(rows[0]["NOMINAL_SIZE_IN"]), UOM.inch);
            pd.od.Assign(od, UOM.inch);
            pd.wallThickness.Assign(wall, UOM.inch);
            // Inside diameter from the table's OD and wall, e.g. an OD of 4.5 in and a wall of
            // 0.237 in give 4.5 - 0.474 = 4.026 in.
            pd.id.Assign(od - 2.0 * wall, UOM.inch);
            return pd;
        }

        public SizeIdData GetSizeIdData(int sizeId)
        {
            SizeIdData sd = new SizeIdData();
            DataRow[] rows = dtSizeIdData.Select("VALVE_SIZE_ID = " + sizeId);
            // An unknown size returns an all-default record with sizeId 0, so a caller can tell a
            // miss by its sizeId.
            if (rows.Length == 0) return sd;
            sd.sizeId = sizeId;
            sd.sizeRef = ConvertToString(rows[0]["VALVE_SIZE_REF"]);
            sd.size_in = ConvertToDouble(rows[0]["VALVE_SIZE_IN"]);
            sd.size_mm = ConvertToDouble(rows[0]["VALVE_SIZE_MM"]);
            return sd;
        }

        public enum ANSIRatingClass : int
        {
            Class150 = 1,
            Class300 = 2,
            Class600 = 3,
            Class900 = 12,
            Class1500 = 13,
            Class2500 = 14,
        }

        public void InitASMEB1634Data()
        {
            dtASMEData = GetDataTable(dataConn, "SELECT RATING_CLASS_ID, BODY_MAT_ID, TEMP_DEGF, MAX_PRESS_PSIG FROM ASME_B1634_S ORDER BY TEMP_DEGF;");
        }

        /// <summary>
        /// True when the pressure is within the B16.34 working pressure of the class and body
        /// material at the temperature (interpolated in the rating table).
        /// </summary>
        public bool IsANSIRatingClassOK(ANSIRatingClass ratingClass, int bodyMatId, TValue press, TValue temp, TValue atmPress)
        {
            // Selects the rows for one class and material, sorted by temperature; the order
            // matters because Interpolate1Key walks the rows in sequence.
            DataRow[] rows = dtASMEData.Select("RATING_CLASS_ID = " + (int)ratingClass + " AND BODY_MAT_ID = " + bodyMatId, "TEMP_DEGF");
            // A class and material combination missing from the table is treated as acceptable.
            if (rows.Length == 0) return true;
            // The matching rows are copied into an empty clone of the schema, so the interpolation
            // sees only this class and material.
            DataTable dt = dtASMEData.Clone();
            foreach (DataRow r in rows) dt.ImportRow(r);
            double maxPress = Interpolate1Key(temp.ConvertTo(UOM.degF).value, dt, dt.Columns.IndexOf("TEMP_DEGF"), new int[] { dt.Columns.IndexOf("MAX_PRESS_PSIG") })[0];
            // The table's limits are in psig, so the pressure is first converted to gauge with the
            // given atmospheric pressure; a value equal to the limit within TOLERANCE passes.
            return lte(press.ConvertTo(UOM.psig, atmPress).value, maxPress);
        }

        #endregion

        #region Interpolation and fluid properties

        /// <summary>
        /// Piecewise linear interpolation in a table sorted on its key column; past either end the
        /// first or last two rows are extrapolated. Returns one value per value column.
        /// </summary>
        public static double[] Interpolate1Key(double key, DataTable table, int keyColumn, int[] valueColumns)
        {
            double[] result = new double[valueColumns.Length];
            int n = table.Rows.Count;
            // An empty table gives 0 for every value column.
            if (n == 0) return result;
            // i picks the segment: it moves forward while the key lies above the next row's key,
            // stopping at the last segment. With keys 100, 200 and 300, a key of 250 interpolates
            // half way between rows 200 and 300. A key of 50 extrapolates from rows 100 and 200,
            // and 400 extrapolates from rows 200 and 300.
            int i = 0;
            if (n > 1)
            {
                while (i < n - 2 && key > ConvertToDouble(table.Rows[i + 1][keyColumn])) i++;
            }
            DataRow r1 = table.Rows[i];
            // With a single row both ends are that row, and the eq check below returns its value
            // without dividing by zero.
            DataRow r2 = table.Rows[Math.Min(i + 1, n - 1)];
            double k1 = ConvertToDouble(r1[keyColumn]);
            double k2 = ConvertToDouble(r2[keyColumn]);
            for (int c = 0; c < valueColumns.Length; c++)
            {
                double v1 = ConvertToDouble(r1[valueColumns[c]]);
                double v2 = ConvertToDouble(r2[valueColumns[c]]);
                result[c] = eq(k1, k2) ? v1 : v1 + (v2 - v1) * (key - k1) / (k2 - k1);
            }
            return result;
        }

        /// <summary>
        /// Density of a liquid from its specific gravity, or of a gas from P * M / (Z * R * T).
        /// A gas with no molecular weight takes it from its specific gravity (air 28.97).
        /// </summary>
        public TValue CalcDensity(FluidState fluidState, TValue press, TValue atmPress, TValue temp, double molWt, double z, double specGrav)
        {
            return CalcDensity(fluidState, press, atmPress, temp, molWt, z, specGrav, UOM.kgm3);
        }

        public TValue CalcDensity(FluidState fluidState, TValue press, TValue atmPress, TValue temp, double molWt, double z, double specGrav, UOM uomOut)
        {
            double rho;
            if (fluidState == FluidState.Liquid)
            {
                // Liquid density scales water at SG 1 (999 kg/m3); pressure and temperature are
                // not used.
                rho = specGrav * WATER_DENSITY_KGM3;
            }
            else
            {
                // A non-positive molecular weight falls back to SG times air's 28.97, and a
                // non-positive Z falls back to 1, the ideal gas.
                double mw = gt(molWt, 0.0) ? molWt : specGrav * 28.97;
                double zz = gt(z, 0.0) ? z : 1.0;
                // kPa(a) times g/mol, divided by J/(mol K) times K, yields kg/m3; e.g. 800 kPa, M
                // 28.97, Z 1 and 293.15 K give 23176 / 2437.4 = 9.51 kg/m3.
                rho = press.ConvertTo(UOM.kPaa, atmPress).value * mw / (zz * 8.314462 * temp.ConvertTo(UOM.degK).value);
            }
            // The result is built in kg/m3 and only then converted to the requested unit.
            return new TValue { value = rho, uomId = (int)UOM.kgm3 }.ConvertTo(uomOut);
        }

        public struct FluidData
        {
            public int fluidId;
            public FluidState fluidState;
            public double molWt;
            public double specGrav;
            public double specHtRatio;
            public TValue vaporPress;
            public TValue critPress;
            public TValue critTemp;
            public double fk;
            public double fb;
            public double bulkModulus;
            public bool multiComponent;
        }

        public enum SizingVar : int
        {
            Cv = 1,
            Xt = 2,
            Fl = 3,
            Fd = 4,
        }

        #endregion

        #region Outside program id map

        /// <summary>Id types of BELNETOR_VALSPEQ_ID_MAP. All units share one map (UOM).</summary>
        public enum IDType : int
        {
            ValModel = 1,
            TrimType = 2,
            PipeSize = 3,
            PipeSchedule = 4,
            UOM = 5,
            FluidState = 6,
            seatringType = 7,
            airActions = 8,
        }

        /// <summary>This library's id for an id of the outside sizing program; 0 when unmapped.</summary>
        public int VSIDToCVRID(int vsId, IDType idType)
        {
            // The two values bind in order to the two ? markers, id type first and then the
            // outside id; no row or a NULL result becomes 0 through ConvertToInt32.
            return ConvertToInt32(GetScalar(dataConn, "SELECT CVRSPEQ_ID FROM BELNETOR_VALSPEQ_ID_MAP WHERE ID_TYPE = ? AND VALSPEQ_ID = ?",
                new object[] { (int)idType, vsId }));
        }

        /// <summary>The outside sizing program's id for an id of this library; 0 when unmapped.</summary>
        public int CVRIDToVSID(int cvrId, IDType idType)
        {
            return ConvertToInt32(GetScalar(dataConn, "SELECT VALSPEQ_ID FROM BELNETOR_VALSPEQ_ID_MAP WHERE ID_TYPE = ? AND CVRSPEQ_ID = ?",
                new object[] { (int)idType, cvrId }));
        }

        #endregion

        #region Helpers

        public static bool eq(double a, double b) { return Math.Abs(a - b) <= TOLERANCE; }
        /// <summary>
        /// gt and lt need a gap larger than TOLERANCE, while gte and lte accept a shortfall up to
        /// it; e.g. gt(1.0000000005, 1) is false and lte(1.0000000005, 1) is true.
        /// </summary>
        public static bool gt(double a, double b) { return a - b > TOLERANCE; }
        public static bool gte(double a, double b) { return a - b >= -TOLERANCE; }
        public static bool lt(double a, double b) { return b - a > TOLERANCE; }
        public static bool lte(double a, double b) { return b - a >= -TOLERANCE; }

        /// <summary>NaN and infinities become 0, so callers outside .NET get a plain number.</summary>
        public static double CheckIsNaN(double value)
        {
            return (double.IsNaN(value) || double.IsInfinity(value)) ? 0.0 : value;
        }

        public static string ConvertToString(object value)
        {
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }

        public static double ConvertToDouble(object value)
        {
            // Null and DBNull become an empty string and so 0; any other value is parsed from its
            // text.
            string s = ConvertToString(value);
            return s == "" ? 0.0 : Convert.ToDouble(s);
        }

        public static int ConvertToInt32(object value)
        {
            string s = ConvertToString(value);
            return s == "" ? 0 : Convert.ToInt32(s);
        }

        public static bool InList<T>(T value, params T[] list)
        {
            // Membership uses the default equality of T.
            return list.Contains(value);
        }

        #endregion
    }
}

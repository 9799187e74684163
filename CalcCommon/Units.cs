using System;
using System.Collections.Generic;

namespace CalcCommon
{
    public partial class CCalcCommon
    {
        /// <summary>
        /// Units of measure, one member per unit. No member is 0, so a zero id means "not
        /// assigned". A pressure difference (psid, kPad) is tagged as gauge and only rescales.
        /// </summary>
        public enum UOM : int
        {
            // Absolute pressure
            psia = 1,
            bara = 2,
            kPaa = 3,
            mpaa = 4,
            kg_cm2a = 5,
            mmHg = 6,
            // Gauge pressure and pressure difference
            psig = 11, psid = psig,
            barg = 12,
            kPag = 13, kPad = kPag,
            mpag = 14,
            kg_cm2g = 15,
            // Temperature
            degF = 21,
            degC = 22,
            degK = 23,
            degR = 24,
            // Mass flow
            lbsPerHr = 31,
            kgPerHr = 32,
            lbsPerSec = 33,
            kgPerSec = 34,
            // Actual volume flow (liquids, or gas at flowing conditions)
            gpm = 41,
            m3PerHr = 42,
            // Gas volume flow at standard (60 F, 1 atm) and normal (0 C, 1 atm) conditions
            scfh = 51,
            scfd = 52,
            nm3PerHr = 61,
            // Length and area
            inch = 71,
            mm = 72,
            m = 73,
            ft = 74,
            inch2 = 81,
            ft2 = 82,
            // Velocity
            fts = 91,
            ms = 92,
            // Density
            kgm3 = 101,
            lbft3 = 102,
            // Viscosity, torque, noise
            VISCOSITY_CP = 111,
            TORQUE_NM = 121,
            TORQUE_FTLBF = 122,
            dBA = 131,
        }

        // Unit ids the sizing equations work in. Mass flow, absolute pressure, density and liquid
        // volume flow are kg/h, bar(a), kg/m3 and m3/h, the units of the IEC 60534-2-1 constants
        // N6 = 27.3 and N1 = 0.865.
        public const int ufAbsolutePressure = (int)UOM.bara;
        public const int ufAbsolutePressurePSIA = (int)UOM.psia;
        public const int ufGauge = (int)UOM.psig;
        public const int ufPressure = (int)UOM.psig;
        public const int ufDensity = (int)UOM.kgm3;
        public const int ufMassFlowKGH = (int)UOM.kgPerHr;
        public const int ufVolFlowM3H = (int)UOM.m3PerHr;
        public const int ufTemperatureC = (int)UOM.degC;
        public const int ufKelvin = (int)UOM.degK;
        public const int ufVelocity = (int)UOM.fts;

        public const double ATM_KPA = 101.325;
        public const double WATER_DENSITY_KGM3 = 999.0;     // water at 60 F, SG 1
        public const double AIR_STD_DENSITY_KGM3 = 1.2232;  // air at 60 F, 1 atm, SG 1

        private enum UnitKind { Pressure, Temperature, MassFlow, VolFlow, StdVolFlow, NormVolFlow, Length, Area, Velocity, Density, Viscosity, Torque, Noise }

        // kind, factor to the kind's base unit (kPa, K, kg/h, m3/h, m, m2, m/s, kg/m3, cP, N*m,
        // dB), offset added after the factor (temperatures), and whether a pressure is gauge.
        private struct UnitDef
        {
            public UnitKind kind;
            public double factor;
            public double offset;
            public bool gauge;
            public UnitDef(UnitKind k, double f, double o = 0.0, bool g = false) { kind = k; factor = f; offset = o; gauge = g; }
        }

        private static readonly Dictionary<UOM, UnitDef> unitDefs = new Dictionary<UOM, UnitDef>
        {
            { UOM.psia, new UnitDef(UnitKind.Pressure, 6.894757) },
            { UOM.bara, new UnitDef(UnitKind.Pressure, 100.0) },
            { UOM.kPaa, new UnitDef(UnitKind.Pressure, 1.0) },
            { UOM.mpaa, new UnitDef(UnitKind.Pressure, 1000.0) },
            { UOM.kg_cm2a, new UnitDef(UnitKind.Pressure, 98.0665) },
            { UOM.mmHg, new UnitDef(UnitKind.Pressure, 0.133322368) },
            { UOM.psig, new UnitDef(UnitKind.Pressure, 6.894757, 0.0, true) },
            { UOM.barg, new UnitDef(UnitKind.Pressure, 100.0, 0.0, true) },
            { UOM.kPag, new UnitDef(UnitKind.Pressure, 1.0, 0.0, true) },
            { UOM.mpag, new UnitDef(UnitKind.Pressure, 1000.0, 0.0, true) },
            { UOM.kg_cm2g, new UnitDef(UnitKind.Pressure, 98.0665, 0.0, true) },
            { UOM.degF, new UnitDef(UnitKind.Temperature, 5.0 / 9.0, 459.67 * 5.0 / 9.0) },
            { UOM.degC, new UnitDef(UnitKind.Temperature, 1.0, 273.15) },
            { UOM.degK, new UnitDef(UnitKind.Temperature, 1.0) },
            { UOM.degR, new UnitDef(UnitKind.Temperature, 5.0 / 9.0) },
            { UOM.lbsPerHr, new UnitDef(UnitKind.MassFlow, 0.45359237) },
            { UOM.kgPerHr, new UnitDef(UnitKind.MassFlow, 1.0) },
            { UOM.lbsPerSec, new UnitDef(UnitKind.MassFlow, 0.45359237 * 3600.0) },
            { UOM.kgPerSec, new UnitDef(UnitKind.MassFlow, 3600.0) },
            { UOM.gpm, new UnitDef(UnitKind.VolFlow, 0.227124707) },
            { UOM.m3PerHr, new UnitDef(UnitKind.VolFlow, 1.0) },
            { UOM.scfh, new UnitDef(UnitKind.StdVolFlow, 0.0283168466) },
            { UOM.scfd, new UnitDef(UnitKind.StdVolFlow, 0.0283168466 / 24.0) },
            { UOM.nm3PerHr, new UnitDef(UnitKind.NormVolFlow, 1.0) },
            { UOM.inch, new UnitDef(UnitKind.Length, 0.0254) },
            { UOM.mm, new UnitDef(UnitKind.Length, 0.001) },
            { UOM.m, new UnitDef(UnitKind.Length, 1.0) },
            { UOM.ft, new UnitDef(UnitKind.Length, 0.3048) },
            { UOM.inch2, new UnitDef(UnitKind.Area, 0.00064516) },
            { UOM.ft2, new UnitDef(UnitKind.Area, 0.09290304) },
            { UOM.fts, new UnitDef(UnitKind.Velocity, 0.3048) },
            { UOM.ms, new UnitDef(UnitKind.Velocity, 1.0) },
            { UOM.kgm3, new UnitDef(UnitKind.Density, 1.0) },
            { UOM.lbft3, new UnitDef(UnitKind.Density, 16.01846337) },
            { UOM.VISCOSITY_CP, new UnitDef(UnitKind.Viscosity, 1.0) },
            { UOM.TORQUE_NM, new UnitDef(UnitKind.Torque, 1.0) },
            { UOM.TORQUE_FTLBF, new UnitDef(UnitKind.Torque, 1.3558179483) },
            { UOM.dBA, new UnitDef(UnitKind.Noise, 1.0) },
        };

        private static UnitDef GetUnitDef(int uomId)
        {
            UnitDef def;
            if (!unitDefs.TryGetValue((UOM)uomId, out def))
                throw new ArgumentException("Unknown unit of measure id " + uomId);
            return def;
        }

        public static UOM GetAbsolutePressureUOM(UOM uom)
        {
            switch (uom)
            {
                case UOM.psig: return UOM.psia;
                case UOM.barg: return UOM.bara;
                case UOM.kPag: return UOM.kPaa;
                case UOM.mpag: return UOM.mpaa;
                case UOM.kg_cm2g: return UOM.kg_cm2a;
                default: return uom;
            }
        }

        /// <summary>The gauge form of a pressure unit, the form a pressure difference takes.</summary>
        public static UOM GetGenericPressureUOM(UOM uom)
        {
            switch (uom)
            {
                case UOM.psia: return UOM.psig;
                case UOM.bara: return UOM.barg;
                case UOM.kPaa: return UOM.kPag;
                case UOM.mpaa: return UOM.mpag;
                case UOM.kg_cm2a: return UOM.kg_cm2g;
                default: return uom;
            }
        }

        public enum FluidState : int
        {
            Liquid = 1,
            Gas = 2,
        }

        public struct Densities
        {
            public TValue actual;
            public TValue std;
            public TValue norm;
        }

        public struct Compressibilities
        {
            public double actual;
            public double std;
            public double norm;
        }

        /// <summary>A value with its unit id; uomId 0 means not assigned.</summary>
        public struct TValue
        {
            public double value;
            public int uomId;

            public void Assign(double val, int uom) { value = val; uomId = uom; }
            public void Assign(double val, UOM uom) { Assign(val, (int)uom); }
            public bool Assigned() { return uomId != 0; }

            public TValue ConvertTo(UOM uom) { return ConvertTo((int)uom, default(TValue)); }
            public TValue ConvertTo(int uom) { return ConvertTo(uom, default(TValue)); }
            public TValue ConvertTo(UOM uom, TValue atmPress) { return ConvertTo((int)uom, atmPress); }

            /// <summary>
            /// Converts within a kind of unit. Gauge and absolute pressures differ by atmPress
            /// (one standard atmosphere when it is not given). An unassigned value or target
            /// unit is returned unchanged.
            /// </summary>
            public TValue ConvertTo(int uom, TValue atmPress)
            {
                if (!Assigned() || uom == 0 || uom == uomId) return this;
                UnitDef from = GetUnitDef(uomId);
                UnitDef to = GetUnitDef(uom);
                if (from.kind != to.kind)
                    throw new ArgumentException("Cannot convert " + (UOM)uomId + " to " + (UOM)uom);
                double baseVal = value * from.factor + from.offset;
                if (from.kind == UnitKind.Pressure && from.gauge != to.gauge)
                {
                    double atm = (atmPress.Assigned() && atmPress.value > 0.0) ? atmPress.ConvertTo(UOM.kPaa).value : ATM_KPA;
                    baseVal += from.gauge ? atm : -atm;
                }
                return new TValue { value = (baseVal - to.offset) / to.factor, uomId = uom };
            }

            public TValue ConvertTo(UOM uom, Densities densities, FluidState fluidState) { return ConvertTo((int)uom, densities, fluidState); }
            public TValue ConvertTo(int uom, Densities densities) { return ConvertTo(uom, densities, FluidState.Gas); }

            /// <summary>
            /// Flow conversion across mass and volume units: standard and normal gas volumes use
            /// the std and norm densities, actual volumes (and every volume of a liquid) the
            /// actual density.
            /// </summary>
            public TValue ConvertTo(int uom, Densities densities, FluidState fluidState)
            {
                if (!Assigned() || uom == 0 || uom == uomId) return this;
                Func<UnitKind, double> density = kind =>
                {
                    TValue d = (fluidState == FluidState.Liquid || kind == UnitKind.VolFlow) ? densities.actual
                        : (kind == UnitKind.StdVolFlow ? densities.std : densities.norm);
                    return d.ConvertTo(UOM.kgm3).value;
                };
                return ConvertFlow(uom, density);
            }

            public TValue ConvertTo(UOM uom, double specGrav, bool isGas) { return ConvertTo((int)uom, specGrav, isGas); }

            /// <summary>Flow conversion through a specific gravity (to water, or to air for a gas).</summary>
            public TValue ConvertTo(int uom, double specGrav, bool isGas)
            {
                if (!Assigned() || uom == 0 || uom == uomId) return this;
                double rho = specGrav * (isGas ? AIR_STD_DENSITY_KGM3 : WATER_DENSITY_KGM3);
                return ConvertFlow(uom, kind => rho);
            }

            private TValue ConvertFlow(int uom, Func<UnitKind, double> density)
            {
                UnitDef from = GetUnitDef(uomId);
                UnitDef to = GetUnitDef(uom);
                if (from.kind == to.kind) return ConvertTo(uom);
                double kgh = value * from.factor;
                if (from.kind != UnitKind.MassFlow) kgh *= density(from.kind);
                double result = (to.kind == UnitKind.MassFlow) ? kgh : kgh / density(to.kind);
                return new TValue { value = result / to.factor, uomId = uom };
            }

            /// <summary>The absolute form of a gauge pressure; other values come back as they are.</summary>
            public TValue GaugeToAbs(TValue atmPress)
            {
                return ConvertTo(GetAbsolutePressureUOM((UOM)uomId), atmPress);
            }

            // Comparisons take the right side in the left side's unit.
            private static int Compare(TValue a, TValue b)
            {
                double bv = (a.Assigned() && b.Assigned()) ? b.ConvertTo(a.uomId).value : b.value;
                return eq(a.value, bv) ? 0 : (a.value < bv ? -1 : 1);
            }
            public static bool operator ==(TValue a, TValue b) { return a.uomId == b.uomId && eq(a.value, b.value); }
            public static bool operator !=(TValue a, TValue b) { return !(a == b); }
            public static bool operator <(TValue a, TValue b) { return Compare(a, b) < 0; }
            public static bool operator >(TValue a, TValue b) { return Compare(a, b) > 0; }
            public static bool operator <=(TValue a, TValue b) { return Compare(a, b) <= 0; }
            public static bool operator >=(TValue a, TValue b) { return Compare(a, b) >= 0; }
            public override bool Equals(object obj) { return obj is TValue && this == (TValue)obj; }
            public override int GetHashCode() { return uomId.GetHashCode() ^ value.GetHashCode(); }
            public override string ToString() { return value + " " + (UOM)uomId; }
        }
    }
}

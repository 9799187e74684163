/*
 * Tests the shared unit and helper code without the database. It covers TValue conversions of
 * pressure, temperature and flow, one-key table interpolation, and the message list. V builds a
 * TValue from a number and a unit; each test converts and compares against figures worked out by
 * hand.
 */
using System.Data;
using Xunit;
using static CalcCommon.CCalcCommon;

namespace CVCalc.Tests
{
    public class UnitsTests
    {
        private static TValue V(double value, UOM uom) { return new TValue { value = value, uomId = (int)uom }; }

        [Fact]
        public void PressureConvertsBetweenAbsoluteGaugeAndDifference()
        {
            TValue atm = V(14.7, UOM.psia);
            // 100 psig plus 14.7 gives 114.7 psia, which is 7.908 bara at 6.894757 kPa per psi.
            Assert.Equal(114.7, V(100, UOM.psig).ConvertTo(UOM.psia, atm).value, 6);
            Assert.Equal(6.894757 * 114.7 / 100.0, V(100, UOM.psig).ConvertTo(UOM.bara, atm).value, 6);
            Assert.Equal(1.0, V(101.325 + 100, UOM.kPaa).ConvertTo(UOM.barg).value, 6);  // standard atmosphere when none is given
            // Gauge to absolute and back with the same atmosphere must return the 3 barg
            // unchanged.
            Assert.Equal(V(3, UOM.barg).value, V(3, UOM.barg).GaugeToAbs(atm).ConvertTo(UOM.barg, atm).value, 9);
            // A difference is tagged gauge: it rescales and takes no atmosphere.
            Assert.Equal(100.0, V(6.894757 * 100, UOM.kPad).ConvertTo(UOM.psid, atm).value, 6);
            // The operators compare across units and across gauge and absolute: 1 barg is 14.5
            // psig.
            Assert.True(V(1, UOM.barg) > V(14.0, UOM.psig));
            Assert.True(V(14.0, UOM.psia) < V(0, UOM.psig));
        }

        [Fact]
        public void TemperatureConvertsWithOffsets()
        {
            Assert.Equal(100.0, V(212, UOM.degF).ConvertTo(UOM.degC).value, 9);
            Assert.Equal(491.67, V(0, UOM.degC).ConvertTo(UOM.degR).value, 6);
            // 15.55 + 273.15 = 288.7.
            Assert.Equal(288.7, V(15.55, UOM.degC).ConvertTo(UOM.degK).value, 6);
        }

        [Fact]
        public void FlowConvertsThroughTheDensityTheUnitNeeds()
        {
            Densities d = new Densities { actual = V(10.0, UOM.kgm3), std = V(1.25, UOM.kgm3), norm = V(1.3, UOM.kgm3) };
            Assert.Equal(1000.0, V(1000, UOM.kgPerHr).ConvertTo(UOM.lbsPerHr, d, FluidState.Gas).value * 0.45359237, 6);
            // Volume uses actual density: 1000 / 10 = 100 m3/h. scfh uses std (1.25) and nm3/h
            // uses norm (1.3).
            Assert.Equal(100.0, V(1000, UOM.kgPerHr).ConvertTo(UOM.m3PerHr, d, FluidState.Gas).value, 6);
            Assert.Equal(1250.0, V(1000 / 0.0283168466, UOM.scfh).ConvertTo(UOM.kgPerHr, d, FluidState.Gas).value, 6);
            // The int overload takes no fluid state and still picks norm density for nm3/h.
            Assert.Equal(1300.0, V(1000, UOM.nm3PerHr).ConvertTo((int)UOM.kgPerHr, d).value, 6);
            // Liquids go through specific gravity against water.
            Assert.Equal(0.8 * 999.0 * 10.0, V(10, UOM.m3PerHr).ConvertTo(UOM.kgPerHr, 0.8, false).value, 6);
            // Volume to volume ignores the gravity: 44.03 gpm.
            Assert.Equal(10.0 / 0.227124707, V(10, UOM.m3PerHr).ConvertTo(UOM.gpm, 0.8, false).value, 6);
            // Flow converted to a pressure unit raises ArgumentException.
            Assert.Throws<System.ArgumentException>(() => V(10, UOM.m3PerHr).ConvertTo(UOM.psia));
        }

        [Fact]
        public void Interpolate1KeyInterpolatesAndExtrapolates()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("PCT_OPEN", typeof(double));
            dt.Columns.Add("CV_VALUE", typeof(double));
            dt.Rows.Add(10.0, 5.0);
            dt.Rows.Add(50.0, 45.0);
            dt.Rows.Add(100.0, 145.0);
            int[] cols = { 1 };
            // 30 lies between 10 and 50, so 5 + 20 / 40 * 40 = 25. Outside the table the end
            // segments extrapolate: 5 gives 0 (slope 1) and 110 gives 145 + 10 * 2 = 165.
            Assert.Equal(25.0, Interpolate1Key(30.0, dt, 0, cols)[0], 9);
            Assert.Equal(95.0, Interpolate1Key(75.0, dt, 0, cols)[0], 9);
            Assert.Equal(0.0, Interpolate1Key(5.0, dt, 0, cols)[0], 9);
            Assert.Equal(165.0, Interpolate1Key(110.0, dt, 0, cols)[0], 9);
            // Keyed on column 1, 95 lies between 45 and 145, so 50 + 0.5 * 50 = 75.
            Assert.Equal(75.0, Interpolate1Key(95.0, dt, 1, new[] { 0 })[0], 9);
        }

        [Fact]
        public void MessageListSeparatesErrorsAndWarnings()
        {
            CalcMessageList list = new CalcMessageList();
            list.Init();
            list.AddMessage(3, false, "1");
            Assert.False(list.HasErrors());
            list.AddMessage(12, false, new string[] { "2" });
            list.AddMessage(10, true);
            // The copy is taken before the fourth message, so it holds one error while the list
            // ends with two.
            CalcMessageList copy = list.GetCopy();
            list.AddMessage(0, true, new string[0], "text");
            Assert.True(copy.HasErrors() && copy.HasWarnings());
            Assert.Single(copy.GetErrors());
            // The index counts among warnings only: 12 is the second warning, and 10 is an error,
            // so -1.
            Assert.Equal(1, copy.IndexOfWarning(12));
            Assert.Equal(-1, copy.IndexOfWarning(10));
            Assert.Equal(2, list.GetErrors().Count);
        }
    }
}

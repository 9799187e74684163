/*
 * Checks CCVCalc.DoSizing against hand calculations on the fixture's sample rows. Input and Case
 * build a SizingData with valve size 4, schedule 40 pipe and a case list at 20 C, which each test
 * fills. Size then runs a new calculator over that list. The tests read back what DoSizing wrote
 * into the cases: Cv, opening, choked flag, full-open figures, velocity, noise and warnings.
 * PctFromCv inverts the sample Cv curve, and AirDensity gives ideal-gas density, so the expected
 * values are worked out independently of the calculator.
 */
using System;
using System.Collections;
using System.Linq;
using Xunit;
using static CalcCommon.CCalcCommon;
using static CVCalc.CCVCalc;

namespace CVCalc.Tests
{
    /// <summary>
    /// DoSizing on the sample rows: TBall (1) with QTCV_T1 trim (109), 4" valve: Cv curve 0, 4, 20,
    /// 80, 170, 260 at 0, 10, 25, 50, 75, 100 % open; xT 0.8 - 0.004 * % open; FL 0.9 - 0.002 * %
    /// open up to 50 %. Hand calculations follow IEC 60534-2-1 with N6 = 27.3 and N1 = 0.865.
    /// </summary>
    [Collection("db")]
    public class DoSizingTests
    {
        private readonly DatabaseFixture db;
        public DoSizingTests(DatabaseFixture db) { this.db = db; }

        internal static SizingData Input(ValveSeries series, TrimType trim, int fluidId, FluidState state, int pipeSizeId = 4)
        {
            // Velocity in m/s lets outletVelocity be compared with the SI hand figures below.
            SizingData sd = new SizingData { valveSeries = series, trimType = trim, valveSizeId = 4, defaultCompViscFlag = true, velUnits = UOM.ms };
            sd.fluidData.fluidId = fluidId;
            sd.fluidData.fluidState = state;
            // By default the pipe matches the 4" valve, so no reducer factors apply; the reducer
            // tests pass 6.
            sd.inletPipeData.sizeId = sd.outletPipeData.sizeId = pipeSizeId;
            sd.inletPipeData.scheduleId = sd.outletPipeData.scheduleId = 40;
            // This atmosphere is only needed where a case gives gauge pressures.
            sd.atmPress.Assign(1.01325, UOM.bara);
            sd.caseData = new ArrayList();
            return sd;
        }

        internal static SizingCase Case(double p1Bara, double p2Bara, double flow, UOM flowUnits)
        {
            SizingCase c = new SizingCase();
            c.inletPress.Assign(p1Bara, UOM.bara);
            c.outletPress.Assign(p2Bara, UOM.bara);
            c.inletTemp.Assign(20, UOM.degC);
            c.flowRate.Assign(flow, flowUnits);
            // The value starts at zero. The liquid test shows that DoSizing replaces it with the
            // fluid's vapour pressure at the inlet temperature.
            c.vaporPress.Assign(0, UOM.bara);
            return c;
        }

        /// <summary>
        /// Each call gets a new calculator bound to the shared file. The tests expect 0 on success
        /// and -1 when a case is rejected with an error or the database cannot be opened.
        /// </summary>
        private int Size(ref SizingData sd, out CalcMessageList msgs) { return db.NewCalc().DoSizing(ref sd, out msgs); }

        /// <summary>
        /// Linear interpolation on the curve points 4 at 10 %, 20 at 25 %, 80 at 50 % and 170 at 75
        /// %. Values above 170 extrapolate the last segment. Example: Cv 41.66 gives 25 + 21.66 /
        /// 60 * 25 = 34.03 %.
        /// </summary>
        private static double PctFromCv(double cv) { return cv < 20 ? 10 + (cv - 4) / 16 * 15 : cv < 80 ? 25 + (cv - 20) / 60 * 25 : 50 + (cv - 80) / 90 * 25; }
        /// <summary>
        /// Ideal gas p M / (Z R T), with p in kPa, molar mass 28.97 and 293.15 K. At 10 bara and Z
        /// = 1 this gives 11.89 kg/m3, so the expected 11.94 implies Z of about 0.996.
        /// </summary>
        private static double AirDensity(double pBara, double z) { return pBara * 100 * 28.97 / (z * 8.314462 * 293.15); }

        [Fact]
        public void GasTwoCasesAreSizedAgainstTheCurves()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            // Same flow in both cases; the second has a 7 bar drop, so one valve is checked both
            // unchoked and choked.
            sd.caseData.Add(Case(10, 8, 5000, UOM.kgPerHr));
            sd.caseData.Add(Case(10, 3, 5000, UOM.kgPerHr));

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            Assert.False(msgs.HasErrors());
            // With no attenujet, rated and overall Cv are both the 100 % curve point.
            Assert.Equal(260, sd.valveRatedCv, 9);
            Assert.Equal(260, sd.overallCv, 9);
            SizingCase c1 = (SizingCase)sd.caseData[0], c2 = (SizingCase)sd.caseData[1];
            double rho1 = AirDensity(10, c1.compressibility);
            Assert.Equal(11.94, rho1, 2);
            Assert.Equal(rho1, c1.density.actual.value, 6);

            // Case 1, x = 0.2, not choked: Cv = W / (N6 Y sqrt(x p1 rho1)) at the xT of its opening.
            double xT = 0.8 - 0.004 * c1.pctOpen;
            // Trace: 34.03 % open gives xT 0.6639 and Y = 1 - 0.2 / 1.992 = 0.8996. Then sqrt(2 *
            // 11.94) = 4.887, so Cv = 5000 / (27.3 * 0.8996 * 4.887) = 41.66. xT depends on the
            // opening and the opening on Cv, so this holds only for a self-consistent pair.
            double cv1 = 5000 / (27.3 * (1 - 0.2 / (3 * xT)) * Math.Sqrt(0.2 * 10 * rho1));
            Assert.Equal(cv1, c1.cvTotal, 3);
            Assert.Equal(41.66, c1.cvTotal, 2);
            Assert.Equal(PctFromCv(c1.cvTotal), c1.pctOpen, 3);
            // Degrees open are 0.9 per percent, so full open is 90.
            Assert.Equal(c1.pctOpen * 0.9, c1.degOpen, 9);
            Assert.False(c1.chokedFlow);
            Assert.Equal(0.2, c1.xSizing, 9);
            // Full open: Cv 260, xT 0.4.
            double fof = 27.3 * 260 * (1 - 0.2 / 1.2) * Math.Sqrt(0.2 * 10 * rho1);
            Assert.Equal(fof, c1.fullOpenFlow.value, 3);
            Assert.Equal(5000 / fof * 100, c1.pctFlow, 6);
            // Only a range is checked here, not a computed value.
            Assert.InRange(c1.fullOpenDP, 0.035, 0.05);
            // Outlet velocity: the actual flow at outlet density through the 4" bore.
            double v = 5000 / AirDensity(8, c1.compressibility) / 3600 / (Math.PI * 0.0508 * 0.0508);
            Assert.Equal(v, c1.outletVelocity.value, 1);
            Assert.InRange(c1.noiseLevel.value, 40, 120);
            Assert.True(c1.outletMach > 0 && c1.downstreamPipeMach > 0);

            // Case 2, x = 0.7 past Fk * xT: choked, sized at x = xT with Y = 2/3.
            Assert.True(c2.chokedFlow);
            double xT2 = 0.8 - 0.004 * c2.pctOpen;
            Assert.Equal(xT2, c2.xSizing, 6);
            // At x = Fk * xT the expansion factor 1 - x / (3 Fk xT) reaches its floor of 2/3, and
            // x in the root becomes xT.
            Assert.Equal(5000 / (27.3 * 2.0 / 3.0 * Math.Sqrt(xT2 * 10 * rho1)), c2.cvTotal, 3);
            Assert.Equal(PctFromCv(c2.cvTotal), c2.pctOpen, 3);
            // The larger drop is expected to be louder at the same mass flow.
            Assert.True(c2.noiseLevel.value > c1.noiseLevel.value);
        }

        [Fact]
        public void LiquidIsSizedWithSigmaAndTheVapourPressureOfTheFluid()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 3, FluidState.Liquid);
            sd.caseData.Add(Case(10, 6, 100, UOM.m3PerHr));

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            SizingCase c = (SizingCase)sd.caseData[0];
            // Water, 20 C: Antoine 10^(8.07131 - 1730.63 / 253.426) mmHg.
            double pv = Math.Pow(10, 8.07131 - 1730.63 / (20 + 233.426)) * 0.00133322368;
            Assert.Equal(pv, c.vaporPress.ConvertTo(UOM.bara).value, 9);
            // Cv = Q / N1 * sqrt(G / dP) = 100 / 0.865 / 2
            Assert.Equal(100 / 0.865 / 2, c.cvTotal, 3);
            Assert.Equal(PctFromCv(c.cvTotal), c.pctOpen, 3);
            Assert.False(c.chokedFlow);
            // Full open: Cv 260, FL 0.65, FF pv small: choked drop 0.4225 * (10 - FF pv) > 4 bar.
            Assert.Equal(0.865 * 260 * 2, c.fullOpenFlow.value, 3);
            // Service sigma (p1 - pv) / dP = 9.977 / 4 = 2.494.
            Assert.Equal((10 - pv) / 4, c.sigmaService, 6);
            // The recommended sigma base rises 0.01 per percent open, 1.9075 at 40.75 %. It is
            // then scaled by the size ratio and pressure terms, which gives about 2.11.
            double sigmaMR = 1.5 + 0.01 * c.pctOpen;
            double expected = (sigmaMR * Math.Pow(4.0 / 2.0, 0.068) - 1) * Math.Pow((10 - pv) / 6.9, 0.28) + 1;
            Assert.Equal(expected, c.sigmaRecommended, 6);
            // 100 m3/h is taken to mass at 999 kg/m3, back to volume at 998 kg/m3, then over the
            // bore area: about 3.43 m/s.
            Assert.Equal(100 * 999.0 / 3600 / 998.0 / (Math.PI * 0.0508 * 0.0508), c.outletVelocity.value, 2);
            Assert.InRange(c.noiseLevel.value, 20, 120);
        }

        [Fact]
        public void AttenujetSizesTheValveAndJetInSeries()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            // Adds a jet in series, whose rated Cv the assertions expect to be 300.
            sd.attenujet = true;
            sd.caseData.Add(Case(10, 8, 5000, UOM.kgPerHr));

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            Assert.Equal(300, sd.attenujetRatedCv, 9);
            // The series rule 1 / sqrt(1/260^2 + 1/300^2) gives about 196.5, below either part
            // alone.
            Assert.Equal(1 / Math.Sqrt(1 / 260.0 / 260.0 + 1 / 300.0 / 300.0), sd.overallCv, 6);
            SizingCase c = (SizingCase)sd.caseData[0];
            double pInt = c.intPress.ConvertTo(UOM.bara).value;
            // The pressure between valve and jet must lie between the 10 bara inlet and the 8 bara
            // outlet.
            Assert.InRange(pInt, 8.0, 10.0);
            // Each case's combined Cv uses the same series rule, with the valve's own Cv in place
            // of 260.
            Assert.Equal(1 / Math.Sqrt(1 / (c.valveCv * c.valveCv) + 1 / (300.0 * 300.0)), c.cvTotal, 6);
            Assert.True(c.fullOpenFlow.value > 5000);
        }

        [Fact]
        public void PercentOpenGivenGivesTheFlow()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 3, FluidState.Liquid);
            // The direction is reversed: pctOpen is read from each case and flowRate is written
            // back.
            sd.inputPctOpen = true;
            SizingCase c = Case(10, 6, 0, UOM.m3PerHr);
            c.pctOpen = 50;
            sd.caseData.Add(c);

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            c = (SizingCase)sd.caseData[0];
            // Cv 80 at 50 %, not choked (FL 0.8): Q = N1 * Cv * sqrt(4)
            Assert.Equal(0.865 * 80 * 2, c.flowRate.value, 6);
            Assert.Equal(50, c.pctOpen, 9);
        }

        [Fact]
        public void OlderGlobePathSizesALiquid()
        {
            // CVET with Linear trim takes the other sizing path, with a rated Cv of 160.
            SizingData sd = Input(ValveSeries.CVET, TrimType.Linear, 3, FluidState.Liquid);
            sd.caseData.Add(Case(10, 6, 100, UOM.m3PerHr));

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            Assert.Equal(160, sd.valveRatedCv, 9);
            SizingCase c = (SizingCase)sd.caseData[0];
            // 100 m3/h is 440.3 gpm, and 4 bar (400 kPa) is 58.02 psi. Cv = 440.3 / 7.617 = 57.80,
            // matching the IEC result above.
            double gpm = 100 / 0.227124707, dpPsi = 400 / 6.894757;
            Assert.Equal(gpm / Math.Sqrt(dpPsi), c.cvTotal, 1);   // Fp of the 4" valve in 4.026" bore pipe is 0.99999
            // 57.80 / 160 gives 36.1 % open.
            Assert.Equal(c.cvTotal / 160 * 100, c.pctOpen, 2);   // linear trim: % open = % flow
            Assert.Equal(160 * Math.Sqrt(dpPsi) * 0.227124707, c.fullOpenFlow.value, 1);
            // The full-open drop is (440.3 / 160)^2 = 7.573 psi, which is 0.522 bar in the case's
            // pressure unit.
            Assert.Equal(Math.Pow(gpm / 160, 2) * 6.894757 / 100, c.fullOpenDP, 3);

            // The same case in mmHg: the full-open drop is rescaled, with no atmosphere added.
            sd = Input(ValveSeries.CVET, TrimType.Linear, 3, FluidState.Liquid);
            c = Case(10, 6, 100, UOM.m3PerHr);
            // With the pressures in mmHg, fullOpenDP comes back in mmHg: 7.573 psi * 51.715 =
            // 391.6.
            c.inletPress = c.inletPress.ConvertTo(UOM.mmHg);
            c.outletPress = c.outletPress.ConvertTo(UOM.mmHg);
            sd.caseData.Add(c);
            Assert.Equal(0, Size(ref sd, out msgs));
            Assert.Equal(Math.Pow(gpm / 160, 2) * 6.894757 / 0.133322368, ((SizingCase)sd.caseData[0]).fullOpenDP, 0.05);
        }

        [Fact]
        public void OlderGlobePathSizesAGasInScfh()
        {
            // CVET 4" (C1 35, rated Cv 160) in 6" pipe, air 100 -> 80 psig at 60 F, 5000 lb/h.
            SizingData sd = Input(ValveSeries.CVET, TrimType.Linear, 1, FluidState.Gas, 6);
            // 100 and 80 psig become 114.696 and 94.696 psia with this atmosphere.
            sd.atmPress.Assign(14.696, UOM.psia);
            // The pressures passed here are overwritten just below by the psig values.
            SizingCase c = Case(0, 0, 5000, UOM.lbsPerHr);
            c.inletPress.Assign(100, UOM.psig);
            c.outletPress.Assign(80, UOM.psig);
            c.inletTemp.Assign(60, UOM.degF);
            sd.caseData.Add(c);

            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            c = (SizingCase)sd.caseData[0];
            // Cv = Q / (sqrt(520 / (G T Z)) C1 0.98 p1 sin(y)), Q in scfh, y = 59.6379 / (0.98 C1) sqrt(dp / p1)
            double scfh = 5000 * 0.45359237 / c.density.std.value / 0.0283168466, y = 59.6379 / (35 * 0.98) * Math.Sqrt(20 / 114.696);
            // 519.67 R is 60 F. G is taken as 1 in this expected value.
            double cv = scfh / (Math.Sqrt(520 / (519.67 * c.compressibility)) * 35 * 0.98 * 114.696 * Math.Sin(y));
            Assert.Equal(cv, c.cvTotal, 6);
            Assert.Equal(25.0, c.cvTotal, 1);
            // The full-open flow scales the flow by rated over needed Cv: 5000 * 160 / 25 = 32,000
            // lb/h.
            Assert.Equal(5000 * 160 / c.cvTotal, c.fullOpenFlow.value, 3);
            Assert.True(c.fullOpenDP > 0 && c.pctOpen > 0 && !double.IsNaN(c.noiseLevel.value));
            // Outlet Mach: W (kg/s) / (bore area * outlet density * sound speed), 4" bore.
            double rho2 = c.density.actual.value * 94.696 / 114.696, a = Math.Sqrt(1.4 * 8314 * 288.706 / 28.97);
            Assert.Equal(5000 * 0.45359237 / 3600 / (Math.PI * 0.0508 * 0.0508 * rho2 * a), c.outletMach, 5);
            Assert.Equal(0.029, c.outletMach, 3);

            // The same case in mmHg: the full-open drop is rescaled, with no atmosphere added.
            double dpPsi = c.fullOpenDP;
            sd = Input(ValveSeries.CVET, TrimType.Linear, 1, FluidState.Gas, 6);
            sd.atmPress.Assign(14.696, UOM.psia);
            // Gauge pressures need the atmosphere to become absolute mmHg.
            c.inletPress = c.inletPress.ConvertTo(UOM.mmHg, sd.atmPress);
            c.outletPress = c.outletPress.ConvertTo(UOM.mmHg, sd.atmPress);
            sd.caseData.Add(c);
            Assert.Equal(0, Size(ref sd, out msgs));
            Assert.Equal(dpPsi * 6.894757 / 0.133322368, ((SizingCase)sd.caseData[0]).fullOpenDP, 3);

            // Methane at 230 bara, 20 C: one Newton step from Z = 1 lands within 0.005 of the root
            // of the Redlich-Kwong cubic Z^3 - Z^2 + B(A - B - 1)Z - AB^2 = 0.
            sd = Input(ValveSeries.CVET, TrimType.Linear, 2, FluidState.Gas);
            sd.caseData.Add(Case(230, 200, 50000, UOM.kgPerHr));
            Assert.Equal(0, Size(ref sd, out msgs));
            // Methane's critical point (190.55 K, 45.99 bar) gives tr 1.538, B 0.282 and A 2.586.
            double tr = 293.15 / 190.55, rb = 0.0867 * 230 / 45.99 / tr, ra = 4.934 / Math.Pow(tr, 1.5), z = 1;
            // Fifty Newton steps from Z = 1 settle on the root used as the reference for the
            // calculator's single step.
            for (int i = 0; i < 50; i++) z -= (z * z * z - z * z + rb * (ra - rb - 1) * z - ra * rb * rb) / (3 * z * z - 2 * z + rb * (ra - rb - 1));
            Assert.Equal(z, ((SizingCase)sd.caseData[0]).compressibility, 0.005);
        }

        [Fact]
        public void InvalidCasesAreWarnedAndSkipped()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            // The first case has no pressure drop. Warning 11 carries "1", the case's 1-based
            // number, and that case is marked invalid while the second is still sized.
            sd.caseData.Add(Case(10, 10, 5000, UOM.kgPerHr));
            sd.caseData.Add(Case(10, 8, 5000, UOM.kgPerHr));
            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            Assert.Equal(new[] { 11 }, msgs.GetWarnings().Select(m => m.msgId));
            Assert.Equal("1", msgs.GetWarnings()[0].msgParams[0]);
            Assert.False(((SizingCase)sd.caseData[0]).valid);
            Assert.True(((SizingCase)sd.caseData[1]).cvTotal > 0);

            sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            // A zero inlet pressure is an error, not a warning, and DoSizing returns -1.
            sd.caseData.Add(Case(0, 8, 5000, UOM.kgPerHr));
            Assert.Equal(-1, Size(ref sd, out msgs));
            Assert.Equal(10, msgs.GetErrors().Single().msgId);

            // Beyond the rated Cv: no Cv between 0 and 260 passes the flow.
            sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            // Full-open flow at these pressures is about 28,900 kg/h, far below 100,000, so
            // warning 3 is raised and the case is marked invalid.
            sd.caseData.Add(Case(10, 8, 100000, UOM.kgPerHr));
            Assert.Equal(0, Size(ref sd, out msgs));
            Assert.Contains(3, msgs.GetWarnings().Select(m => m.msgId));
            Assert.False(((SizingCase)sd.caseData[0]).valid);

            // Water at 95 C: vapour pressure about 0.85 bara, above the 0.5 bara outlet.
            sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 3, FluidState.Liquid);
            // 200 gpm from 3 to 0.5 bara; warning 17 must be the only warning.
            SizingCase hot = Case(3, 0.5, 200, UOM.gpm);
            hot.inletTemp.Assign(95, UOM.degC);
            sd.caseData.Add(hot);
            Assert.Equal(0, Size(ref sd, out msgs));
            Assert.Equal(17, msgs.GetWarnings().Single().msgId);
            Assert.False(((SizingCase)sd.caseData[0]).valid);
        }

        [Fact]
        public void DataSourceIsAConnectionOrAFile()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 3, FluidState.Liquid);
            sd.caseData.Add(Case(10, 6, 100, UOM.m3PerHr));
            SizingData sd2 = sd;
            // sd2 gets its own case list built from sd's, so each run writes into a separate list.
            sd2.caseData = new ArrayList(sd.caseData);
            // One calculator is built from a SQLiteConnection and the other from the file path;
            // both must give the same Cv.
            Assert.Equal(0, new CCVCalc(new System.Data.SQLite.SQLiteConnection("Data Source=" + db.DbFile)).DoSizing(ref sd, out CalcMessageList msgs));
            Assert.Equal(0, new CCVCalc(db.DbFile).DoSizing(ref sd2, out msgs));
            Assert.Equal(100 / 0.865 / 2, ((SizingCase)sd.caseData[0]).cvTotal, 3);
            Assert.Equal(((SizingCase)sd.caseData[0]).cvTotal, ((SizingCase)sd2.caseData[0]).cvTotal, 9);

            // A path that cannot be opened gives -1 and exactly one error whose text contains
            // "unable to open".
            Assert.Equal(-1, new CCVCalc("/nonexistent/cvcalc.db").DoSizing(ref sd2, out msgs));
            Assert.Contains("unable to open", msgs.GetErrors().Single().msgText);
        }

        [Fact]
        public void ReducersApplyFpAndFLpToAChokedLiquid()
        {
            // 4" valve in 6" pipe: beta = 101.6 / 152.4, inlet Ki = 0.5(1-b2)^2 + 1 - b2^2.
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 3, FluidState.Liquid, 6);
            // With an 8.5 bar drop, above FL^2 * (p1 - FF pv) at any opening, the liquid is
            // choked.
            sd.caseData.Add(Case(10, 1.5, 200, UOM.m3PerHr));
            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            SizingCase c = (SizingCase)sd.caseData[0];
            Assert.True(c.chokedFlow);
            // beta^2 = 0.4444 and ki = 0.5 * 0.5556^2 + 1 - 0.1975 = 0.957.
            double b2 = Math.Pow(101.6 / 152.4, 2), ki = 0.5 * Math.Pow(1 - b2, 2) + 1 - b2 * b2;
            // FL follows the curve: 0.9 - 0.002 per percent up to 50, then 0.8 - 0.003 per percent
            // past 50. n is Cv^2 over 0.00214 d^4, with d = 101.6.
            double fl = c.pctOpen < 50 ? 0.9 - 0.002 * c.pctOpen : 0.8 - 0.003 * (c.pctOpen - 50), n = c.cvTotal * c.cvTotal / (0.00214 * Math.Pow(101.6, 4));
            double flp = fl / Math.Sqrt(1 + fl * fl * ki * n);
            // 220.64 bar is the critical pressure of water.
            double pv = c.vaporPress.ConvertTo(UOM.bara).value, ff = 0.96 - 0.28 * Math.Sqrt(pv / 220.64);
            // The choked liquid flow Q = N1 FLP sqrt(p1 - FF pv) is solved for Cv.
            Assert.Equal(200 / (0.865 * flp * Math.Sqrt(10 - ff * pv)), c.cvTotal, 2);
        }

        [Fact]
        public void ReducersApplyFpAndXTpToAChokedGas()
        {
            SizingData sd = Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas, 6);
            sd.caseData.Add(Case(10, 3, 5000, UOM.kgPerHr));
            Assert.Equal(0, Size(ref sd, out CalcMessageList msgs));
            SizingCase c = (SizingCase)sd.caseData[0];
            Assert.True(c.chokedFlow);
            // kSum is the combined inlet and outlet reducer loss, 1.5 * 0.5556^2 = 0.463.
            double b2 = Math.Pow(101.6 / 152.4, 2), ki = 0.5 * Math.Pow(1 - b2, 2) + 1 - b2 * b2, kSum = 1.5 * Math.Pow(1 - b2, 2);
            double cv2 = c.cvTotal * c.cvTotal, d4 = Math.Pow(101.6, 4);
            double fp = 1 / Math.Sqrt(1 + kSum * cv2 / (0.00214 * d4));
            double xT = 0.8 - 0.004 * c.pctOpen;
            // xTP divides xT by Fp^2 and by the inlet-loss term that grows with Cv^2.
            double xTp = xT / (fp * fp) / (1 + xT * ki * cv2 / (0.00241 * d4));
            Assert.Equal(xTp, c.xSizing, 4);
            // Choked gas with reducers: Cv = W / (N6 Fp Y sqrt(xTP p1 rho1)), with Y = 2/3.
            Assert.Equal(5000 / (27.3 * fp * 2.0 / 3.0 * Math.Sqrt(xTp * 10 * AirDensity(10, c.compressibility))), c.cvTotal, 3);
        }
    }
}

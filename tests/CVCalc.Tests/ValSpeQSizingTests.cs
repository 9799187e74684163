/*
 * Tests ValSpeQBelnetorSizing, the flat-record entry that takes the outside program's ids, through
 * the shared "db" fixture. Record builds a 4" schedule 40 case at 10 bara and 20 C: water in m3/h
 * for fluid type 1 and air in kg/h otherwise. Run sets the data source, calls the sizing and
 * checks its return code, optionally against a modified copy of the database. The gas case is
 * compared field by field with DoSizing on an equivalent SizingCase. The remaining tests cover Fb,
 * sigma and flow state, the Attenujet trim, an entered pressure drop, a reduced-port valve, error
 * ranking and the _Test entry that echoes its inputs.
 */
using System;
using Xunit;
using static CalcCommon.CCalcCommon;
using static CVCalc.CCVCalc;

namespace CVCalc.Tests
{
    /// <summary>
    /// ValSpeQBelnetorSizing as the outside sizing program calls it: SetDataSource, then a flat
    /// record in its own ids (BELNETOR_VALSPEQ_ID_MAP): valve model 77 = TBall, trim 135 = QTCV_T1,
    /// pipe 204 = 4", schedule 1 = 40, units 304 bara, 311 C, 321 kg/h, 323 m3/h, 331 m/s, 341 mm.
    /// </summary>
    [Collection("db")]
    public class ValSpeQSizingTests
    {
        private readonly DatabaseFixture db;
        public ValSpeQSizingTests(DatabaseFixture db) { this.db = db; }

        /// <summary>
        /// Liquid gets vapour pressure 0.0234 and Z 0, gas gets Z 0.995 and no vapour pressure; MW,
        /// k and the critical constants follow the same choice.
        /// </summary>
        internal static ValSpeQBelnetorSizingData Record(int fluidType, double flow, double p2)
        {
            return new ValSpeQBelnetorSizingData
            {
                iInletPipeSizeID = 204, iInletPipeScheduleID = 1, dInletPipeOD = 114.3, dInletPipeWall = 6.02,
                iOutletPipeSizeID = 204, iOutletPipeScheduleID = 1, dOutletPipeOD = 114.3, dOutletPipeWall = 6.02,
                iValveModelID = 77, iTrimTypeID = 135, iValveInletSizeID = 204, iValveSizeID = 204,
                dFlowRate = flow, dInletPressure = 10, dOutletPressure = p2, dInletTemp = 20, dAtmPressure = 1.01325,
                iCalcTypeID = 1, iFluidTypeID = fluidType, sFluidName = fluidType == 1 ? "WATER" : "AIR",
                dZ = fluidType == 1 ? 0 : 0.995, dMW = fluidType == 1 ? 18.015 : 28.97, dk = fluidType == 1 ? 1.33 : 1.4,
                dCritPress = fluidType == 1 ? 220.64 : 37.86, dCritTemp = fluidType == 1 ? 373.95 : -140.6,
                dVaporPressure = fluidType == 1 ? 0.0234 : 0, dViscosity = 1, dGf = 1.0,
                dMaxUserNoiseLevel = 110, dMaxUserLiquidVelocity = 10, dCvOversizeFactor = 1.0,
                iFlowUOM = fluidType == 1 ? 323 : 321, iPressureUOM = 304, iTempUOM = 311, iVelocityUOM = 331,
                iDepthUOM = 341, iViscosityUOM = 350, iPipeValveSizeUOM = 341, iAtmPressureUOM = 304,
            };
        }

        /// <summary>
        /// expectedReturn is the call's return code, which stays 0 when a sizing mistake is
        /// reported in iErrorID; file lets a test run against a database copy.
        /// </summary>
        private ValSpeQBelnetorSizingData Run(ValSpeQBelnetorSizingData rec, int expectedReturn = 0, string file = null)
        {
            CCVCalc calc = new CCVCalc();
            calc.SetDataSource(file ?? db.DbFile);
            Assert.Equal(expectedReturn, calc.ValSpeQBelnetorSizing(ref rec));
            return rec;
        }

        [Fact]
        public void GasRecordGetsTheSameSizingAsDoSizing()
        {
            ValSpeQBelnetorSizingData rec = Run(Record(2, 5000, 8));
            Assert.Equal(0, rec.iErrorID);
            Assert.Equal("", rec.sErrorMessage);

            // The same gas case through DoSizing: TBall body, QTCV_T1 trim, 10 to 8 bara, 5000
            // kg/h, with compressibility 0.995 set explicitly and the default compressibility and
            // viscosity flag turned off.
            SizingData sd = DoSizingTests.Input(ValveSeries.TBall, TrimType.QTCV_T1, 1, FluidState.Gas);
            sd.defaultCompViscFlag = false;
            SizingCase c = DoSizingTests.Case(10, 8, 5000, UOM.kgPerHr);
            c.compressibility = 0.995;
            sd.caseData.Add(c);
            Assert.Equal(0, db.NewCalc().DoSizing(ref sd, out CalcMessageList msgs));
            // caseData is read back with a cast to reach the filled case.
            c = (SizingCase)sd.caseData[0];

            Assert.Equal(c.cvTotal, rec.dRequiredCvTotal, 6);
            // Anchors the shared result to about 41.66 to one decimal, so both paths drifting
            // together still fails.
            Assert.Equal(41.66, rec.dRequiredCvTotal, 1);
            Assert.Equal(c.pctOpen, rec.dPctOpen, 6);
            Assert.Equal(c.degOpen, rec.dDegreesOpen, 6);
            Assert.Equal(c.pctFlow, rec.dPctFlow, 6);
            Assert.Equal(c.fullOpenFlow.value, rec.dFullOpenFlow, 3);
            Assert.Equal(c.fullOpenDP, rec.dFullOpenDP, 6);
            // The record's noise is DoSizing's dB(A) value with the fraction cut off, not rounded.
            Assert.Equal(Math.Truncate(c.noiseLevel.value), rec.dNoiseLevelDBA);
            Assert.Equal(c.outletVelocity.value, rec.dOutletVelocity, 6);
            Assert.Equal(c.outletMach, rec.dOutletMach, 6);
            Assert.Equal(c.xt, rec.dXt, 9);
            Assert.Equal(260, rec.dValveRatedCv);
            // Sonic diameter 1.05 sqrt(Q scfd / sqrt(P2 psia * k * rho2 lb/ft3)) in mm, and its third.
            Assert.True(rec.dSonicDiameter > 0);
            // The third value is 1.732 times the sonic diameter.
            Assert.Equal(1.732 * rec.dSonicDiameter, rec.dSonicDiameter3rd, 6);

            // The other TBall model ids map to the same valve.
            ValSpeQBelnetorSizingData other = Record(2, 5000, 8);
            other.iValveModelID = 79;
            // Model 79 gives the same required Cv to nine places.
            Assert.Equal(rec.dRequiredCvTotal, Run(other).dRequiredCvTotal, 9);
        }

        [Fact]
        public void LiquidRecordGetsFbSigmaAndFlowState()
        {
            ValSpeQBelnetorSizingData rec = Run(Record(1, 100, 6));
            // 100 m3/h of water at a 4 bar drop: 100 / 0.865 / sqrt(4 / 1) is about 57.8.
            Assert.Equal(100 / 0.865 / 2, rec.dRequiredCvTotal, 3);
            Assert.Equal(1.0, rec.dFb);                                   // water: single component
            // Sigma service is (P1 - Pv) / (P1 - P2): 9.9766 / 4 is about 2.494.
            Assert.Equal((10 - 0.0234) / 4, rec.dSigmaService, 6);
            Assert.True(rec.dSigmaRecommended > 1);
            double pv = 0.0234 * 14.503774, p1 = 10 * 14.503774, p2 = 6 * 14.503774;
            // FF = 0.96 - 0.28 sqrt(0.0234 / 220.64) is about 0.957; in psia the 58.02 drop over
            // 145.04 - 0.325 gives sqrt(0.401), about 0.633.
            Assert.Equal(Math.Sqrt((p1 - p2) / (p1 - (0.96 - 0.28 * Math.Sqrt(0.0234 / 220.64)) * pv)), rec.dCriticalFL, 4);
            // 18.8 sqrt(Q / v) mm for 100 m3/h at 10 m/s, below the 4" inlet: no body velocity warning
            Assert.Equal(18.8 * Math.Sqrt(100 / 10.0), rec.dMaxLiquidVelocityDiameter, 6);
            // Xf = 4 / (10 - pv) = 0.40 reaches xFz (0.3 - 0.001 * % open) below the choked drop:
            // flashing, and recommended sigma under the service sigma makes it 7.
            Assert.Equal(7, rec.iFlowStateID);
            Assert.Equal(0, rec.iErrorID);
        }

        [Fact]
        public void FbIsComputedFromTheFluidNameAndTheIecTrim()
        {
            ValSpeQBelnetorSizingData rec = Record(1, 100, 6);
            rec.sFluidName = "CRUDE OIL";
            // A crude-oil name gives 0.4 with trim 135.
            Assert.Equal(0.4, Run(rec).dFb);
            rec.iTrimTypeID = 138;                                        // QTCV_T3, IEC trim 3
            rec.dFb = 0.9;
            // With IEC trim 3 the entered dFb of 0.9 is replaced; the result is 0.16.
            Assert.Equal(0.16, Run(rec).dFb);
            rec.sFluidName = "Ammonia";
            // A mixed-case name is accepted and gives 0.4 under trim 3.
            Assert.Equal(0.4, Run(rec).dFb);
        }

        [Fact]
        public void AttenujetTrimReportsTheJetAndOverallCv()
        {
            ValSpeQBelnetorSizingData rec = Record(2, 5000, 8);
            rec.iTrimTypeID = 139;
            rec = Run(rec);
            // The 300 jet stage is reported beside the 260 valve.
            Assert.Equal(300, rec.dAttenujetRatedCv);
            // The two in series: 1 / sqrt(1/260^2 + 1/300^2) is about 196.5.
            Assert.Equal(1 / Math.Sqrt(1 / 260.0 / 260.0 + 1 / 300.0 / 300.0), rec.dOverallRatedCv, 6);
            // The required Cv comes out below the 41.66 of the plain trim on the same duty.
            Assert.True(rec.dRequiredCvTotal > 0 && rec.dRequiredCvTotal < 41.66);
        }

        [Fact]
        public void PressureDropEnteredGivesTheOutletPressure()
        {
            ValSpeQBelnetorSizingData rec = Record(1, 100, 0);
            // With the flag set, the outlet pressure of 0 is replaced by inlet minus drop: 10 - 4
            // = 6.
            rec.iEnterPressureDrop = 1;
            rec.dPressureDrop = 4;
            rec = Run(rec);
            Assert.Equal(6, rec.dOutletPressure, 9);
            // Same duty as the liquid test, so the same Cv of about 57.8.
            Assert.Equal(100 / 0.865 / 2, rec.dRequiredCvTotal, 3);
        }

        [Fact]
        public void ReducedPortValveUsesItsOwnSize()
        {
            ValSpeQBelnetorSizingData rec = Record(1, 100, 6);
            // Pipe and valve inlet move to 6" (168.3 mm OD, 7.11 mm wall) while iValveSizeID stays
            // 204.
            rec.iInletPipeSizeID = rec.iOutletPipeSizeID = rec.iValveInletSizeID = 206;
            rec.dInletPipeOD = rec.dOutletPipeOD = 168.3;
            rec.dInletPipeWall = rec.dOutletPipeWall = 7.11;
            rec = Run(rec);
            Assert.Equal(200, rec.dValveRatedCv);                         // size 104 curve
            Assert.True(rec.dRequiredCvTotal > 100 / 0.865 / 2);          // Fp < 1 in the 6" line
        }

        [Fact]
        public void MistakesGiveTheCodeOfLowestSeverityAndRank()
        {
            // Outlet 12 above inlet 10 is reported as code 11 while the call still returns 0.
            ValSpeQBelnetorSizingData rec = Run(Record(1, 100, 12));
            Assert.Equal(11, rec.iErrorID);
            Assert.Equal("Inlet pressure must be greater than outlet pressure", rec.sErrorMessage);

            // The outside program's code differs from the library's message id: the text is
            // found by the code that is returned.
            string file = db.CopyWith("UPDATE BELNETOR_ERROR_MSG_M SET VALSPEQ_ID = 1011 WHERE ERROR_MSG_ID = 11; UPDATE ERROR_M SET ERROR_NO = 1011 WHERE ERROR_NO = 11;");
            try
            {
                rec = Run(Record(1, 100, 12), 0, file);
                Assert.Equal(1011, rec.iErrorID);
                Assert.Equal("Inlet pressure must be greater than outlet pressure", rec.sErrorMessage);
            }
            finally
            {
                // The copy is removed even when an assert above fails.
                DatabaseFixture.Delete(file);
            }

            // A small flow below the control range (8, rank 60) with noise above the user's
            // limit (2010, rank 25): the lower rank wins.
            rec = Record(2, 500, 3);
            // A 10 dB limit makes the noise check fail alongside the low-flow one.
            rec.dMaxUserNoiseLevel = 10;
            rec = Run(rec);
            Assert.Equal(2010, rec.iErrorID);
            Assert.Equal("Noise level exceeds the specified limit", rec.sErrorMessage);
        }

        [Fact]
        public void TestCallDumpsTheInputsAndSetsTheOutputs()
        {
            ValSpeQBelnetorSizingData rec = Record(2, 5000, 8);
            CCVCalc calc = new CCVCalc();
            calc.SetDataSource(db.DbFile);
            // The _Test entry returns 0, writes each input as a name=value line ending in CRLF
            // into sErrorMessage, and sets dRequiredCvTotal and iErrorID to 1.
            Assert.Equal(0, calc.ValSpeQBelnetorSizing_Test(ref rec));
            Assert.StartsWith("iInletPipeSizeID=204\r\niInletPipeScheduleID=1\r\n", rec.sErrorMessage);
            Assert.Contains("dFlowRate=5000\r\n", rec.sErrorMessage);
            Assert.Equal(1, rec.dRequiredCvTotal);
            Assert.Equal(1, rec.iErrorID);

            // A path that cannot be opened makes the test entry return -1 with an "unable to open"
            // message.
            calc.SetDataSource("/nonexistent/cvcalc.db");
            Assert.Equal(-1, calc.ValSpeQBelnetorSizing_Test(ref rec));
            Assert.Contains("unable to open", rec.sErrorMessage);
        }
    }
}

using System;
using Xunit;
using static CalcCommon.CCalcCommon;
using static CVCalc.CCVCalc;

namespace CVCalc.Tests
{
    /// <summary>
    /// GetActuator on the sample rows: 4" valve, class 150 (R = 100 N*m, m = 0.5 N*m/psi), 20 C,
    /// 80 psig supply (551.58 kPag). Valve torques in N*m, then ft*lbf: temperature factor
    /// 1.2593 - 0.00517 * 20 + 0.00002 * 400 = 1.1639; breakout to open max((R + m dP), 1.55 R) *
    /// tf; spring torques 0.95 * F (loaded) and 1.9 * rate (unloaded) at stroke 2; cylinder
    /// torque (0.786 b^2 ps - F) * 0.95.
    /// </summary>
    [Collection("db")]
    public class GetActuatorTests
    {
        private readonly DatabaseFixture db;
        public GetActuatorTests(DatabaseFixture db) { this.db = db; }

        private ActuatorSizingOutput Select(ActuatorSeries series, ActuatorType type, double maxDpPsi, out CalcMessageList msgs, CCVCalc calc = null)
        {
            ActuatorSizingInput input = new ActuatorSizingInput
            {
                valveSeries = ValveSeries.TBall, trimType = TrimType.QTCV_T1, valveSizeId = 4, ratingClassId = 1,
                actSeries = series, actType = type, shutoffSafetyFactor = 1.0, controlSafetyFactor = 1.0,
            };
            input.maxDP.Assign(maxDpPsi, UOM.psid);
            input.temp.Assign(68, UOM.degF);
            input.supplyPress.Assign(80, UOM.psig);
            input.atmPress.Assign(14.7, UOM.psia);
            return (calc ?? db.NewCalc()).GetActuator(input, out msgs);
        }

        [Fact]
        public void SpringReturnActuatorIsPickedByTheFilterChain()
        {
            // 100 psid: breakout 1.55 * 100 * 1.1639 N*m = 133.1 ft*lbf. Spring 8 (loaded 95) is too
            // weak; the double cylinder (smallest sort) loses to single cylinders; bore 1 beats 1.5;
            // spring 12 (|1 - 228 / 174.4|) beats spring 10 (|1 - 152 / 269.4|) on control
            // ratio, and of the two spring 12 rows the smaller spring sort wins.
            ActuatorSizingOutput output = Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 100, out CalcMessageList msgs);
            Assert.False(msgs.HasErrors());
            Assert.Equal("RPSR-12-1", output.modelNumber);
            Assert.Equal("1", output.bore);
            Assert.Equal("2", output.stroke);
            Assert.Equal("12", output.spring);

            Assert.Equal("RPSR-12-1", Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailOpen, 100, out msgs).modelNumber);
        }

        [Fact]
        public void LargerDropNeedsTheLargerCylinder()
        {
            // 600 psid: breakout (100 + 300) * 1.1639 N*m = 343.4 ft*lbf, above every bore 1 cylinder
            // torque. Fail closed keeps bore 1.5 with springs 10 and 14, and spring 14 has the
            // lower control ratio; fail open needs a loaded torque above 343.4: spring 14 only.
            Assert.Equal("RPSR-14-15", Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 600, out CalcMessageList msgs).modelNumber);
            Assert.Equal("RPSR-14-15", Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailOpen, 600, out msgs).modelNumber);
            // No actuator reaches the breakout of 5000 psid: the empty output.
            Assert.Null(Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 5000, out msgs).modelNumber);
        }

        [Fact]
        public void EverySpringOfADoubleCylinderMeetsTheMinimumForTheValveSize()
        {
            // Without the single-cylinder rows RPSR-D-10 (springs 10 and 10) is chosen; a second
            // spring '6' (same figures as 10) is below the 4" minimum of 8, so no actuator qualifies.
            string file = db.CopyWith("INSERT INTO ACTUATOR_SPRING_M VALUES (5, '6', 150, 80, 4); DELETE FROM ACTUATOR_NUMBER_M WHERE ACTUATOR_NUMBER_REF LIKE 'RPSR%' AND DOUBLE_CYL_FLAG = 0;");
            try
            {
                Assert.Equal("RPSR-D-10", Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 100, out CalcMessageList msgs, new CCVCalc(file)).modelNumber);
                DatabaseFixture.Execute(file, "UPDATE ACTUATOR_NUMBER_M SET SPRING_CODE_2 = '6' WHERE ACTUATOR_NUMBER_REF = 'RPSR-D-10';");
                Assert.Null(Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 100, out msgs, new CCVCalc(file)).modelNumber);
            }
            finally
            {
                DatabaseFixture.Delete(file);
            }
        }

        [Fact]
        public void ABlankSpringSortTakesNoPartInTheMinimumSpring()
        {
            // RPSR-12-1X and RPSR-12-1 tie on control ratio; with no spring sort on the first, the
            // minimum comes from the second.
            string file = db.CopyWith("UPDATE ACTUATOR_NUMBER_M SET SPRING_SORT = NULL WHERE ACTUATOR_NUMBER_REF = 'RPSR-12-1X';");
            try
            {
                Assert.Equal("RPSR-12-1", Select(ActuatorSeries.RPSR, ActuatorType.SpringReturnFailClosed, 100, out CalcMessageList msgs, new CCVCalc(file)).modelNumber);
                Assert.False(msgs.HasErrors());
            }
            finally
            {
                DatabaseFixture.Delete(file);
            }
        }

        [Fact]
        public void DoubleActingTakesTheFirstCoefficientAboveBreakout()
        {
            // Coefficient * 551.58 kPag against 133.1 ft*lbf: 0.1 gives 55.2, 0.3 gives 165.5.
            ActuatorSizingOutput output = Select(ActuatorSeries.RPDA, ActuatorType.DoubleActingPiston, 100, out CalcMessageList msgs);
            Assert.Equal("RPDA-3", output.modelNumber);
            Assert.Equal("N/A", output.bore);
            Assert.Equal("RPDA-10", Select(ActuatorSeries.RPDA, ActuatorType.DoubleActingPiston, 600, out msgs).modelNumber);
        }

        [Fact]
        public void SeriesThatIsNotSizedAnswersConsultFactory()
        {
            Assert.Equal("Consult Factory", Select(ActuatorSeries.LPDA, ActuatorType.SpringReturnFailClosed, 100, out CalcMessageList msgs).modelNumber);
        }
    }
}

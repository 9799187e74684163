/*
 * Checks ValSpeQBelnetorActuatorSizing against hand-worked torques built from the sample rows in
 * the shared "db" fixture. Record fills a fail-close or fail-open request for the 4" metal-seat
 * valve with a chosen actuator model, size and spring. Run opens the fixture database, calls the
 * sizing and requires a return of 0. Warnings are therefore read from iErrorID and sErrorMessage
 * rather than from the return value. Each expected value is written as the arithmetic the sizing
 * should reproduce, so a change in one factor shows up in every dependent assert.
 */
using System;
using Xunit;
using static CVCalc.CCVCalc;

namespace CVCalc.Tests
{
    /// <summary>
    /// ValSpeQBelnetorActuatorSizing on the sample rows: Delta 4" class 150 metal seat (0.5 * dP +
    /// 200) * 1.2; cylinder 1 bore 6 stroke 4, spring 1 deflection 8 rate 100, spring 2 rate 60;
    /// cylinder 2 bore 8. Units in the outside program's ids: 301 psig, 302 psia, 310 F.
    /// </summary>
    [Collection("db")]
    public class ValSpeQActuatorTests
    {
        private readonly DatabaseFixture db;
        public ValSpeQActuatorTests(DatabaseFixture db) { this.db = db; }

        /// <summary>
        /// Temperature factor the sizing should report at 100 F for supplier 1; it evaluates to
        /// 0.9423 and multiplies every valve torque of that supplier below.
        /// </summary>
        private const double TempFactor100F = 1.2593 - 0.517 + 0.2;
        /// <summary>
        /// Area of the 6 inch bore, pi * 3^2, about 28.274 square inches.
        /// </summary>
        private const double Area6 = Math.PI * 9;

        /// <summary>
        /// Model, size and spring of 0 leave the actuator out, as ValveOnlyUsesTheSupplierAndSeat
        /// uses them; airAction 1 is fail close and 2 fail open in these tests.
        /// </summary>
        private static ValSpeQBelnetorActuatorSizingData Record(int model, int size, int spring, int airAction)
        {
            return new ValSpeQBelnetorActuatorSizingData
            {
                iValveSupplierID = 1, iValveSizeID = 4, iRatingClassID = 1, iSeatTypeID = 18, iAirActionID = airAction,
                iActuatorModelID = model, iActuatorSizeID = size, iActuatorSpringID = spring,
                iPressureUOM = 301, iTempUOM = 310, iAtmPressureUOM = 302, iCalibrationPressureUOM = 301,
                dSupplyPressure = 80, dAtmPressure = 14.7, dTemperature = 100, dControlPressureDrop = 60, dShutoffPressureDrop = 200,
                dControlTorqueSafetyFactor = 1.5, dShutoffTorqueSafetyFactor = 1.25, dAuxiliarySafetyFactor = 1.1,
            };
        }

        private ValSpeQBelnetorActuatorSizingData Run(ValSpeQBelnetorActuatorSizingData rec)
        {
            CCVCalc calc = new CCVCalc();
            calc.SetDataSource(db.DbFile);
            // A return of 0 is required even when the sizing warns, because codes 5325 to 5327
            // arrive in iErrorID with the call still returning 0.
            Assert.Equal(0, calc.ValSpeQBelnetorActuatorSizing(ref rec));
            return rec;
        }

        [Fact]
        public void SpringReturnActuatorTorquesAgainstTheValve()
        {
            ValSpeQBelnetorActuatorSizingData rec = Run(Record(41, 10, 100, 1));   // fail close
            Assert.Equal(TempFactor100F, rec.dTempFactor, 9);
            // Shutoff drop 200: (100 + 200) * 1.2 = 360, times 0.9423 is 339.2, times safety 1.25
            // and auxiliary 1.1 gives about 466.4.
            Assert.Equal((0.5 * 200 + 200) * 1.2 * TempFactor100F * 1.25 * 1.1, rec.dTorqueShutoff, 6);
            // Same formula at the 60 psi control drop with the 1.5 control factor: 276 * 0.9423 *
            // 1.65 is about 429.1.
            Assert.Equal((0.5 * 60 + 200) * 1.2 * TempFactor100F * 1.5 * 1.1, rec.dTorqueControl, 6);
            Assert.Equal(0, rec.dTorqueControl100);
            Assert.Equal(Area6, rec.dCylinder1Area, 9);
            // Supply 80 on the 28.274 bore, with the 0.95 and 2 factors, gives about 4297.7.
            Assert.Equal(0.95 * 80 * Area6 * 2, rec.dCylinder1TorqueCylinder, 6);
            // Stroke 4 times spring rate 100 with the same factors gives 760, the spring value the
            // warning test compares against.
            Assert.Equal(0.95 * 4 * 100 * 2, rec.dCylinder1TorqueSpringUncompressed, 6);
            Assert.Equal(0.95 * 100 * 8 * 2, rec.dCylinder1TorqueSpringCompressed, 6);
            // 4297.7 less the 1520 compressed spring torque leaves about 2777.7.
            Assert.Equal(0.95 * 80 * Area6 * 2 - 1520, rec.dTorqueCylinderNetWithSpring, 6);
            // (2261.9 - 600) * 0.7071 * 4 is about 4700.6; unlike the torques above it has no 0.95
            // factor.
            Assert.Equal((80 * Area6 - 100 * 6) * 0.7071 * 4, rec.dTorqueMaxRunning, 6);
            Assert.Equal(0, rec.dCylinder2Area);
            Assert.Equal(0, rec.iErrorID);
            Assert.Equal("", rec.sErrorMessage);

            // Fail open adds the control torque at 100 psi, without the auxiliary factor.
            rec = Run(Record(41, 10, 100, 2));
            // (50 + 200) * 1.2 * 0.9423 * 1.5 is about 424.0, taken at a 100 psi drop.
            Assert.Equal((0.5 * 100 + 200) * 1.2 * TempFactor100F * 1.5, rec.dTorqueControl100, 6);
            Assert.Equal(0, rec.iErrorID);
        }

        [Fact]
        public void TwoCylindersAddUp()
        {
            // Spring 200 puts the 100 and 60 rate springs together in cylinder 1 and the single
            // 100 rate spring in cylinder 2, both cylinders on the 6 inch bore.
            ValSpeQBelnetorActuatorSizingData rec = Run(Record(41, 20, 200, 1));
            double unc1 = 0.95 * (4 * 100 + 4 * 60) * 2, comp1 = 0.95 * (800 + 480) * 2;
            Assert.Equal(unc1, rec.dCylinder1TorqueSpringUncompressed, 6);
            Assert.Equal(comp1, rec.dCylinder1TorqueSpringCompressed, 6);
            // The run torque subtracts both springs' terms: (2261.9 - 960) * 0.7071 * 4.
            Assert.Equal((80 * Area6 - (100 * 6 + 60 * 6)) * 0.7071 * 4, rec.dCylinder1TorqueRun, 6);
            Assert.Equal(0.95 * 4 * 100 * 2, rec.dCylinder2TorqueSpringUncompressed, 6);
            // Totals sum the two cylinders: 1216 + 760 uncompressed, 2432 + 1520 compressed.
            Assert.Equal(unc1 + 760, rec.dTorqueSpringUncompressed, 6);
            Assert.Equal(comp1 + 1520, rec.dTorqueSpringCompressed, 6);
            Assert.Equal(2 * 0.95 * 80 * Area6 * 2, rec.dTorqueCylinderNet, 6);
            // 8595.4 - 2432 - 1520 leaves about 4643.4.
            Assert.Equal(2 * 0.95 * 80 * Area6 * 2 - comp1 - 1520, rec.dTorqueCylinderNetWithSpring, 6);
        }

        [Fact]
        public void DoubleActingHasNoSpringTorque()
        {
            // Model 42 is double acting on an 8 inch bore, area 16 pi, about 50.27.
            ValSpeQBelnetorActuatorSizingData rec = Run(Record(42, 30, 300, 1));
            double area8 = Math.PI * 16;
            Assert.Equal(0.95 * 80 * area8 * 2, rec.dTorqueCylinderNet, 6);
            Assert.Equal(80 * area8 * 0.7071 * 4, rec.dTorqueMaxRunning, 6);
            // Without springs the net-with-spring torque is reported as zero, not as the bare
            // cylinder torque.
            Assert.Equal(0, rec.dTorqueSpringCompressed);
            Assert.Equal(0, rec.dTorqueCylinderNetWithSpring);
            Assert.Equal(0, rec.iErrorID);
        }

        [Fact]
        public void ValveOnlyUsesTheSupplierAndSeat()
        {
            ValSpeQBelnetorActuatorSizingData rec = Record(0, 0, 0, 1);
            rec.iValveSupplierID = 3;                                    // TK: no temperature factor
            rec.iSeatTypeID = 19;
            rec = Run(rec);
            Assert.Equal(1.0, rec.dTempFactor);
            // Supplier 3 with seat 19 uses 0.4 * dP + 150 and 0.9 in place of 0.5, 200 and 1.2:
            // (80 + 150) * 0.9 = 207, times 1.375 is about 284.6.
            Assert.Equal((0.4 * 200 + 150) * 0.9 * 1.25 * 1.1, rec.dTorqueShutoff, 6);
            Assert.Equal((0.4 * 60 + 150) * 0.9 * 1.5 * 1.1, rec.dTorqueControl, 6);
            Assert.Equal(0, rec.dTorqueCylinderNet);
            Assert.Equal(0, rec.iErrorID);
        }

        [Fact]
        public void MissingInputsTakeTheirDefaults()
        {
            ValSpeQBelnetorActuatorSizingData rec = Record(41, 10, 100, 1);
            rec.iRatingClassID = 2;
            // With rating class 2 the zeroed shutoff and control drops come back as 740 and 370,
            // as the asserts below show.
            rec.dSupplyPressure = rec.dShutoffPressureDrop = rec.dControlPressureDrop = rec.dAtmPressure = 0;
            rec = Run(rec);
            Assert.Equal(125, rec.dSupplyPressure);
            Assert.Equal(301, rec.iCalibrationPressureUOM);
            Assert.Equal((0.5 * 740 + 200) * 1.2 * TempFactor100F * 1.25 * 1.1, rec.dTorqueShutoff, 6);
            Assert.Equal((0.5 * 370 + 200) * 1.2 * TempFactor100F * 1.5 * 1.1, rec.dTorqueControl, 6);
            // The defaulted supply drives the cylinder torque: 0.95 * 125 * 28.274 * 2 is about
            // 6715.
            Assert.Equal(0.95 * 125 * Area6 * 2, rec.dTorqueCylinderNet, 6);
        }

        [Fact]
        public void FirstFailingCheckGivesTheWarning()
        {
            // Both the spring (760) and the net torque fall short of a 6000 psi shutoff: the spring
            // check comes first.
            ValSpeQBelnetorActuatorSizingData rec = Record(41, 10, 100, 1);
            // Shutoff at 6000: 3200 * 1.2 * 0.9423 * 1.375 is about 4975, far above the 760
            // uncompressed spring.
            rec.dShutoffPressureDrop = 6000;
            rec = Run(rec);
            Assert.Equal(5325, rec.iErrorID);
            Assert.Equal("Fail close: uncompressed spring torque must exceed the metal seat shutoff and control torques", rec.sErrorMessage);

            // At 20 psig the net torque (1074 - 1520) fails while the spring passes.
            rec = Record(41, 10, 100, 1);
            // 0.95 * 20 * 28.274 * 2 is about 1074, below the 1520 compressed spring, so the net
            // check gives 5326.
            rec.dSupplyPressure = 20;
            Assert.Equal(5326, Run(rec).iErrorID);

            // Fail open with seat 19 at 6000 psi reports 5327, the third check.
            rec = Record(41, 10, 100, 2);
            rec.dShutoffPressureDrop = 6000;
            rec.iSeatTypeID = 19;
            Assert.Equal(5327, Run(rec).iErrorID);
        }
    }
}

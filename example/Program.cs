/*
 * Runs the library end to end from the command line. It builds one CCVCalc, points it at the
 * database given as the only argument and confirms that the database opens. It then calls each
 * calculation once on fixed sample inputs and prints the results and messages, reusing the same
 * calculator object for every call. It exits with 2 on bad usage, 1 when the database cannot be
 * opened and 0 otherwise.
 */
using System;
using System.Collections;
using CVCalc;
using static CalcCommon.CCalcCommon;
using static CVCalc.CCVCalc;

// Does the outside caller's part: opens the database named on the command line and runs each
// job of the library once on a small sample input.
class Program
{
    static int Main(string[] args)
    {
        // Exactly one argument is accepted; anything else prints the usage and returns 2.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <database file>");
            return 2;
        }
        CCVCalc calc = new CCVCalc();
        calc.SetDataSource(args[0]);
        // OpenDBConnection reports a failure as non-empty text rather than throwing.
        string err = calc.OpenDBConnection();
        if (err != "")
        {
            Console.Error.WriteLine("Cannot open " + args[0] + ": " + err);
            return 1;
        }
        // The connection was opened only to check the file; once closed again, each data call
        // opens and closes it for itself.
        calc.dataConn.Close();

        // Both samples share the valve, the pipe, a 10 bar(a) inlet and 20 C; they differ in fluid
        // id, state, flow and outlet pressure, 8 bar(a) for the gas and 6 bar(a) for the liquid.
        Sizing(calc, "Gas: air, TBall 4\" QTCV T1, 5000 kg/h, 10 -> 8 bara, 20 C", 1, FluidState.Gas, 5000, UOM.kgPerHr, 8);
        Sizing(calc, "Liquid: water, TBall 4\" QTCV T1, 100 m3/h, 10 -> 6 bara, 20 C", 3, FluidState.Liquid, 100, UOM.m3PerHr, 6);
        Actuator(calc);
        OutsideSizing(calc);
        OutsideActuator(calc);
        return 0;
    }

    static void Sizing(CCVCalc calc, string title, int fluidId, FluidState state, double flow, UOM flowUnits, double p2Bara)
    {
        // velUnits of m/s matches the unit printed for the outlet velocity below.
        SizingData sd = new SizingData { valveSeries = ValveSeries.TBall, trimType = TrimType.QTCV_T1, valveSizeId = 4, defaultCompViscFlag = true, velUnits = UOM.ms };
        sd.fluidData.fluidId = fluidId;
        sd.fluidData.fluidState = state;
        // The inlet and outlet pipes use the same size and schedule ids.
        sd.inletPipeData.sizeId = sd.outletPipeData.sizeId = 4;
        sd.inletPipeData.scheduleId = sd.outletPipeData.scheduleId = 40;
        // Atmospheric pressure for any gauge to absolute conversion during sizing.
        sd.atmPress.Assign(1.01325, UOM.bara);
        SizingCase c = new SizingCase();
        c.inletPress.Assign(10, UOM.bara);
        c.outletPress.Assign(p2Bara, UOM.bara);
        c.inletTemp.Assign(20, UOM.degC);
        c.flowRate.Assign(flow, flowUnits);
        c.vaporPress.Assign(0, UOM.bara);
        // A single operating case; DoSizing reads its cases from this ArrayList.
        sd.caseData = new ArrayList { c };

        // sd is passed by ref, and the messages come back as a new list through out.
        int ret = calc.DoSizing(ref sd, out CalcMessageList msgs);
        Console.WriteLine("DoSizing - " + title);
        Console.WriteLine($"  return {ret}, rated Cv {sd.valveRatedCv:F1}");
        // The results are read back from sd.caseData rather than from the local c set up above.
        c = (SizingCase)sd.caseData[0];
        Console.WriteLine($"  required Cv {c.cvTotal:F2}, {c.pctOpen:F1} % open ({c.degOpen:F1} deg), full-open flow {c.fullOpenFlow.value:F1}, full-open dP {c.fullOpenDP:F3} bar, {c.pctFlow:F1} % flow");
        // Liquids add the cavitation sigma figures and gases add the outlet Mach number.
        Console.WriteLine($"  outlet velocity {c.outletVelocity.value:F2} m/s, noise {c.noiseLevel.value:F1} dBA, choked {c.chokedFlow}" +
            (state == FluidState.Liquid ? $", sigma service {c.sigmaService:F2} / recommended {c.sigmaRecommended:F2}" : $", Mach {c.outletMach:F3}"));
        PrintMessages(msgs);
    }

    static void Actuator(CCVCalc calc)
    {
        ActuatorSizingInput input = new ActuatorSizingInput
        {
            valveSeries = ValveSeries.TBall, trimType = TrimType.QTCV_T1, valveSizeId = 4, ratingClassId = 1,
            actSeries = ActuatorSeries.RPSR, actType = ActuatorType.SpringReturnFailClosed, shutoffSafetyFactor = 1.0, controlSafetyFactor = 1.0,
        };
        // psid is the same unit id as psig, so the drop is a gauge-tagged value that only rescales
        // on conversion.
        input.maxDP.Assign(100, UOM.psid);
        input.temp.Assign(68, UOM.degF);
        input.supplyPress.Assign(80, UOM.psig);
        input.atmPress.Assign(14.7, UOM.psia);
        ActuatorSizingOutput output = calc.GetActuator(input, out CalcMessageList msgs);
        Console.WriteLine("GetActuator - RPSR spring return fail closed, 4\" class 150, 100 psid, 80 psig supply");
        Console.WriteLine($"  model {output.modelNumber}, bore {output.bore}, stroke {output.stroke}, spring {output.spring}");
        PrintMessages(msgs);
    }

    static void OutsideSizing(CCVCalc calc)
    {
        // The outside program's own ids: 77 TBall, 135 QTCV T1, 204 4" pipe, 1 schedule 40,
        // units 321 kg/h, 304 bara, 311 C, 331 m/s, 341 mm, 2 gas.
        ValSpeQBelnetorSizingData rec = new ValSpeQBelnetorSizingData
        {
            iInletPipeSizeID = 204, iInletPipeScheduleID = 1, dInletPipeOD = 114.3, dInletPipeWall = 6.02,
            iOutletPipeSizeID = 204, iOutletPipeScheduleID = 1, dOutletPipeOD = 114.3, dOutletPipeWall = 6.02,
            iValveModelID = 77, iTrimTypeID = 135, iValveInletSizeID = 204, iValveSizeID = 204,
            dFlowRate = 5000, dInletPressure = 10, dOutletPressure = 8, dInletTemp = 20, dAtmPressure = 1.01325,
            iCalcTypeID = 1, iFluidTypeID = 2, sFluidName = "AIR", dZ = 0.995, dMW = 28.97, dk = 1.4,
            dCritPress = 37.86, dCritTemp = -140.6, dViscosity = 0.018, dGf = 1.0,
            dMaxUserNoiseLevel = 85, dMaxUserLiquidVelocity = 10, dCvOversizeFactor = 1.0,
            iFlowUOM = 321, iPressureUOM = 304, iTempUOM = 311, iVelocityUOM = 331, iDepthUOM = 341,
            iViscosityUOM = 350, iPipeValveSizeUOM = 341, iAtmPressureUOM = 304,
        };
        // test takes rec before ValSpeQBelnetorSizing runs on rec, and is then handed to the
        // round-trip test.
        ValSpeQBelnetorSizingData test = rec;
        int ret = calc.ValSpeQBelnetorSizing(ref rec);
        Console.WriteLine("ValSpeQBelnetorSizing - the gas case above in the outside program's ids");
        Console.WriteLine($"  return {ret}, required Cv {rec.dRequiredCvTotal:F2}, {rec.dPctOpen:F1} % open, full-open flow {rec.dFullOpenFlow:F1} kg/h, noise {rec.dNoiseLevelDBA} dBA, xT {rec.dXt:F3}");
        Console.WriteLine($"  error id {rec.iErrorID} \"{rec.sErrorMessage}\"");

        ret = calc.ValSpeQBelnetorSizing_Test(ref test);
        // The test reports its echoed inputs in sErrorMessage, one per CRLF-separated line; the
        // printed count is one less than the number of pieces.
        string[] lines = test.sErrorMessage.Split("\r\n");
        Console.WriteLine("ValSpeQBelnetorSizing_Test - interop round trip");
        Console.WriteLine($"  return {ret}, {lines.Length - 1} inputs echoed (first: {lines[0]}), outputs set to {test.dRequiredCvTotal}");
    }

    static void OutsideActuator(CCVCalc calc)
    {
        // The inputs use the outside program's own ids and unit ids, as the sizing record above
        // does.
        ValSpeQBelnetorActuatorSizingData rec = new ValSpeQBelnetorActuatorSizingData
        {
            iValveSupplierID = 1, iValveSizeID = 4, iRatingClassID = 1, iSeatTypeID = 18, iAirActionID = 1,
            iActuatorModelID = 41, iActuatorSizeID = 10, iActuatorSpringID = 100,
            iPressureUOM = 301, iTempUOM = 310, iAtmPressureUOM = 302, iCalibrationPressureUOM = 301,
            dSupplyPressure = 80, dAtmPressure = 14.7, dTemperature = 100, dControlPressureDrop = 60, dShutoffPressureDrop = 200,
            dControlTorqueSafetyFactor = 1.5, dShutoffTorqueSafetyFactor = 1.25, dAuxiliarySafetyFactor = 1.1,
        };
        int ret = calc.ValSpeQBelnetorActuatorSizing(ref rec);
        Console.WriteLine("ValSpeQBelnetorActuatorSizing - Delta 4\" class 150 metal seat, RPSR fail close, 80 psig supply, 200/60 psi shutoff/control");
        Console.WriteLine($"  return {ret}, temperature factor {rec.dTempFactor:F4}, valve shutoff torque {rec.dTorqueShutoff:F1}, control torque {rec.dTorqueControl:F1}");
        Console.WriteLine($"  cylinder torque {rec.dTorqueCylinderNet:F1}, spring uncompressed {rec.dTorqueSpringUncompressed:F1} / compressed {rec.dTorqueSpringCompressed:F1}, net with spring {rec.dTorqueCylinderNetWithSpring:F1}, running {rec.dTorqueMaxRunning:F1}");
        Console.WriteLine($"  error id {rec.iErrorID} \"{rec.sErrorMessage}\"");
    }

    /// <summary>
    /// Writes each message of the list; a null msgParams prints no case text.
    /// </summary>
    static void PrintMessages(CalcMessageList msgs)
    {
        foreach (CalcMessage m in msgs.messages)
            Console.WriteLine($"  {(m.isError ? "error" : "warning")} {m.msgId} {(m.msgParams == null ? "" : "case " + string.Join(",", m.msgParams))} {m.msgText}");
    }
}

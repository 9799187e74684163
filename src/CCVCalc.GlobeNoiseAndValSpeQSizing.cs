/*
 * Turns sizing requests from an outside program into SizingData and writes the results back, and
 * holds globe valve gas noise and flow-factor helpers. ProcessValSpeQInput maps the request's IDs
 * and units into a SizingData with exactly one SizingCase. After the calculation,
 * ProcessValSpeQOutput clears the request's outputs, copies results from that first case, and gets
 * an error code via GetVSErrorID and its text via GetErrorMsgFromID. The noise and factor methods
 * read shared state from the inherited `work` object, and the lookups query through `dataConn`.
 */
#define _DEBUG_

using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using CalcCommon;

namespace CVCalc
{
    // Note that the .Net namespace, assembly, and class names must use (identical) "CVCalc" to
    // remain COM compatible with legacy VC API's
    public partial class CCVCalc : CCalcCommon, CVCalc.ICVCalc
    {
        #region Private Methods

        /// <summary>
        /// Predicts gas noise in dBA for a globe valve with a log formula chosen by trim type, then
        /// computes the Mach number at the valve outlet and in the downstream pipe. It reads trim
        /// type, c1, pipe noise factor, valve size, outlet pipe data and fluid data from `work`, so
        /// those must be set before the call.
        /// </summary>
        private NoiseCalcOutput CalcGasNoiseLevel_Globe(SizingCase sizeCase)
        {
            #region Variables

            NoiseCalcOutput noiseOut = new NoiseCalcOutput();
            // Both pressures are made absolute (psia) with work.atmPress, so gauge inputs give a
            // true ratio; a p1 of zero makes the ratio below divide by zero.
            double p1 = sizeCase.inletPress.ConvertTo(CCalcCommon.UOM.psia, work.atmPress).value;
            double p2 = sizeCase.outletPress.ConvertTo(CCalcCommon.UOM.psia, work.atmPress).value;
            double deltaP = p1 - p2;
            // For p2 between 0 and p1 this is a fraction from 0 to 1; for example, p1 = 100 psia
            // and p2 = 60 psia gives 0.4.
            double pressureRatio = deltaP / p1;
            // Every low-noise trim uses the ratio scaled by ten in its polynomial, so 0.4 becomes
            // 4; Linear and EqualPct keep the raw fraction for their power term.
            if (work.trimType != TrimType.Linear && work.trimType != TrimType.EqualPct)
                pressureRatio *= 10.0;

            double pipeNoiseFactor = work.pipeNoiseFactor;

            double Lpeo;
            double valveDiam;
            double outletPipeDiam;
            double Ts;
            double massFlow;
            #endregion Variables

            switch (work.trimType)
            {
                case TrimType.EqualPct:
                case TrimType.Linear:
                    {
                        // The tiny offset keeps Log10 finite when deltaP or the Cv product is zero
                        // (20·log10(1e-15) = -300). Example: deltaP 40, c1·Cv 50, ratio 0.4, pipe
                        // factor 10 gives 32.04 + 33.98 + 20.3·0.662 (13.44) − 10 − 3 ≈ 66.5 dBA.
                        Lpeo = 20.0 * Math.Log10(deltaP + 0.000000000000001) + 20.0 * Math.Log10(work.c1 * sizeCase.cvTotal + 0.000000000000001) + 20.3 * Math.Pow(pressureRatio, (0.45)) - pipeNoiseFactor - 3.0;

                        break;
                    }
                case TrimType.OneStage_EqualPct_LowNoise:
                    {
                        Lpeo = 20.0 * Math.Log10(deltaP + 0.000000000000001) + 20.0 * Math.Log10(work.c1 * sizeCase.cvTotal + 0.000000000000001) + (-0.005 * Math.Pow(pressureRatio, (5))) + (0.1212 * Math.Pow(pressureRatio, (4))) + (-1.0118 * Math.Pow(pressureRatio, (3))) + (3.8233 * Math.Pow(pressureRatio, (2))) + (-6.3115 * pressureRatio) - 0.56 - pipeNoiseFactor;

                        // Flow bands: above 70 % adds 4 dB, from 30 % to 70 % inclusive adds 2 dB,
                        // and below 30 % adds nothing; for example, pctFlow 70 fails gt(70) and
                        // passes gte(30), so it gets +2.
                        if (gt(sizeCase.pctFlow, 70.0))
                        {
                            Lpeo += 4;
                        }
                        else if (gte(sizeCase.pctFlow, 30.0))
                        {
                            Lpeo += 2;
                        }
                        break;
                    }
                case TrimType.OneStage_Linear_LowNoise:
                    {
                        // Uses the same polynomial as the one-stage equal-percentage trim, but
                        // with no flow-band adjustment after it.
                        Lpeo = 20.0 * Math.Log10(deltaP + 0.000000000000001) + 20.0 * Math.Log10(work.c1 * sizeCase.cvTotal + 0.000000000000001) + (-0.005 * Math.Pow(pressureRatio, (5))) + (0.1212 * Math.Pow(pressureRatio, (4))) + (-1.0118 * Math.Pow(pressureRatio, (3))) + (3.8233 * Math.Pow(pressureRatio, (2))) + (-6.3115 * pressureRatio) - 0.56 - pipeNoiseFactor;
                        break;
                    }
                case TrimType.TwoStage_EqualPct_LowNoise:
                case TrimType.TwoStage_Linear_LowNoise:
                    {
                        // Two-stage trims share one formula with a 19.5 weight on the Cv term and
                        // a smaller polynomial than the one-stage trims.
                        Lpeo = 20.0 * Math.Log10(deltaP + 0.000000000000001) + 19.5 * Math.Log10(work.c1 * sizeCase.cvTotal + 0.000000000000001) + (-0.0012 * Math.Pow(pressureRatio, (5))) + (0.0291 * Math.Pow(pressureRatio, (4))) + (-0.2601 * Math.Pow(pressureRatio, (3))) + (0.9444 * Math.Pow(pressureRatio, (2))) + (-1.4009 * pressureRatio) + 0.686 - pipeNoiseFactor;
                        break;
                    }
                case TrimType.ThreeStage_EqualPct_LowNoise:
                case TrimType.ThreeStage_Linear_LowNoise:
                    {
                        // Same as the two-stage formula with a further 5 dB taken off.
                        Lpeo = 20.0 * Math.Log10(deltaP + 0.000000000000001) + 19.5 * Math.Log10(work.c1 * sizeCase.cvTotal + 0.000000000000001) + (-0.0012 * Math.Pow(pressureRatio, (5))) + (0.0291 * Math.Pow(pressureRatio, (4))) + (-0.2601 * Math.Pow(pressureRatio, (3))) + (0.9444 * Math.Pow(pressureRatio, (2))) + (-1.4009 * pressureRatio) + 0.686 - pipeNoiseFactor - 5.0;
                        break;
                    }
                default:
                    // Any trim type not listed gets 0 dBA, but the Mach numbers below are still
                    // computed.
                    Lpeo = 0.0;
                    break;
            }
            noiseOut.noiseLevel.Assign(Lpeo, CCalcCommon.UOM.dBA);

            //calculate pipe id's in meters for use in mach number formulas
            TValue tmp = new TValue();

            // Valve and outlet pipe sizes start in mm and are converted to meters, so the flow
            // areas below are in m².
            tmp.value = GetSizeIdData(work.valveSizeId).size_mm;
            tmp.uomId = (int)CCalcCommon.UOM.mm;
            valveDiam = tmp.ConvertTo(CCalcCommon.UOM.m).value;

            tmp = new TValue();
            tmp.value = work.outletPipeData.size_mm;
            tmp.uomId = (int)CCalcCommon.UOM.mm;
            outletPipeDiam = tmp.ConvertTo(CCalcCommon.UOM.m).value;

            // Flow is converted to mass flow in kg/s as a gas, using the case density for
            // volumetric units.
            massFlow = sizeCase.flowRate.ConvertTo(CalcCommon.CCalcCommon.UOM.kgPerSec, sizeCase.density, CalcCommon.CCalcCommon.FluidState.Gas).value;

            // kPa absolute times 1000 gives Pa; only the outlet/inlet ratio of these two values is
            // used, so the common factor cancels out.
            double inletPresAbs = sizeCase.inletPress.ConvertTo(CalcCommon.CCalcCommon.UOM.kPaa, work.atmPress).value * 1000;

            double outletPresAbs = sizeCase.outletPress.ConvertTo(CalcCommon.CCalcCommon.UOM.kPaa, work.atmPress).value * 1000;

            Ts = sizeCase.inletTemp.ConvertTo(CalcCommon.CCalcCommon.UOM.degK).value;

            double density = sizeCase.density.actual.ConvertTo(CalcCommon.CCalcCommon.UOM.kgm3).value;

            // This is the universal gas constant in J/(kmol·K); dividing by molecular weight
            // (kg/kmol) gives the specific gas constant.
            double R = 8314; // kg * m^2 / s^2 * K * kmole

            double kratio = work.fluidData.specHtRatio;

            double molweight = work.fluidData.molWt;

            // Scales inlet density by p2/p1, which assumes the temperature stays the same; for
            // example, 10 kg/m³ at 700 kPa inlet and 350 kPa outlet gives 5 kg/m³.
            double outletDensity = (density * outletPresAbs) / inletPresAbs;

            // Sound speed is √(kRT/M), taken at inlet temperature; for example, k 1.4, T 300 K and
            // M 28.97 give about 347 m/s.
            double soundSpeed = Math.Sqrt((kratio * R * Ts) / molweight);

            // Mach = ṁ / (πd²/4 · ρ · c); for example, 1 kg/s through d = 0.1 m (area 0.007854 m²)
            // at 5 kg/m³ and 347 m/s gives about 0.073.
            double outletMach = (4 * massFlow) / (Math.PI * valveDiam * valveDiam * outletDensity * soundSpeed);

            // The downstream pipe uses the same outlet density and sound speed, so only the
            // diameter differs; a larger pipe gives a lower Mach number.
            double downstreamPipeMach = (4 * massFlow) / (Math.PI * outletPipeDiam * outletPipeDiam * outletDensity * soundSpeed);

            noiseOut.outletMach = outletMach;
            noiseOut.downstreamPipeMach = downstreamPipeMach;

            return noiseOut;
        }

        /// <summary>
        /// Reads NOISE_FACTOR for one pipe size and schedule pair. Only the first row is used. No
        /// row or an empty value gives 0. The finally block clears and disposes the table even if
        /// the conversion throws.
        /// </summary>
        private double GetPipeNoiseFactor(int pipeSizeID, int pipeScheduleId)
        {
            double dFactor = 0.0;
            string sql = "SELECT NOISE_FACTOR FROM PIPE_NOISE_REDUCTION_FACTOR_S WHERE (PIPE_SIZE_ID = " + pipeSizeID + ") AND (PIPE_SCHEDULE_ID = " + pipeScheduleId + ");";
            DataTable dt = GetDataTable(dataConn, sql);
            try
            {
                if (dt.Rows.Count > 0)
                {
                    dFactor = (dt.Rows[0][0].ToString() == "") ? 0 : Convert.ToDouble(dt.Rows[0][0].ToString());
                }
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return dFactor;
        }

        // Calculate the outlet flow regime factor and drag coefficient factor for throttling valves
        private void CalcNoiseFactors41K(TrimType trimType, double reqCv, double ratedCv, double p1, double p2, out double fd, out double pn)
        {
            // Fd was moved to a database table - temp fix to retrieve fromm there
            double holes_per_cvs = 0.0;
            // Both values stay 0 when the table is null, has no rows, or holds an empty string in
            // the column; only the first row is read.
            double ld = 0.0;
            if (work.dtHolesPerCvData != null)
            {
                if (work.dtHolesPerCvData.Rows.Count > 0)
                {
                    if (work.dtHolesPerCvData.Rows[0]["HOLES_PER_CV"].ToString() != "")
                        holes_per_cvs = Convert.ToDouble(work.dtHolesPerCvData.Rows[0]["HOLES_PER_CV"].ToString());
                    if (work.dtHolesPerCvData.Rows[0]["LD"].ToString() != "")
                        ld = Convert.ToDouble(work.dtHolesPerCvData.Rows[0]["LD"].ToString());
                }
            }

            // For two-stage trims this forms √((0.6·p1/p2)² + 1), the same expression CalcCn41K
            // multiplies by Cv; the result is local to this block.
            if (trimType == TrimType.TwoStage_Linear_LowNoise || trimType == TrimType.TwoStage_EqualPct_LowNoise)
            {
                double sc = 0.6 * (p1 / p2);
                sc = Math.Sqrt(sc * sc + 1);
            }

            double cvd = Math.Pow(reqCv / ratedCv, 0.21);
            // Both outputs are set to 0.0 on every path, so callers get zeros whatever the inputs
            // and table values are.
            fd = 0.0;

            pn = 0.0;
        }

        /// <summary>
        /// Returns cv·√((0.6·p1/p2)² + 1). Example: p1 200 and p2 100 give 1.2, then √2.44 ≈ 1.562,
        /// so cv 100 gives cn ≈ 156.2. A p2 of zero gives infinity.
        /// </summary>
        private double CalcCn41K(double p1, double p2, double cv)
        {
            double tmp = 0.6 * p1 / p2;
            return Math.Sqrt(tmp * tmp + 1) * cv;
        }

        /// <summary>
        /// Picks the pressure pn from the ratio p1/p2. At 2 or above it uses the 1.155 root-sum
        /// form, or p1·cv/cn once the result would reach 2·p2. Below 2 it scales the difference of
        /// squares by (cv/cn)². The first block's result only sets tst, and the chained branches
        /// then recompute pn.
        /// </summary>
        private double CalcPn41K(double p1, double p2, double cv, double cn)
        {
            double pn = 0.0;
            double ratio = p1 / p2;

            if (gte(ratio, 2.0))
            {
                // Example: p1 300, p2 100, cv 100, cn 205.9 give p1·cv/(1.155·cn) ≈ 126.2, then
                // √(15920 + 10000) ≈ 161.0, which is below 200, so the root form stays.
                pn = Math.Sqrt(Math.Pow(p1 * cv / (1.155 * cn), 2) + Math.Pow(p2, 2));
                if (gte(pn, 2 * p2))
                {
                    pn = p1 * (cv / cn);
                }
            }
            double tst = pn / p2;
            if (gte(ratio, 2.0) && lt(tst, 2.0))
            {
                pn = Math.Sqrt(Math.Pow(p1 * cv / (1.155 * cn), 2) + Math.Pow(p2, 2));
            }
            else if (gte(ratio, 2.0) && gte(tst, 2.0))
            {
                pn = p1 * (cv / cn);
            }
            else if (lt(ratio, 2))
            {
                // Example: p1 150, p2 100, cv 100, cn 134.5 give (cv/cn)² ≈ 0.553, then
                // √(0.553·12500 + 10000) ≈ 130.0, which lies between p2 and p1.
                pn = Math.Sqrt(Math.Pow(cv / cn, 2) * (Math.Pow(p1, 2) - Math.Pow(p2, 2)) + Math.Pow(p2, 2));
            }

            return pn;
        }

        private double CalcRhon41K(double p1, double pn, double rho1)
        {
            // Scales density linearly with pressure; for example, rho1 8 at p1 300 and pn 161
            // gives about 4.29.
            return rho1 * (pn / p1);
        }

        /// <summary>
        /// Sets fd to 1/√(reqCv·holesPerCv), capped by 0.157·(reqCv/ratedCv)^0.21. If the cap
        /// applies, it returns at once and leaves the caller's fl unchanged, because fl is passed
        /// by ref. Otherwise fl becomes 0.9 − 0.06·LD, with a floor of 0.66.
        /// </summary>
        private void CalcFdFl41K(double reqCv, double ratedCv, out double fd, ref double fl)
        {
            fd = 0;

            // Fd was moved to a database table - temp fix to retrieve fromm there
            double holes_per_cvs = 1.0;
            double ld = 1.0;
            // Without table data both factors default to 1.0. An empty column gives 0 instead, and
            // a holes value of 0 makes fd infinite, so the cap below always applies.
            if (work.dtHolesPerCvData != null)
            {
                if (work.dtHolesPerCvData.Rows.Count > 0)
                {
                    holes_per_cvs = (work.dtHolesPerCvData.Rows[0]["HOLES_PER_CV"].ToString() == "") ? 0 : Convert.ToDouble(work.dtHolesPerCvData.Rows[0]["HOLES_PER_CV"].ToString());
                    ld = (work.dtHolesPerCvData.Rows[0]["LD"].ToString() == "") ? 0 : Convert.ToDouble(work.dtHolesPerCvData.Rows[0]["LD"].ToString());
                }
            }

            fd = 1 / Math.Sqrt(reqCv * holes_per_cvs);
            double tst = 0.157 * Math.Pow(reqCv / ratedCv, 0.21);
            // Example: reqCv 100, holes 1 give fd 0.1. With ratedCv 200, tst = 0.157·0.5^0.21 ≈
            // 0.136, so fd stays 0.1 and the method goes on to set fl.
            if (gt(fd, tst))
            {
                fd = tst;
                return;
            }

            // Example: LD 2 gives 0.78. LD 5 gives 0.60, which is raised to the 0.66 floor.
            double fdFactor = 0.9 - 0.06 * ld;
            if (lt(fdFactor, 0.66))
                fdFactor = 0.66;

            fl = fdFactor;

        }

        private void InitDebug(bool append = false)
        {
        }

        /// <summary>
        /// Builds a SizingData with one case from the outside program's request. It maps each
        /// outside ID to this program's ID with VSIDToCVRID, and attaches each numeric input to its
        /// mapped unit.
        /// </summary>
        private SizingData ProcessValSpeQInput(ValSpeQBelnetorSizingData vsdata)
        {
            SizingData sizeData = new SizingData();

            sizeData.caseData = new ArrayList();

            sizeData.valveSeries = (ValveSeries)VSIDToCVRID(vsdata.iValveModelID, IDType.ValModel);

            // Equal inlet and valve size IDs mean a full-port valve; otherwise a reduced-port
            // table lookup decides the size (see ProcessValSpeQValveSize).
            sizeData.valveSizeId = ProcessValSpeQValveSize(vsdata.iValveInletSizeID, vsdata.iValveSizeID);
            sizeData.trimType = (TrimType)VSIDToCVRID(vsdata.iTrimTypeID, IDType.TrimType);
            sizeData.bodyMatId = 0;
            sizeData.ratingClassId = 0;
            sizeData.iecTrimTypeId = GetIECTrimType(vsdata.iTrimTypeID);
            sizeData.vsCalcTypeId = vsdata.iCalcTypeID;

            // These size and schedule IDs are set only to feed GetPipeData below, which replaces
            // the whole pipe data objects.
            sizeData.inletPipeData.sizeId = VSIDToCVRID(vsdata.iInletPipeSizeID, IDType.PipeSize);
            sizeData.inletPipeData.scheduleId = VSIDToCVRID(vsdata.iInletPipeScheduleID, IDType.PipeSchedule);

            sizeData.outletPipeData.sizeId = VSIDToCVRID(vsdata.iOutletPipeSizeID, IDType.PipeSize);
            sizeData.outletPipeData.scheduleId = VSIDToCVRID(vsdata.iOutletPipeScheduleID, IDType.PipeSchedule);

            // Length units must be mapped before the pipe sizes are converted and before the
            // user's OD and wall values are attached.
            sizeData.lengthUnits = (CalcCommon.CCalcCommon.UOM)VSIDToCVRID(vsdata.iPipeValveSizeUOM, IDType.UOM);

            sizeData.inletPipeData = GetPipeData(sizeData.inletPipeData.sizeId, sizeData.inletPipeData.scheduleId);
            sizeData.outletPipeData = GetPipeData(sizeData.outletPipeData.sizeId, sizeData.outletPipeData.scheduleId);

            sizeData.inletPipeData.size = sizeData.inletPipeData.size.ConvertTo(sizeData.lengthUnits);

            // User OD and wall are assigned after GetPipeData, so they override table values; ID
            // is OD − 2·wall, for example 4.5 − 2·0.237 = 4.026.
            sizeData.inletPipeData.od.Assign(vsdata.dInletPipeOD, sizeData.lengthUnits);
            sizeData.inletPipeData.wallThickness.Assign(vsdata.dInletPipeWall, sizeData.lengthUnits);
            sizeData.inletPipeData.id.Assign((vsdata.dInletPipeOD - (vsdata.dInletPipeWall * 2.0)), sizeData.lengthUnits);

            sizeData.outletPipeData.size = sizeData.outletPipeData.size.ConvertTo(sizeData.lengthUnits);

            sizeData.outletPipeData.od.Assign(vsdata.dOutletPipeOD, sizeData.lengthUnits);
            sizeData.outletPipeData.wallThickness.Assign(vsdata.dOutletPipeWall, sizeData.lengthUnits);
            sizeData.outletPipeData.id.Assign((vsdata.dOutletPipeOD - (vsdata.dOutletPipeWall * 2.0)), sizeData.lengthUnits);

            CCalcCommon.UOM pressureUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iPressureUOM, IDType.UOM);
            CCalcCommon.UOM tempUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iTempUOM, IDType.UOM);
            CCalcCommon.UOM flowUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iFlowUOM, IDType.UOM);
            CCalcCommon.UOM velUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iVelocityUOM, IDType.UOM);
            // Vapor and critical pressures are absolute, so they take the absolute form of the
            // request's pressure unit, not the unit itself.
            CCalcCommon.UOM absPressureUnits = CalcCommon.CCalcCommon.GetAbsolutePressureUOM(pressureUnits);
            CCalcCommon.UOM depthUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iDepthUOM, IDType.UOM);
            CCalcCommon.UOM viscUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iViscosityUOM, IDType.UOM);
            CCalcCommon.UOM atmPressUnits = (CCalcCommon.UOM)VSIDToCVRID(vsdata.iAtmPressureUOM, IDType.UOM);

            sizeData.fluidData = new FluidData();
            // Load user defined data into the fluid object
            sizeData.fluidData.fluidId = 0;
            // Fluid properties come straight from the request rather than a fluid table, which the
            // fluidId of 0 above goes with.
            sizeData.fluidData.fluidState = (CalcCommon.CCalcCommon.FluidState)VSIDToCVRID(vsdata.iFluidTypeID, IDType.FluidState);
            sizeData.fluidData.molWt = vsdata.dMW;
            sizeData.fluidData.specGrav = vsdata.dGf;
            sizeData.fluidData.specHtRatio = vsdata.dk;
            sizeData.fluidData.vaporPress.Assign(vsdata.dVaporPressure, absPressureUnits);
            sizeData.fluidData.critPress.Assign(vsdata.dCritPress, absPressureUnits);
            sizeData.fluidData.critTemp.Assign(vsdata.dCritTemp, tempUnits);
            // Calculate Fb or use the one provided
            sizeData.fluidData.fb = CalcFb_ValSpeQ(vsdata.dFb, vsdata.sFluidName, sizeData.iecTrimTypeId);

            sizeData.maxUserNoiseLevel.Assign(vsdata.dMaxUserNoiseLevel, CalcCommon.CCalcCommon.UOM.dBA);
            sizeData.maxUserLiquidVelocity.Assign(vsdata.dMaxUserLiquidVelocity, velUnits);
            sizeData.cvOversizeFactor = vsdata.dCvOversizeFactor;

            sizeData.buriedDepth.Assign(vsdata.dBuriedDepth, depthUnits);

            sizeData.defaultCompViscFlag = false;
            sizeData.defaultVaporPressFlag = false;
            // Only the value 1 turns on pressure-drop input; any other value, including other
            // non-zero values, means an outlet pressure was given.
            sizeData.inputDeltaP = vsdata.iEnterPressureDrop == 1;

            // Effects the way that sonic and other critical flow conditions are handled
            sizeData.attenujet = CheckVSTrimForAttenujet(vsdata.iTrimTypeID);

            sizeData.inputPctOpen = false;

            sizeData.velUnits = velUnits;

            SizingCase sizeCase = new SizingCase();

            sizeCase.inletPress.Assign(vsdata.dInletPressure, pressureUnits);

            // Inlet, outlet and drop are kept in the same pressure unit, so raw subtraction is
            // consistent; for example, inlet 100 with drop 30 gives outlet 70.
            if (sizeData.inputDeltaP)
            {
                sizeCase.deltaP = vsdata.dPressureDrop;
                sizeCase.outletPress.Assign((sizeCase.inletPress.value - sizeCase.deltaP), pressureUnits);
            }
            else
            {
                sizeCase.outletPress.Assign(vsdata.dOutletPressure, pressureUnits);
                sizeCase.deltaP = sizeCase.inletPress.value - sizeCase.outletPress.value;
            }

            sizeCase.inletTemp.Assign(vsdata.dInletTemp, tempUnits);
            sizeCase.flowRate.Assign(vsdata.dFlowRate, flowUnits);
            sizeCase.compressibility = vsdata.dZ;
            sizeCase.viscosity.Assign(vsdata.dViscosity, viscUnits);
            sizeCase.vaporPress.Assign(vsdata.dVaporPressure, absPressureUnits);
            // Atmospheric pressure belongs to SizingData, not the case; later conversions from
            // gauge to absolute depend on it.
            sizeData.atmPress.Assign(vsdata.dAtmPressure, atmPressUnits);

            // The request always yields exactly one case, and ProcessValSpeQOutput reads only case
            // 0.
            sizeData.caseData.Add(sizeCase);

            return sizeData;
        }

        /// <summary>
        /// Returns true only for the four listed trim codes; any other code, including unknown
        /// ones, returns false.
        /// </summary>
        private bool CheckVSTrimForAttenujet(int vsTrim)
        {
            bool flag = false;

            switch (vsTrim)
            {
                case (int)VSTrimType.QTCV_T1_AJ:
                case (int)VSTrimType.QTCV_T2_AJ:
                case (int)VSTrimType.QTCV_T3_AJ:
                case (int)VSTrimType.QTCV_T4_AJ:
                    flag = true;
                    break;
            }

            return flag;
        }

        /// <summary>
        /// Resets the outputs before they are filled, so a field left unset by the calculation does
        /// not carry a value from an earlier request.
        /// </summary>
        private void ClearVSOutputs(ref ValSpeQBelnetorSizingData vsdata)
        {
            vsdata.dPressureDrop = 0.0;
            vsdata.dOutletPressure = 0.0;
            vsdata.dValveRatedCv = 0.0;
            vsdata.dAttenujetRatedCv = 0.0;
            vsdata.dOverallRatedCv = 0.0;
            vsdata.dRequiredCvTotal = 0.0;
            vsdata.dDegreesOpen = 0.0;
            vsdata.dPctOpen = 0.0;
            vsdata.dPctFlow = 0.0;
            vsdata.dFullOpenFlow = 0.0;
            vsdata.dNoiseLevelDBA = 0.0;
            vsdata.dOutletVelocity = 0.0;
            vsdata.dDownstreamVelocity = 0.0;
            vsdata.dOutletMach = 0.0;
            vsdata.dDownstreamMach = 0.0;
            vsdata.dSigmaService = 0.0;
            vsdata.dSigmaRecommended = 0.0;
            vsdata.dFL = 0.0;
            vsdata.dFb = 0.0;
            vsdata.dSonicDiameter = 0.0;
            vsdata.dSonicDiameter3rd = 0.0;
            vsdata.dCriticalFL = 0.0;
            vsdata.dMaxLiquidVelocityDiameter = 0.0;
            vsdata.iFlowStateID = 0;
            vsdata.dXt = 0.0;
            vsdata.iErrorID = 0;
            vsdata.sErrorMessage = "";
            return;
        }

        private void ProcessValSpeQOutput(ref ValSpeQBelnetorSizingData vsdata, SizingData sizeData)
        {
            ClearVSOutputs(ref vsdata);

            // With a null or empty case list, a fresh SizingCase supplies the values, so output
            // still goes ahead.
            SizingCase sizeCase = (sizeData.caseData == null || sizeData.caseData.Count <= 0) ? new SizingCase() : (SizingCase)sizeData.caseData[0];

            vsdata.dPressureDrop = CheckIsNaN(sizeCase.deltaP);
            vsdata.dOutletPressure = CheckIsNaN(sizeCase.outletPress.value);
            vsdata.dValveRatedCv = CheckIsNaN(sizeData.valveRatedCv);
            vsdata.dAttenujetRatedCv = CheckIsNaN(sizeData.attenujetRatedCv);
            vsdata.dOverallRatedCv = CheckIsNaN(sizeData.overallCv);
            vsdata.dRequiredCvTotal = CheckIsNaN(sizeCase.cvTotal);
            vsdata.dDegreesOpen = CheckIsNaN(sizeCase.degOpen);
            vsdata.dPctOpen = CheckIsNaN(sizeCase.pctOpen);
            vsdata.dPctFlow = CheckIsNaN(sizeCase.pctFlow);
            vsdata.dFullOpenFlow = CheckIsNaN(sizeCase.fullOpenFlow.value);
            vsdata.dFullOpenDP = CheckIsNaN(sizeCase.fullOpenDP);
            vsdata.dNoiseLevelDBA = CheckIsNaN(sizeCase.noiseLevel.value);
            // A noise level of exactly 0 stays 0, and any other value below 40 is raised to 40;
            // for example, 35.7 becomes 40.
            if (!eq(vsdata.dNoiseLevelDBA, 0.0) && lt(vsdata.dNoiseLevelDBA, 40.0))
            {
                vsdata.dNoiseLevelDBA = 40.0;
            }
            vsdata.dOutletVelocity = CheckIsNaN(sizeCase.outletVelocity.value);
            vsdata.dDownstreamVelocity = CheckIsNaN(sizeCase.downstreamPipeVelocity.value);
            vsdata.dOutletMach = CheckIsNaN(sizeCase.outletMach);
            vsdata.dDownstreamMach = CheckIsNaN(sizeCase.downstreamPipeMach);
            vsdata.dSigmaService = CheckIsNaN(sizeCase.sigmaService);
            vsdata.dSigmaRecommended = CheckIsNaN(sizeCase.sigmaRecommended);
            vsdata.dFL = CheckIsNaN(sizeCase.valveFL);
            vsdata.dFb = CheckIsNaN(sizeData.fluidData.fb);
            vsdata.dSonicDiameter = CheckIsNaN(sizeCase.sonicDiameter.value);
            vsdata.dSonicDiameter3rd = CheckIsNaN(sizeCase.sonicDiameter3rd.value);
            vsdata.dCriticalFL = CheckIsNaN(sizeCase.criticalFL);
            vsdata.dMaxLiquidVelocityDiameter = CheckIsNaN(sizeCase.maxLiquidVelocityDiameter.value);
            //This is done solely for matching Belnetor Telecon
            vsdata.dNoiseLevelDBA = Math.Truncate(vsdata.dNoiseLevelDBA);
            vsdata.iFlowStateID = sizeCase.flowStateId;
            vsdata.dXt = CheckIsNaN(sizeCase.xt);

            // We use this new method to find appropriate Belnetor communication codes - the errors have changed and are all global
            vsdata.iErrorID = GetVSErrorID();

            // This seperate call is here to allow a method of fetching the text messages, it should be changed so that the text 
            // messages are returned at the related point as the serial error code in the previous steps, but this is not the
            // desire atm, as things change - I have reverted back to the old style of display
            vsdata.sErrorMessage = (vsdata.iErrorID == 0) ? "" : this.GetErrorMsgFromID(vsdata.iErrorID);

            return;
        }

        /// <summary>
        /// Joins the message IDs of all errors, then all warnings, into a comma list (for example,
        /// "12,7"). It asks the database for the outside code ranked first by severity and then by
        /// rank. It returns 0 when there are no messages or no matching row.
        /// </summary>
        private int GetVSErrorID()
        {
            // Go through the list of errors and warnings, contatenate together into one interger list based on
            // the error id
            string strErrId = "";

            // Get the error and warning ids associated with the calc - these are all different now and are global
            // as opposed to table specific, such that I've changed the method and the sql
            // The new error ERROR_M will store all of the error no's for Belnetor, however the IDs will differ from the
            // Belnetor table index - the semantics of error numbers are difficult in storing these errors too
            System.Collections.ArrayList errWarBothList = new ArrayList();

            // Get Errors
            if (work.msgList.HasErrors())
            {
                errWarBothList.AddRange(work.msgList.GetErrors());
            }

            // Get Warnings
            if (work.msgList.HasWarnings())
            {
                errWarBothList.AddRange(work.msgList.GetWarnings());
            }

            // Returning before the query also avoids building an empty IN () list.
            if (errWarBothList.Count == 0)
                return 0;

            foreach (CalcCommon.CCalcCommon.CalcMessage msg in errWarBothList)
            {
                if (strErrId != "")
                {
                    strErrId += ",";
                }
                strErrId += msg.msgId;
            }

            // Having gathered the id's as a comma serarated list, create a sql statement to fetch the valspeq id which is actually
            // populated in the ERROR_M table
            string strSql = "SELECT VALSPEQ_ID, ERROR_RANK, SEVERITY_ID FROM BELNETOR_ERROR_MSG_M B, ERROR_M V WHERE B.VALSPEQ_ID = V.ERROR_NO AND ERROR_MSG_ID IN (" + strErrId + ") ORDER BY SEVERITY_ID, ERROR_RANK;";

            // It is read into the DataTable object's Dataview class as an object array container
            // cast and return element 0
            object valspeErrCode = GetScalar(dataConn, strSql) ?? 0;

            // A null scalar has already become 0 through the ?? above, so only a found code or 0
            // reaches this cast.
            return (int)valspeErrCode;
        }

        /// <summary>
        /// The table and key column both depend on bValSpeQSizing, so the same ID can give
        /// different text in the two modes.
        /// </summary>
        private string GetErrorMsgFromID(int id)
        {
            if (id == 0)
                return "";

            // Select specific table by type of serial - ValSpeQ or VC
            string strTbl = this.bValSpeQSizing ? "BELNETOR_ERROR_MSG_M" : "ERROR_MSG_M";
            // The outside program's tables are keyed by its own code, VALSPEQ_ID. With an ID of 0
            // there is no query. Any other ID with no row yields whatever ConvertToString gives
            // for a null scalar, before the prefix is stripped.
            string strSql = "SELECT ERROR_MSG_REF FROM " + strTbl + " WHERE " + (this.bValSpeQSizing ? "VALSPEQ_ID" : "ERROR_MSG_ID") + " = " + id;

            // First convert to string, then remove the CASE prefix from the string
            return ConvertToString(GetScalar(dataConn, strSql)).Replace("CASE %0: ", "");
        }

        /// <summary>
        /// Lists the request inputs as one "name=value" line each, ended by CRLF, for debug
        /// display; numbers are formatted by ToString with the current culture.
        /// </summary>
        private string TestVSInputs(ValSpeQBelnetorSizingData vsdata)
        {
            string strVSDebugData = "";
            strVSDebugData = strVSDebugData + "iInletPipeSizeID=" + vsdata.iInletPipeSizeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iInletPipeScheduleID=" + vsdata.iInletPipeScheduleID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dInletPipeOD=" + vsdata.dInletPipeOD.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dInletPipeWall=" + vsdata.dInletPipeWall.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iOutletPipeSizeID=" + vsdata.iOutletPipeSizeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iOutletPipeScheduleID=" + vsdata.iOutletPipeScheduleID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dOutletPipeOD=" + vsdata.dOutletPipeOD.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dOutletPipeWall=" + vsdata.dOutletPipeWall.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iValveModelID=" + vsdata.iValveModelID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iTrimTypeID=" + vsdata.iTrimTypeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iValveInletSizeID=" + vsdata.iValveInletSizeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dValveInletSize=" + vsdata.dValveInletSize.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iValveOutletSizeID=" + vsdata.iValveOutletSizeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dValveOutletSize=" + vsdata.dValveOutletSize.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iValveSizeID=" + vsdata.iValveSizeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dFlowRate=" + vsdata.dFlowRate.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dInletPressure=" + vsdata.dInletPressure.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dOutletPressure=" + vsdata.dOutletPressure.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dPressureDrop=" + vsdata.dPressureDrop.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dInletTemp=" + vsdata.dInletTemp.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dVaporPressure=" + vsdata.dVaporPressure.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dBuriedDepth=" + vsdata.dBuriedDepth.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "bEnterPressureDrop=" + vsdata.iEnterPressureDrop.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iFluidTypeID=" + vsdata.iFluidTypeID.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dZ=" + vsdata.dZ.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dMW=" + vsdata.dMW.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dk=" + vsdata.dk.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dCritPress=" + vsdata.dCritPress.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dCritTemp=" + vsdata.dCritTemp.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dViscosity=" + vsdata.dViscosity.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dGf=" + vsdata.dGf.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "dFb=" + vsdata.dFb.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iFlowUOM=" + vsdata.iFlowUOM.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iPressureUOM=" + vsdata.iPressureUOM.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iTempUOM=" + vsdata.iTempUOM.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iVelocityUOM=" + vsdata.iVelocityUOM.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iDepthUOM=" + vsdata.iDepthUOM.ToString() + "\r\n";
            strVSDebugData = strVSDebugData + "iViscosityUOM=" + vsdata.iViscosityUOM.ToString() + "\r\n";
            return strVSDebugData;
        }

        /// <summary>
        /// Sets these outputs to 1, including iErrorID; outputs not listed keep their current
        /// values.
        /// </summary>
        private void SetVSTestOutputs(ref ValSpeQBelnetorSizingData vsdata)
        {
            vsdata.dValveRatedCv = 1;
            vsdata.dAttenujetRatedCv = 1;
            vsdata.dOverallRatedCv = 1;
            vsdata.dRequiredCvTotal = 1;
            vsdata.dDegreesOpen = 1;
            vsdata.dPctOpen = 1;
            vsdata.dPctFlow = 1;
            vsdata.dFullOpenFlow = 1;
            vsdata.dNoiseLevelDBA = 1;
            vsdata.dOutletVelocity = 1;
            vsdata.dDownstreamVelocity = 1;
            vsdata.dOutletMach = 1;
            vsdata.dDownstreamMach = 1;
            vsdata.dSigmaService = 1;
            vsdata.dSigmaRecommended = 1;
            vsdata.iErrorID = 1;
            return;
        }

        /// <summary>
        /// A request whose inlet and valve sizes match maps straight through the pipe-size ID
        /// table. A reduced-port pair looks up a mapped ID instead. A pair with no row gives 0.
        /// </summary>
        private int ProcessValSpeQValveSize(int aiValveInletSizeID, int aiValveSizeID)
        {
            int valveSizeID = 0;
            if (aiValveInletSizeID == aiValveSizeID)
            {
                valveSizeID = VSIDToCVRID(aiValveSizeID, IDType.PipeSize);
            }
            else
            {
                string strSql = "SELECT CVRSPEQ_ID FROM BELNETOR_VALSPEQ_REDUCED_PORT_MAP WHERE VALSPEQ_INLET_SIZE_ID = " + aiValveInletSizeID + " AND VALSPEQ_VALVE_SIZE_ID = " + aiValveSizeID;
                valveSizeID = (int)(GetScalar(dataConn, strSql) ?? 0);
            }
            return valveSizeID;
        }

        #endregion Private Methods
    }
}

/*
 * Sizes a control valve for gas or liquid service and estimates the noise it makes. GasSizing and
 * LiquidSizing each solve for whichever of Cv, flow or pressure drop the input's calcType names,
 * working in psia and scfh or gpm, and then convert the result back to the caller's units. Gas
 * noise flows from CalcNoiseLevel_New, which gathers SI inputs and valve factors, into getNoise,
 * which uses regimeCalcs to pick the jet regime and sums A-weighted levels across frequency bands
 * read by GetNoiseArrays. T ball valves add an attenuation that CalcNoiseAttenuation builds from a
 * table using CalcXYFactor, and CalcLiqNoiseLevel feeds DoLiqNoiseCalcs for liquids. Fluid, valve,
 * pipe and table data all come from the shared work object.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CVCalc
{
    /// <summary>
    /// This is a class to perform the CVCalc calculations
    /// </summary>
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        /// <summary>
        /// this function runs the gas sizing calculations
        /// </summary>
        private SizingOutput GasSizing(SizingInput input)
        {
            SizingOutput output = new SizingOutput();

            // Pressures are brought to psia and temperature to degrees Rankine so the sizing
            // constants below apply; dp is an absolute difference, so swapping inlet and outlet
            // gives the same drop.
            double p1 = input.inletPress.ConvertTo(UOM.psia, input.atmPress).value;
            double p2 = input.outletPress.ConvertTo(UOM.psia, input.atmPress).value;
            double t1 = input.inletTemp.ConvertTo(UOM.degR).value;
            double dp = Math.Abs(p1 - p2);
            double w = 0;
            double cv = 0;

            double y;

            // Flow is a known quantity only when solving for Cv or dp; in Flow mode w stays 0
            // until the switch computes it.
            if (input.calcType == CalcType.Cv || input.calcType == CalcType.DP)
            {
                //get the gas flow in standard cubic feet per hour
                w = input.flowRate.ConvertTo(UOM.scfh, input.density, FluidState.Gas).value;
            }
            // Cv is known only when solving for flow or dp; in Cv mode it stays 0 until computed.
            if (input.calcType == CalcType.Flow || input.calcType == CalcType.DP)
            {
                cv = input.cv;
            }

            double z = input.compressibility;
            double gravity = input.specGrav;
            double C1 = input.c1;

            // Example: with C1 = 30 the coefficient is 59.6379 / 29.4 ≈ 2.0285, and dp/p1 = 0.25
            // gives y ≈ 2.0285 × 0.5 ≈ 1.014, which is under the cap.
            if (input.calcType != CalcType.DP)
            {
                //calculate the expansion factor
                y = 59.6379 / (C1 * .98) * Math.Sqrt(dp / p1);
                // Larger pressure ratios are held at 1.5708, so Sin(y) and the flow per unit Cv
                // stop growing past that point.
                if (gt(y, 1.5708))
                {
                    y = 1.5708;
                }
            }
            else
            {
                // In DP mode y cannot come from dp, because dp is the unknown; it is solved from
                // flow and Cv in the switch below.
                y = 0;
            }

            switch (input.calcType)
            {
                case CalcType.Cv:
                    // Required Cv is the flow divided by the flow a unit Cv passes under the same
                    // gravity, temperature, compressibility, C1 and expansion factor.
                    cv = w / (Math.Sqrt(520 / (gravity * t1 * z)) * C1 * .98 * p1 * Math.Sin(y));
                    output.reqCv = cv;
                    break;
                case CalcType.Flow:
                    w = cv * Math.Sqrt(520 / (gravity * t1 * z)) * C1 * .98 * p1 * Math.Sin(y);
                    output.flow.value = w;
                    output.flow.uomId = (int)UOM.scfh;
                    // The flow is computed in scfh and then converted to the unit the caller
                    // supplied, using the same density the inlet conversion used.
                    output.flow = output.flow.ConvertTo(input.flowRate.uomId, input.density);
                    break;
                case CalcType.DP:
                    // Inverts the flow equation to give Sin(y) from the known flow and Cv.
                    y = w / (Math.Sqrt(520 / (gravity * t1 * z)) * C1 * .98 * cv * p1);
                    // Math.Asin returns NaN above 1, so the clamp keeps the drop finite when the
                    // flow exceeds what the valve can pass.
                    if (gt(y, 1))
                    {
                        y = 1;
                    }

                    // Inverts y = 59.6379 / (C1·0.98) · sqrt(dp/p1), so dp = (Asin(y) · C1·0.98 /
                    // 59.6379)² · p1.
                    dp = (Math.Pow((Math.Asin(y) / 59.6379) * C1 * .98, 2) * p1);
                    TValue partial = new TValue();
                    partial.value = dp;
                    partial.uomId = (int)UOM.psig;
                    // Absolute and gauge inlet units both map to the gauge form of that unit.
                    // Inlet units not listed leave dP in psi.
                    switch ((UOM)input.inletPress.uomId)
                    {
                        case UOM.bara:
                        case UOM.barg:
                            partial = partial.ConvertTo(UOM.barg);
                            break;
                        case UOM.kg_cm2a:
                        case UOM.kg_cm2g:
                            partial = partial.ConvertTo(UOM.kg_cm2g);
                            break;
                        case UOM.kPaa:
                        case UOM.kPag:
                            partial = partial.ConvertTo(UOM.kPag);
                            break;
                        case UOM.mpaa:
                        case UOM.mpag:
                            partial = partial.ConvertTo(UOM.mpag);
                            break;
                        // mmHg has no gauge form, so the difference is tagged psia, which only
                        // rescales it to mmHg with no atmospheric offset.
                        case UOM.mmHg:
                            partial.uomId = (int)UOM.psia;
                            partial = partial.ConvertTo(UOM.mmHg);
                            break;
                    }
                    output.dP = partial.value;
                    break;
            }
            // For Cv and Flow runs, the dP output echoes input.deltaP rather than the drop derived
            // from the two pressures.
            if (input.calcType != CalcType.DP)
            {
                output.dP = input.deltaP;
            }
            AssignDummyVals(ref output);
            output.compressibility = z;
            return output;
        }

        /// <summary>
        /// this function runs the liquid sizing calculations
        /// </summary>
        private SizingOutput LiquidSizing(SizingInput input)
        {
            SizingOutput output = new SizingOutput();

            // As in the gas case, pressures go to psia and dp is the absolute difference of the
            // two.
            double p1 = input.inletPress.ConvertTo(UOM.psia, input.atmPress).value;
            double p2 = input.outletPress.ConvertTo(UOM.psia, input.atmPress).value;
            double temp = input.inletTemp.ConvertTo(UOM.degR).value;
            double dp = Math.Abs(p1 - p2);
            double fluidRate = 0;
            double cv = 0;
            TValue vis;
            if (input.calcType == CalcType.Cv || input.calcType == CalcType.DP)
            {
                // Flow is expressed in gpm, which the Cv equation below expects.
                fluidRate = input.flowRate.ConvertTo(UOM.gpm, input.specGrav, false).value;
            }
            if (input.calcType == CalcType.Flow || input.calcType == CalcType.DP)
            {
                cv = input.cv;
            }
            // A set flag replaces the user's viscosity with a computed one; either way the value
            // is reported back in the user's viscosity unit.
            if (input.defaultCompViscFlag)
            {
                vis = CalcViscosity();
            }
            else
            {
                vis = input.viscosity;
            }

            double gravity = input.specGrav;
            // Fp comes from input.cv in every mode, including Cv mode, where the Cv is the
            // unknown.
            double fp = CalcFp(input.cv);
            switch (input.calcType)
            {
                case CalcType.Cv:
                    // Example: 100 gpm, specific gravity 1, dp 25 psi and Fp 1 give Cv = 100 ×
                    // sqrt(1/25) = 20.
                    cv = fluidRate / fp * Math.Sqrt(gravity / dp);
                    output.reqCv = cv;
                    break;
                case CalcType.Flow:
                    // Rearranges the same equation, Q = Cv · Fp / sqrt(G/dp), and the result is
                    // converted back to the caller's flow unit.
                    fluidRate = cv * fp / Math.Sqrt(gravity / dp);
                    output.flow.value = fluidRate;
                    output.flow.uomId = (int)UOM.gpm;
                    output.flow = output.flow.ConvertTo(input.flowRate.uomId, gravity, false);
                    break;
                case CalcType.DP:
                    // Squares the Cv relation: dp = (Q / (Cv·Fp))² · G. Doubling the flow at fixed
                    // Cv quadruples the drop.
                    dp = Math.Pow(fluidRate / (cv * fp), 2) * gravity;
                    TValue partial = new TValue();
                    partial.value = dp;
                    partial.uomId = (int)UOM.psig;
                    // The drop is mapped to the gauge form of the inlet unit in the same way as in
                    // GasSizing.
                    switch ((UOM)input.inletPress.uomId)
                    {
                        case UOM.bara:
                        case UOM.barg:
                            partial = partial.ConvertTo(UOM.barg);
                            break;
                        case UOM.kg_cm2a:
                        case UOM.kg_cm2g:
                            partial = partial.ConvertTo(UOM.kg_cm2g);
                            break;
                        case UOM.kPaa:
                        case UOM.kPag:
                            partial = partial.ConvertTo(UOM.kPag);
                            break;
                        case UOM.mpaa:
                        case UOM.mpag:
                            partial = partial.ConvertTo(UOM.mpag);
                            break;
                        case UOM.mmHg:
                            partial.uomId = (int)UOM.psia;
                            partial = partial.ConvertTo(UOM.mmHg);
                            break;
                    }
                    output.dP = partial.value;
                    break;
            }
            if (input.calcType != CalcType.DP)
            {
                output.dP = input.deltaP;
            }
            AssignDummyVals(ref output);
            output.viscosity = vis.ConvertTo(input.viscosity.uomId);
            return output;
        }

        //function to calc the noise level
        private NoiseCalcOutput CalcNoiseLevel_New(SizingCase sizeCase)
        {
            NoiseCalcOutput noiseOutput = new NoiseCalcOutput();

            // Pressures are taken as absolute kPa and multiplied by 1000 to give Pa, the unit the
            // noise equations below use.
            double p1 = sizeCase.inletPress.ConvertTo(UOM.kPaa, work.atmPress).value * 1000;
            double p2 = sizeCase.outletPress.ConvertTo(UOM.kPaa, work.atmPress).value * 1000;
            double mdot = sizeCase.flowRate.ConvertTo(UOM.kgPerHr, sizeCase.density, FluidState.Gas).value;
            double t1 = sizeCase.inletTemp.ConvertTo(UOM.degK).value;
            double rho1 = sizeCase.density.actual.ConvertTo(UOM.kgm3).value;
            double M = work.fluidData.molWt;
            double gamma = work.fluidData.specHtRatio;
            double cv = sizeCase.cvTotal;

            NoiseData noiseData = new NoiseData();

            // T ball valves with any trim except FPCV_T0 take their noise factors from a separate
            // lookup and later get an attenuation term. All other valves use the general factors
            // and no attenuation.
            if (work.valveSeries == ValveSeries.TBall && work.trimType != TrimType.FPCV_T0)
                noiseData = GetNoiseDataForT0(cv);
            else
                noiseData = GetNoiseFactors(cv);

            double Fd = noiseData.fd;
            double FL = noiseData.fl;
            double kSum = 0;
            double ki = 0;

            double Di = work.inletPipeData.size_mm;
            double D0 = work.outletPipeData.size_mm;
            double D = GetSizeIdData(work.valveSizeId).size_mm;
            // kSum and ki are outputs that describe the reducers between the valve size D and the
            // inlet and outlet pipe sizes, and they feed the Fp and Flp corrections.
            CalcPipeReducerVals(D, Di, D0, out kSum, out ki);

            double Fp = CalcFp_New(cv, D, Di, D0, kSum);
            double Flp = CalcFlp(cv, FL, D, ki);

            // A zero Fd or FL means no noise data exist for this Cv, so an empty output is
            // returned before any division by these factors.
            if (eq(Fd, 0) || eq(FL, 0))
            {
                return noiseOutput;
            }

            // One TValue is reused to convert the valve size, outlet pipe size and wall thickness
            // from mm to inches, resetting the unit each time.
            TValue value = new TValue();
            value.value = D;
            value.uomId = (int)UOM.mm;
            double D_in = value.ConvertTo(UOM.inch).value;

            value.value = D0;
            value.uomId = (int)UOM.mm;
            double D0_in = value.ConvertTo(UOM.inch).value;

            value.value = work.outletPipeData.wallThickness_mm;
            value.uomId = (int)UOM.mm;
            double ts_in = value.ConvertTo(UOM.inch).value;

            //get noise constants
            double Kj = noiseData.an;
            double Stp = noiseData.st;
            double beta = noiseData.beta;

            double[] fArray;
            double[] aWeightArray;

            fArray = new double[0];
            aWeightArray = new double[0];

            // Both arrays are replaced by ones sized to the frequency table, so the empty arrays
            // above only satisfy the ref parameters.
            GetNoiseArrays(ref fArray, ref aWeightArray);

            double M2 = 0;
            double M_down = 0;

            //get estimated noise level
            double noiseLevel = getNoise(p1, p2, mdot, t1, rho1, FL, Fd, Flp, Fp, cv, D_in, D0_in, ts_in, beta, M, gamma, Kj, Stp, aWeightArray, fArray, out M2, out M_down);

            // Pd is the drop as a fraction of inlet pressure and becomes the y argument of the
            // attenuation curve, with x the opening as a fraction.
            double Pd = Math.Abs(p1 - p2) / p1;
            double pct_open = sizeCase.pctOpen;
            double atten = 0;

            if (work.valveSeries == ValveSeries.TBall && work.trimType != TrimType.FPCV_T0)
                atten = CalcNoiseAttenuation(pct_open / 100, Pd);

            double targetNoiseLevel = noiseLevel + atten;

            //add factor for below grade setting if applicable
            if (gt(work.buriedDepth.value, 0))
            {
                targetNoiseLevel = targetNoiseLevel + GetBelowGradeFactor(work.buriedDepth.ConvertTo(UOM.m).value);
            }

            noiseOutput.noiseLevel.Assign(targetNoiseLevel, UOM.dBA);
            noiseOutput.outletMach = M2;
            noiseOutput.downstreamPipeMach = M_down;

            return noiseOutput;
        }

        /// <summary>
        /// Sums one attenuation term per table column from "ONE" through "Y8", in column order,
        /// using only the first row. Each cell is a coefficient multiplied by a factor of x and y
        /// that the column name encodes. A missing table, missing row or missing end column gives
        /// 0.
        /// </summary>
        private double CalcNoiseAttenuation(double x, double y)
        {
            if (work.dtNoiseCurveData.Rows.Count == 0)
                return 0;
            DataRow dataRow = work.dtNoiseCurveData.Rows[0];
            // Column positions bound the loop, so any columns between "ONE" and "Y8", however
            // many, each contribute a term.
            int spos = work.dtNoiseCurveData.Columns.IndexOf("ONE");
            int epos = work.dtNoiseCurveData.Columns.IndexOf("Y8");
            if (spos == -1 || epos == -1)
                return 0;
            double max_attn = 0;
            // LIMIT is optional. If it is blank or absent, the limit is 0 and the sum passes
            // through unchanged.
            if (work.dtNoiseCurveData.Columns.IndexOf("LIMIT") != -1)
                max_attn = (dataRow["LIMIT"].ToString() == "" ? 0 : Convert.ToDouble(dataRow["LIMIT"].ToString()));
            double[] val_atten = new double[epos - spos + 1];
            //New code to deal with a variable number of columns
            int sindex = 0;
            for (int i = spos; sindex < val_atten.Length && i <= epos; sindex++, i++)
            {
                // A blank cell reads as a coefficient of 0, so that term drops out.
                double dblKey = (dataRow[i].ToString() == "" ? 0 : Convert.ToDouble(dataRow[i].ToString()));
                double dblFactor = 1;
                string columnName = work.dtNoiseCurveData.Columns[i].ColumnName.ToUpper();
                // The "ONE" column is a constant term with factor 1. Every other column name is
                // parsed by CalcXYFactor.
                if (columnName != "ONE")
                    dblFactor = CalcXYFactor(x, y, columnName);
                val_atten[sindex] = dblKey * dblFactor;
            }

            // Calc the Sum of all the attenuation parts
            double cumm_atten = 0;
            foreach (double item in val_atten)
            {
                cumm_atten = cumm_atten + item;
            }

            // The limit acts as a floor on magnitude. Example: terms 2 and −8 for columns ONE and
            // X2 at x = 0.5 give 2 − 2 = 0; since |0| < |−3|, a LIMIT of −3 returns −3.
            if (lt(Math.Abs(cumm_atten), Math.Abs(max_attn)))
                cumm_atten = max_attn;
            return cumm_atten;
        }

        /// <summary>
        /// Parses a column name such as "X2Y3" into x² · y³. The part before the first Y is the x
        /// part and the rest is the y part. A letter alone means power 1, and a missing letter
        /// contributes 1. Examples: "Y8" gives y⁸, "X" gives x, and "X2Y" gives x² · y.
        /// </summary>
        private double CalcXYFactor(double x, double y, string calcString)
        {
            double val = 1;
            int posX = calcString.ToUpper().IndexOf('X');
            int posY = calcString.ToUpper().IndexOf('Y');
            if (posX == -1 && posY == -1)
                return val;

            // Get power if any
            // need to split the string into the two variable parts
            string stringX = "";
            string stringY = "";
            // With no Y, the whole name is the x part, and it must hold an X because the return
            // above has ruled out names with neither letter.
            if (posY == -1)
                stringX = calcString;
            else
            {
                stringY = calcString.Substring(posY);
                stringX = calcString.Remove(posY);
            }
            double xx = 1;
            double yy = 1;
            if (stringX != "")
            {
                xx = x;
                // Characters after the letter are read as a 16-bit integer exponent, so "X10"
                // gives x¹⁰.
                if (stringX.Length > 1)
                {
                    int power = Convert.ToInt16(stringX.Remove(0, 1));
                    xx = Math.Pow(xx, power);
                }
            }

            if (stringY != "")
            {
                yy = y;
                if (stringY.Length > 1)
                {
                    int power = Convert.ToInt16(stringY.Remove(0, 1));
                    yy = Math.Pow(yy, power);
                }
            }
            val = xx * yy;
            return val;
        }
        /// <summary>
        /// Gathers liquid noise inputs in Pa, kg/h and inches, looks up opening-dependent valve
        /// factors, and hands them to DoLiqNoiseCalcs. It then adds the below-grade correction when
        /// the valve is buried.
        /// </summary>
        private NoiseCalcOutput CalcLiqNoiseLevel(SizingCase sizeCase)
        {
            NoiseCalcOutput noiseOutput = new NoiseCalcOutput();

            double p1 = sizeCase.inletPress.ConvertTo(UOM.kPaa, work.atmPress).value * 1000;
            double p2 = sizeCase.outletPress.ConvertTo(UOM.kPaa, work.atmPress).value * 1000;
            // Vapour pressure is made absolute the same way as p1 and p2, so p1 − pv is a true
            // margin.
            double pv = sizeCase.vaporPress.ConvertTo(UOM.kPaa, work.atmPress).value * 1000;
            double mdot = sizeCase.flowRate.ConvertTo(UOM.kgPerHr, work.fluidData.specGrav, false).value;

            double specGrav = work.fluidData.specGrav;
            double k = work.fluidData.fb;
            double bulk = work.fluidData.bulkModulus;
            double cv = sizeCase.cvTotal;

            double FL = GetValveFL(sizeCase.pctOpen);
            double Fd = GetValveFd(sizeCase.pctOpen);
            double xfz = GetValveXfz(sizeCase.pctOpen);
            // A zero factor means there is no data at this opening. It returns early, and this
            // also keeps the zero xfz from being used as a divisor in DoLiqNoiseCalcs.
            if (eq(Fd, 0) || eq(FL, 0) || eq(xfz, 0))
            {
                return noiseOutput;
            }

            TValue value = new TValue();
            value.value = GetValveSizeData(work.valveSizeId).size_mm;
            value.uomId = (int)UOM.mm;
            double D_in = value.ConvertTo(UOM.inch).value;

            value.value = work.outletPipeData.size_mm;
            value.uomId = (int)UOM.mm;
            double D0_in = value.ConvertTo(UOM.inch).value;

            // The jet diameter is the valve size scaled by an opening-dependent factor, except for
            // the V0_36K series, which always uses the full valve size.
            double D_in_0 = D_in * GetValveD0Factor(sizeCase.pctOpen);
            if (work.valveSeries == ValveSeries.V0_36K)
                D_in_0 = D_in;

            value.value = work.outletPipeData.wallThickness_mm;
            value.uomId = (int)UOM.mm;
            double ts_in = value.ConvertTo(UOM.inch).value;

            // The first row's RW value becomes the rw acoustic factor, and a blank cell gives 0.
            double Stp = (work.dtNoiseConstants.Rows[0]["RW"].ToString() == "" ? 0 : Convert.ToDouble(work.dtNoiseConstants.Rows[0]["RW"].ToString()));

            //get estimated noise level
            double noiseLevel = DoLiqNoiseCalcs(p1, p2, pv, mdot, FL, Fd, xfz, cv, D_in, D0_in, D_in_0, ts_in, Stp, specGrav, k, bulk);

            //add factor for below grade setting if applicable
            if (gt(work.buriedDepth.value, 0))
            {
                noiseLevel = noiseLevel + GetBelowGradeFactor(work.buriedDepth.ConvertTo(UOM.m).value);
            }

            noiseOutput.noiseLevel.Assign(noiseLevel, UOM.dBA);

            return noiseOutput;
        }


        /// <summary>
        /// Here fb is a blend weight between the full-open and cavitating levels, d, di and d0 are
        /// the valve, outlet pipe and jet diameters in inches, tp is the wall thickness, and rw
        /// scales the acoustic efficiency. Pressures are in Pa.
        /// </summary>
        private double DoLiqNoiseCalcs(double p1, double p2, double pv, double mdot, double fl, double fd, double xfz, double cv, double d, double di, double d0, double tp, double rw, double g, double fb, double k)
        {
            double dp = 0;
            double dp_choked = 0;
            double dp_criteria = 0;
            double Uvc = 0;
            double ql = 0;
            double Dj = 0;
            double regime_factor = 0;
            double v0 = 0;
            double M0 = 0;
            double Wm = 0;
            double S0star = 0;
            double Lpi = 0;
            double Lpe1 = 0;
            double Lpe1m = 0;

            //convert specific gravity to density in kg/m3
            double rho = g * 1000;

            //calc delta P
            dp = (p1 - p2);

            //calc pressure drop ratio
            ql = dp / (p1 - pv);

            //calc actual dp across the valve
            dp_choked = Math.Pow(fl, 2) * (p1 - pv);
            // The effective drop is capped at FL²·(p1 − pv). Example: p1 = 1,000,000, p2 =
            // 400,000, pv = 0 and FL = 0.9 give dp = 600,000 and a cap of 810,000, so dp_choked
            // stays 600,000 and ql = 0.6.
            if (lt(dp, dp_choked))
            {
                dp_choked = dp;
            }

            //calc ratio for where regimes 2 and 3 meat
            dp_criteria = xfz;
            //calc the jet diameter Dj from IEC report sec 7.3.3

            Dj = 4.6e-3 * fd * Math.Sqrt(cv * fl);

            //calc the vena contracta velocity Uvc in m/s from IEC report sec 7.3.3
            Uvc = (1 / fl) * Math.Sqrt((2 * dp_choked) / rho);

            //calc intermediate factors
            Wm = (mdot * Math.Pow(Uvc, 2) * Math.Pow(fl, 2)) / 2;
            // Continuing the example, with rho = 1000, Uvc = (1/0.9) · sqrt(1,200,000/1000) ≈ 38.5
            // m/s, so S0star ≈ 0.00385.
            S0star = 1e-4 * Uvc;

            // This cavitation term only makes sense for xfz < ql < 1. Below xfz the (ql − xfz)^1.5
            // factor is NaN, which is why the branch below does not use it there.
            regime_factor = 0.32 * S0star * Math.Sqrt((p1 - p2) / dp_choked * (1 / dp_criteria)) * Math.Exp(5 * dp_criteria) * Math.Pow((1 - dp_criteria) / (1 - ql), 0.5) * Math.Pow(ql / dp_criteria, 5) * Math.Pow(ql - dp_criteria, 1.5);

            // The cavitation term is added only when the drop ratio passes xfz without exceeding
            // 1. Otherwise only the turbulent efficiency applies.
            if (lte(ql, 1) && gt(dp, (dp_criteria * (p1 - pv))))
            {
                v0 = (S0star + regime_factor) * Wm * rw;
            }
            else
            {
                v0 = S0star * Wm * rw;
            }

            //calc LPI from Refined Liquid Model
            Lpi = 10 * Math.Log10(3.2e9 * v0 * rho / Math.Pow(di, 2));

            // calc the sigma factor
            M0 = 0.036 * Math.Pow(fl, 2) * cv * Math.Pow(fd, 0.75) / (1.17 * Math.Pow(dp_criteria, 1.5) * d * d0) * Math.Pow(1 / (p1 - pv), 0.57) * (Uvc / Dj);

            // The mid-frequency Mach term equals 6·M0 when ql = xfz and falls to 0 as ql
            // approaches 1.
            double M_cd = 6 * M0 * Math.Pow((1 - ql) / (1 - dp_criteria), 2) * Math.Pow(dp_criteria / ql, 2.5);

            // S and C1 are wall transmission terms based on the outlet pipe diameter and wall
            // thickness.
            double S = 5000 / (Math.PI * di);
            double C1 = -10 - (10 * Math.Log10(3.9e7 * tp / (443.499 * di)));

            double DLp1 = -20 * Math.Log10(S / M0 + Math.Pow(M0 / S, 1.5));

            double DLp = C1 + DLp1;

            double f_1 = regime_factor / (S0star + regime_factor);
            double f_reynolds = Math.Pow(M0, 2) / (250 * Math.Pow(M_cd, 1.5));
            // Just above the cavitation onset, within 0.1 of xfz, f_1 is raised to at least
            // f_reynolds.
            if (lt(dp_criteria, ql) && lt(ql, dp_criteria + 0.1) && lt(f_1, f_reynolds))
            {
                f_1 = f_reynolds;
            }

            Lpe1m = DLp + (10 * Math.Log10(250 * (Math.Pow(M_cd, 1.5) / Math.Pow(M0, 2)) * f_1));

            // Non-cavitating flow uses the internal level plus the transmission loss. Cavitating
            // flow uses the mid-frequency correction instead, and when ql > 1 neither branch runs,
            // so 0 is returned.
            if (lte(ql, dp_criteria))
            {
                // The last term is the loss from the pipe's outer wall out to a point 1 inch
                // further away, with diameters in inches.
                Lpe1 = Lpi + DLp - (10 * Math.Log10((di + (2 * tp) + 2) / (di + (2 * tp))));
            }
            else if (lt(dp_criteria, ql) && lte(ql, 1))
            {
                Lpe1 = Lpi + Lpe1m - (10 * Math.Log10((di + (2 * tp) + 2) / (di + (2 * tp))));

                // Recomputes the level with the turbulent efficiency alone, which gives the
                // non-cavitating reference for the blend.
                double v0_full = S0star * Wm * rw;

                double Lpi_full = (10 * Math.Log10(3.2e9 * v0_full * rho / Math.Pow(di, 2))) + DLp - (10 * Math.Log10((di + (2 * tp) + 2) / (di + (2 * tp))));

                //calc the full open Lpe1 value
                double Lpe1_fo = Lpi_full;

                // fb = 0 gives the reference level and fb = 1 gives the full cavitating level.
                // Example: a reference of 80, a cavitating level of 90 and fb = 0.5 give 85.
                Lpe1 = Lpe1_fo + fb * (Lpe1 - Lpe1_fo);
            }

            return Lpe1;
        }

        /// <summary>
        /// Three series read Cv against degrees open from a database table. Four take the case's
        /// total Cv directly, and any other series returns 0.
        /// </summary>
        private double GetTravelCv(SizingCase sizeCase)
        {
            double cv = 0;
            switch (work.valveSeries)
            {
                case ValveSeries.DirectSprung:
                case ValveSeries.ESII:
                case ValveSeries.V150_300:
                    string sql = "SELECT DEG_OPEN, CV_VALUE FROM VALVE_CV_DEG_OPEN_L WHERE (VALVE_SERIES_ID = " + (int)work.valveSeries + ") AND (TRIM_TYPE_ID = " + (int)work.trimType + ") AND (VALVE_SIZE_ID = " + work.valveSizeId + ") ORDER BY DEG_OPEN;";
                    DataTable dt = GetDataTable(dataConn, sql, null);
                    // The finally block runs on both the early return and the break, so the table
                    // is always cleared and disposed.
                    try
                    {
                        if (dt.Rows.Count == 0)
                        {
                            return cv;
                        }
                        // Column 0, degrees open, is the lookup key, and the first value from
                        // column 1 is the Cv at the case's opening.
                        cv = Interpolate1Key(sizeCase.degOpen, dt, 0, new int[] { 1 })[0];
                        break;
                    }
                    finally
                    {
                        dt.Clear();
                        dt.Dispose();
                    }
                case ValveSeries.TBall:
                case ValveSeries.Cavitrol:
                case ValveSeries.V0_36K:
                case ValveSeries.V260_160:
                    cv = sizeCase.cvTotal;
                    break;
            }
            return cv;
        }


        //function to return a double array containing the freqs and Layers of the noise data
        private void GetNoiseArrays(ref double[] freqArray, ref double[] aWeightArray)
        {
            // Row i's column 0 is a band frequency and its column 1 is that band's A-weighting.
            // Blank cells become 0.
            freqArray = new double[work.dtFreqData.Rows.Count];
            aWeightArray = new double[work.dtFreqData.Rows.Count];

            for (int i = 0; i < work.dtFreqData.Rows.Count; i++)
            {
                DataRow dataRow = work.dtFreqData.Rows[i];

                freqArray[i] = (dataRow[0].ToString() == "" ? 0 : Convert.ToDouble(dataRow[0].ToString()));
                aWeightArray[i] = (dataRow[1].ToString() == "" ? 0 : Convert.ToDouble(dataRow[1].ToString()));
            }
        }

        /// <summary>
        /// Calculates the estimated noise level
        /// </summary>
        private double getNoise(double P1, double P2, double dm, double T, double rho1, double FL, double Fd, double Flp, double Fp, double Cv, double D, double Di, double ts, double beta, double M, double gamma, double Aeta, double Stp, double[] LAArray, double[] fArray, out double M0, out double M2)
        {
            // xt is the pressure-ratio factor corrected for reducers. It stands in for FL in the
            // jet diameter and in regimeCalcs.
            double xt = Flp / Fp;

            //use the Pn calcs for the 41005 P&R trims
            bool isPandR00 = false;
            // The 41005 series with any trim other than Linear or EqualPct uses an intermediate
            // stage pressure. P0 keeps the true inlet pressure for the level correction further
            // down.
            if (work.valveSeries == ValveSeries._41005 && work.trimType != TrimType.Linear && work.trimType != TrimType.EqualPct)
                isPandR00 = true;
            double P0 = P1;
            if (isPandR00)
            {
                double Cn00 = CalcCn41K(P1, P2, Cv);
                double Pn = CalcPn41K(P1, P2, Cv, Cn00);
                double rho1n = CalcRhon41K(P1, Pn, rho1);

                // Two-stage low-noise trims model only the last stage, so Cv, inlet pressure and
                // density are replaced by the intermediate stage values.
                if (work.trimType == TrimType.TwoStage_Linear_LowNoise || work.trimType == TrimType.TwoStage_EqualPct_LowNoise)
                {
                    Cv = Cn00;
                    P1 = Pn;
                    rho1 = rho1n;
                }
                // For these trims Fd is recomputed and xt may be modified through the ref
                // parameter before the pressure ratio is used.
                CalcFdFl41K(Cv, work.valveCv, out Fd, ref xt);
            }

            // Pd uses the possibly replaced P1, so two-stage trims see the last stage's pressure
            // ratio.
            double Pd = (P1 - P2) / P1;

            //7.3.5 STEP 1 -- constants
            double R_bar = 8314d;

            double Dj = 0.0046 * Fd * Math.Sqrt(Cv * xt);

            //7.3.5 STEP 6 -- critical flow factor
            double[] lpiValues = regimeCalcs(gamma, xt, P1, dm, T, rho1, Pd, Dj, Stp, Aeta);

            // Acoustic power is stream power times acoustic efficiency, and the third element is
            // the peak frequency for the spectrum.
            double acousticPower = lpiValues[0] * lpiValues[1];
            double S02_star = lpiValues[2];

            TValue gasPress = new TValue();
            gasPress.value = P2 / 1000;
            gasPress.uomId = (int)UOM.kPaa;
            double Z = CalcZ_New(gasPress, work.atmPress, new TValue() { value = T, uomId = (int)UOM.degK }, work.fluidData);

            // The downstream density comes from the ideal gas law with compressibility, using R =
            // 8314 and the molar mass M.
            double rho2 = P2 * M / (Z * R_bar * T);
            double c0 = Math.Sqrt(gamma * R_bar * T / M);

            // M0 is the outlet Mach number at the valve diameter D, and M2 is the Mach number in
            // the outlet pipe Di.
            M0 = 4 * dm / (Math.PI * (D * D) * rho2 * c0);
            M2 = 4 * dm / (Math.PI * (Di * Di) * rho2 * c0);

            //7.3.5 STEP 8 -- at large distance from valve
            double deltaTL = getDeltaTL(D);

            // The pipe Mach number is capped at 0.3. At the cap the match correction is
            // 16·log10(1/0.7) ≈ 2.48 dB.
            double Ml2 = M2;
            if (gt(Ml2, 0.3))
                Ml2 = 0.3;
            double DLpMatch = 16 * Math.Log10(1 / (1 - Ml2));
            double Lpi = 10 * Math.Log10(3.2e9 * acousticPower * rho2 * c0 / (Di * Di)) + DLpMatch;

            //7.3.6 STEP 3 -- internal source
            double pipeD_i = Math.Min(D, Di);
            // This simplifies to 4·dm / (π·rho2·beta·pipeD_i²), the velocity through the smaller
            // of the valve and pipe bores divided by beta.
            double U2 = 4 * dm / (Math.PI * rho2 * Di * Di) * Di * Di / (beta * pipeD_i * pipeD_i);
            double M2i = U2 / c0;

            double v0 = Math.Pow(10, Aeta) * (M2i * M2i * M2i);
            // When the valve and pipe bores are equal, the bracket reduces to 0.2.
            double w0_dot = dm * U2 * U2 / (2) * (Math.Pow(1 - (pipeD_i * pipeD_i) / (Di * Di), 2) + 0.2);

            double S0star = Stp * U2 / pipeD_i;

            double internalAcousticPower = v0 * w0_dot;
            double DLpFromInternalSource = 10 * Math.Log10(3.2e9 * internalAcousticPower * rho2 * c0 / (Di * Di)) + DLpMatch;

            //add in the Pn calcs if the P&R 00 valve series is selected
            if (isPandR00)
            {
                if (work.trimType == TrimType.TwoStage_Linear_LowNoise || work.trimType == TrimType.TwoStage_EqualPct_LowNoise)
                {
                    // This restores the level lost by modelling only the last stage. Example: P0 =
                    // 1,000,000 and P1 = 500,000 add 10·log10(2) ≈ 3.01 dB to both levels.
                    double adjFactor = 10 * Math.Log10(P0 / P1);
                    Lpi = Lpi + adjFactor;
                    DLpFromInternalSource = DLpFromInternalSource + adjFactor;
                }
            }

            // The loop reads exactly 33 entries from both the frequency and A-weight arrays, so
            // the frequency table needs at least 33 rows.
            double totalAWeightedNoiseLevels = 0;
            double Lpe1m = 0;
            double Lpe1e = 0;
            double Lpe1 = 0;
            double Lpe1m_tmp = 0;

            //this loop performs the calcs at each increment of the calculated arrays:
            for (int i = 0; i < 33; i++)
            {
                //7.3.5 STEP 7 -- modified pressure-reduction-device noise (modified external noise) from valve at MP
                Lpe1m_tmp = Lpi_fi(Lpi, fArray[i], S02_star);

                // Above Mach 0.3 at the valve outlet, the internal source spectrum is added in
                // energy. Two equal 80 dB levels combine to about 83.01 dB.
                if (gt(M0, 0.3))
                {
                    Lpe1m = Lpi_fi(DLpFromInternalSource, fArray[i], S0star);
                    Lpe1m = 10 * Math.Log10(Math.Pow(10, Lpe1m_tmp / 10) + Math.Pow(10, Lpe1m / 10));
                }
                else
                {
                    Lpe1m = Lpe1m_tmp;
                }

                // Converts the internal level at this band to the level outside the pipe wall,
                // using the transmission loss and the deltaTL from the valve diameter.
                Lpe1 = Lpe1m_fi(fArray[i], Di, ts, Lpi, Lpe1m, S02_star, c0, rho2, deltaTL);

                //7.3.5 STEP 10 -- total noise level of the e loop
                double A_weight = LAArray[i];

                // Each band adds its A-weighted level as energy, 10^(L/10), and the log after the
                // loop turns the sum back into a single dBA value.
                totalAWeightedNoiseLevels = totalAWeightedNoiseLevels + Math.Pow(10, (Lpe1 + A_weight) / 10);
            }

            double Lp_tot_cold = 10 * Math.Log10(totalAWeightedNoiseLevels);

            return Lp_tot_cold;
        }

        /// <summary>
        /// Regimes are chosen by x against the increasing thresholds Xc, xVcc, x_4p and x_6p. The
        /// array returns the stream power, the acoustic efficiency and the Strouhal-based frequency,
        /// in that order.
        /// </summary>
        private double[] regimeCalcs(double gamma, double FL, double P1, double dm, double T1, double rho1, double x, double Dj, double Stp, double Aeta)
        {
            // For gamma = 1.4, xVcc = 1 − (2/2.4)^3.5 ≈ 0.4717. With FL = 0.9, Xc ≈ 0.81 × 0.4717
            // ≈ 0.382 and r ≈ 0.5283 / 0.618 ≈ 0.855.
            double xVcc = 1 - Math.Pow(2 / (gamma + 1), (gamma / (gamma - 1)));

            double Xc = Math.Pow(FL, 2) * xVcc;
            double r = (1 - xVcc) / (1 - Xc);
            // At x = x_4p, r·(1 − x) = (1/gamma)^(gamma/(gamma−1)), so the jet Mach formula gives
            // exactly √2. That makes √(Mj² − 1) equal 1 where the fourth regime starts.
            double x_4p = (1 - 1 / r * Math.Pow(1 / gamma, gamma / (gamma - 1)));
            // At x = x_6p, r·(1 − x) = 1/22, so the fourth regime's Mj meets the fixed
            // pressure-ratio-22 value of the last regime.
            double x_6p = (1 - 1 / (22 * r));

            double Mj = 0, c0 = 0, eta = 0, streamPower = 0;

            if (lte(x, Xc))
            {
                // At x = Xc the bracket equals (gamma+1)/2, so Mj = 1, and the second regime's
                // formula also gives 1 there, so Mj is continuous across that boundary.
                Mj = Math.Sqrt((2 / (gamma - 1)) * (Math.Pow((1 - (x / (Math.Pow(FL, 2)))), ((1 - gamma) / gamma)) - 1));
                eta = Math.Pow(10, Aeta) * (Math.Pow(FL, 2) * (Mj * Mj * Mj));
                c0 = Math.Sqrt(gamma * P1 / rho1 * Math.Pow((1 - (x / (Math.Pow(FL, 2)))), ((gamma - 1) / gamma)));
                Stp = Stp * Mj * c0 / Dj;
                streamPower = dm * (Mj * Mj) * (c0 * c0) / 2;
            }
            else if (lt(Xc, x) && lte(x, xVcc))
            {
                // From here on, the jet speed is the fixed choked value and Mj grows with the
                // pressure ratio 1/(r·(1−x)).
                Mj = Math.Sqrt((2 / (gamma - 1)) * (Math.Pow((1 / (r * (1 - x))), (gamma - 1) / gamma) - 1));
                eta = Math.Pow(10, Aeta) * (x / xVcc) * Math.Pow(Mj, 6.6 * Math.Pow(FL, 2));
                c0 = Math.Sqrt(2 * gamma * P1 / ((gamma + 1) * rho1));
                Stp = Stp * Mj * c0 / Dj;
                streamPower = dm * (c0 * c0) / 2;
            }
            else if (lt(xVcc, x) && lte(x, x_4p))
            {
                Mj = Math.Sqrt((2 / (gamma - 1)) * (Math.Pow((1 / (r * (1 - x))), (gamma - 1) / gamma) - 1));
                eta = Math.Pow(10, Aeta) * Math.Pow(Mj, 6.6 * Math.Pow(FL, 2));
                c0 = Math.Sqrt(2 * gamma * P1 / ((gamma + 1) * rho1));
                Stp = Stp * Mj * c0 / Dj;
                streamPower = dm * (c0 * c0) / 2;
            }
            else if (lt(x_4p, x) && lte(x, x_6p))
            {
                Mj = Math.Sqrt((2 / (gamma - 1)) * (Math.Pow((1 / (r * (1 - x))), (gamma - 1) / gamma) - 1));
                eta = Math.Pow(10, Aeta) * (Mj * Mj / 2) * Math.Pow(Math.Sqrt(2), 6.6 * Math.Pow(FL, 2));
                c0 = Math.Sqrt(2 * gamma * P1 / ((gamma + 1) * rho1));
                // Above x_4p the frequency no longer scales with Mj but with 1/√(Mj² − 1).
                Stp = 1.4 * Stp * c0 / (Dj * Math.Sqrt((Mj * Mj) - 1));
                streamPower = dm * (c0 * c0) / 2;
            }
            else
            {
                // Beyond x_6p, Mj is frozen at the pressure-ratio-22 value, so efficiency and
                // frequency stop changing with x.
                Mj = Math.Sqrt(2 / (gamma - 1) * (Math.Pow(22, (gamma - 1) / gamma) - 1));
                eta = Math.Pow(10, Aeta) * (Mj * Mj / 2) * Math.Pow(Math.Sqrt(2), 6.6 * Math.Pow(FL, 2));
                c0 = Math.Sqrt(2 * gamma * P1 / ((gamma + 1) * rho1));
                Stp = 1.4 * Stp * c0 / (Dj * Math.Sqrt((Mj * Mj) - 1));
                streamPower = dm * (c0 * c0) / 2;
            }
            double[] returnValues = new double[3];
            returnValues[0] = streamPower;
            returnValues[1] = eta;
            returnValues[2] = Stp;

            return returnValues;
        }
    }
}

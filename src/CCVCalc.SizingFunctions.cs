/*
 * Sizes each valid operating case of a control valve and supplies the table lookups and formulas
 * that sizing relies on. SizeAllCases loads the valve's rated factors first. For each case it
 * computes compressibility and densities, then runs SizeOneCase three times: once for required Cv,
 * once for full-open flow and once for full-open pressure drop. It then adds reducer and increaser
 * losses and derives percent flow, percent open, FL, Fd and, for gas, velocity, Mach and noise.
 * Lookups either query coefficient rows keyed by valve series and trim type or evaluate tables
 * held in the shared work object. That object also carries the message list, and any error in it
 * halts sizing.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Security.Permissions;

using CalcCommon;

namespace CVCalc
{
    public partial class CCVCalc : CCalcCommon, ICVCalc
	{
        #region SizingFunctionsCVCalc
        #region SizeFunctions
        private void SizeAllCases()
        {
            // Must run first, because BuildSizingInputStruct reads work.c1, cv, xt and valveFL,
            // and the per-case percent flow divides by work.valveCv.
            this.GetValveFactors();
            this.LoadSizingCalcData(this.work.valveSeries, this.work.trimType, this.work.valveSizeId, false);
            // Cases whose valid flag is false are skipped and left as they were.
            for (int i = 0; i < this.work.allCaseData.Count; i++)
            {
                SizingCase sizeCase = (SizingCase)work.allCaseData[i];
                if (sizeCase.valid)
                {
                    // Stored 1-based, so the first case in the list is reported as case 1.
                    this.work.currentCase = i + 1;
                    sizeCase.valveCv = this.work.valveCv;
                    if (this.work.defaultCompViscFlag)
                    {
                        // Inlet compressibility is recomputed only when default compressibility
                        // and viscosity are requested; otherwise the case's own value is kept. The
                        // standard and normal values below are always recomputed.
                        sizeCase.compressibility = this.CalcZ(sizeCase.inletPress, this.work.atmPress, sizeCase.inletTemp);
                    }
                    sizeCase.compressibilityStd = this.CalcZ(this.work.pressStd, this.work.atmPress, this.work.tempStd);
                    sizeCase.compressibilityNorm = this.CalcZ(this.work.pressNorm, this.work.atmPress, this.work.tempNorm);
                    // Densities at actual, standard and normal conditions are filled before
                    // building the sizing input, because that input carries the density set and
                    // the sizing routines use it for unit conversion.
                    sizeCase.density.actual = this.CalcDensity(this.work.fluidData.fluidState, sizeCase.inletPress, this.work.atmPress, sizeCase.inletTemp, this.work.fluidData.molWt, sizeCase.compressibility, this.work.fluidData.specGrav);
                    sizeCase.density.std = this.CalcDensity(this.work.fluidData.fluidState, this.work.pressStd, this.work.atmPress, this.work.tempStd, this.work.fluidData.molWt, sizeCase.compressibilityStd, this.work.fluidData.specGrav);
                    sizeCase.density.norm = this.CalcDensity(this.work.fluidData.fluidState, this.work.pressNorm, this.work.atmPress, this.work.tempNorm, this.work.fluidData.molWt, sizeCase.compressibilityNorm, this.work.fluidData.specGrav);
                    // Three passes run on the same case, and each pass keeps one result: required
                    // Cv, then flow with the valve fully open, then pressure drop with the valve
                    // fully open. Only the last pass's output survives in sizeOutput, so the
                    // sigma, compressibility and viscosity copied further down come from the DP
                    // pass.
                    SizingInput sizeInput = this.BuildSizingInputStruct(sizeCase, CalcType.Cv);
                    SizingOutput sizeOutput = this.SizeOneCase(sizeInput);
                    sizeCase.cvTotal = sizeOutput.reqCv;
                    sizeInput = this.BuildSizingInputStruct(sizeCase, CalcType.Flow);
                    sizeOutput = this.SizeOneCase(sizeInput);
                    sizeCase.fullOpenFlow = sizeOutput.flow;
                    sizeInput = this.BuildSizingInputStruct(sizeCase, CalcType.DP);
                    sizeOutput = this.SizeOneCase(sizeInput);
                    sizeCase.fullOpenDP = sizeOutput.dP;
                    // SizeOneCase returns zeros once the message list holds an error. Stopping
                    // here means this case and every later case receive no further results.
                    if (this.work.msgList.HasErrors())
                    {
                        return;
                    }
                    sizeCase.reducerCv = this.CalcReducerCv(sizeCase);
                    sizeCase.increaserCv = this.CalcIncreaserCv(sizeCase);
                    sizeCase.fpCvTotal = this.CalcReqPlusRICv(sizeCase);
                    this.work.overallCv = this.CalcGlobeOverallCv(sizeCase);
                    // Percent flow is the pipe-corrected required Cv as a share of rated Cv. For
                    // example, 57.7 against a rated 100 gives 57.7 percent.
                    sizeCase.pctFlow = sizeCase.fpCvTotal / this.work.valveCv * 100.0;
                    sizeCase.pctOpen = this.CalcGlobePctOpen(sizeCase.pctFlow);
                    // FL is looked up by degrees open or percent open depending on valve series.
                    // Fd is given the flow as a fraction, such as 0.577 rather than 57.7.
                    sizeCase.valveFL = this.GetValveFL(sizeCase.degOpen, sizeCase.pctOpen);
                    sizeCase.valveFd = this.GetValveFd(sizeCase.pctFlow / 100.0, sizeCase.pctOpen);
                    // Velocity, Mach and noise are only produced for non-liquid fluids. For
                    // liquids these fields keep whatever values they already held.
                    if (this.work.fluidData.fluidState != FluidState.Liquid)
                    {
                        // Outlet velocity uses the valve body size, and the downstream value uses
                        // the outlet pipe size. Both use the outlet pressure and the inlet
                        // temperature.
                        sizeCase.outletVelocity = this.CalcGasVelocity(sizeCase.flowRate, sizeCase.inletTemp, sizeCase.outletPress, this.work.atmPress, GetValveSizeData(this.work.valveSizeId).size_in, sizeCase.density);
                        sizeCase.downstreamPipeVelocity = this.CalcGasVelocity(sizeCase.flowRate, sizeCase.inletTemp, sizeCase.outletPress, this.work.atmPress, this.work.outletPipeData.size_in, sizeCase.density);
                        NoiseCalcOutput noiseOutput = this.CalcGasNoiseLevel_Globe(sizeCase);
                        sizeCase.noiseLevel = noiseOutput.noiseLevel;
                        sizeCase.outletMach = noiseOutput.outletMach;
                        sizeCase.downstreamPipeMach = noiseOutput.downstreamPipeMach;
                    }
                    sizeCase.sigmaService = sizeOutput.sigmaService;
                    sizeCase.sigmaRecommended = sizeOutput.sigmaRecommended;
                    sizeCase.compressibility = sizeOutput.compressibility;
                    sizeCase.viscosity = sizeOutput.viscosity;
                    // Error checks run on the finished case before it is written back into the
                    // case list at the same index.
                    this.DoErrorChecks(sizeCase);
                    work.allCaseData[i] = sizeCase;
                }
            }
        }

        /// <summary>
        /// Computes the Cv of the inlet reducer from the ratio of valve size to inlet pipe size,
        /// using the y-plot polynomial. With a y-plot value of 0, the exponent is about 2.0, so the
        /// base value is about 100, and 182.57 after the reducer multiplier.
        /// </summary>
        private double CalcReducerCv(SizingCase sizeCase)
        {
            double inletPipeRatio = this.GetSizeIdData(this.work.valveSizeId).size_in / this.work.inletPipeData.size_in;
            double ycoor = this.CalcYPlotVal(inletPipeRatio);
            double reducerCv = Math.Pow(10.0, (6.642 + ycoor) * 0.30111);
            if (this.work.valveSizeId != this.work.inletPipeData.sizeId)
            {
                return reducerCv * 1.8257;
            }
            // When the valve and inlet pipe share a size id, a very large Cv is returned. Its
            // 1/Cv² term then becomes negligible in the combining formulas, so there is in effect
            // no reducer loss.
            return 1.5E+15;
        }

        /// <summary>
        /// Same method as the reducer, but uses the outlet pipe and its own multiplier. A y-plot
        /// value of 0 gives about 100 × 1.195 ≈ 119.5.
        /// </summary>
        private double CalcIncreaserCv(SizingCase sizeCase)
        {
            double outletPipeRatio = this.GetSizeIdData(this.work.valveSizeId).size_in / this.work.outletPipeData.size_in;
            double ycoor = this.CalcYPlotVal(outletPipeRatio);
            double increaserCv = Math.Pow(10.0, (6.642 + ycoor) * 0.30111);
            if (this.work.valveSizeId != this.work.outletPipeData.sizeId)
            {
                return increaserCv * 1.195;
            }
            // Equal valve and outlet pipe sizes give a very large Cv, so the increaser adds no
            // loss.
            return 1.5E+15;
        }

        /// <summary>
        /// Evaluates the cubic C1 + C2·y + C3·y² + C4·y³, taking the coefficients from the first
        /// row of work.dtYPlotData. Empty cells count as 0. A null or empty table returns 0, which
        /// leaves the reducer and increaser base value at about 100.
        /// </summary>
        private double CalcYPlotVal(double y)
        {
            double yplotVal = 0.0;
            if (this.work.dtYPlotData != null && this.work.dtYPlotData.Rows.Count > 0)
            {
                double c1 = (this.work.dtYPlotData.Rows[0]["C1"].ToString() == "") ? 0.0 : Convert.ToDouble(this.work.dtYPlotData.Rows[0]["C1"].ToString());
                double c2 = (this.work.dtYPlotData.Rows[0]["C2"].ToString() == "") ? 0.0 : Convert.ToDouble(this.work.dtYPlotData.Rows[0]["C2"].ToString());
                double c3 = (this.work.dtYPlotData.Rows[0]["C3"].ToString() == "") ? 0.0 : Convert.ToDouble(this.work.dtYPlotData.Rows[0]["C3"].ToString());
                double c4 = (this.work.dtYPlotData.Rows[0]["C4"].ToString() == "") ? 0.0 : Convert.ToDouble(this.work.dtYPlotData.Rows[0]["C4"].ToString());
                yplotVal = c1 + c2 * y + c3 * Math.Pow(y, 2.0) + c4 * Math.Pow(y, 3.0);
            }
            return yplotVal;
        }

        /// <summary>
        /// Combines the required Cv with reducer and increaser losses as 1/√|1/Cv² − 1/Cr² −
        /// 1/Ci²|. For example, Cv 50 with a reducer of 100 and no increaser gives 1/√(0.0004 −
        /// 0.0001) ≈ 57.7. If any input is 0, the result is 0.
        /// </summary>
        private double CalcReqPlusRICv(SizingCase sizeCase)
        {
            double totalCv = 0.0;
            if ((!eq(sizeCase.reducerCv, 0.0)) && (!eq(sizeCase.increaserCv, 0.0)) && (!eq(sizeCase.cvTotal, 0.0)))
            {
                totalCv = 1.0 / Math.Sqrt(Math.Abs(1.0 / Math.Pow(sizeCase.cvTotal, 2.0) - 1.0 / Math.Pow(sizeCase.reducerCv, 2.0) - 1.0 / Math.Pow(sizeCase.increaserCv, 2.0)));
            }
            return totalCv;
        }

        /// <summary>
        /// Linear trims treat percent flow as percent open. Other trims use a sixth-order
        /// polynomial. For that polynomial, 10 percent flow gives about 31.0 percent open and 100
        /// percent flow gives about 100.5.
        /// </summary>
        private double CalcGlobePctOpen(double pctFlow)
        {
            double pctOpen = 0.0;
            if ((this.work.trimType == TrimType.Linear) || (this.work.trimType == TrimType.OneStage_Linear_LowNoise) || (this.work.trimType == TrimType.TwoStage_Linear_LowNoise) || (this.work.trimType == TrimType.ThreeStage_Linear_LowNoise))
            {
                pctOpen = pctFlow;
            }
            else
            {
                pctOpen = 3.5865 * pctFlow + -0.044992 * Math.Pow(pctFlow, 2.0) + -0.0006418 * Math.Pow(pctFlow, 3.0) + 2.5935E-05 * Math.Pow(pctFlow, 4.0) + -2.75995E-07 * Math.Pow(pctFlow, 5.0) + 1E-09 * Math.Pow(pctFlow, 6.0);
            }
            return pctOpen;
        }

        /// <summary>
        /// Overall Cv of valve, reducer and increaser in series: 1/√(1/Cv² + 1/Cr² + 1/Ci²). A
        /// valve Cv of 100 with a reducer of 200 gives about 89.4. It is 0 if any of the three
        /// inputs is zero.
        /// </summary>
        private double CalcGlobeOverallCv(SizingCase sizeCase)
        {
            double overallCv = 0.0;
            if ((!eq(sizeCase.valveCv, 0.0)) && (!eq(sizeCase.reducerCv, 0.0)) && (!eq(sizeCase.increaserCv, 0.0)))
            {
                overallCv = 1.0 / Math.Sqrt(1.0 / Math.Pow(sizeCase.valveCv, 2.0) + 1.0 / Math.Pow(sizeCase.reducerCv, 2.0) + 1.0 / Math.Pow(sizeCase.increaserCv, 2.0));
            }
            return overallCv;
        }

        /// <summary>
        /// Gas velocity in ft/s computed from standard flow in scfh, temperature in °R, pressure in
        /// psia and diameter in inches. For example, 100000 scfh at 520 °R through 4 in at 100 psia
        /// gives 0.00144·520·100000/(16·100) ≈ 46.8 ft/s. The densities are needed to convert
        /// mass-based flow units to scfh.
        /// </summary>
        private TValue CalcGasVelocity(TValue flowRate, TValue temp, TValue outletPress, TValue atmPress, double size, Densities density)
        {
            TValue velocity = default(TValue);
            double flowScfh = flowRate.ConvertTo(UOM.scfh, density, FluidState.Gas).value;
            double t2 = temp.ConvertTo(UOM.degR).value;
            double p2 = outletPress.ConvertTo(UOM.psia, atmPress).value;
            double d = size;
            double vel = 0.00144 * t2 * flowScfh / (Math.Pow(d, 2.0) * p2);
            velocity.Assign(vel, UOM.fts);
            return velocity;
        }

        /// <summary>
        /// Velocity is actual volumetric flow divided by bore area in SI units, and the result is
        /// converted to work.velUnits. For example, 3600 m3/h through a 0.1 m bore gives 1/0.00785
        /// ≈ 127 m/s. A zero diameter yields 0 instead of dividing by zero.
        /// </summary>
        private TValue CalcGasVelocity_New(TValue flowRate, TValue outletPress, TValue atmPress, Densities density, double size)
        {
            TValue velocity = default(TValue);
            double flowM3h = flowRate.ConvertTo(UOM.m3PerHr, density, FluidState.Gas).value;
            // The m3/h flow is divided by 3600 to give m3/s.
            double flowM3s = flowM3h / 3600.0;  //Convert flow to m3/sec
            TValue dSize = new TValue { value = size, uomId = (int)UOM.inch };
            double diam_m = dSize.ConvertTo(UOM.m).value;
            double area = Math.PI * Math.Pow(diam_m / 2.0, 2.0);
            double vel = eq(area, 0.0) ? 0.0 : (flowM3s / area);
            velocity.Assign(vel, UOM.ms);
            velocity = velocity.ConvertTo(work.velUnits);
            return velocity;
        }

        /// <summary>
        /// Velocity is mass flow in lb/s times specific volume, divided by bore area in ft², and
        /// the result is converted to work.velUnits. For example, 62.305 lb/s of water (SG 1) in a
        /// 12 in bore gives 1 ft3/s / 0.785 ft² ≈ 1.27 ft/s.
        /// </summary>
        private TValue CalcLiqVelocity(TValue flowRate, double diam_in, double specGrav)
        {
            TValue velocity = default(TValue);
            double q2 = flowRate.ConvertTo(UOM.lbsPerSec, specGrav, false).value;
            TValue areaT = new TValue { value = Math.PI * Math.Pow(diam_in / 2.0, 2.0), uomId = (int)UOM.inch2 };
            double da = areaT.ConvertTo(UOM.ft2).value;
            // The density of water, 62.305 lb/ft3, times the specific gravity. Its reciprocal, the
            // specific volume, is taken below, and zero density gives zero velocity.
            TValue densityT = new TValue { value = specGrav * 62.305, uomId = (int)UOM.lbft3 };
            double specVolume = lte(densityT.value, 0.0) ? 0.0 : 1.0 / densityT.value;
            double vel = q2 * specVolume / da;
            velocity.Assign(vel, UOM.fts);
            velocity = velocity.ConvertTo(work.velUnits);
            return velocity;
        }

        /// <summary>
        /// Converts percent flow into an opening value using one coefficient row for the current
        /// series and trim. The result is degrees open or percent open, depending on which caller
        /// uses it. If no row is found, the result is 0.
        /// </summary>
        private double CalcDegOpenOrPctOpen(double pctFlow)
        {
            double openVal = 0.0;
            string cmdString = "SELECT A0, A1, A2, A3, A4, A5, A6, A, B, C, D, FACTOR_TOGGLE " +
                               "FROM VALVE_OPENING_FACTOR_S " +
                               "WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ");";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            if (dt.Rows.Count == 0)
            {
                dt.Dispose();
                return 0.0;
            }
            try
            {
                DataRow dr = dt.Rows[0];
                double A0 = (dr["A0"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A0"].ToString());
                double A1 = (dr["A1"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A1"].ToString());
                double A2 = (dr["A2"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A2"].ToString());
                double A3 = (dr["A3"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A3"].ToString());
                double A4 = (dr["A4"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A4"].ToString());
                double A5 = (dr["A5"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A5"].ToString());
                double A6 = (dr["A6"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A6"].ToString());
                double A = (dr["A"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["A"].ToString());
                double B = (dr["B"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["B"].ToString());
                double C = (dr["C"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["C"].ToString());
                double D = (dr["D"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["D"].ToString());
                int toggleSw = (dr["FACTOR_TOGGLE"].ToString() == "") ? 0 : Convert.ToInt32(dr["FACTOR_TOGGLE"].ToString());
                // FACTOR_TOGGLE picks the curve. A value of 0 selects a sixth-order polynomial. A
                // value of 1 selects (A·B + C·x^D)/(B + x^D), which equals A at x = 0 when D > 0
                // and tends to C as flow grows. Any other toggle value leaves the result at 0.
                if (toggleSw == 0)
                    openVal = A0 + A1 * pctFlow + A2 * Math.Pow(pctFlow, 2.0) + A3 * Math.Pow(pctFlow, 3.0) +
                   A4 * Math.Pow(pctFlow, 4.0) + A5 * Math.Pow(pctFlow, 5.0) + A6 * Math.Pow(pctFlow, 6.0);
                else if (toggleSw == 1)
                    openVal = (A * B + C * Math.Pow(pctFlow, D)) / (B + Math.Pow(pctFlow, D));
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return openVal;
        }

        /// <summary>
        /// Fills degOpen and pctOpen on the caller's case. A series not listed in the switch leaves
        /// both fields unchanged.
        /// </summary>
        private void CalcOpenVals(ref SizingCase sizeCase)
        {
            switch(this.work.valveSeries)
            {
                //Ball, Butterfly, and Eccentric Disk valves
                case ValveSeries.AT_88_Series:
                case ValveSeries.AT_92_30_Series:
                case ValveSeries.AT_92_60_Series:
                    sizeCase.degOpen = this.CalcDegOpenOrPctOpen(sizeCase.pctFlow);
                    // Rotary valves are curved in degrees, with 90 degrees taken as full open. For
                    // example, 45 degrees becomes 50 percent.
                    sizeCase.pctOpen = sizeCase.degOpen / 90.0 * 100.0;
                    break;
                //Globe valves
                case ValveSeries.V0_35K:
                case ValveSeries.V0_36K:
                case ValveSeries.C5:
                case ValveSeries.AT_82_Series:
                    // Globe valves have no angle, so degOpen is zeroed and the table value is used
                    // directly as percent open.
                    sizeCase.degOpen = 0.0;
                    sizeCase.pctOpen = this.CalcDegOpenOrPctOpen(sizeCase.pctFlow);
                    break;
            }
        }

        /// <summary>
        /// Packs case conditions together with the valve factors currently held in work. Those
        /// factors must already be loaded before this is called.
        /// </summary>
        private SizingInput BuildSizingInputStruct(SizingCase sizeCase, CalcType calcType)
        {
            return new SizingInput
            {
                calcType = calcType,
                defaultCompViscFlag = work.defaultCompViscFlag,
                inputDeltaP = work.inputDeltaP,
                inletPress = sizeCase.inletPress,
                outletPress = this.work.attenujet ? sizeCase.intPress : sizeCase.outletPress,
                deltaP = sizeCase.deltaP,
                flowRate = sizeCase.flowRate,
                inletTemp = sizeCase.inletTemp,
                compressibility = sizeCase.compressibility,
                viscosity = sizeCase.viscosity,
                vaporPress = sizeCase.vaporPress,
                density = sizeCase.density,
                atmPress = this.work.atmPress,
                specGrav = this.work.fluidData.specGrav,
                c1 = this.work.c1,
                cv = this.work.cv,
                xt = this.work.xt,
                fl = this.work.valveFL,
                fp = this.work.fp
            };
        }

        /// <summary>
        /// Dispatches to liquid or gas sizing by fluid state; any state other than Liquid uses the
        /// gas path. If the shared message list holds any error, even one from an earlier step, a
        /// zeroed output is returned.
        /// </summary>
        private SizingOutput SizeOneCase(SizingInput sizeInput)
        {
            SizingOutput sizeOutput = default(SizingOutput);
            if (this.work.fluidData.fluidState == FluidState.Liquid)
            {
                sizeOutput = this.LiquidSizing(sizeInput);
            }
            else
            {
                sizeOutput = this.GasSizing(sizeInput);
            }
            if (this.work.msgList.HasErrors())
            {
                return default(SizingOutput);
            }
            return sizeOutput;
        }

        /// <summary>
        /// Same dispatch and error handling as SizeOneCase, but it calls the _New liquid and gas
        /// sizing routines.
        /// </summary>
        private SizingOutput SizeOneCase_New(SizingInput sizeInput)
        {
            SizingOutput sizeOutput = default(SizingOutput);
            if (this.work.fluidData.fluidState == FluidState.Liquid)
            {
                sizeOutput = this.LiquidSizing_New(sizeInput);
            }
            else
            {
                sizeOutput = this.GasSizing_New(sizeInput);
            }
            if (this.work.msgList.HasErrors())
            {
                return default(SizingOutput);
            }
            return sizeOutput;
        }

        /// <summary>
        /// Copies a full sizing result into the caller's case. The output's flow field becomes
        /// fullOpenFlow.
        /// </summary>
        private void SaveSizingOutputs(ref SizingCase sizeCase, SizingOutput sizeOutput)
        {
            sizeCase.cvTotal = sizeOutput.cvTotal;
            sizeCase.fpCvTotal = sizeOutput.fpCvTotal;
            sizeCase.degOpen = sizeOutput.degOpen;
            sizeCase.pctOpen = sizeOutput.pctOpen;
            sizeCase.pctFlow = sizeOutput.pctFlow;
            sizeCase.outletMach = sizeOutput.outletMach;
            sizeCase.downstreamPipeMach = sizeOutput.downstreamPipeMach;
            sizeCase.sigmaService = sizeOutput.sigmaService;
            sizeCase.sigmaRecommended = sizeOutput.sigmaRecommended;
            sizeCase.compressibility = sizeOutput.compressibility;
            sizeCase.fullOpenFlow = sizeOutput.flow;
            sizeCase.noiseLevel = sizeOutput.noiseLevel;
            sizeCase.outletVelocity = sizeOutput.outletVelocity;
            sizeCase.downstreamPipeVelocity = sizeOutput.downstreamPipeVelocity;
            sizeCase.viscosity = sizeOutput.viscosity;
        }
        #endregion SizeFunctions

        #region FluidFunctions
        /// <summary>
        /// Fills fluid properties from the FLUID_M row in US units. If no row matches, fd is left
        /// unchanged. Specific gravity is only taken from the table when the caller left it at 0,
        /// while molecular weight, specific heat ratio and FK are always overwritten, with empty
        /// cells becoming 0.
        /// </summary>
        private void GetFluidData(ref FluidData fd)
        {
            string cmdString = "SELECT * FROM FLUID_M WHERE FLUID_ID = " + fd.fluidId + ";";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            if (dt.Rows.Count == 0)
            {
                return;
            }
            DataRow dr = dt.Rows[0];
            if (eq(fd.specGrav, 0.0))
            {
                fd.specGrav = Convert.ToDouble(dr["SPECIFIC_GRAVITY"].ToString());
            }
            fd.molWt = (dr["MOLECULAR_WEIGHT"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["MOLECULAR_WEIGHT"].ToString());
            fd.specHtRatio = (dr["SPECIFIC_HEAT_RATIO"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["SPECIFIC_HEAT_RATIO"].ToString());
            // Vapor pressure and the critical values are assigned only when the column holds a
            // value. Otherwise fd keeps what it had.
            if (dr["VAPOR_PRESS_PSIA"].ToString() != "")
            {
                fd.vaporPress.Assign(Convert.ToDouble(dr["VAPOR_PRESS_PSIA"].ToString()), UOM.psia);
            }
            if (dr["PRESS_CRIT_PSIA"].ToString() != "")
            {
                fd.critPress.Assign(Convert.ToDouble(dr["PRESS_CRIT_PSIA"].ToString()), UOM.psia);
            }
            if (dr["TEMP_CRIT_DEGF"].ToString() != "")
            {
                fd.critTemp.Assign(Convert.ToDouble(dr["TEMP_CRIT_DEGF"].ToString()), UOM.degF);
            }
            fd.fk = (dr["FK"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["FK"].ToString());
        }

        /// <summary>
        /// Reads from work.dtFluidData, which LoadFluidData fills, using SI critical values (bara,
        /// °C). Specific gravity, molecular weight and specific heat ratio are filled only when
        /// they are 0. Critical pressure and temperature are filled only when unassigned or 0, so
        /// values the caller supplied take priority.
        /// </summary>
        private void GetFluidData_New(ref FluidData fd)
        {
            this.LoadFluidData(fd.fluidId);
            if (this.work.dtFluidData.Rows.Count == 0)
            {
                return;
            }
            DataRow dr = this.work.dtFluidData.Rows[0];
            if (eq(fd.specGrav, 0.0))
            {
                fd.specGrav = (dr["SPECIFIC_GRAVITY"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["SPECIFIC_GRAVITY"].ToString());
            }
            if (eq(fd.molWt, 0.0))
            {
                fd.molWt = (dr["MOLECULAR_WEIGHT"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["MOLECULAR_WEIGHT"].ToString());
            }
            if (eq(fd.specHtRatio, 0.0))
            {
                fd.specHtRatio = (dr["SPECIFIC_HEAT_RATIO"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["SPECIFIC_HEAT_RATIO"].ToString());
            }
            if (dr["PRESS_CRIT_BARA"].ToString() != "")
            {
                if ((!fd.critPress.Assigned()) || (eq(fd.critPress.value, 0.0)))
                {
                    fd.critPress.Assign(Convert.ToDouble(dr["PRESS_CRIT_BARA"].ToString()), UOM.bara);
                }
            }
            if (dr["TEMP_CRIT_DEGC"].ToString() != "")
            {
                if ((!fd.critTemp.Assigned()) || (eq(fd.critTemp.value, 0.0)))
                {
                    fd.critTemp.Assign(Convert.ToDouble(dr["TEMP_CRIT_DEGC"].ToString()), UOM.degC);
                }
            }
            // FB and bulk modulus are always overwritten, and an empty cell sets them to 0.
            fd.fb = (dr["FB"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["FB"].ToString());
            fd.bulkModulus = (dr["BULK_MODULUS_GPA"].ToString() == "") ? 0.0 : Convert.ToDouble(dr["BULK_MODULUS_GPA"].ToString());
        }
        #endregion FluidFunctions

        #region VelocityFunctions
        /// <summary>
        /// Loads rated, full-open factors before per-case sizing. xt and FL are fixed at 0.5 and
        /// 1.0, and both valveCv and overallCv start equal to the rated Cv.
        /// </summary>
        private void GetValveFactors()
        {
            this.work.c1 = this.GetValveC1();
            this.work.cv = this.GetValveCv();
            this.work.xt = 0.5;
            this.work.valveFL = 1.0;
            this.work.valveCv = this.work.cv;
            this.work.overallCv = this.work.cv;
        }

        /// <summary>
        /// Loads factors for a given percent open by interpolation and table lookup, then applies
        /// piping corrections. The raw xt is passed into CalcPipeGeometryFactors, which returns fp,
        /// flp and xtp. Only after that call is work.xt replaced by xtp.
        /// </summary>
        private void GetValveFactors(double pctOpen)
        {
            this.work.cv = this.GetValveCv(pctOpen);
            this.work.xt = this.GetValveXt(pctOpen);
            this.work.valveFL = this.GetValveFL(pctOpen);
            this.work.valveFd = this.GetValveFd(pctOpen);
            double sizeOut = this.work.outletPipeData.size_mm;
            // With attenujet, the valve size stands in for the outlet pipe size in the geometry
            // factors.
            if (this.work.attenujet)
            {
                sizeOut = this.GetSizeIdData(this.work.valveSizeId).size_mm;
            }
            this.CalcPipeGeometryFactors(this.work.xt, this.work.valveFL, this.work.cv, this.GetSizeIdData(this.work.valveSizeId).size_mm,
                this.work.inletPipeData.size_mm, sizeOut, ref this.work.fp, ref this.work.flp, ref this.work.xtp);
            this.work.xt = this.work.xtp;
        }

        /// <summary>
        /// Chooses how C1 is found. Rotary series look it up by pipe-to-valve ratio, and globe-type
        /// series look it up by valve size. Any other series gives 0.
        /// </summary>
        private double GetValveC1()
        {
            double c1 = 0.0;
            switch (this.work.valveSeries)
            {
                //Ball, Butterfly, and Eccentric Disk valves
                case ValveSeries.AT_88_Series:
                case ValveSeries.AT_92_30_Series:
                case ValveSeries.AT_92_60_Series:
                    c1 = this.GetValveC1ByPipeRatio();
                    break;
                //Globe valves
                case ValveSeries.V0_35K:
                case ValveSeries.V0_36K:
                case ValveSeries.C5:
                case ValveSeries.AT_82_Series:
                case ValveSeries.CVET:
                case ValveSeries.CVEZ:
                case ValveSeries.Series_45:
                    c1 = this.GetValveC1ByValveSize();
                    break;
            }
            return c1;
        }

        /// <summary>
        /// Rounds the outlet-pipe-to-valve ratio to two decimals, midpoint away from zero, then
        /// takes the C1 of the largest tabulated ratio not above it. For example, a ratio of 1.5
        /// against rows 1.0, 1.33 and 2.0 picks the 1.33 row. A ratio below every row, or an empty
        /// table, gives 0.
        /// </summary>
        private double GetValveC1ByPipeRatio()
        {
            double ret = this.CalcPipeValveRatio(this.work.outletPipeData.sizeId, this.work.valveSizeId);
            ret = Math.Round(ret, 2, MidpointRounding.AwayFromZero);
            //Ball, Butterfly, and Eccentric Disk valves
            string cmdString = "SELECT PIPE_VALVE_RATIO, C1_VALUE " +
                               "FROM VALVE_PIPERATIO_C1_L " +
                               "WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ") ORDER BY PIPE_VALVE_RATIO;";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            double retC1;
            try
            {
                if (dt.Rows.Count == 0)
                {
                    retC1 = 0;
                }
                else
                {
                    // The ratio is formatted with the invariant culture so the filter always uses
                    // a dot as the decimal separator. The last matching row is used because the
                    // query orders rows by ascending ratio.
                    DataRow[] foundRows = dt.Select("PIPE_VALVE_RATIO <= " + ret.ToString(CultureInfo.InvariantCulture));
                    if (foundRows.Length == 0)
                    {
                        retC1 =0;
                    }
                    else
                    {
                        retC1 = Convert.ToDouble(foundRows[foundRows.Length - 1]["C1_VALUE"].ToString());
                    }
                }
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return retC1;
        }

        /// <summary>
        /// Exact match on series, trim and valve size. No row or an empty cell gives 0. The table
        /// is disposed in the finally block even though the value is returned from inside the try.
        /// </summary>
        private double GetValveC1ByValveSize()
        {
            //Globe valves
            string cmdString = "SELECT C1_VALUE " +
                               "FROM VALVE_SIZE_C1_L " +
                               "WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ") " +
                               "AND (VALVE_SIZE_ID = " + this.work.valveSizeId + ");";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            try
            {
                if (dt.Rows.Count == 0)
                {
                    return 0.0;
                }
                return (dt.Rows[0][0].ToString() == "") ? 0 : Convert.ToDouble(dt.Rows[0][0].ToString());
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
        }

        /// <summary>
        /// Looks up the pipe size in dtSizeIdData and the valve size in work.dtValveSizes, both
        /// matched on the VALVE_SIZE_ID column, and returns their ratio in inches. For example, a 6
        /// in pipe on a 4 in valve gives 1.5. If either id is missing, the result is 0.
        /// </summary>
        private double CalcPipeValveRatio(int pipeSizeId, int valveSizeId)
        {
            DataRow[] found = this.dtSizeIdData.Select("VALVE_SIZE_ID = " + pipeSizeId);
            DataRow[] found2 = this.work.dtValveSizes.Select("VALVE_SIZE_ID = " + valveSizeId);
            if ((found.Length == 0) || (found2.Length == 0))
            {
                return 0.0;
            }
            double pipeSize = Convert.ToDouble(found[0]["VALVE_SIZE_IN"].ToString());
            double valveSize = Convert.ToDouble(found2[0]["VALVE_SIZE_IN"].ToString());
            return pipeSize / valveSize;
        }

        /// <summary>
        /// Rated Cv for the current series, trim and valve size. A missing row or empty cell gives
        /// 0.
        /// </summary>
        private double GetValveCv()
        {
            string cmdString = "SELECT CV_VALUE FROM VALVE_CV_L WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ") AND (VALVE_SIZE_ID = " + this.work.valveSizeId + ");";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            try
            {
                if (dt.Rows.Count == 0)
                {
                    return 0.0;
                }
                return (dt.Rows[0]["CV_VALUE"].ToString() == "") ? 0.0 : Convert.ToDouble(dt.Rows[0]["CV_VALUE"].ToString());
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
        }

        /// <summary>
        /// Interpolates Cv at the given percent open from the rows already held in work.dtCvData,
        /// keyed on PCT_OPEN. An empty table returns 0.
        /// </summary>
        private double GetValveCv(double pctOpen)
        {
            if (this.work.dtCvData.Rows.Count == 0)
            {
                return 0.0;
            }
            double[] foundVals = CCalcCommon.Interpolate1Key(pctOpen, this.work.dtCvData, this.work.dtCvData.Columns.IndexOf("PCT_OPEN"), new int[] { this.work.dtCvData.Columns.IndexOf("CV_VALUE") });
            return foundVals[0];
        }

        /// <summary>
        /// V0_35K and V0_36K tabulate Fd against percent open. Other series use FD_S keyed on PHI,
        /// which is given the flow fraction (0 to 1). An empty table returns 0.
        /// </summary>
        private double GetValveFd(double flowFraction, double pctOpen)
        {
            double fd = 0.0;
            string tableName = "";
            string tableKeyName = "";
            double searchKey = 0.0;
            if ((this.work.valveSeries == ValveSeries.V0_35K) || (this.work.valveSeries == ValveSeries.V0_36K))
            {
                tableName = "FD_V0_S";
                tableKeyName = "PCT_OPEN";
                searchKey = pctOpen;
            }
            else
            {
                tableName = "FD_S";
                tableKeyName = "PHI";
                searchKey = flowFraction;
            }
            string cmdString = "SELECT * FROM " + tableName + " WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ") ORDER BY " + tableKeyName + ";";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            try
            {
                if (dt.Rows.Count == 0)
                {
                    return fd;
                }
                double[] foundVals = CCalcCommon.Interpolate1Key(searchKey, dt, dt.Columns.IndexOf(tableKeyName), new int[] { dt.Columns.IndexOf("FD") });
                fd = foundVals[0];
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return fd;
        }

        /// <summary>
        /// V0_35K and V0_36K tabulate FL against percent open. All other series use FL_S keyed on
        /// degrees open. An empty table returns 0.
        /// </summary>
        private double GetValveFL(double degOpen, double pctOpen)
        {
            double fl = 0.0;
            string tableName = "";
            string tableKeyName = "";
            double searchKey = 0.0;
            if ((this.work.valveSeries == ValveSeries.V0_35K) || (this.work.valveSeries == ValveSeries.V0_36K))
            {
                tableName = "FL_V0_S";
                tableKeyName = "PCT_OPEN";
                searchKey = pctOpen;
            }
            else
            {
                tableName = "FL_S";
                tableKeyName = "DEG_OPEN";
                searchKey = degOpen;
            }
            string cmdString = "SELECT * FROM " + tableName + " WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") " +
                               "AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ") ORDER BY " + tableKeyName + ";";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            try
            {
                if (dt.Rows.Count == 0)
                {
                    return fl;
                }
                double[] foundVals = CCalcCommon.Interpolate1Key(searchKey, dt, dt.Columns.IndexOf(tableKeyName), new int[] { dt.Columns.IndexOf("FL") });
                fl = foundVals[0];    
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return fl;
        }

        /// <summary>
        /// Reads a single BETA value for the series and trim from the first column of the first
        /// row. A missing row or empty cell gives 0.
        /// </summary>
        private double GetValveBeta()
        {
            double beta = 0.0;
            string cmdString = "SELECT BETA FROM BETA_S WHERE (VALVE_SERIES_ID = " + (int)this.work.valveSeries + ") AND (TRIM_TYPE_ID = " + (int)this.work.trimType + ");";
            DataTable dt = GetDataTable(this.dataConn, cmdString, null);
            try
            {
                if (dt.Rows.Count == 0)
                {
                    return beta;
                }
                beta = (dt.Rows[0][0].ToString() == "") ? 0.0 : Convert.ToDouble(dt.Rows[0][0].ToString());
            }
            finally
            {
                dt.Clear();
                dt.Dispose();
            }
            return beta;
        }
        #endregion VelocityFunctions
        #endregion SizingFunctionsCVCalc
    }
}

/*
 * Finds the Cv a valve needs for a sizing case by bisection on a flow-function residual, and gets
 * the pipe-reducer factors Fp, FLp and xTp that each trial Cv needs. It also checks cavitation
 * sigma, loads each per-valve lookup table from the database into work, gathers noise factors, and
 * iterates an intermediate inlet pressure. All methods share state through the work object: the
 * Load* methods must run first, because GetPctOpenFromCv, GetSigmaMR and GetNoiseFactors
 * interpolate in the tables they store. CalcFofC also leaves the latest Cv, factors and choked
 * state in work, so after a search work reflects the last Cv tried.
 */
using System;
using System.Linq;
using CalcCommon;
using System.Data.Common;

namespace CVCalc
{
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        /// <summary>
        /// Fixed-point iteration on Cv: each pass turns the previous Cv into a percent open, sets
        /// the valve factors for that opening, sizes the case and takes the new required Cv. It
        /// stops when two passes differ by under 0.1 %, or after 11 passes. For example, 40 then
        /// 40.03 differ by 0.075 %, so the loop ends.
        /// </summary>
        private double CalcReqCv_Old(SizingCase sizeCase)
        {
            double prevCv = CalcPrelimCv(sizeCase);
            SizingInput input = new SizingInput();
            SizingOutput output = new SizingOutput();
            double calcCv = 0, pctOpen = 0;
            int iterations = 0;

            do
            {

                // On the first pass calcCv is still 0, so the preliminary Cv from CalcPrelimCv is
                // used as the starting guess.
                if (gt(calcCv, 0))
                    prevCv = calcCv;
                // Clamped to the rated Cv so the percent-open lookup stays inside the valve's Cv
                // table.
                if (gt(prevCv, work.valveCv))
                    prevCv = work.valveCv;

                pctOpen = GetPctOpenFromCv(prevCv);
                GetValveFactors(pctOpen);
                input = BuildSizingInputStruct(sizeCase, CalcType.Cv);

                output = SizeOneCase_New(input);
                calcCv = output.reqCv;

                ++iterations;
            } while (gte((Math.Abs(calcCv - prevCv) / calcCv) * 100, 0.1) && iterations <= 10);
            // Only the last pass's choked state and sizing x are kept in work.
            work.chokedFlow = output.chokedFlow;
            work.xSizing = output.xSizing;

            return calcCv;
        }

        /// <summary>
        /// Looks for the Cv in the range 0 to the rated valve Cv where CalcFofC changes sign. It
        /// returns -1 when both ends give the same sign (or one is zero); otherwise it returns the
        /// bisection result from FindReqCv. Pipe sizes are passed in millimetres.
        /// </summary>
        private double CalcReqCv(SizingCase sizeCase)
        {
            double kSum_1 = 0;
            double ki_1 = 0;
            double tempReqCv = 0;
            double valveInSize = work.inletPipeData.size_mm;
            // With an attenujet the outlet diameter equals the valve diameter, so
            // CalcPipeReducerVals zeroes the outlet reducer terms K2 and K4.
            double outletPipeSize = (work.attenujet) ? GetSizeIdData(work.valveSizeId).size_mm : work.outletPipeData.size_mm;
            double valveSize = GetSizeIdData(work.valveSizeId).size_mm;

            CalcPipeReducerVals(valveSize, valveInSize, outletPipeSize, out kSum_1, out ki_1);

            /* M1, Step 3. */
            double cvLow = 0;
            // The upper end of the bracket is the valve's full rated Cv, so a result can never
            // exceed it.
            double cvHigh = work.valveCv;

            // FHigh is evaluated after FLow, so when -1 is returned the work fields hold the state
            // from the rated Cv.
            double FLow = CalcFofC(cvLow, valveSize, valveInSize, outletPipeSize, sizeCase);
            double FHigh = CalcFofC(cvHigh, valveSize, valveInSize, outletPipeSize, sizeCase);

            /* Check if valve is choked or sized */
            if (gte(FLow * FHigh, 0))
            {
                // -1 is the value that tells callers no root lies inside the bracket.
                tempReqCv = -1;
            }
            else
            {
                /* Perform CV calculation.
                 */
                tempReqCv = FindReqCv(cvLow, cvHigh, FLow, FHigh, valveSize, valveInSize, outletPipeSize, sizeCase);
            }

            return tempReqCv;
        }

        /// <summary>
        /// One bisection step, which then recurses on the half that still holds the sign change.
        /// Each call halves the bracket, so a rated Cv of 100 needs about 24 calls to get below
        /// 0.00001. The result is the midpoint of the last bracket, while work holds the state from
        /// the last Cv evaluated, which differs from it by less than the bracket width.
        /// </summary>
        private double FindReqCv(double cvLow, double cvHigh, double FLow, double FHigh, double d, double D1, double D2, SizingCase sizeCase, bool initialRun = false)
        {
            double reqCv = 0;
            double cvLow_1 = cvLow;
            double cvHigh_1 = cvHigh;
            double FLow_1 = FLow;
            double FHigh_1 = FHigh;

            // Midpoint of the current bracket; CalcFofC at this Cv also overwrites the shared work
            // fields.
            double cvNew = (cvLow + cvHigh) / 2;
            double Fnew = CalcFofC(cvNew, d, D1, D2, sizeCase);

            // If Fnew has the same sign as FHigh, the root lies between cvLow and cvNew, so the
            // high end moves. A zero Fnew also moves the high end, and the bracket keeps shrinking
            // around it.
            if (gte(Fnew * FHigh, 0))
            {
                cvHigh_1 = cvNew;
                FHigh_1 = Fnew;
            }
            else
            {
                cvLow_1 = cvNew;
                FLow_1 = Fnew;
            }

            /* Search stops when the Cv bracket is narrower than 0.00001. */
            if (lt(Math.Abs(cvHigh_1 - cvLow_1), 0.00001))
            {
                /* Exit Routine. */
                reqCv = (cvLow_1 + cvHigh_1) / 2;
            }
            else
            {
                /* Run the function again. */
                reqCv = FindReqCv(cvLow_1, cvHigh_1, FLow_1, FHigh_1, d, D1, D2, sizeCase);
            }

            return reqCv;
        }

        /// <summary>
        /// Residual evaluated by the bisection for one trial Cv. It maps the Cv to percent open,
        /// reads xT and FL at that opening, and derives the pipe factors, all stored in work. Then
        /// it sizes the case in flow-function mode and returns the flowFunctionVal of the result.
        /// </summary>
        private double CalcFofC(double cv, double d, double D1, double D2, SizingCase sizeCase)
        {
            /* To calculate fofc:
             * 1. Calculate pipe factors.
             * 2. Encode a sizingInput structure.
             * 3. Size the valve.
             * 4. Return flowFunction value (our FofC result).
             */

            double pctOpen = GetPctOpenFromCv(cv);

            // These work fields are filled before BuildSizingInputStruct is called, so the input
            // is built after the factors for this Cv are in place.
            work.cv = cv;
            work.xt = GetValveXt(pctOpen);
            work.valveFL = GetValveFL(pctOpen);

            CalcPipeGeometryFactors(work.xt, work.valveFL, cv, d, D1, D2, ref work.fp, ref work.flp, ref work.xtp);

            SizingInput input = BuildSizingInputStruct(sizeCase, CalcType.FlowFunction);
            SizingOutput output = SizeOneCase_New(input);

            // Overwritten on every evaluation, so after a search they belong to the last Cv tried.
            work.chokedFlow = output.chokedFlow;
            work.xSizing = output.xSizing;

            return output.flowFunctionVal;
        }

        /// <summary>
        /// Starting Cv for CalcReqCv_Old, found with fixed factors and no reducer correction: Fp is
        /// 1, FLp equals FL and xTp equals xT.
        /// </summary>
        private double CalcPrelimCv(SizingCase sizeCase)
        {
            work.valveFL = 0.9;
            // With FL 0.9 this gives xT = 0.84 × 0.81 = 0.6804.
            work.xt = 0.84 * Math.Pow(work.valveFL, 2);
            work.fp = 1;
            work.flp = work.valveFL;
            work.xtp = work.xt;

            SizingInput input = BuildSizingInputStruct(sizeCase, CalcType.Cv);

            return SizeOneCase_New(input).reqCv;
        }

        /// <summary>
        /// Interpolates the PCT_OPEN column against CV_VALUE in the Cv table loaded by LoadCvData,
        /// and takes the first and only value returned.
        /// </summary>
        private double GetPctOpenFromCv(double cv)
        {
            // With no Cv rows for this valve, 0 % open is returned instead of interpolating.
            if (work.dtCvData.Rows.Count == 0)
                return 0;

            return Interpolate1Key(cv, work.dtCvData,
                work.dtCvData.Columns.IndexOf("CV_VALUE"),
                new int[] { work.dtCvData.Columns.IndexOf("PCT_OPEN") })[0];
        }

        /// <summary>
        /// xTp = (xT / Fp²) / (1 + xT·Ki·Cv² / (0.00241·d⁴)). When Ki is 0, because the inlet pipe
        /// is no larger than the valve, this reduces to xT / Fp².
        /// </summary>
        private double CalcXtp(double xt, double fp, double cv, double ki, double d)
        {
            double result = xt / Math.Pow(fp, 2) * (Math.Pow((xt * ki * Math.Pow(cv, 2)) / (0.00241 * Math.Pow(d, 4)) + 1, -1));
            return result;
        }

        /// <summary>
        /// Overload for callers that need only the three factors; it discards the kSum and Ki that
        /// the full overload also returns.
        /// </summary>
        private void CalcPipeGeometryFactors(double xt, double fl, double cv, double d, double D1, double D2, ref double fp, ref double flp, ref double xtp)
        {
            double kSum = 0;
            double ki = 0;

            CalcPipeGeometryFactors(xt, fl, cv, d, D1, D2, ref fp, ref flp, ref xtp, out kSum, out ki);
        }

        /// <summary>
        /// Fp must be found before xTp, because CalcXtp divides by Fp². FLp depends only on FL and
        /// Ki.
        /// </summary>
        private void CalcPipeGeometryFactors(double xt, double fl, double cv, double d, double D1, double D2,
            ref double fp, ref double flp, ref double xtp, out double kSum, out double ki)
        {
            kSum = 0;
            ki = 0;

            /* Calculate KSUM and KI */
            CalcPipeReducerVals(d, D1, D2, out kSum, out ki);

            /* Calculate Fp */
            fp = CalcFp_New(cv, d, D1, D2, kSum);

            /* Calculate Flp */
            flp = CalcFlp(cv, fl, d, ki);

            /* Calculate Xtp */
            xtp = CalcXtp(xt, fp, cv, ki, d);
        }

        /// <summary>
        /// Reducer loss coefficients from the diameter ratios: K1 = 0.5(1−(d/D1)²)², K2 =
        /// (1−(d/D2)²)², K3 = 1−(d/D1)⁴, K4 = 1−(d/D2)⁴. kSum = K1+K2+K3−K4 and Ki = K1+K3. For d =
        /// 50 and D1 = D2 = 100, K1 = 0.28125, K2 = 0.5625, K3 = K4 = 0.9375, so kSum = 0.84375 and
        /// Ki = 1.21875.
        /// </summary>
        private void CalcPipeReducerVals(double valveSizeIn, double inletPipeSizeIn, double outletPipeSizeIn, out double kSum, out double ki)
        {
            double d = valveSizeIn;
            double D1 = inletPipeSizeIn;
            double D2 = outletPipeSizeIn;


            double K1 = 0.5 * Math.Pow(1 - Math.Pow((d / D1), 2), 2);

            double K2 = Math.Pow(1 - Math.Pow((d / D2), 2), 2);

            double K3 = 1 - Math.Pow((d / D1), 4);

            double K4 = 1 - Math.Pow((d / D2), 4);

            // A pipe no larger than the valve has no reducer on that side, so its terms drop out.
            // The same applies to the outlet below.
            if (lte(D1, d))
            {
                K1 = 0;
                K3 = 0;
            }
            if (lte(D2, d))
            {
                K2 = 0;
                K4 = 0;
            }

            kSum = K1 + K2 + K3 - K4;
            ki = K1 + K3;
        }

        /// <summary>
        /// Fp = (Cv²·kSum / (0.00214·d⁴) + 1)^−0.5, which falls below 1 as Cv grows relative to the
        /// valve size. D1 and D2 only matter through kSum.
        /// </summary>
        private double CalcFp_New(double cv, double valveSizeIn, double inletPipeSizeIn, double outletPipeSizeIn, double kSum)
        {
            double fp = 1;

            /* Only want a valid kSum for this calculation, if we have an invalid kSum, set Fp to the default. */
            if (lte(kSum, 0))
            {
                // A kSum of zero or less means no reducer loss, so Fp stays at 1.
                return fp;
            }

            double valveSize = valveSizeIn;

            fp = Math.Pow((Math.Pow(cv, 2) * kSum) / (0.00214 * Math.Pow(valveSize, 4)) + 1, -.5);
            return fp;
        }

        /// <summary>
        /// FLp = FL·(Ki·FL²·Cv² / (0.00214·d⁴) + 1)^−0.5. There is no guard here, but Ki = 0 gives
        /// FLp = FL directly.
        /// </summary>
        private double CalcFlp(double cv, double fl, double valveSizeIn, double ki)
        {
            double d = valveSizeIn;
            return fl * Math.Pow((ki * Math.Pow(fl, 2.0) * Math.Pow(cv, 2)) / (0.00214 * Math.Pow(d, 4)) + 1, -.5);
        }

        /// <summary>
        /// Compares the service sigma (P1−Pv)/(P1−P2) with the valve's recommended sigma at the
        /// case's opening. It warns when the service value is lower, and writes both values back
        /// through the ref parameter.
        /// </summary>
        private void DoSigmaCalcs(ref SizingCase sizeCase)
        {
            double inletPress = sizeCase.inletPress.ConvertTo(UOM.bara, work.atmPress).value;
            double outletPress = sizeCase.outletPress.ConvertTo(UOM.bara, work.atmPress).value;
            double vaporPress = sizeCase.vaporPress.ConvertTo(UOM.bara, work.atmPress).value;

            // All three pressures are in bara, so the ratio has no units. For example, P1 10, Pv 1
            // and P2 4 give 9/6 = 1.5.
            double globalSigma = (inletPress - vaporPress) / (inletPress - outletPress);
            ValveSeries vs = work.valveSeries;
            TrimType tt = work.trimType;

            // The sigma table must be reloaded for this series and trim before GetSigmaMR can
            // interpolate in it.
            LoadSigmaData(vs, tt);
            double recSigma = GetSigmaMR(vs, tt, sizeCase.pctOpen);
            // Recommended sigma for the QTCV_T3 and QTCV_T4 trims is used as read; every other
            // trim is scaled for valve size and pressure.
            if (tt != TrimType.QTCV_T3 && tt != TrimType.QTCV_T4)
                recSigma = ScaleSigma(recSigma, inletPress, vaporPress, work.valveSizeId);

            // The case number is passed as the message argument; the flag passed is false.
            if (lt(globalSigma, recSigma))
                work.msgList.AddMessage(WARN_POSSIBLE_CAVITATION, false, new string[] { work.currentCase.ToString() });

            sizeCase.sigmaService = globalSigma;
            sizeCase.sigmaRecommended = recSigma;
        }

        /// <summary>
        /// Interpolates SIGMA_MR against PCT_OPEN. The series and trim parameters are not used in
        /// the lookup, because the table is already filtered when it is loaded. An empty table
        /// gives 0.
        /// </summary>
        private double GetSigmaMR(ValveSeries valveSeries, TrimType trimType, double pctOpen)
        {
            if (work.dtSigmaData.Rows.Count == 0)
                return 0;

            return Interpolate1Key(pctOpen, work.dtSigmaData,
                work.dtSigmaData.Columns.IndexOf("PCT_OPEN"),
                new int[] { work.dtSigmaData.Columns.IndexOf("SIGMA_MR") })[0];
        }

        /// <summary>
        /// Scales the reference sigma with the first reference row: factor1 = (D/Dref)^B and
        /// factor2 = ((P1−Pv)/refP1PV)^A. The series and trim come from work, not from parameters.
        /// With no reference rows, the input sigma is returned unchanged.
        /// </summary>
        private double ScaleSigma(double sigmaIn, double p1Service, double pvService, int valveSizeId)
        {
            double sigmaMR = sigmaIn;


            LoadSigmaRefData(work.valveSeries, work.trimType);
            if (work.dtSigmaRefData.Rows.Count == 0)
                return sigmaMR;

            // A blank database value reads as 0 here and for the three fields that follow.
            int refValveId = (work.dtSigmaRefData.Rows[0]["REF_VALVE_SIZE_ID"].ToString() == ""
                    ? 0 : Convert.ToInt32(work.dtSigmaRefData.Rows[0]["REF_VALVE_SIZE_ID"].ToString()));

            double refP1PV = (work.dtSigmaRefData.Rows[0]["REF_P1_PV_VAL"].ToString() == ""
                ? 0 : Convert.ToDouble(work.dtSigmaRefData.Rows[0]["REF_P1_PV_VAL"].ToString()));


            double const_A = (work.dtSigmaRefData.Rows[0]["A"].ToString() == ""
                ? 0 : Convert.ToDouble(work.dtSigmaRefData.Rows[0]["A"].ToString()));


            double const_B = (work.dtSigmaRefData.Rows[0]["B"].ToString() == ""
                ? 0 : Convert.ToDouble(work.dtSigmaRefData.Rows[0]["B"].ToString()));


            // These size ratios use inches, while the Cv search uses millimetres.
            double D_1 = GetSizeIdData(valveSizeId).size_in;
            double D_R = GetSizeIdData(refValveId).size_in;
            double factor1 = Math.Pow(D_1 / D_R, const_B);
            double factor2 = Math.Pow((p1Service - pvService) / refP1PV, const_A);

            // σ' = (σ·factor1 − 1)·factor2 + 1. For example, σ = 2, factor1 = 1 and factor2 = 0.5
            // give (2−1)·0.5+1 = 1.5.
            sigmaMR = (sigmaIn * factor1 - 1) * factor2 + 1;
            return sigmaMR;
        }

        /* Load the data tables for the selected valve from the database into the
         * work structure, where the sizing functions read them.
         */

        private void LoadCvData(ValveSeries valveSeries, TrimType trimType, int valveSizeId)
        {
            /* Load CV Data */
            if (work.dtCvData != null)
            {
                // Each loader clears and disposes the previous table before replacing it, so only
                // one table per kind is held in work at any time.
                work.dtCvData.Clear();
                work.dtCvData.Dispose();
            }

            // The bValSpeQSizing flag picks between two parallel sets of tables with the same
            // columns; each loader below makes the same choice.
            string cvTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_CV_PCT_OPEN_L" : "VALVE_CV_PCT_OPEN_L";
            string sqlQuery = "SELECT PCT_OPEN, CV_VALUE FROM " + cvTableName + " " +
                "WHERE (VALVE_SERIES_ID = " +
                (int)valveSeries + ") AND (TRIM_TYPE_ID = " +
                (int)trimType + ") AND (VALVE_SIZE_ID = " +
                valveSizeId + ") " +
                "ORDER BY PCT_OPEN;";

            // Rows are ordered by PCT_OPEN, and the query filters by series, trim and valve size,
            // unlike the other curve tables, which ignore size.
            work.dtCvData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// FL curve against percent open for the series and trim, sorted for interpolation.
        /// </summary>
        private void LoadFLData(ValveSeries valveSeries, TrimType trimType)
        {
            /* Load FL Data */
            if (work.dtFLData != null)
            {
                work.dtFLData.Clear();
                work.dtFLData.Dispose();
            }

            string flTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_FL_S" : "VALVE_FL_S";

            string sqlQuery = "SELECT PCT_OPEN, FL FROM " + flTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtFLData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Fd curve against percent open, read by GetNoiseFactors through GetValveFd.
        /// </summary>
        private void LoadFdData(ValveSeries valveSeries, TrimType trimType)
        {
            /* Load FD Data */
            if (work.dtFdData != null)
            {
                work.dtFdData.Clear();
                work.dtFdData.Dispose();
            }

            string fdTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_FD_S" : "VALVE_FD_S";
            string sqlQuery = "SELECT PCT_OPEN, FD FROM " + fdTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtFdData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// xT curve against percent open, read by CalcFofC through GetValveXt.
        /// </summary>
        private void LoadXtData(ValveSeries valveSeries, TrimType trimType)
        {
            /* Load XT Data */
            if (work.dtXtData != null)
            {
                work.dtXtData.Clear();
                work.dtXtData.Dispose();
            }

            string xtTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_XT_S" : "VALVE_XT_S";

            string sqlQuery = "SELECT PCT_OPEN, XT FROM " + xtTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtXtData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Noise constants for the series and trim. GetNoiseFactors reads only the first row.
        /// </summary>
        private void LoadNoiseConstants(ValveSeries valveSeries, TrimType trimType)
        {
            /* Noise constants for valve */
            if (work.dtNoiseConstants != null)
            {
                work.dtNoiseConstants.Clear();
                work.dtNoiseConstants.Dispose();
            }

            string constantsTableName = (bValSpeQSizing) ? "BELNETOR_NOISE_CONSTANTS_S" : "NOISE_CONSTANTS_S";

            string sqlQuery = "SELECT AN, ST, RW, B FROM " + constantsTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ");";

            work.dtNoiseConstants = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Noise curve rows also depend on whether the valve has an attenujet, stored as 1 or 0 in
        /// the query.
        /// </summary>
        private void LoadNoiseCurveData(ValveSeries valveSeries, TrimType trimType, bool attenujet)
        {
            if (work.dtNoiseCurveData != null)
            {
                work.dtNoiseCurveData.Clear();
                work.dtNoiseCurveData.Dispose();
            }

            /* Fill the noiseCurveData datatable */
            string noiseCurveTableName = bValSpeQSizing ? "BELNETOR_NOISE_CURVE_DATA_S" : "NOISE_CURVE_DATA_S";

            string sqlQuery = "SELECT * FROM " + noiseCurveTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") AND (TRIM_TYPE_ID = " + (int)trimType + ") AND (ATTENUJET = " + (attenujet ? 1 : 0) + ");";

            work.dtNoiseCurveData = GetDataTable(dataConn, sqlQuery, null);

        }

        /// <summary>
        /// Fluid property row for one fluid ID, including the critical pressure and temperature and
        /// the vapour-pressure coefficients.
        /// </summary>
        private void LoadFluidData(int fluidId)
        {
            /* Load fluid data based on the fluid ID */
            if (work.dtFluidData != null)
            {
                work.dtFluidData.Clear();
                work.dtFluidData.Dispose();
            }

            string fluidTableName = bValSpeQSizing ? "BELNETOR_FLUID_M" : "FLUID_M";

            string sqlQuery = "SELECT SPECIFIC_GRAVITY, MOLECULAR_WEIGHT, SPECIFIC_HEAT_RATIO, " +
                "PRESS_CRIT_BARA, TEMP_CRIT_DEGC, MINTEMP_DEGC, MAXTEMP_DEGC, PV_A, PV_B, PV_C, FB, BULK_MODULUS_GPA " +
                "FROM " + fluidTableName + " WHERE (FLUID_ID = " + fluidId + ");";

            work.dtFluidData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Sigma curve against percent open, reloaded by DoSigmaCalcs each time it runs.
        /// </summary>
        private void LoadSigmaData(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtSigmaData != null)
            {
                work.dtSigmaData.Clear();
                work.dtSigmaData.Dispose();
            }

            string sigmaMRTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_SIGMA_MR_S" : "VALVE_SIGMA_MR_S";

            string sqlQuery = "SELECT PCT_OPEN, SIGMA_MR FROM " + sigmaMRTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtSigmaData = GetDataTable(dataConn, sqlQuery, null);

        }

        /// <summary>
        /// Reference size, pressure and exponents used only by ScaleSigma, which reloads this table
        /// on each call.
        /// </summary>
        private void LoadSigmaRefData(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtSigmaRefData != null)
            {
                work.dtSigmaRefData.Clear();
                work.dtSigmaRefData.Dispose();
            }

            string sigmaRefTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_SIGMA_REF_DATA_S" : "VALVE_SIGMA_REF_DATA_S";
            string sqlQuery = "SELECT REF_VALVE_SIZE_ID, REF_P1_PV_VAL, A, B FROM " + sigmaRefTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ");";

            work.dtSigmaRefData = GetDataTable(dataConn, sqlQuery, null);

        }

        /// <summary>
        /// Xfz curve against percent open, read by GetNoiseFactors.
        /// </summary>
        private void LoadXfzData(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtXfzData != null)
            {
                work.dtXfzData.Clear();
                work.dtXfzData.Dispose();
            }

            /* Select all XFZ data. */
            string xfzTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_XFZ_S" : "VALVE_XFZ_S";

            string sqlQuery = "SELECT PCT_OPEN, XFZ FROM " + xfzTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtXfzData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Aeta curve against percent open; GetNoiseFactors stores its value in nd.an.
        /// </summary>
        private void LoadAetaData(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtAetaData != null)
            {
                work.dtAetaData.Clear();
                work.dtAetaData.Dispose();
            }

            string aetaTableName = (bValSpeQSizing) ? "BELNETOR_VALVE_AETA_S" : "VALVE_AETA_S";
            string sqlQuery = "SELECT PCT_OPEN, AETA FROM " + aetaTableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtAetaData = GetDataTable(dataConn, sqlQuery, null);
        }

        /* Load the Attenujet data. Only dealing with one size of attenujet at this point, so no further filtering. */
        private void LoadAJData()
        {
            // Filtered by no valve, so every attenujet row is loaded.
            if (work.dtAJData != null)
            {
                work.dtAJData.Clear();
                work.dtAJData.Dispose();
            }

            string tableNames = (bValSpeQSizing) ? "BELNETOR_ATTENUJET_DATA_S D, BELNETOR_ATTENUJET_SIZING_CV_L C" : "ATTENUJET_DATA_S D, ATTENUJET_CV_L C";

            // Joins the two attenujet tables on SIZE_ID and sorts by Cv first.
            string sqlQuery = "SELECT D.SIZE_ID, C.OUTLET_PIPE_SCH_ID, C.CV, XT, FL, FD " +
                "FROM " + tableNames + " " +
                "WHERE (D.SIZE_ID = C.SIZE_ID) ORDER BY C.CV, D.SIZE_ID, C.OUTLET_PIPE_SCH_ID;";

            work.dtAJData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Y-plot coefficients for one valve size.
        /// </summary>
        private void LoadYPlotData(int valveSizeId)
        {
            if (work.dtYPlotData != null)
            {
                work.dtYPlotData.Clear();
                work.dtYPlotData.Dispose();
            }

            /* Load YPlotData */
            string yplotTableName = (bValSpeQSizing) ? "BELNETOR_YPLOT_COEFF_S" : "YPLOT_COEFF_S";

            string sqlQuery = "SELECT VALVE_SIZE_ID, C1, C2, C3, C4 FROM " + yplotTableName + " WHERE VALVE_SIZE_ID = " + valveSizeId + ";";

            work.dtYPlotData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Holes-per-Cv and LD values for the series and trim.
        /// </summary>
        private void LoadHolesPerCvData(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtHolesPerCvData != null)
            {
                work.dtHolesPerCvData.Clear();
                work.dtHolesPerCvData.Dispose();
            }

            /* Load HolesPerCvData */
            string holesPerCvTableName = (bValSpeQSizing) ? "BELNETOR_HOLES_PER_CV_S" : "HOLES_PER_CV_S";

            string sqlQuery = "SELECT HOLES_PER_CV, LD FROM " + holesPerCvTableName + " " +
                "WHERE VALVE_SERIES_ID = " + (int)valveSeries + " " +
                "AND TRIM_TYPE_ID = " + (int)trimType + ";";

            work.dtHolesPerCvData = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// D0 curve against percent open for the series and trim.
        /// </summary>
        private void LoadD0Data(ValveSeries valveSeries, TrimType trimType)
        {
            if (work.dtD0Data != null)
            {
                work.dtD0Data.Clear();
                work.dtD0Data.Dispose();
            }

            /* Load D0Data */
            string d0TableName = (bValSpeQSizing) ? "BELNETOR_D0_FACTOR_S" : "D0_FACTOR_S";

            string sqlQuery = "SELECT PCT_OPEN, D0 FROM " + d0TableName + " " +
                "WHERE (VALVE_SERIES_ID = " + (int)valveSeries + ") " +
                "AND (TRIM_TYPE_ID = " + (int)trimType + ") " +
                "ORDER BY PCT_OPEN;";

            work.dtD0Data = GetDataTable(dataConn, sqlQuery, null);
        }

        /// <summary>
        /// Reloads every lookup table for one valve. When bValSpeQSizing is set, the Y-plot and
        /// holes-per-Cv tables are not reloaded, so they keep whatever an earlier load left there.
        /// </summary>
        private void LoadSizingCalcData(ValveSeries valveSeries, TrimType trimType, int valveSizeId, bool attenujet)
        {
            LoadCvData(valveSeries, trimType, valveSizeId);
            LoadFLData(valveSeries, trimType);
            LoadFdData(valveSeries, trimType);
            LoadXtData(valveSeries, trimType);
            LoadXfzData(valveSeries, trimType);
            LoadAetaData(valveSeries, trimType);
            LoadNoiseConstants(valveSeries, trimType);
            LoadNoiseCurveData(valveSeries, trimType, attenujet);
            LoadAJData();

            if (!bValSpeQSizing)
                LoadYPlotData(valveSizeId);

            if (!bValSpeQSizing)
                LoadHolesPerCvData(valveSeries, trimType);

            LoadD0Data(valveSeries, trimType);
        }

        /// <summary>
        /// Gets noise factors at a given Cv from the tables of the TBall series with the FPCV_T0
        /// trim. It then reloads the current valve's tables, so the rest of the code sees them
        /// again. Each call runs two full table loads.
        /// </summary>
        private NoiseData GetNoiseDataForT0(double cv)
        {
            LoadSizingCalcData(ValveSeries.TBall, TrimType.FPCV_T0, work.valveSizeId, work.attenujet);
            NoiseData result = GetNoiseFactors(cv);
            LoadSizingCalcData(work.valveSeries, work.trimType, work.valveSizeId, work.attenujet);
            return result;
        }

        /// <summary>
        /// Interpolates Fd, FL, Xfz and Aeta at the opening that matches the Cv, then adds the ST,
        /// RW and B constants from the first noise-constants row. Blank values read as 0.
        /// </summary>
        private NoiseData GetNoiseFactors(double cv)
        {
            NoiseData nd = new NoiseData();
            nd.pctOpen = GetPctOpenFromCv(cv);
            nd.fd = GetValveFd(nd.pctOpen);
            nd.fl = GetValveFL(nd.pctOpen);
            nd.xfz = GetValveXfz(nd.pctOpen);
            nd.an = GetValveAeta(nd.pctOpen);

            nd.st = (work.dtNoiseConstants.Rows[0]["ST"].ToString()
                == "" ? 0 : Convert.ToDouble(work.dtNoiseConstants.Rows[0]["ST"].ToString()));
            nd.rw = (work.dtNoiseConstants.Rows[0]["RW"].ToString()
                == "" ? 0 : Convert.ToDouble(work.dtNoiseConstants.Rows[0]["RW"].ToString()));
            nd.beta = (work.dtNoiseConstants.Rows[0]["B"].ToString()
                == "" ? 0 : Convert.ToDouble(work.dtNoiseConstants.Rows[0]["B"].ToString()));

            return nd;
        }

        /// <summary>
        /// Solves for the inlet pressure that lets the gas flow pass an attenujet stage with the
        /// given Cv and xT against the case's outlet pressure. The estimate is fed back as the
        /// inlet pressure until it settles, and each call recomputes density and Z from the current
        /// inlet pressure. valveSizeId is passed along but not used in the calculation.
        /// </summary>
        private TValue CalcIntPress(SizingCase sizeCase, FluidData fd, int valveSizeId, AttenujetData ajData, int depth = 0)
        {
            TValue Pi = new TValue();

            /*
             * Algorithm
             * 1. The get density - this depends on recievedOutletPress
             * 2. calculate sonic outlet press
             * 		3. calc gamma
             * 		4. calc term 1
             * 		5. calc term 2
             * 		6. calc term 3
             * 		7. calc term 4
             * 		8. calc vc
             * 9. calculate vc-1 according to algorithm
             * note that we are assuming that the valve ID stream will be the same whether calculation
             * is to a terminal or from an up stream condition.
             */

            //get elements relative to compressible terminal
            double compressibilityFactor = sizeCase.compressibility;
            /* For real gasses overwrite specified compressibilityFactor */
            if (gt(work.fluidData.critPress.value, 0) && gt(work.fluidData.critTemp.ConvertTo(UOM.degK).value, 0))
            {
                // Z is recomputed only when both critical properties are positive; otherwise the
                // case's own compressibility is kept.
                compressibilityFactor = this.CalcZ_New(sizeCase.inletPress, work.atmPress, sizeCase.inletTemp, fd);
            }

            // Density depends on inlet pressure, so it changes on every recursive call as the
            // estimate moves.
            sizeCase.density.actual = base.CalcDensity(fd.fluidState, sizeCase.inletPress, work.atmPress, sizeCase.inletTemp,
                fd.molWt, compressibilityFactor, fd.specGrav, UOM.lbft3);

            // Pressures are in psia, temperature in kelvin and flow in lb/h for the expressions
            // below.
            double Po = sizeCase.outletPress.ConvertTo(UOM.psia, work.atmPress).value;
            double To = sizeCase.inletTemp.ConvertTo(UOM.degK).value;
            double Q = sizeCase.flowRate.ConvertTo(UOM.lbsPerHr, sizeCase.density, FluidState.Gas).value;
            double sg = fd.specGrav;
            double ratioOfSpecHts = fd.specHtRatio;
            double Pc = fd.critPress.ConvertTo(UOM.psia, work.atmPress).value;
            double Tc = fd.critTemp.ConvertTo(UOM.degK).value;

            // Fg = (k/1.4)·xT is the pressure-drop ratio at which the stage chokes in the check
            // below.
            double Gamma = ratioOfSpecHts / 1.4;
            double M = 0.74;
            double PoSonic = 340.1;
            double PiSonic = 510.4;
            double N7 = 1;

            double Cv = ajData.cv;
            double Xt = ajData.xt;
            double Fg = Gamma * Xt;
            double term1, term2, term3, term4;

            // term1 is the inlet pressure that the sonic-flow form gives for this flow and Cv.
            term1 = Q / (PoSonic * N7 * Cv) * Math.Sqrt((To * compressibilityFactor) / (sg * Fg * M));

            // The fractional drop across the stage if the inlet sat at term1. For example, term1
            // 200 and Po 50 give 0.75.
            double pVC11 = (term1 - Po) / term1;

            double Vc = 0;
            // With Fg 0.7, the 0.75 in that example is choked, so Vc = 200 psia.
            if (gte(pVC11, Fg))
            {
                /* Inlet pressure is unknown . Assume it is equal to theoretical sonic outlet pressure */
                Vc = term1;
            }
            else
            {
                /* Inlet pressure is more than theoretical sonic outlet pressure */
                term2 = Q / (PiSonic * N7 * Cv) * Math.Sqrt((To * compressibilityFactor) / (sg * M));
                // The subcritical case is solved as a cubic by the trigonometric method. term3 and
                // term4 set its coefficients, and the 4π shift in the cosine picks one of its
                // three roots.
                term3 = (Fg * term2) / Po;
                term4 = term3 * 3 / 2 * (Fg - 1) + Math.Pow(term3, 3);
                double term5 = Math.Pow((Fg + Math.Pow(term3, 2)), 1.5);
                double term6 = Math.Acos(term4 / term5);
                double z1 = 2 * Math.Sqrt((Fg + Math.Pow(term3, 2))) * Math.Cos((term6 + 4 * Math.PI) / 3) + term3;
                // The chosen root z1 gives the inlet pressure as Po/(1−z1²).
                Vc = Po / (1 - Math.Pow(z1, 2));
            }

            // The estimate is always returned in psia.
            Pi.Assign(Vc, UOM.psia);

            // Converting here keeps the comparison below in psia on both sides.
            if (sizeCase.inletPress.uomId != (int)UOM.psia)
            {
                sizeCase.inletPress = sizeCase.inletPress.ConvertTo(UOM.psia, work.atmPress);
            }

            // Recurses with the new estimate as inlet pressure until successive values agree
            // within 0.01 psia, at most 100 calls deep. A case that has not converged by then
            // returns its last estimate.
            if (gt(Math.Abs(Pi.value - sizeCase.inletPress.value), 0.01) && depth < 100)
            {
                // The next call receives the new estimate as its inlet pressure, so density and Z
                // are recomputed from it.
                SizingCase newSizeCase = sizeCase;
                newSizeCase.inletPress = Pi;

                Pi = CalcIntPress(newSizeCase, fd, valveSizeId, ajData, depth + 1);
            }

            // Returns either this call's estimate or the converged value from the deeper calls.
            return Pi;
        }

    }
}

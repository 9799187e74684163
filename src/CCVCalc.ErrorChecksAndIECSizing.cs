#define COMDLL1

using System;
using System.Data;
using System.Collections;
using CalcCommon.ADO.Common;

namespace CVCalc
{
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        // ---------------------------------------------------------
        // called to go through and find the min spring size for
        // the current set of actuator data ...
        // ---------------------------------------------------------
        private int GetMinSpringSize()
        {
            DataRow[] actSel, actSel2;
            // Sorting by SPRING_SORT ascending puts the smallest spring size among the rows that
            // passed with a spring size first, so row 0 holds the minimum.
            actSel = work.dtActuatorData.Select("PASSED = TRUE AND SPRING_SORT IS NOT NULL", "SPRING_SORT ASC");
            // If no actuator has passed, there is no minimum to keep, and 0 tells the caller none
            // remain.
            if (actSel.Length == 0)
                return 0;
            int minSpring = Convert.ToInt32(actSel[0]["SPRING_SORT"].ToString());
            // This walks every row, not just the selection, so it can write PASSED back into the
            // table itself.
            for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
            {
                DataRow row = work.dtActuatorData.Rows[i];
                if (Convert.ToBoolean(row["PASSED"].ToString()))
                {
                    // A passed row stays only if it has a spring size equal to the minimum. A
                    // blank size or a larger one clears PASSED, so only minimum-spring actuators
                    // are left.
                    if (row["SPRING_SORT"].ToString() == "" ||
                        gt(Convert.ToDouble(row["SPRING_SORT"].ToString()), minSpring))
                        work.dtActuatorData.Rows[i]["PASSED"] = false;
                }
            }
            // The count is taken again after the pass above. It is the number of actuators at the
            // minimum spring size, not the number that passed before.
            actSel2 = work.dtActuatorData.Select("PASSED = TRUE");
            return actSel2.Length;
        }

        // ---------------------------------------------------------
        // called to select all double acting actuators with SCOTP
        // greater than required breakout torque
        // ---------------------------------------------------------
        private string SelectDAActuator(ActuatorSizingInput actInput, ValveTorques vtorqs)
        {
            // Rows are tested in table order and the first hit wins, so the table's row order
            // decides which actuator is picked, not the size of its margin.
            for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
            {
                // The available torque is DOUBLE_ACTING_COEFF times supply pressure, and it must
                // strictly exceed the breakout torque. For example, a coefficient of 10 at 80
                // supply gives 800, which passes for a breakout of 799 but not for 800.
                if (gt(Convert.ToDouble(work.dtActuatorData.Rows[i]["DOUBLE_ACTING_COEFF"].ToString()) * actInput.supplyPress.value, vtorqs.bto.value))
                    return work.dtActuatorData.Rows[i]["ACTUATOR_NUMBER_REF"].ToString();
            }
            // An empty string means no double-acting actuator in the table gives enough torque.
            return "";
        }

        // ---------------------------------------------------------
        // called to go through and do general error checking for a
        // current sizing case
        // ---------------------------------------------------------
        private void DoErrorChecks(SizingCase sizeCase)
        {
            // get valve limits from limits data table ... loaded from DB
            DataRow row = work.dtLimits.Rows[0];
            // A blank limit in the database reads as 0.0. Each check below treats 0.0 as "no limit
            // set" and skips it.
            double maxOutVel = row["MAX_OUTLET_VEL_FPS"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MAX_OUTLET_VEL_FPS"].ToString());
            double maxDSVel = row["MAX_DS_VEL_FPS"].ToString() == "" ? 0.0 : Convert.ToDouble(
                    row["MAX_DS_VEL_FPS"].ToString());
            double maxMach = row["MAX_OUTLET_MACH"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MAX_OUTLET_MACH"].ToString());
            double maxNoise = row["MAX_NOISE"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MAX_NOISE"].ToString());
            double maxDP = row["MAX_DP_PSI"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MAX_DP_PSI"].ToString());
            double minPct = row["MIN_CTRL_PCT_CV"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MIN_CTRL_PCT_CV"].ToString());
            double maxPct = row["MAX_CTRL_PCT_CV"].ToString() == "" ? 0.0 : Convert.ToDouble(
                row["MAX_CTRL_PCT_CV"].ToString());

            // make up msgparams ... just the case number we're on ....
            String[] msgParams = { work.currentCase.ToString() };

            // check CV ....
            bool overCv = false;
            // Required Cv equal to the rated Cv still passes, because CheckCv uses less-or-equal.
            if (!CheckCv(sizeCase.cvTotal, work.overallCv))
            {
                work.msgList.AddMessage(WARN_REQ_CV_EXCEEDS_RATED_CV, false, msgParams);
                // This flag holds back the percent-of-Cv warning further down, so an oversized
                // case is not reported twice.
                overCv = true;
            }

            // make sure that Mach num is ok
            if (!eq(maxMach, 0.0) && gt(sizeCase.outletMach, maxMach))
                work.msgList.AddMessage(WARN_MAX_OUTLET_VEL_EXCEEDED, false, msgParams);

            // make sure ds velocity not too high
            if (!eq(maxDSVel, 0.0) && gt(sizeCase.downstreamPipeVelocity.ConvertTo((UOM)ufVelocity).value, maxDSVel))
                work.msgList.AddMessage(WARN_MAX_DS_VEL_EXCEEDED, false, msgParams);

            // make sure that noise level is ok...
            if (!eq(maxNoise, 0.0) && gt(Math.Truncate(sizeCase.noiseLevel.value), maxNoise))
                work.msgList.AddMessage(WARN_MAX_NOISE_EXCEEDED, false, msgParams); // IDS_WARN_NOISE_TOO_HIGH

            // check delta-P
            int uomId = (int)(GetGenericPressureUOM((UOM)(sizeCase.inletPress.uomId)));
            // deltaP is a bare number. It is wrapped here in the generic pressure unit matching
            // the inlet pressure so it can be converted to the units of the limit.
            TValue tsDeltaP = new TValue() { value = sizeCase.deltaP, uomId = uomId };
            if (!eq(maxDP, 0.0) && gt(tsDeltaP.ConvertTo(ufPressure).value, maxDP))
                work.msgList.AddMessage(WARN_MAX_DP_EXCEEDED, false, msgParams);  // IDS_WARN_DELTA_P_TOO_HIGH

            // Both pressures are made absolute psia before subtracting, so the 1000 threshold
            // compares like units. It applies only when attenujet is set.
            if (work.attenujet && gt(sizeCase.intPress.ConvertTo(ufAbsolutePressurePSIA, work.atmPress).value - sizeCase.outletPress.ConvertTo(ufAbsolutePressurePSIA, work.atmPress).value, 1000.0))
                work.msgList.AddMessage(WARN_MAX_AJ_DP_EXCEEDED, false, msgParams);

            // check % flow
            double pctCv = sizeCase.cvTotal / work.overallCv * 100.0;
            // The percentage is the case Cv over the rated Cv. For example, 40 over 50 gives 80%,
            // which is then checked against the min and max control percentages.
            if (!overCv)    // skip this check if already got message saying Cv too big ...
            {
                // Either bound can be turned off on its own by a 0.0 limit. Being below the
                // minimum or above the maximum both raise warning 8.
                if (!eq(minPct, 0.0) && lt(pctCv, minPct) ||
                    !eq(maxPct, 0.0) && gt(pctCv, maxPct))
                    work.msgList.AddMessage(WARN_CV_OUTSIDE_CTRL_RANGE, false, msgParams); // IDS_WARN_CV_PCT_TOO_BIG
            }

            // This applies only to liquids with a known valve FL. Warning 12 is raised when the
            // valve FL is not greater than the service FL.
            if (work.fluidData.fluidState == FluidState.Liquid && gt(sizeCase.valveFL, 0.0) && lte(sizeCase.valveFL, sizeCase.serviceFL))
                work.msgList.AddMessage(WARN_POSSIBLE_CAVITATION, false, msgParams);

            // check for valve size specific valve sizing error conditions
            if (bValSpeQSizing)
            {
                // The user noise limit is skipped if the database noise warning (4) was already
                // added. Noise is truncated the same way as above, so 85.9 compares as 85.
                if (work.msgList.IndexOfWarning(WARN_MAX_NOISE_EXCEEDED) == -1 && gt(Math.Truncate(sizeCase.noiseLevel.value), work.maxUserNoiseLevel.value))
                    work.msgList.AddMessage(WARN_NOISE_EXCEEDS_DESIRED_LIMIT, false);   // specified noise level exceeded by valve
                // The oversize test scales the rated Cv by cvOversizeFactor and is skipped if the
                // plain Cv warning (3) is already present.
                if (work.msgList.IndexOfWarning(WARN_REQ_CV_EXCEEDS_RATED_CV) == -1 && !CheckCv(sizeCase.cvTotal, work.overallCv * work.cvOversizeFactor))
                    work.msgList.AddMessage(WARN_REQ_CV_EXCEEDS_OVERSIZE_CV, false); // required Cv exceeds oversized valve rating
            }
        }

        /// <summary>
        /// gets max values from all valid cases
        /// </summary>
        /// <param name="caseData"></param>
        /// <returns></returns>
        private SizingCase GetMaxCaseVals(ArrayList caseData)
        {
            // Every field of the result is the largest value seen across the valid cases. Fields
            // may come from different cases, so the result is not one real case.
            SizingCase maxCase = new SizingCase();
            foreach (SizingCase sc in caseData)
            {
                // Invalid cases take no part. If none are valid, the fresh SizingCase is returned
                // unchanged.
                if (sc.valid)
                {
                    // TValue fields use Assigned() so the first valid case always seeds the
                    // maximum, whatever its value.
                    if (!maxCase.inletPress.Assigned() || sc.inletPress > maxCase.inletPress)
                        maxCase.inletPress = sc.inletPress;
                    if (!maxCase.outletPress.Assigned() || sc.outletPress > maxCase.outletPress)
                        maxCase.outletPress = sc.outletPress;
                    if (!maxCase.flowRate.Assigned() || sc.flowRate > maxCase.flowRate)
                        maxCase.flowRate = sc.flowRate;
                    if (!maxCase.inletTemp.Assigned() || sc.inletTemp > maxCase.inletTemp)
                        maxCase.inletTemp = sc.inletTemp;
                    if (!maxCase.viscosity.Assigned() || sc.viscosity > maxCase.viscosity)
                        maxCase.viscosity = sc.viscosity;
                    if (!maxCase.fullOpenFlow.Assigned() || sc.fullOpenFlow > maxCase.fullOpenFlow)
                        maxCase.fullOpenFlow = sc.fullOpenFlow;
                    if (!maxCase.noiseLevel.Assigned() || sc.noiseLevel > maxCase.noiseLevel)
                        maxCase.noiseLevel = sc.noiseLevel;
                    if (!maxCase.outletVelocity.Assigned() || sc.outletVelocity > maxCase.outletVelocity)
                        maxCase.outletVelocity = sc.outletVelocity;
                    if (!maxCase.downstreamPipeVelocity.Assigned() || sc.downstreamPipeVelocity > maxCase.downstreamPipeVelocity)
                        maxCase.downstreamPipeVelocity = sc.downstreamPipeVelocity;
                    // Plain double fields have no Assigned() state. They are replaced only when a
                    // case exceeds the value the new SizingCase already holds.
                    if (gt(sc.deltaP, maxCase.deltaP))
                        maxCase.deltaP = sc.deltaP;
                    if (gt(sc.compressibility, maxCase.compressibility))
                        maxCase.compressibility = sc.compressibility;
                    if (gt(sc.cvTotal, maxCase.cvTotal))
                        maxCase.cvTotal = sc.cvTotal;
                    if (gt(sc.fpCvTotal, maxCase.fpCvTotal))
                        maxCase.fpCvTotal = sc.fpCvTotal;
                    if (gt(sc.degOpen, maxCase.degOpen))
                        maxCase.degOpen = sc.degOpen;
                    if (gt(sc.pctOpen, maxCase.pctOpen))
                        maxCase.pctOpen = sc.pctOpen;
                    if (gt(sc.pctFlow, maxCase.pctFlow))
                        maxCase.pctFlow = sc.pctFlow;
                    if (gt(sc.fullOpenDP, maxCase.fullOpenDP))
                        maxCase.fullOpenDP = sc.fullOpenDP;
                    if (gt(sc.outletMach, maxCase.outletMach))
                        maxCase.outletMach = sc.outletMach;
                    if (gt(sc.downstreamPipeMach, maxCase.downstreamPipeMach))
                        maxCase.downstreamPipeMach = sc.downstreamPipeMach;
                    if (gt(sc.sigmaService, maxCase.sigmaService))
                        maxCase.sigmaService = sc.sigmaService;
                    if (gt(sc.sigmaRecommended, maxCase.sigmaRecommended))
                        maxCase.sigmaRecommended = sc.sigmaRecommended;
                }
            }
            return maxCase;
        }

        // ---------------------------------------------------------
        // Checks a valve configuraiton for ANSI rating limitations.
        // First, lower pressure limit for valve's rating class, material,
        // and temperature is found ... then, if supplied pressure
        // exceeds this lower pressure limit, no problem, otherwise the
        // Max flowing pressure limit for the supplied rating class,
        // body material, temperature is calculated and this is compared
        // with supplied inlet pressure ... if > maximum, then something
        // is wrong - user is warned of this situation.
        // ---------------------------------------------------------
        private bool CheckANSIRating(TValue press, TValue temp,
            int ratingId, int bodyMatId, TValue atmPress)
        {
            // The rating id is cast straight to the enum, so the ids must line up with
            // ANSIRatingClass values.
            ANSIRatingClass ratClass = (ANSIRatingClass)ratingId;
            return IsANSIRatingClassOK(ratClass, bodyMatId, press, temp, atmPress);
        }

        // ---------------------------------------------------------
        // Checks CV for overflow when valve at full open ...
        // ---------------------------------------------------------
        private bool CheckCv(double reqCv, double ratedCv)
        {
            // Equality counts as within rating.
            return lte(reqCv, ratedCv);
        }

        // ---------------------------------------------------------
        // get size specific valve sizing values for selected
        // valve size ....
        // ---------------------------------------------------------
        private SizeIdData GetValveSizeData(int valveSizeId)
        {
            // If there is no sizes table or no matching row, the default SizeIdData comes back
            // with sizeId unset.
            SizeIdData retVal = new SizeIdData();
            if (work.dtValveSizes != null)
            {
                DataRow[] sizeRows = work.dtValveSizes.Select("VALVE_SIZE_ID = " + valveSizeId);
                if (sizeRows.Length != 0)
                {
                    DataRow sizeRow = sizeRows[0];
                    retVal.sizeId = valveSizeId;
                    retVal.sizeRef = sizeRow["VALVE_SIZE_REF"].ToString();
                    retVal.size_in = Convert.ToDouble(sizeRow["VALVE_SIZE_IN"].ToString());
                    retVal.size_mm = Convert.ToDouble(sizeRow["VALVE_SIZE_MM"].ToString());
                    // Inlet sizes are read only for size-specific sizing. Those columns are not
                    // expected in the other case.
                    if (bValSpeQSizing)
                    {
                        retVal.inlet_size_in = Convert.ToDouble(sizeRow["INLET_SIZE_IN"].ToString());
                        retVal.inlet_size_mm = Convert.ToDouble(sizeRow["INLET_SIZE_MM"].ToString());
                    }
                }
            }
            return retVal;
        }

        // ---------------------------------------------------------
        // gets limits for the selected valve series
        // (combined from valve limits and atmosphere data tables)
        // ---------------------------------------------------------
        private void GetValveLimits()
        {
            // clear out current limits datatable ...
            if (work.dtLimits != null)
            {
                // The old limits table is cleared and disposed before being replaced, so the table
                // is rebuilt from scratch on every call.
                work.dtLimits.Clear();
                work.dtLimits.Dispose();
            }
            // Below-grade limits apply only to TBall valves with a buried depth above zero. Every
            // other case queries the above-grade rows.
            int isbg = 0;      // assume not below grade ... will if below grade subtract value from obtained noise level
            if (work.valveSeries == ValveSeries.TBall && gt(work.buriedDepth.value, 0.0))
            {
                isbg = 1;
            }

            // Size-specific sizing reads limits from a separate view that has the same filter
            // columns.
            String sSQL = bValSpeQSizing == true ? "SELECT * FROM BELNETOR_VALVE_LIMITS_S" : "SELECT * FROM VALVE_LIMITS_S";

            // The enum values are put into the SQL as integers, so they must match the ids stored
            // in the view.
            sSQL += " WHERE (VALVE_SERIES_ID = " + (int)work.valveSeries + ")" +
                " AND (TRIM_TYPE_ID = " + (int)work.trimType + ")" +
                " AND (BELOW_GRADE_FLAG = " + isbg + ");";
            work.dtLimits = CalcCommon.CCalcCommon.GetDataTable(dataConn, sSQL, null);
        }

        // ---------------------------------------------------------
        // gets the noise limit appropriate for a given depth
        // ---------------------------------------------------------
        private Double GetBelowGradeFactor(Double depth)
        {
            Double factor = 0.0;

            // Depths under 2.0 get no factor at all.
            if (lt(depth, 2.0))
                return factor;

            // The table is scanned from its last row back, and the first row whose nonzero DEPTH
            // is at or below the given depth wins. With rows ordered by ascending depth this gives
            // the deepest bracket. For example, with depths 2, 4 and 6, a depth of 5 picks the row
            // for 4.
            for (int i = work.dtBGNoiseFactors.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = work.dtBGNoiseFactors.Rows[i];
                Double rDepth = row["DEPTH"].ToString() == "" ? 0.0 : Convert.ToDouble(row["DEPTH"].ToString());
                // Rows with a blank or zero DEPTH are skipped.
                if (!eq(rDepth, 0.0) && gte(depth, rDepth))
                {
                    factor = row["FACTOR"].ToString() == "" ? 0.0 : Convert.ToDouble(row["FACTOR"].ToString());
                    break;
                }
            }
            return factor;
        }

        // ---------------------------------------------------------
        // determines Service Flow Rate Constant .... this is done
        // differently on the M800, so this should only be called
        // if not the M800 flow area
        // ---------------------------------------------------------
        private double CalcServiceFL(TValue inletPress, TValue outletPress,
            TValue vaporPress, TValue atmPress)
        {
            double p1 = inletPress.ConvertTo(ufGauge, atmPress).value;
            double p2 = outletPress.ConvertTo(ufGauge, atmPress).value;
            double pv = vaporPress.ConvertTo(ufGauge, atmPress).value;
            // Zero is returned when the outlet pressure or the vapor pressure is at or above the
            // inlet pressure. This keeps the root argument positive and the denominator nonzero.
            if (gte(p2, p1) || gte(pv, p1))
                return 0.0;
            // For example, p1 = 100, p2 = 50 and pv = 0 give sqrt(50/100) = 0.707.
            return Math.Sqrt((p1 - p2)/(p1 - pv));
        }

        // ---------------------------------------------------------
        // Gets valve coefficients for gas sizing ... references
        // the sizing equations directly ....
        // ---------------------------------------------------------
        private SizingOutput GasSizing_New(SizingInput input)
        {
            SizingOutput retOut = new SizingOutput();
            double P1 = input.inletPress.ConvertTo(ufAbsolutePressure, input.atmPress).value;
            double P2 = input.outletPress.ConvertTo(ufAbsolutePressure, input.atmPress).value;
            double rho1 = input.density.actual.ConvertTo(ufDensity).value;

            // get flow and cv values based on calculation type ...
            double q = 0.0;
            double cv = 0.0;
            // Mass flow is needed when solving for Cv, DP or the flow function. Cv is an input
            // when solving for flow, DP or the flow function.
            if (input.calcType == CalcType.Cv || input.calcType == CalcType.DP || input.calcType == CalcType.FlowFunction)
                q = input.flowRate.ConvertTo(ufMassFlowKGH, input.density, FluidState.Gas).value;
            if (input.calcType == CalcType.Flow || input.calcType == CalcType.DP || input.calcType == CalcType.FlowFunction)
                cv = input.cv;


            // check if pressure ratio is under choked limit...
            double X = 0.0;
            // In DP mode the pressure drop is the unknown, so X stays 0 and the case is never
            // flagged as choked.
            if (input.calcType != CalcType.DP) 
                X = (P1 - P2)/P1;
            // The specific-heat-ratio factor is k relative to air's 1.4. For example, k = 1.3
            // gives 0.929, and with xtp = 0.7 the choked ratio is 0.65.
            double fk = work.fluidData.specHtRatio / 1.4;
            double xChoked = CalcChokedPressureDropRatio(fk, work.xtp);

            if (input.calcType != CalcType.DP && gte(X, xChoked))
            {                      // choke ...
                // Past the choked ratio, flow stops growing with drop, so sizing uses the choked
                // ratio in place of the real one.
                X = xChoked;
                retOut.chokedFlow = true;
            }
            else
                retOut.chokedFlow = false;

            // With X clamped to xChoked, Y comes out as exactly 2/3.
            double Y = CalcGasExpFactor(X, xChoked);

            switch (input.calcType)
            {
                case CalcType.Cv:       // calculate Cv
                {
                    // The 27.3 constant fits the kg-based units that q, P1 and rho1 were converted
                    // to above, so it must change if those units change.
                    cv = CalcGasCv(q, 27.3, input.fp, Y, X, P1, rho1);


                    retOut.reqCv = cv;
                    break;
                }
                case CalcType.Flow:     // calculate flow
                {
                    q = CalcGasFlow(cv, 27.3, input.fp, Y, X, P1, rho1);
                    retOut.flow.value = q;
                    retOut.flow.uomId = ufMassFlowKGH;
                    // The flow is worked out in kg/h and converted back to the caller's own flow
                    // unit.
                    retOut.flow = retOut.flow.ConvertTo(input.flowRate.uomId, input.density, FluidState.Gas);
                    break;
                }
                case CalcType.FlowFunction:
                {
                    retOut.flowFunctionVal = CalcGasFlowFunction(q, cv, 27.3, input.fp, Y, X, P1, rho1);
                    break;
                }
            }
            // xSizing is the choked-limited ratio, not the raw (P1 - P2)/P1.
            retOut.xSizing = X;
            return retOut;
        }

        // ---------------------------------------------------------
        // Gets valve coefficients for liquid sizing ... uses the
        // governing sizing equations
        // ---------------------------------------------------------
        private SizingOutput LiquidSizing_New(SizingInput input)
        {
            SizingOutput retOut = new SizingOutput();

            double P1 = input.inletPress.ConvertTo(ufAbsolutePressure, input.atmPress).value;
            double P2 = input.outletPress.ConvertTo(ufAbsolutePressure, input.atmPress).value;
            double Pv = input.vaporPress.ConvertTo(ufAbsolutePressure, input.atmPress).value;
            double specGrav = input.specGrav;

            double q = 0.0;
            double cv = 0.0;

            if (input.calcType == CalcType.Cv || input.calcType == CalcType.DP || input.calcType == CalcType.FlowFunction)
                q = input.flowRate.ConvertTo(ufVolFlowM3H, input.specGrav, false).value;
            if (input.calcType == CalcType.Flow || input.calcType == CalcType.DP || input.calcType == CalcType.FlowFunction)
                cv = input.cv;

            double dp = 0.0;
            // In DP mode the drop is unknown, so dp stays 0 and the case is never flagged as
            // choked.
            if (input.calcType != CalcType.DP)
                dp = P1 - P2;

            double Pc = work.fluidData.critPress.ConvertTo(ufAbsolutePressure, work.atmPress).value;
            // v3.2 - always pass FF to FP formula ....
            double ff = CalcFf(Pv, Pc);
            double pDeltaPChoked = CalcLiquidChokedPressureDrop(input.fp, work.flp, P1, Pv, ff);

            // The flow is choked once the real drop reaches the choked drop. From there on sizing
            // uses the choked drop, since more drop adds no flow.
            retOut.chokedFlow = (gte(dp, pDeltaPChoked));
            double dPsizing = (retOut.chokedFlow) ? pDeltaPChoked : dp;

            switch (input.calcType)
            {
                case CalcType.Cv:   // calculate cv
                {
                    cv = CalcLiqCv(q, 0.865, input.fp, dPsizing, specGrav);
                    retOut.reqCv = cv;
                    break;
                }
                case CalcType.Flow:     // calculate Q
                {
                    q = CalcLiqFlow(cv, 0.865, input.fp, dPsizing, specGrav);
                    retOut.flow.value = q;
                    retOut.flow.uomId = ufVolFlowM3H;
                    retOut.flow = retOut.flow.ConvertTo(input.flowRate.uomId, input.specGrav, false);
                    break;
                }
                case CalcType.FlowFunction:
                {
                    retOut.flowFunctionVal = CalcLiqFlowFunction(q, cv, 0.865, input.fp, dPsizing, specGrav);
                    break;
                }
            }

            retOut.vaporPress.Assign(Pv, ufAbsolutePressure);
            // Vapor pressure is reported in the inlet pressure's unit.
            retOut.vaporPress = retOut.vaporPress.ConvertTo(input.inletPress.uomId, work.atmPress);
            // When defaultCompViscFlag is set, viscosity is computed from fluid data instead of
            // the input value. Either way it is returned in the input's viscosity unit.
            TValue Visc = (input.defaultCompViscFlag) ? CalcViscosity() : input.viscosity;
            retOut.viscosity = Visc.ConvertTo(input.viscosity.uomId);
            return retOut;
        }

        // ---------------------------------------------------------
        // Gets Vapor Pressure in BARa for given temperature....
        // ---------------------------------------------------------
        private TValue CalcVaporPressureBara(TValue temp)
        {
            TValue retVal = new TValue();
            double tempC = temp.ConvertTo(ufTemperatureC).value;
            // Without fluid data, an unassigned TValue is returned and no vapor pressure is known.
            if (work.dtFluidData.Rows.Count == 0)
                return retVal;
            DataRow row = work.dtFluidData.Rows[0];
            double PVA = row["PV_A"].ToString() == "" ? 0.0 : Convert.ToDouble(row["PV_A"].ToString());
            double PVB = row["PV_B"].ToString() == "" ? 0.0 : Convert.ToDouble(row["PV_B"].ToString());
            double PVC = row["PV_C"].ToString() == "" ? 0.0 : Convert.ToDouble(row["PV_C"].ToString());
            double minT = row["MINTEMP_DEGC"].ToString() == "" ? 0.0 : Convert.ToDouble(row["MINTEMP_DEGC"].ToString());
            double maxT = row["MAXTEMP_DEGC"].ToString() == "" ? 0.0 : Convert.ToDouble(row["MAXTEMP_DEGC"].ToString());
        
            // Outside the fluid's valid temperature range an unassigned TValue is returned. Blank
            // range columns read as 0.0, which narrows the range to exactly 0 °C.
            if (lt(tempC, minT) || gt(tempC, maxT))
                 return retVal;
            // This is the Antoine form in mmHg with °C, and 0.00133322368 converts mmHg to bar.
            // For example, an exponent of 3 gives 1000 mmHg, which is 1.333 bar.
            double vpress = Math.Pow(10.0, PVA - (PVB / (tempC + PVC))) * 0.00133322368;
            retVal.Assign(vpress, ufAbsolutePressure);
            return retVal;
        }

        /// <summary>
        /// Vapor pressure calc using old calc (formerly CalcLiquidVapourPressure ...) - used by M800 ...
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        private TValue CalcVaporPressureBara_Old(TValue temp)
        {
            TValue retVal = new TValue();
            if (work.dtFluidData.Rows.Count == 0)
                return retVal;
            DataRow fluidRow = work.dtFluidData.Rows[0];
            double PVA = fluidRow["PV_A"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["PV_A"].ToString());
            double PVB = fluidRow["PV_B"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["PV_B"].ToString());
            double PVC = fluidRow["PV_C"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["PV_C"].ToString());
            double PVD = fluidRow["PV_D"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["PV_D"].ToString());
            double PVE = fluidRow["PV_E"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["PV_E"].ToString());
            double Min_Temp = fluidRow["MINTEMP_DEGC"].ToString() == "" ? 0.0 : Convert.ToDouble(fluidRow["MINTEMP_DEGC"].ToString());

            // Only the lower temperature bound is checked here.
            if (lt(temp.ConvertTo(ufTemperatureC).value, Min_Temp))
                 return retVal;
            double T = temp.ConvertTo(ufKelvin).value;
            // Unlike the newer form, this one works in kelvin. The result is again log10 of mmHg,
            // scaled by a rounded 0.00133 to bar.
            double pv = PVA + (PVB / T) + (PVC * Math.Log10(T)) + (PVD * (T / 1000.0)) +
                (PVE * Math.Pow(T, 2.0) / 1000000.0);
            double PressVapor = (0.00133 * Math.Pow(10.0, pv));
            retVal.Assign(PressVapor, ufAbsolutePressure);
            return retVal;
        }

        // some M800 specific formulae ....
        // these implement the equations specifically for FIG 414, 424, and 834 M800 ....
        private bool CheckForLiquidChokedFlow(double fl, double p1, double pv, double pc, double dP, double ff)
        {
            return (gte(dP, Math.Pow(fl, 2.0) * (p1 - (ff * pv))));
        }

        private double CalcLiquidChokedPressureDrop(double fp, double flp, double p1, double pv, double ff)
        {
            // Choked drop = (FLP/Fp)^2 * (p1 - Ff*pv). For example, FLP 0.9, Fp 1, p1 10, Ff 0.82
            // and pv 1 give 0.81 * 9.18 = 7.44.
            return (Math.Pow(flp / fp, 2) * (p1 - ff * pv));
        }

        private double CalcFf(double pv, double pc)
        {
            // Zero is returned when either pressure is not positive, which removes the vapor term
            // from the choked-drop formula.
            if (lte(pv, 0.0) || lte(pc, 0.0))
                return 0.0;
            // For example, pv/pc = 0.25 gives 0.96 - 0.28 * 0.5 = 0.82.
            return 0.96 - 0.28 * Math.Sqrt(pv / pc);
        }

        private double CalcLiqCvOld(double q, double N, double fp, double flp, double g, double p1, double p2, double ff, double pv, bool choked)
        {
            if (!choked)
                return (q / (N * fp) * Math.Sqrt(g / (p1 - p2)));
            return (q / (N * flp) * Math.Sqrt(g / (p1 - ff * pv)));
        }

        private double CalcLiqFlowOld(double cv, double N, double fp, double flp, double g, double p1, double p2, double ff, double pv, bool choked)
        {
            if (!choked)
                return (cv * N * fp / Math.Sqrt(g / (p1 - p2)));
            return cv * N * flp / Math.Sqrt(g / (p1 - ff * pv));
        }

        private double CalcLiqCv(double q, double N, double fp, double dPsizing, double g)
        {
            // dPsizing must be positive. A zero drop divides by zero and yields infinity.
            return (q * Math.Sqrt(g) / (N * fp * Math.Sqrt(dPsizing))); 
        }

        private double CalcLiqFlow(double cv, double N, double fp, double dPsizing, double g)
        {
            return (cv * N * fp * Math.Sqrt(dPsizing / g)); 
        }

        private double CalcLiqFlowFunction(double q, double cv, double N, double fp, double dPsizing, double g)
        {
            // This is zero when q and Cv agree, so a root finder can solve for whichever is
            // unknown.
            return q - CalcLiqFlow(cv, N, fp, dPsizing, g);
        }

        private double CalcLiqDP(double q, double cv, double N, double fp, double flp, double g, double p1, double p2, double ff, double pv, bool choked)
        {
            if (!choked)
                return Math.Pow(q / (N * fp * cv), 2.0) * g;
            return p1 - p2;
        }

        // gas sizing number routines ....
        /// <summary>
        ///  calculates gas flow rate ....
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="p1"></param>
        /// <param name="y"></param>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="z"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private double CalcGasFlowOld(double cv, double N, double fp, double p1, double y, double g, double t, double z, double x)
        {
            return cv * N * fp * p1 * y / Math.Sqrt(g * t * z / x);
        }

        /// <summary>
        /// calculates Cv for Gas using original code as modified in CVSI ...
        /// </summary>
        /// <param name="q"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="p1"></param>
        /// <param name="y"></param>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="z"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private double CalcGasCvOld(double q, double N, double fp, double p1, double y, double g, double t, double z, double x)
        {
            return q / (N * fp * p1 * y) * Math.Sqrt(g * t * z / x);
        }

        /// <summary>
        /// CALCULATIONS FROM ENGINEERING DATA BOOK, ed. 13, 2005
        /// Based on w = flow rate in kg/h or lb/h
        /// p1 = inlet pressure in bar(a) or psi(a)
        /// rho1 = density of fluid at inlet conditions in kg/m^3 or lb/ft^3
        /// x = end sizing pressure drop ratio
        /// y = expansion factor
        /// 
        /// COMPUTES Cv
        /// </summary>
        /// <param name="w"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="y"></param>
        /// <param name="x"></param>
        /// <param name="p1"></param>
        /// <param name="rho1"></param>
        /// <returns></returns>
        private double CalcGasCv(double w, double N, double fp, double y, double x, double p1, double rho1)
        {
            // x, p1 and rho1 must all be positive for the root to be real. x = 0, as in DP mode,
            // divides by zero.
            return w / (N * fp * y * Math.Sqrt(x * p1 * rho1));
        }

        /// <summary>
        /// given Cv calc flow rate - where Y and x need to be determined
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="y"></param>
        /// <param name="x"></param>
        /// <param name="p1"></param>
        /// <param name="rho1"></param>
        /// <returns></returns>
        private double CalcGasFlow(double cv, double N, double fp, double y, double x, double p1, double rho1)
        {
            return cv * N * fp * y * Math.Sqrt(x * p1 * rho1); 
        }

        /// <summary>
        /// Calc Flow Function for Gas ...
        /// </summary>
        /// <param name="w"></param>
        /// <param name="cv"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="y"></param>
        /// <param name="x"></param>
        /// <param name="p1"></param>
        /// <param name="rho1"></param>
        /// <returns></returns>
        private double CalcGasFlowFunction(double w, double cv, double N, double fp, double y, double x, double p1, double rho1)
        {
            // This is zero when w and Cv agree for the given X and Y.
            return w - CalcGasFlow(cv, N, fp, y, x, p1, rho1);
        }

        /// <summary>
        /// computes DP for gas
        /// </summary>
        /// <param name="w"></param>
        /// <param name="cv"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="y"></param>
        /// <param name="x"></param>
        /// <param name="p1"></param>
        /// <param name="rho1"></param>
        /// <returns></returns>
        private double CalcGasDP(double w, double cv, double N, double fp, double y, double x, double p1, double rho1)
        {
            // This is the gas flow equation solved for x: x = w^2 / ((Cv N Fp Y)^2 p1 rho1).
            return Math.Pow(w, 2.0) / (Math.Pow(cv * N * fp * y, 2.0) * p1 * rho1);
        }

        /// <summary>
        /// computes DP for gas using original code
        /// </summary>
        /// <param name="q"></param>
        /// <param name="cv"></param>
        /// <param name="N"></param>
        /// <param name="fp"></param>
        /// <param name="p1"></param>
        /// <param name="y"></param>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        private double CalcGasDPOld(double q, double cv, double N, double fp, double p1, double y, double g, double t, double z)
        {
            return Math.Pow(q / (N * fp * p1 * y * cv), 2.0) * g * t * z * p1;
        }
        /// <summary>
        /// chocked pressure dropo across valve Fk * Xt
        /// </summary>
        /// <param name="fk"></param>
        /// <param name="xtp"></param>
        /// <returns></returns>
        private double CalcChokedPressureDropRatio(double fk, double xtp)
        {
            return fk * xtp;
        }

        /// <summary>
        /// gets expansion factor for gas ....
        /// </summary>
        /// <param name="xSizing"></param>
        /// <param name="xChoked"></param>
        /// <returns></returns>
        private double CalcGasExpFactor(double xSizing, double xChoked)
        {
            // Y falls straight from 1 at x = 0 to 2/3 at x = xChoked. For example, x = 0.3 with
            // xChoked = 0.6 gives 0.833.
            double y = 1.0 - xSizing / (3.0 * xChoked);
            // At or beyond choke, Y is held at 2/3 instead of continuing to fall.
            if (gte(xSizing, xChoked))
                y = 2.0 / 3.0;
            return y;
        }


        /// <summary>
        /// piecewise inter/extrapolate to find Xt at current pct open
        /// </summary>
        /// <param name="pctOpen"></param>
        /// <returns></returns>
        private double GetValveXt(double pctOpen)
        {
            // An empty table yields 0.0 instead of interpolating. The same rule holds for the FL,
            // Fd, Xfz, Aeta and D0 lookups below.
            if (work.dtXtData.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtXtData,
                work.dtXtData.Columns.IndexOf("PCT_OPEN"), 
                new int[] { work.dtXtData.Columns.IndexOf("XT") } )[0];
        }

        /// <summary>
        /// piecewise inter/extrapolate to find FL at current pct open
        /// </summary>
        /// <param name="pctOpen"></param>
        /// <returns></returns>
        private double GetValveFL(double pctOpen)
        {
            if (work.dtFLData.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtFLData,
                work.dtFLData.Columns.IndexOf("PCT_OPEN"), 
                new int[] { work.dtFLData.Columns.IndexOf("FL") })[0];
        }

        private double GetValveFd(double pctOpen)
        {
            if (work.dtFdData.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtFdData,
                work.dtFdData.Columns.IndexOf("PCT_OPEN"),
                new int[] { work.dtFdData.Columns.IndexOf("FD") })[0];
        }

        private double GetValveXfz(double pctOpen)
        {
            if (work.dtXfzData.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtXfzData,
                work.dtXfzData.Columns.IndexOf("PCT_OPEN"),
                new int[] { work.dtXfzData.Columns.IndexOf("XFZ") })[0];
        }

        private double GetValveAeta(double pctOpen)
        {
            if (work.dtAetaData.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtAetaData,
                work.dtAetaData.Columns.IndexOf("PCT_OPEN"),
                new int[] { work.dtAetaData.Columns.IndexOf("AETA") })[0];
        }

        private double GetValveD0Factor(double pctOpen)
        {
            if (work.dtD0Data.Rows.Count == 0)
                return 0.0;
            return Interpolate1Key(pctOpen, work.dtD0Data,
                work.dtD0Data.Columns.IndexOf("PCT_OPEN"),
                new int[] { work.dtD0Data.Columns.IndexOf("D0") })[0];
        }

        private double GetAJVar(int valveSizeId, SizingVar sizeVar)
        {
            if (work.dtAJData.Rows.Count == 0)
                return 0.0;
            // Only the first row for the size is used, whatever its outlet schedule.
            DataRow[] rows = work.dtAJData.Select("SIZE_ID = " + valveSizeId);
            if (rows.Length == 0)
                return 0.0;
            String varCol = "";
            switch (sizeVar)
            {
                case SizingVar.Cv:
                    varCol = "CV";
                    break;
                case SizingVar.Xt:
                    varCol = "XT";
                    break;
                case SizingVar.Fl:
                    varCol = "FL";
                    break;
                case SizingVar.Fd:
                    varCol = "FD";
                    break;
            }
            // A blank value reads as 0.0.
            if (rows[0][varCol].ToString() == "")
                return 0.0;
            return Convert.ToDouble( rows[0][varCol].ToString() );
        }

        /// <summary>
        /// get attenujet data out of attenujet dataset ....
        /// </summary>
        /// <param name="valveSizeId"></param>
        /// <param name="outletPipeScheduleId"></param>
        /// <returns></returns>
        private AttenujetData GetAJData(int valveSizeId, int outletPipeScheduleId)
        {
            AttenujetData retVal = new AttenujetData();
            if (work.dtAJData.Rows.Count == 0)
                return retVal;
            // This matches on both the size and the outlet pipe schedule. Only the first match is
            // used, and if there is no match the fields keep their defaults.
            DataRow[] rows = work.dtAJData.Select("(SIZE_ID = " + valveSizeId +
                ") AND (OUTLET_PIPE_SCH_ID = " + outletPipeScheduleId + ")");
            if (rows.Length == 0)
                return retVal;

            DataRow ajrow = rows[0];
            retVal.cv = ajrow["CV"].ToString() == "" ? 0.0 :
                Convert.ToDouble( ajrow["CV"].ToString() );
            retVal.xt = ajrow["XT"].ToString() == "" ? 0.0 :
                Convert.ToDouble( ajrow["XT"].ToString() );
            retVal.fl = ajrow["FL"].ToString() == "" ? 0.0 :
                Convert.ToDouble(ajrow["FL"].ToString());
            retVal.fd = ajrow["FD"].ToString() == "" ? 0.0 :
                Convert.ToDouble(ajrow["FD"].ToString());

            return retVal;
        }
    }
}

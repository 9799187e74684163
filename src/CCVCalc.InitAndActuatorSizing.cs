/*
 * Sizes control valves and their actuators. It holds acoustic transmission-loss helpers, a piping
 * geometry factor, two compressibility estimates, and the loading and disposal of the lookup
 * tables in the shared `work` object. Actuator sizing starts in DoActuatorSizing. It reads R and m
 * for the valve, turns them into five valve torques, and loads candidate actuators into
 * work.dtActuatorData. A chain of filters then sets each row's PASSED column until GetActResults
 * reports the first row still passing. The filters run in a fixed order, and each later one only
 * narrows what the earlier ones left. InitWork must run first, because it creates `work` and fills
 * the tables that the other members read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using CalcCommon;

namespace CVCalc
{
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        #region ValveNoiseL1L2.cs
        /// <summary>
        /// Returns a dB correction chosen by D in three bands: 0 above 0.15, 9 below 0.05, and a
        /// cubic in between. The cubic gives about 8.99 at D = 0.05, 1.54 at D = 0.1 and about 0.95
        /// at D = 0.15, so the bands nearly meet at both ends.
        /// </summary>
        private double getDeltaTL(double D)
        {
            if (gt(D, 0.15))
            {
                return 0;
            }
            if (gte(D, 0.05) && lte(D, 0.15))
            {
                return -16660 * D * D * D + 6370 * D * D - 813 * D + 35.8;
            }
            return 9;
        }

        private double Lpi_fi(double LpiP0, double fi, double fp)
        {
            // The band level is LpiP0 less 8 dB, less a shaping term that grows as fi moves away
            // from fp on either side. At fi = fp the term is 10·log10(1.177·1.308) ≈ 1.87, so the
            // result is LpiP0 − 9.87.
            return LpiP0 - 8 - 10 * Math.Log10((1 + Math.Pow(fi / (2 * fp), 2.5)) * (1 + Math.Pow(fp / (2 * fi), 1.7)));
        }

        private double Lpe1m_fi(double fi, double Di, double ts, double LpiP0, double Lpi, double fp, double c2, double rho2, double deltaTL)
        {
            // TL is normally negative, so adding it to the internal level Lpi lowers it to the
            // level outside the pipe wall.
            double TL = TL_fi(fi, c2, rho2, ts, deltaTL, Di);
            // The pipe's outer diameter Di + 2·ts is widened by 2 length units, which is a radius
            // 1 unit larger. The log of that ratio is a spreading loss from the wall out to that
            // radius.
            return Lpi + TL - 10 * Math.Log10((Di + 2 * ts + 2) / (Di + 2 * ts));
        }

        private double TL_fi(double fi, double c2, double rho2, double ts, double deltaTL, double Di)
        {
            double c1 = 5000;
            double c0 = 343;

            // fr falls as the inside diameter grows. With Di = 0.2, fr = 5000/(π·0.2) ≈ 7958. fo
            // is fr scaled by c2/(4·343), so fo < fr whenever c2 < 1372.
            double fr = c1 / (Math.PI * Di);
            double fo = fr * c2 / (4 * c0);
            // fg depends only on the wall thickness ts. A thicker wall gives a lower fg.
            double fg = Math.Sqrt(3) * c0 * c0 / (Math.PI * ts * c1);
            double rhoSteel = 7850;
            double Gx = Gx_fi(fi, fo, fr);
            double Gy = Gy_fi(fi, fo, fr, fg);
            double eta_s = etas_fi(fi);

            // Combines the fluid term rho2·c2 and the wall term 2π·ts·fi·7850·eta_s over 415·Gy,
            // then subtracts the band correction deltaTL from getDeltaTL. fi and ts must be
            // positive, or the log and the divisions give NaN or infinity.
            return 10 * Math.Log10(8.25e-7 * Math.Pow(c2 / (ts * fi), 2) * Gx / ((rho2 * c2 + 2 * Math.PI * ts * fi * rhoSteel * eta_s) / (415 * Gy) + 1)) - deltaTL;
        }

        private double etas_fi(double fi)
        {
            // The loss factor falls with frequency. At fi = 1000 it is √(1e-5) ≈ 0.00316. fi must
            // be above zero.
            return Math.Sqrt(1 / (100 * fi));
        }

        private double Gx_fi(double fi, double fo, double fr)
        {
            // The branches are tested in order, so the middle branch only applies for fo ≤ fi <
            // fr. That range exists only when fo is below fr.
            if (lt(fi, fo))
            {
                // Below fo the factor rises with the fourth power of fi/fo. It is scaled by
                // (fo/fr)^(2/3).
                return Math.Pow(fo / fr, 2.0 / 3.0) * Math.Pow(fi / fo, 4);
            }

            if (lt(fi, fr))
            {
                return Math.Sqrt(fi / fr);
            }

            return 1;
        }

        private double Gy_fi(double fi, double fo, double fr, double fg)
        {
            // Every branch returns at most 1 for positive inputs. Below fo the value is fixed at
            // fo/fg and does not depend on fi.
            if (lt(fi, fo))
            {
                if (lt(fo, fg))
                {
                    return fo / fg;
                }

                return 1;
            }

            if (lt(fi, fg))
            {
                return fi / fg;
            }

            return 1;
        }

        /// <summary>
        /// Sets each listed output field to 1, with dBA for the noise level and ft/s for both
        /// velocities, so every field has a defined value. Fields not named here keep whatever they
        /// held.
        /// </summary>
        private void AssignDummyVals(ref SizingOutput sizeOutput)
        {
            sizeOutput.fpCvTotal = 1;
            sizeOutput.noiseLevel.Assign(1, (int)UOM.dBA);
            sizeOutput.outletMach = 1;
            sizeOutput.outletVelocity.Assign(1, (int)UOM.fts);
            sizeOutput.downstreamPipeMach = 1;
            sizeOutput.downstreamPipeVelocity.Assign(1, (int)UOM.fts);
            sizeOutput.degOpen = 1;
            sizeOutput.pctFlow = 1;
            sizeOutput.pctOpen = 1;
            sizeOutput.sigmaRecommended = 1;
            sizeOutput.sigmaService = 1;
        }
        #endregion // ValveNoiseL1L2.cs

        #region FP_Cv.cs
        private double CalcDP(double angle, double c1, TValue inletPress, TValue atmPress)
        {
            // Gauge pressures need atmPress to convert to absolute psia.
            double inletPress_psia = inletPress.ConvertTo(UOM.psia, atmPress).value;

            // Math.Asin needs angle in [−1, 1] and gives NaN outside it. For angle = 1, c1 = 1 and
            // 100 psia: (1.5708/59.6379·0.98)² ≈ 0.000666, giving about 0.067.
            return Math.Pow(Math.Asin(angle) / 59.6379 * c1 * 0.98, 2) * inletPress_psia;
        }

        /// <summary>
        /// Reads work.valveSizeId, work.inletPipeData and work.outletPipeData, so those must be set
        /// before this is called. All three diameters are in inches.
        /// </summary>
        private double CalcFp(double cv)
        {
            double valveSize = GetValveSizeData(work.valveSizeId).size_in;
            double inletPipeDia = work.inletPipeData.id_in;
            double outletPipeDia = work.outletPipeData.id_in;

            // K1 and K3 use the inlet diameter, and K2 and K4 use the outlet diameter. When both
            // pipes match the valve size, every K is 0 and Fp is 1.
            double K1 = 0.5 * Math.Pow(1 - Math.Pow(valveSize / inletPipeDia, 2), 2);
            double K2 = Math.Pow(1 - Math.Pow(valveSize / outletPipeDia, 2), 2);
            double K3 = 1 - Math.Pow(valveSize / inletPipeDia, 4);
            double K4 = 1 - Math.Pow(valveSize / outletPipeDia, 4);
            double K = K1 + K2 + K3 - K4;
            // Worked example: a 4 in valve in 6 in pipe on both sides gives K ≈ 0.154 + 0.309 +
            // 0.803 − 0.803 = 0.463. With cv = 200: 40000·0.463/(890·256) ≈ 0.0813, so Fp =
            // 1.0813^−0.5 ≈ 0.962.
            double Fp = Math.Pow(Math.Pow(cv, 2) * K / (890 * Math.Pow(valveSize, 4)) + 1, -0.5);

            return Fp;
        }

        private void CalcPercents(ref SizingOutput output)
        {
            // A zero work.valveCv gives infinity or NaN in double arithmetic instead of an
            // exception.
            output.pctFlow = output.cvTotal / work.valveCv * 100;
            // Travel is taken as 90 degrees at full open, so 45 degrees gives 50 percent.
            output.pctOpen = output.degOpen / 90 * 100;
        }
        #endregion // FP_Cv.cs

        #region Z_Calc.cs
        /// <summary>
        /// Estimates Z from reduced pressure and temperature with one correction from Z = 1; there
        /// is no iteration. The critical values come from work.fluidData.
        /// </summary>
        private double CalcZ(TValue press, TValue atmPress, TValue temp)
        {
            double Z = 1;
            double press_psia = press.ConvertTo(UOM.psia, atmPress).value;
            double temp_R = temp.ConvertTo(UOM.degR).value;
            double cp_psia = work.fluidData.critPress.ConvertTo(UOM.psia, atmPress).value;
            double ct_R = work.fluidData.critTemp.ConvertTo(UOM.degR).value;

            // A critical pressure or temperature that is missing or not positive makes the method
            // return 1, so it never divides by zero here.
            if (lte(cp_psia, 0) || lte(ct_R, 0)) return Z;

            double p_r = press_psia / cp_psia;
            double t_r = temp_R / ct_R;
            double B = 0.0867 * p_r / t_r;
            double A = 4.934 / Math.Pow(t_r, 1.5);
            double num = (Z + B) - 1 - B * A / (B + 1) + Math.Pow(B, 2) * A / (B * Z + Math.Pow(Z, 2));
            double den = B * A / Math.Pow(B + 1, 2) - Math.Pow(B, 2) * A * (2 * Z + B) / Math.Pow(Math.Pow(Z, 2) + B * Z, 2) - 1;
            Z = 1 - num / den;

            return Z;
        }

        /// <summary>
        /// Solves the Redlich–Kwong cubic Z³ + aZ² + bZ + c = 0 exactly by Cardano's method, using
        /// the fluid passed in instead of work.fluidData. Bar and kelvin are used here, but the
        /// reduced ratios have no units, so they match the psia and °R values used by CalcZ.
        /// </summary>
        private double CalcZ_New(TValue press, TValue atmPress, TValue temp, FluidData fd)
        {
            double Z = 1;
            double press_bara = press.ConvertTo(UOM.bara, atmPress).value;
            double temp_K = temp.ConvertTo(UOM.degK).value;
            double cp_bara = fd.critPress.ConvertTo(UOM.bara, atmPress).value;
            double ct_K = fd.critTemp.ConvertTo(UOM.degK).value;

            if (lte(cp_bara, 0) || lte(ct_K, 0)) return Z;

            double p_r = press_bara / cp_bara;
            double t_r = temp_K / ct_K;
            // A is stored relative to B, so the usual A term of the cubic appears as A·B in b and
            // c.
            double A = 4.934 / Math.Pow(t_r, 1.5);
            double B = 0.0867 * p_r / t_r;
            double a = -1;
            double b = B * (A - B - 1);
            double c = -1 * A * Math.Pow(B, 2);
            double q = (3 * b - Math.Pow(a, 2)) / 9;
            double r = (9 * a * b - 27 * c - 2 * Math.Pow(a, 3)) / 54;
            // A non-negative discriminant means one real root, found from cube roots. A negative
            // one means three real roots, solved in trigonometric form. Worked example: as p_r
            // approaches 0, b and c approach 0, q = −1/9, r = 1/27 and disc = 0. Each cube root is
            // then about 1/3, so Z = 1/3 + 1/3 + 1/3 = 1, which is the ideal-gas value.
            double disc = Math.Pow(q, 3) + Math.Pow(r, 2);

            if (gte(disc, 0))
            {
                double s1r = r + Math.Sqrt(disc);
                double s2r = r - Math.Sqrt(disc);
                double s1 = 0;
                double s2 = 0;

                // Math.Pow returns NaN for a negative base with a fractional exponent. The sign is
                // therefore taken out before the cube root and put back afterwards. The exponent
                // 0.3333 is close to, but not exactly, 1/3.
                if (lt(s1r, 0))
                {
                    s1 = -1 * Math.Pow(-s1r, 0.3333);
                }
                else
                {
                    s1 = Math.Pow(s1r, 0.3333);
                }
                if (lt(s2r, 0))
                {
                    s2 = -1 * Math.Pow(-s2r, 0.3333);
                }
                else
                {
                    s2 = Math.Pow(s2r, 0.3333);
                }

                Z = s1 + s2 - a / 3;
            }
            else
            {
                double phi = Math.Acos(r / Math.Sqrt(-1 * Math.Pow(q, 3)));

                // The k = 0 trigonometric root is the largest of the three real roots.
                Z = 2 * Math.Sqrt(-q) * Math.Cos(phi / 3) - a / 3;
            }

            return Z;
        }
        #endregion //Z_Calc.cs

        #region Viscosity.cs
        private TValue CalcViscosity()
        {
            // The value is a constant 1 cP, and no fluid or state input is read.
            double viscosity = 1;

            return new TValue() { value = viscosity, uomId = (int)UOM.VISCOSITY_CP };
        }
        #endregion // Viscosity.cs
		
        #region CVCalcInit.cs
        private void InitWork()
        {
            // Replaces any earlier work object, so everything held in the previous one is no
            // longer reachable through `work`.
            work = new CalcWork();

            base.InitMessaging(ref work.msgList);

            // Standard and normal pressure are both taken as one atmosphere, 101.325 kPa.
            work.pressStd = new TValue() { value = ATM_KPA, uomId = (int)UOM.kPaa };
            work.pressNorm = new TValue() { value = ATM_KPA, uomId = (int)UOM.kPaa };
            // 288.7 K is about 60 °F and 273 K is about 0 °C.
            work.tempStd = new TValue() { value = 288.7, uomId = (int)UOM.degK };
            work.tempNorm = new TValue() { value = 273, uomId = (int)UOM.degK };

            // The valve size table must be loaded before the copy below, which clones
            // work.dtValveSizes. DataTable.Copy copies both the schema and the rows.
            InitPipeData();
            InitASMEB1634Data();
            InitFreqData();
            InitValveSizeData();
            InitBGNoiseFactors();

            // Clone data that doesn't change
            dtSizeIdData = work.dtValveSizes.Copy();            
        }

        private void InitFreqData()
        {
            // Each loader clears and disposes the table it replaces before querying again, so it
            // can be called more than once.
            if (work.dtFreqData != null)
            {
                work.dtFreqData.Clear();
                work.dtFreqData.Dispose();
            }
            
            string sql;

            // bValSpeQSizing chooses between two parallel sets of tables with the same columns.
            // The same choice is made for the valve size and noise factor tables.
            if (bValSpeQSizing)
            {
                sql = "SELECT FREQUENCY, A_WEIGHTING_FACTOR FROM BELNETOR_FREQUENCY_AWEIGHTING_FACTOR_S ORDER BY FREQUENCY;";
            }
            else
            {
                sql = "SELECT FREQUENCY, A_WEIGHTING_FACTOR FROM FREQUENCY_AWEIGHTING_FACTOR_S ORDER BY FREQUENCY;";
            }

            work.dtFreqData = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);
        }

        private void InitValveSizeData()
        {
            if (work.dtValveSizes != null) 
            { 
                work.dtValveSizes.Clear(); 
                work.dtValveSizes.Dispose(); 
            }

            string sql;

            if (bValSpeQSizing)
            {
                // Sorting by size and then by ID keeps rows of equal size in a stable order.
                sql = "SELECT * FROM BELNETOR_VALVE_SIZE_PLUS_REDUCED_PORT_M " +
                    "ORDER BY VALVE_SIZE_IN, VALVE_SIZE_ID;";
            }
            else
            {
                sql = "SELECT * FROM VALVE_SIZE_PLUS_REDUCED_PORT_M " +
                    "ORDER BY VALVE_SIZE_IN, VALVE_SIZE_ID;";
            }

            work.dtValveSizes = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);
        }

        private void InitBGNoiseFactors()
        {
            if (work.dtBGNoiseFactors != null)
            {
                work.dtBGNoiseFactors.Clear();
                work.dtBGNoiseFactors.Dispose();
            }

            string sql;

            if (bValSpeQSizing)
            {
                // Rows are sorted by ascending DEPTH.
                sql = "SELECT DEPTH, FACTOR FROM BELNETOR_BELOW_GRADE_NOISE_FACTOR_S ORDER BY DEPTH;";
            }
            else
            {
                sql = "SELECT DEPTH, FACTOR FROM BELOW_GRADE_NOISE_FACTOR_S ORDER BY DEPTH;";
            }

            work.dtBGNoiseFactors = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);

        }
       
        /// <summary>
        /// Clears and disposes every table listed that is not null. The references are not set to
        /// null afterwards, so a later Init* call or a second cleanup will see the old, disposed
        /// objects.
        /// </summary>
        private void CleanUpDataTables()
        {
            if (work.dtActSpringData != null)
            {
                work.dtActSpringData.Clear();
                work.dtActSpringData.Dispose();
            }

            if (work.dtFreqData != null)
            {
                work.dtFreqData.Clear();
                work.dtFreqData.Dispose();
            }

            if (work.dtValveSizes != null)
            {
                work.dtValveSizes.Clear();
                work.dtValveSizes.Dispose();
            }

            if (work.dtLimits != null)
            {
                work.dtLimits.Clear();
                work.dtLimits.Dispose();
            }

            if (work.dtBGNoiseFactors != null)
            {
                work.dtBGNoiseFactors.Clear();
                work.dtBGNoiseFactors.Dispose();
            }

            if (this.dtPipeData != null)
            {
                dtPipeData.Clear();
                dtPipeData.Dispose();
            }

            if (dtSizeIdData != null)
            {
                dtSizeIdData.Clear();
                dtSizeIdData.Dispose();
            }

            if (work.dtFLData != null)
            {
                work.dtFLData.Clear();
                work.dtFLData.Dispose();
            }

            if (work.dtFdData != null)
            {
                work.dtFdData.Clear();
                work.dtFdData.Dispose();
            }

            if (work.dtXtData != null)
            {
                work.dtXtData.Clear();
                work.dtXtData.Dispose();
            }

            if (work.dtCvData != null)
            {
                work.dtCvData.Clear();
                work.dtCvData.Dispose();
            }

            if (work.dtNoiseConstants != null)
            {
                work.dtNoiseConstants.Clear();
                work.dtNoiseConstants.Dispose();
            }

            if (work.dtNoiseCurveData != null)
            {
                work.dtNoiseCurveData.Clear();
                work.dtNoiseCurveData.Dispose();
            }

            if (work.dtSigmaData != null)
            {
                work.dtSigmaData.Clear();
                work.dtSigmaData.Dispose();
            }

            if (work.dtXfzData != null)
            {
                work.dtXfzData.Clear();
                work.dtXfzData.Dispose();
            }

            if (work.dtAetaData != null)
            {
                work.dtAetaData.Clear();
                work.dtAetaData.Dispose();
            }

            if (work.dtAJData != null)
            {
                work.dtAJData.Clear();
                work.dtAJData.Dispose();
            }

            if (work.dtYPlotData != null)
            {
                work.dtYPlotData.Clear();
                work.dtYPlotData.Dispose();
            }

            if (work.dtHolesPerCvData != null)
            {
                work.dtHolesPerCvData.Clear();
                work.dtHolesPerCvData.Dispose();
            }

            if (work.dtD0Data != null)
            {
                work.dtD0Data.Clear();
                work.dtD0Data.Dispose();
            }

            if (work.dtFluidData != null)
            {
                work.dtFluidData.Clear();
                work.dtFluidData.Dispose();
            }
        }
        #endregion

        #region Actuator_Sizing.cs
        private ActuatorSizingOutput DoActuatorSizing(ActuatorSizingInput actInput)
        {
            ActuatorSizingOutput actOutput = new ActuatorSizingOutput();
            
            // Spring data is reloaded on every sizing call, because DoTorqueCalcs looks up each
            // spring code in it.
            InitActSpringData();

            // The pressure drop is converted to psid, the unit that m is multiplied by in
            // CalcTorques.
            double maxDP = actInput.maxDP.ConvertTo(UOM.psid).value;
            double R = 0;
            double m = 0;

            GetRMVals(actInput.valveSizeId, actInput.ratingClassId, out R, out m);
 
            // temp.value is used in whatever unit the input carries, with no conversion. For
            // example, 100 gives 1.2593 − 0.517 + 0.2 = 0.9423.
            double tempFactor = CalcTempFactor(actInput.temp.value);
            ValveTorques vtQs = CalcTorques(maxDP, R, m, tempFactor, actInput.shutoffSafetyFactor, actInput.controlSafetyFactor);
            // CalcTorques labels its results N·m. Converting them to ft·lbf puts them in the unit
            // used when they are compared with actuator table torques.
            vtQs.ConvertTo(UOM.TORQUE_FTLBF);

            GetActuatorTable(actInput);
            
            if (actInput.actType == ActuatorType.DoubleActingPiston)
            {
                // Double-acting candidates skip the PASSED filter chain, and their table has no
                // computed columns. Bore, stroke and spring are then reported as "N/A".
                actOutput.modelNumber = SelectDAActuator(actInput, vtQs);
                actOutput.bore = "N/A";
                actOutput.stroke = "N/A";
                actOutput.spring = "N/A";
            }
            else
            {
                for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
                {
                    bool passed = true;
                    DataRow actRow = work.dtActuatorData.Rows[i];

                    try 
                    {
			            // The three checks run in order, and a failure skips the rest through
			            // continue. The finally block still records the result. It also runs if a
			            // conversion throws, though the exception then continues upward.
			            passed = DetermineActTorqueValues(ref actRow, actInput);
                        if (!passed)
                        {
                            continue;
                        }
                        
                        passed = CheckSpringSize(actInput.valveSizeId, ref actRow);
                        if (!passed)
                        {
                            continue;
                        }
                        
                        passed = CompareActTorquesToValveTorques(ref actRow, vtQs, actInput);
                    }
                    finally 
                    { 
                        work.dtActuatorData.Rows[i]["PASSED"] = passed; 
                    }
                }

                // The filters below only ever clear PASSED. Each returns early, with an empty
                // output, once nothing passes.
                if (CheckPassed() == 0)
                {
                    return actOutput;
                }
                
                if (!CompareCylTorquesToBTO(vtQs))
                {
                    return actOutput;
                }

                if (!CheckForSingleOrDoubleCylinders())
                {
                    return actOutput;
                }

                // If exactly one row has the smallest BORE_STROKE_SORT, that row is the answer. If
                // several remain, the control ratio narrows them, and a tie after that is settled
                // by GetMinSpringSize.
                if (CheckMinBoreStroke() == 1)
                {
                    actOutput = GetActResults();
                }
                else
                {
                    GetControlRatios(actInput);

                    if (CheckControlRatios() == 1)
                    {
                        actOutput = GetActResults();
                    }
                    else
                    {
                        GetMinSpringSize();
                        actOutput = GetActResults();
                    }
                }
            }

            return actOutput;
        }

        private void GetRMVals(int valveSizeId, int ratingClassId, out double R, out double m)
        {
            R = 0;
            m = 0;

            // Only the first matching row is read. With no row, or with blank cells, R and m stay
            // 0, which makes every valve torque 0 as well.
            string sql = "SELECT ACTUATOR_R_VAL, ACTUATOR_M_VAL FROM ACTUATOR_R_M_VALS_S " +
                            "WHERE (VALVE_SIZE_ID = " + valveSizeId + ") AND (RATING_CLASS_ID = " + ratingClassId + ");";

            DataTable dt = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);

            try
            {
                if (dt.Rows.Count > 0)
                {
                    R = dt.Rows[0][0].ToString() == "" ? 0 : System.Convert.ToDouble(dt.Rows[0][0].ToString());
                    m = dt.Rows[0][1].ToString() == "" ? 0 : System.Convert.ToDouble(dt.Rows[0][1].ToString());
                }
            }
            finally
            {
                // The finally block disposes the table even when a conversion throws.
                dt.Clear();
                dt.Dispose();
            }
        }

        private double CalcTempFactor(double temp)
        {
            return 1.2593 - 0.00517 * temp + 0.000020 * Math.Pow(temp, 2);
        }

        private ValveTorques CalcTorques(double maxDP, double R, double m, double tempFactor, double shutoffSF, double ctrlSF)
        {
            ValveTorques vtQs = new ValveTorques();

            // Worked example: R = 100, m = 2, maxDP = 50, tempFactor = 1, shutoffSF = 1.5, ctrlSF
            // = 1.2. This gives run = 120, bto = max(200, 155)·1.5 = 300, eto = 195, btc = 232.5
            // and etc = max(120, 195) = 195.
            vtQs.run.value = R * ctrlSF * tempFactor;
            // The breakaway-open value is at least 1.55·R, even when m or maxDP is small.
            vtQs.bto.value = Math.Max((R + m * maxDP) * tempFactor, 1.55 * R * tempFactor) * shutoffSF;
            vtQs.eto.value = R * tempFactor * shutoffSF * 1.3;
            vtQs.btc.value = 1.55 * R * tempFactor * shutoffSF;
            vtQs.etc.value = Math.Max(0.4 * vtQs.bto.value, 1.3 * R * tempFactor * shutoffSF);
            vtQs.AssignUOM(UOM.TORQUE_NM);

            return vtQs;
        }

        private void InitActSpringData()
        {
            if (work.dtActSpringData != null)
            {
                work.dtActSpringData.Clear();
                work.dtActSpringData.Dispose();
            }

            string sql = "SELECT * FROM ACTUATOR_SPRING_M ORDER BY ACTUATOR_SPRING_ID;";

            work.dtActSpringData = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);
        }

        private void GetActuatorTable(ActuatorSizingInput actInput)
        {
            if (work.dtActuatorData != null)
            {
                work.dtActuatorData.Clear();
                work.dtActuatorData.Dispose();
            }

            string sql;

            if (actInput.actType == ActuatorType.DoubleActingPiston)
            {
                sql = "SELECT * FROM ACTUATOR_NUMBER_M WHERE (DOUBLE_ACTING_FLAG = 1) ORDER BY DOUBLE_ACTING_COEFF;";

                work.dtActuatorData = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql);
            }
            else
            {
                // Only single-acting rows whose surge flag matches the input are kept, in
                // ascending ACTUATOR_NUMBER_ID order.
                string surgeString = actInput.surgeDesign == true ? "1" : "0";

                sql = "SELECT * FROM ACTUATOR_NUMBER_M WHERE (DOUBLE_ACTING_FLAG = 0) AND (SURGE_DESIGN_FLAG = " + surgeString + ") ORDER BY ACTUATOR_NUMBER_ID;";

                work.dtActuatorData = CalcCommon.CCalcCommon.GetDataTable(dataConn, sql); 

                // Add columns
                work.dtActuatorData.Columns.Add("LOADED_TORQUE", typeof(double));
                work.dtActuatorData.Columns.Add("UNLOADED_TORQUE", typeof(double));
                work.dtActuatorData.Columns.Add("CYL_TORQUE", typeof(double));
                work.dtActuatorData.Columns.Add("CONTROL_RATIO", typeof(double));
                // The new columns start empty, as DBNull. The loop in DoActuatorSizing writes
                // PASSED on every row before any filter reads it.
                work.dtActuatorData.Columns.Add("PASSED", typeof(bool));
            }
        }

        private bool DetermineActTorqueValues(ref DataRow actRow, ActuatorSizingInput actInput)
        {
            double valveLoadedTorque = 0;
            double valveUnloadedTorque = 0;
            double cylTorque = 0;
            double loadedTorqueForOnePerCyl = 0;
            double valTorqL = 0;
            double valTorqUL = 0;
            double valTorqC = 0;
            bool passed = true;
            
            // Loaded and unloaded torques are summed over every spring of every active cylinder.
            // CYL_TORQUE keeps only the value from the last active cylinder.
            for (int i = 1; i <= 2; i++)
            {
                // Cylinder 2's values are ignored unless the double cylinder flag is set to 1
                if (i == 2) 
                {
                    if (Convert.ToInt32(actRow["DOUBLE_CYL_FLAG"].ToString()) != 1) continue; 
                }

                double bore = Convert.ToDouble(actRow["BORE_VAL_" + i.ToString()].ToString());
                double stroke = Convert.ToDouble(actRow["STROKE_VAL_" + i.ToString()].ToString());
                // A spring code such as "A/B" lists several springs on one cylinder. Split always
                // returns at least one element.
                string[] springCodes = actRow["SPRING_CODE_" + i.ToString()].ToString().Split('/');

                loadedTorqueForOnePerCyl = 0;

                // Get loaded, unloaded, and cylinder torque values for each spring
                for (int j = 0; j < springCodes.Length; j++)
                {
                    DoTorqueCalcs(bore, stroke, actInput.supplyPress.value, springCodes[j], out valTorqL, out valTorqUL, out valTorqC);

                    valveLoadedTorque += valTorqL;
                    valveUnloadedTorque += valTorqUL;

                    if (j == 0)
                    {
                        // The first spring sets the cylinder's net torque, and each later spring's
                        // loaded torque is subtracted from it. For example, a cylinder torque of
                        // 500 with a second spring loaded at 200 leaves 300. A negative remainder
                        // fails the row, but the loop still runs to the end and the values are
                        // still written.
                        loadedTorqueForOnePerCyl = valTorqC;
                    } else 
                    {
                        loadedTorqueForOnePerCyl -= valTorqL;
                        if (lt(loadedTorqueForOnePerCyl, 0)) passed = false;
                    }

                    cylTorque = loadedTorqueForOnePerCyl;
                }
            }

            // Assign final values to actuator datatable
            actRow["LOADED_TORQUE"] = valveLoadedTorque;
            actRow["UNLOADED_TORQUE"] = valveUnloadedTorque;
            actRow["CYL_TORQUE"] = cylTorque;

            return passed;
        }

        private void DoTorqueCalcs(double bore, double stroke, double supplyPress, string springCode, out double torqL, out double torqUL, out double torqCyl)
        {
            // The spring code is matched against ACTUATOR_SPRING_REF, and only the first match is
            // used. With no match, the empty array makes [0] throw IndexOutOfRangeException.
            DataRow[] actSpringRow = work.dtActSpringData.Select("ACTUATOR_SPRING_REF = '" + springCode + "'");
            double forceReq = Convert.ToDouble(actSpringRow[0]["FORCE_REQ"].ToString());
            double springRate = Convert.ToDouble(actSpringRow[0]["SPRING_RATE"].ToString());
            double deflectNeed = Convert.ToDouble(actSpringRow[0]["DEFLECT_NEED"].ToString());

            torqL = this.CalcLoadedTorque(forceReq, stroke);
            torqUL = this.CalcUnloadedTorque(springRate, deflectNeed, stroke);
            torqCyl = this.CalcCylTorque(bore, supplyPress, forceReq, stroke);
        }

        private double CalcLoadedTorque(double forceReq, double stroke)
        {
            // Example: force 1000 and stroke 4 give 1000·4·0.95/2 = 1900.
            return forceReq * stroke * 0.95 / 2;
        }

        private double CalcUnloadedTorque(double springRate, double deflectNeeded, double stroke)
        {
            // The spring is preloaded by deflectNeeded − stroke. For example, rate 200, deflection
            // 6 and stroke 4 give 200·2·0.95·4/2 = 760. A deflection smaller than the stroke makes
            // the torque negative.
            return springRate * (deflectNeeded - stroke) * 0.95 * stroke / 2;    
        }

        private double CalcCylTorque(double bore, double supplyPress, double forceReq, double stroke)
        {
            // The supply force, taken from bore squared, has the spring force subtracted from it.
            // For example, bore 6, pressure 80, force 1000 and stroke 4 give (2263.7 − 1000)·1.9 ≈
            // 2401.
            return (0.786 * Math.Pow(bore, 2) * supplyPress - forceReq) * stroke * 0.95 / 2;
        }

        /// <summary>
        /// This enforces a minimum single-spring code for each valve size, checking from the
        /// largest size threshold down, on each active cylinder. A cylinder whose spring code holds
        /// several "/"-separated codes is not checked here.
        /// </summary>
        private bool CheckSpringSize(int valveSizeId, ref DataRow actRow)
        {
            bool passed = true;
            double valveSize = GetValveSizeData(valveSizeId).size_in;

            for (int i = 1; i <= 2; i++)
            {
                 if (i > 1) 
                 {
                     if (Convert.ToInt32(actRow["DOUBLE_CYL_FLAG"].ToString()) != 1) 
                     {
                         continue;
                     }
                 }

                string[] actSpringCodes = actRow["SPRING_CODE_" + i.ToString()].ToString().Split('/');
                // A single code must parse as an integer, or Convert.ToInt32 throws
                // FormatException.
                if (actSpringCodes.Length <= 1)
                {
                    int springCode = Convert.ToInt32(actSpringCodes[0]);

                    // For example, a 6 in valve with spring 30 fails at the second test, because
                    // 30 is below 33. A 5 in valve with spring 7 fails at the third test, because
                    // 7 is below 8. Valves under 3 in are never rejected here.
                    if (gte(valveSize, 8) && lt(springCode, 39))
                    {
                        passed = false;
                    }
                    else if (gte(valveSize, 6) && lt(springCode, 33))
                    {
                        passed = false;
                    }
                    else if (gte(valveSize, 4) && lt(springCode, 8))
                    {
                        passed = false;
                    }
                    else if (gte(valveSize, 3) && lt(springCode, 7))
                    {
                        passed = false;
                    }
                }
            }
            return passed;
        }

        private bool CompareActTorquesToValveTorques(ref DataRow actRow, ValveTorques vtorqs, ActuatorSizingInput actInput)
        {
            bool passed = true;

            // Empty computed cells are read as 0, which then fails every comparison below whenever
            // the valve torque is 0 or more.
            double vtLoadedTorq = actRow["LOADED_TORQUE"].ToString() == "" ? 0 : Convert.ToDouble(actRow["LOADED_TORQUE"].ToString());
            double vtUnloadedTorq = actRow["UNLOADED_TORQUE"].ToString() == "" ? 0 : Convert.ToDouble(actRow["UNLOADED_TORQUE"].ToString());
            double vtCylTorq = actRow["CYL_TORQUE"].ToString() == "" ? 0 : Convert.ToDouble(actRow["CYL_TORQUE"].ToString());

            switch (actInput.failPosition)
            {
                case FailPosition.Open:
                    // Every actuator torque must be strictly greater than the valve torque it is
                    // compared with, because equality counts as a failure. Fail-open checks the
                    // spring against the opening torques and the cylinder against the closing
                    // torques. Fail-close reverses these pairs. Any other fail position passes.
                    if (lte(vtLoadedTorq, vtorqs.bto.value)) passed = false;
                    else if (lte(vtUnloadedTorq, Math.Max(vtorqs.run.value, vtorqs.eto.value))) passed = false;
                    else if (lte(vtCylTorq, vtorqs.btc.value) || lte(vtCylTorq, vtorqs.etc.value)) passed = false;
                    break;

                case FailPosition.Close:
                    if (lte(vtLoadedTorq, vtorqs.btc.value)) passed = false;
                    else if (lte(vtUnloadedTorq, Math.Max(vtorqs.run.value, vtorqs.etc.value))) passed = false;
                    else if (lte(vtCylTorq, vtorqs.bto.value) || lte(vtCylTorq, vtorqs.eto.value)) passed = false;
                    break;
                default:
                    break;
            }

            return passed;
        }

        /// <summary>
        /// Applies a second, position-independent test. Any passing row whose cylinder torque is
        /// not above the breakaway-open torque is failed. The method returns whether any rows still
        /// pass.
        /// </summary>
        private bool CompareCylTorquesToBTO(ValveTorques vtorqs)
        {
            for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
            {
                var row = work.dtActuatorData.Rows[i];

                if (Convert.ToBoolean(row["PASSED"].ToString()) == true)
                {
                    if (lte(Convert.ToDouble(row["CYL_TORQUE"].ToString()), vtorqs.bto.value))
                    {
                        row["PASSED"] = false;
                    }
                }
            }

            return CheckPassed() > 0;
        }

        private bool CheckForSingleOrDoubleCylinders()
        {
            // Single-cylinder candidates are preferred. If even one passes, every double-cylinder
            // row is failed. If none pass, double-cylinder rows are kept.
            DataRow[] rows = work.dtActuatorData.Select("(DOUBLE_CYL_FLAG = 0) AND (PASSED = TRUE)");
            if (rows.Length != 0)
            {
                rows = work.dtActuatorData.Select("DOUBLE_CYL_FLAG = 1");

                for (int i=0; i< rows.Length; i++)
                {
                    if (Convert.ToBoolean(rows[i]["PASSED"].ToString()) == true)
                    {
                        rows[i]["PASSED"] = false;
                    }
                }
            }

            return CheckPassed() > 0;
        }

        private int CheckPassed()
        {
            return work.dtActuatorData.Select("PASSED = TRUE").Length;
        }

        private int CheckMinBoreStroke()
        {
            // Only passing rows are used to find the smallest sort value. The loop then fails
            // every row with a different value, so ties at the minimum survive. For example, sorts
            // 3, 3 and 5 leave two rows.
            DataRow[] rows = work.dtActuatorData.Select("PASSED = TRUE", "BORE_STROKE_SORT ASC");

            if (rows.Length == 0)
            {
                return 0;
            }
            int minBS = Convert.ToInt32(rows[0]["BORE_STROKE_SORT"].ToString());

            for (int i=0; i<work.dtActuatorData.Rows.Count; i++)
            {
                if (Convert.ToInt32(work.dtActuatorData.Rows[i]["BORE_STROKE_SORT"].ToString()) != minBS)
                {
                    work.dtActuatorData.Rows[i]["PASSED"] = false;
                }
            }

            rows = work.dtActuatorData.Select("PASSED = TRUE");
            return rows.Length;
        }

        private string GetActModelNum()
        {
            DataRow[] rows = work.dtActuatorData.Select("PASSED = TRUE");
            if (rows.Length == 0)
            {
                return "";
            }
            else
            {
                // Returns the first passing row's number, or an empty string when none pass.
                return rows[0]["ACTUATOR_NUMBER_REF"].ToString();
            }
        }

        private ActuatorSizingOutput GetActResults()
        {
            // When nothing passes, the output is returned with its default field values.
            ActuatorSizingOutput actOutput = new ActuatorSizingOutput();

            DataRow[] rows = work.dtActuatorData.Select("PASSED = TRUE");
            if (rows.Length != 0)
            {
                DataRow row = rows[0];

                actOutput.modelNumber = row["ACTUATOR_NUMBER_REF"].ToString();
                
                // A blank DOUBLE_CYL_FLAG is treated as single-cylinder. For a double-cylinder
                // row, both values are joined with "/", for example "6/8".
                bool doubleCyl = !(row["DOUBLE_CYL_FLAG"].ToString() == "") && 
                                    (Convert.ToInt32(row["DOUBLE_CYL_FLAG"].ToString()) == 1);
                actOutput.bore = row["BORE_VAL_1"].ToString() + (doubleCyl ? "/" + row["BORE_VAL_2"].ToString() : "");
                actOutput.stroke = row["STROKE_VAL_1"].ToString() + (doubleCyl ? "/" + row["STROKE_VAL_2"].ToString() : "");
                actOutput.spring = row["SPRING_CODE_1"].ToString() + (doubleCyl ? "/" + row["SPRING_CODE_2"].ToString() : "");
            }

            return actOutput;
        }

        private void GetControlRatios(ActuatorSizingInput actInput)
        {
            for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
            {
                var row = work.dtActuatorData.Rows[i];

                if (Convert.ToBoolean(row["PASSED"].ToString()) == true)
                {
                    double ratio = 0;
                    double torqL = Convert.ToDouble(row["LOADED_TORQUE"].ToString());
                    double torqUL = Convert.ToDouble(row["UNLOADED_TORQUE"].ToString());
                    double torqCyl = Convert.ToDouble(row["CYL_TORQUE"].ToString());
                    
                    // Spring-return fail-open compares the loaded torque with the cylinder torque,
                    // and fail-closed compares the unloaded torque. For example, 1900 against 2401
                    // gives |1 − 0.791| ≈ 0.209. Any other actuator type gets a ratio of 0.
                    if (actInput.actType == ActuatorType.SpringReturnFailOpen)
                    {
                        ratio = Math.Abs(1 - torqL / torqCyl);
                    }
                    else if (actInput.actType == ActuatorType.SpringReturnFailClosed)
                    {
                        ratio = Math.Abs(1 - torqUL / torqCyl);
                    }

                    row["CONTROL_RATIO"] = ratio;
                }
            }
        }

        private int CheckControlRatios()
        {
            // Keeps only the passing rows with the smallest ratio. A row with a blank ratio is
            // failed. The returned count can be above 1 when ratios tie.
            DataRow[] rows = work.dtActuatorData.Select("PASSED = TRUE", "CONTROL_RATIO ASC");

            if (rows.Length == 0)
            {
                return 0;
            }
            double minRatio = Convert.ToDouble(rows[0]["CONTROL_RATIO"].ToString());

            for (int i = 0; i < work.dtActuatorData.Rows.Count; i++)
            {
                var row = work.dtActuatorData.Rows[i];

                if (Convert.ToBoolean(row["PASSED"].ToString()) == true)
                {
                    if (row["CONTROL_RATIO"].ToString() == "" || gt(Convert.ToDouble(row["CONTROL_RATIO"].ToString()), minRatio))
                    {
                        row["PASSED"] = false;
                    }
                }
            }

            rows = work.dtActuatorData.Select("PASSED = TRUE");
            return rows.Length;
        }
        #endregion // Actuator_Sizing.cs

    }
}

/*
 * Runs control-valve sizing and actuator sizing for a calculation engine that is also exposed to
 * COM. DoSizing and ValSpeQBelnetorSizing follow the same path: InitWork, ProcessInput to copy and
 * check the input into the shared work object, a per-case sizing pass, then ProcessOutput to copy
 * results back to the caller's structure. Every step reads and writes the single work field, so
 * InitWork must run first on each call. The ValSpeQ entry points open and close the data
 * connection themselves and report failures through a string field, while DoSizing and GetActuator
 * return a copied message list. Helper routines find full-open flow and pressure drop by bisection
 * over repeated Cv calculations.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;

using CalcCommon;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;

namespace CVCalc
{
    [
    Guid("6DA47866-450C-48AB-9345-FF979F4DCEAE"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ProgId("CCVCalc")
    ]
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        #region Constants

        //Error and warning indicators
        public const Int32 ERR_NO_VALID_INPUT_VALS = 10;
        /// <summary>
        /// Error codes are added to msgList with the error flag set, which makes HasErrors true and
        /// stops DoSizing before sizing. ProcessInput adds ERR_NO_VALID_INPUT_VALS when no case
        /// passes validation. The WARN_ codes below are added with the flag cleared, usually with
        /// the case number as argument, and most of them also mark that single case invalid.
        /// </summary>
        public const Int32 ERR_LIQ_SIZING_TBALL_ONLY = 15;
        //Fire Transport Curve Warnings
        public const Int32 WARN_ANSI_RATING_EXCEEDED = 2;
        /// <summary>
        /// Added by SizeAllCasesNew when the Air Juyector intermediate pressure cannot be solved or
        /// the required Cv comes back negative; either way the case cannot pass its flow.
        /// </summary>
        public const Int32 WARN_REQ_CV_EXCEEDS_RATED_CV = 3;
        public const Int32 WARN_MAX_NOISE_EXCEEDED = 4;
        public const Int32 WARN_MAX_OUTLET_VEL_EXCEEDED = 5;
        public const Int32 WARN_MAX_DS_VEL_EXCEEDED = 6;
        public const Int32 WARN_MAX_DP_EXCEEDED = 7;
        public const Int32 WARN_CV_OUTSIDE_CTRL_RANGE = 8;
        public const Int32 WARN_DEGOPEN_INVALID_FOR_NOISECALC = 9;
        /// <summary>
        /// Added by ProcessInput when a case's outlet pressure is not below its inlet pressure.
        /// </summary>
        public const int WARN_INLET_PRESS_MUST_BE_GREATER_THAN_OUTLET_PRESS = 11;
        public const Int32 WARN_POSSIBLE_CAVITATION = 12;
        public const Int32 WARN_CHOKED_FLOW = 13;
        /// <summary>
        /// Added by ProcessInput for a liquid with fluidId 0 whose case vapor pressure is zero,
        /// because the regressed vapor pressure is only available for database fluids.
        /// </summary>
        public const Int32 WARN_VAPOR_PRESS_REQUIRED_FOR_CUSTOM_FLUID = 14;
        public const Int32 WARN_VALVE_SIZE_INSUFFICIENT = 16;
        /// <summary>
        /// Added by ProcessInput, and again by SizeAllCasesNew once a vapor pressure has been
        /// calculated, when vapor pressure is at or above the outlet pressure.
        /// </summary>
        public const Int32 WARN_VAPOR_PRESS_EXCEEDS_INLET_OUTLET_PRESS = 17;

        public const Int32 WARN_NOISE_EXCEEDS_DESIRED_LIMIT = 2010;

        // body velocity errors 
        public const Int32 WARN_BODY_VELOCITY_EXCEEDED = 5140;

        // CV Oversize errors & warnings
        public const Int32 WARN_REQ_CV_EXCEEDS_OVERSIZE_CV = 1040;

        // Air Juyector (dynAJ) erros & warnings
        public const Int32 WARN_MAX_AJ_DP_EXCEEDED = 5317;

        public const Int32 WARN_DA_TC_GT_TRSSS_TRCSS = 5321;
        public const Int32 WARN_DA_TC_GT_TRSMS_TRCMS = 5322;

        public const Int32 WARN_FC_TSU_GT_TRSSS_TRCSS = 5323;
        public const Int32 WARN_FC_TA_GT_TRSSS_TRCSS = 5324;
        public const Int32 WARN_FC_TSU_GT_TRSMS_TRCMS = 5325;
        public const Int32 WARN_FC_TA_GT_TRSMS_TRCMS = 5326;

        public const Int32 WARN_FO_TSC_GT_TRSSS_TRCSS = 5327;
        public const Int32 WARN_FO_TA_GT_TRSSS_TRCSS = 5328;
        public const Int32 WARN_FO_TSU_GT_TRCSS100 = 5329;

        public const Int32 WARN_FO_TSC_GT_TRSMS_TRCMS = 5330;
        public const Int32 WARN_FO_TA_GT_TRSMS_TRCMS = 5331;
        public const Int32 WARN_FO_TSU_GT_TRCMS100 = 5332;

        public const Int32 PLACEHOLDER = 0;

        #endregion

        #region Member Fields

        /// <summary>
        /// Holds all input, intermediate factors and per-case results for the current call;
        /// InitWork recreates it, and every private method below reads or writes it.
        /// </summary>
        private CalcWork work;
        /// <summary>
        /// Switches ProcessInput and SizeAllCasesNew onto the ValSpeQ branches. Only the two
        /// ValSpeQ sizing entry points set it to true, and no method here clears it, so later calls
        /// on the same instance keep those branches.
        /// </summary>
        private bool bValSpeQSizing;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves dataConn unset; a connection has to be supplied some other way before data
        /// lookups run.
        /// </summary>
        public CCVCalc() { }

        public CCVCalc(SqlConnection dataConnIn)
        {
            // The three connection constructors differ only in the parameter type; each stores the
            // connection in the inherited dataConn.
            dataConn = dataConnIn;
        }

        public CCVCalc(OleDbConnection dataConnIn)
        {
            dataConn = dataConnIn;
        }

        public CCVCalc(DbConnection dataConnIn)
        {
            dataConn = dataConnIn;
        }

        public CCVCalc(string sourceFileName)
        {
            // Builds an OLE DB data source from a file name instead of taking an open connection.
            SetOleDBDataSource(sourceFileName);
        }

        #endregion

        #region Interface Procedures

        /// <summary>
        /// Sizes every case in sizeData in place and returns 0 on success, or -1 when any error
        /// message exists or an exception was caught. Messages always come back as a copy, so
        /// callers cannot change the internal list.
        /// </summary>
        public Int32 DoSizing(ref SizingData sizeData, out CalcMessageList messages)
        {
            // Resets debugging before work is created; InitWork must precede ProcessInput because
            // ProcessInput writes straight into work.
            InitDebug(false);
            try
            {
                InitWork();

                ProcessInput(ref sizeData);

                // Errors from ProcessInput, such as no valid case, skip sizing and output
                // entirely, so sizeData keeps its input values.
                if (!work.msgList.HasErrors())
                {
                    // CVET, CVEZ and Series_45 take the SizeAllCases path; every other series uses
                    // SizeAllCasesNew.
                    if (work.valveSeries == ValveSeries.CVET || work.valveSeries == ValveSeries.CVEZ || work.valveSeries == ValveSeries.Series_45)
                    {
                        SizeAllCases();
                    }
                    else
                    {
                        SizeAllCasesNew();
                    }

                    ProcessOutput(ref sizeData);
                }

                // Data tables are released on both the normal and the exception path.
                CleanUpDataTables();
            }
            catch (Exception e)
            {
                // Errors already collected are kept so the caller sees them alongside the
                // exception text; otherwise a fresh, initialized list is built.
                if (work.msgList.HasErrors())
                {
                    messages = work.msgList.GetCopy();
                }
                else
                {
                    messages = new CalcMessageList();
                    messages.Init();
                }
                CleanUpDataTables();
                // Message id 0 is added as an error with no arguments, carrying the full exception
                // text.
                messages.AddMessage(0, true, new string[0], e.ToString());
                return (-1);
            }

            // Warnings alone still return 0; only an error-flagged message turns the result into
            // -1.
            messages = work.msgList.GetCopy();
            if (messages.HasErrors()) return (-1);

            return (0);
        }

        /// <summary>
        /// Returns the chosen actuator, or an empty ActuatorSizingOutput when an exception occurs
        /// or errors are logged.
        /// </summary>
        public ActuatorSizingOutput GetActuator(ActuatorSizingInput actIn, out CalcMessageList messages)
        {
            InitDebug(false);

            ActuatorSizingOutput output = new ActuatorSizingOutput();
            try
            {
                InitWork();

                // Convert input units to units expected by SetActuatorSizingCalcData():
                ActuatorSizingInput input = actIn;
                // Only BASIC, RPDA and RPSR actuators are sized; inputs are first converted to kPa
                // differential, degrees C and kPa gauge, the units DoActuatorSizing works in.
                if (input.actSeries == ActuatorSeries.BASIC || input.actSeries == ActuatorSeries.RPDA || input.actSeries == ActuatorSeries.RPSR)
                {
                    input.maxDP = input.maxDP.ConvertTo(UOM.kPad, input.atmPress);
                    input.temp = input.temp.ConvertTo(UOM.degC);
                    input.supplyPress = input.supplyPress.ConvertTo(UOM.kPag, input.atmPress);
                    // When no fail position is given it is taken from a spring-return actuator
                    // type: fail-open gives Open, fail-closed gives Close; other types keep
                    // NotApplicable.
                    if (input.failPosition == FailPosition.NotApplicable)
                    {
                        if (input.actType == ActuatorType.SpringReturnFailOpen) input.failPosition = FailPosition.Open;
                        else if (input.actType == ActuatorType.SpringReturnFailClosed) input.failPosition = FailPosition.Close;
                    }
                    output = DoActuatorSizing(input);
                }
                else
                {
                    // Other actuator series get a fixed "Consult Factory" model with empty bore,
                    // stroke and spring rather than an error message.
                    output.modelNumber = "Consult Factory";
                    output.bore = "";
                    output.stroke = "";
                    output.spring = "";
                }
                CleanUpDataTables();
            }
            catch (Exception e)
            {
                if (work.msgList.HasErrors()) messages = work.msgList.GetCopy();
                else
                {
                    messages = new CalcMessageList();
                    messages.Init();
                }
                CleanUpDataTables();
                messages.AddMessage(0, true, new string[0], e.ToString());
                return (new ActuatorSizingOutput());
            }

            messages = work.msgList.GetCopy();
            if (messages.HasErrors()) return (new ActuatorSizingOutput());

            return (output);
        }

        /// <summary>
        /// Sizes the ValSpeQ data by mapping it into a SizingData, running the same input check and
        /// SizeAllCasesNew as DoSizing, then mapping the results back. It returns -1 when the
        /// connection cannot be opened or an exception is thrown, and puts the exception text in
        /// sErrorMessage.
        /// </summary>
        public Int32 ValSpeQBelnetorSizing(ref ValSpeQBelnetorSizingData vsSizingData) //For Valve Specialty Quikset Sizing
        {
            bValSpeQSizing = true;
            try
            {
                // OpenDBConnection returns an empty string on success; any other text means
                // failure.
                if (OpenDBConnection() != "") return (-1);
                InitWork();
                SizingData sizingData = ProcessValSpeQInput(vsSizingData);
                ProcessInput(ref sizingData);
                if (!work.msgList.HasErrors())
                {
                    SizeAllCasesNew();
                    ProcessOutput(ref sizingData);
                }
                // Output mapping runs even when ProcessInput logged errors, so vsSizingData still
                // receives the result of the input checks.
                ProcessValSpeQOutput(ref vsSizingData, sizingData);
                CleanUpDataTables();
            }
            catch (Exception e)
            {
                vsSizingData.sErrorMessage = e.ToString();
                return (-1);
            }
            finally
            {
                // The finally block closes the connection on every path, including the early
                // return after a failed open.
                dataConn.Close();
            }

            return (0);
        }

        public Int32 ValSpeQBelnetorSizing_Test(ref ValSpeQBelnetorSizingData vsSizingData) //Static tests for Val Spe Quikset
        {
            try
            {
                // Unlike the sizing entry points, the text returned by OpenDBConnection is kept as
                // the error message.
                vsSizingData.sErrorMessage = OpenDBConnection();
                if (vsSizingData.sErrorMessage != "") return (-1);
                // The message from TestVSInputs replaces any earlier text, and the test outputs
                // are written whatever it says.
                string errMsg = TestVSInputs(vsSizingData);
                vsSizingData.sErrorMessage = errMsg;
                SetVSTestOutputs(ref vsSizingData);             
            }
            catch (Exception e)
            {
                vsSizingData.sErrorMessage = "In ValSpeQBelnetorSizing_Test(): " + e.ToString();
                return (-1);
            }
            finally
            {
                dataConn.Close();
            }

            return (0);
        }

        /// <summary>
        /// Converts the ValSpeQ actuator input into a VSActSizingWork, sizes it in place through
        /// the ref parameter, and copies the result back; it uses the same open, close and
        /// error-string handling as ValSpeQBelnetorSizing.
        /// </summary>
        public Int32 ValSpeQBelnetorActuatorSizing(ref ValSpeQBelnetorActuatorSizingData vsActSizingData) //Pneumatic Actuator sizing config for Val Spe Quikset
        {
            bValSpeQSizing = true;
            try
            {
                if (OpenDBConnection() != "") return (-1);

                VSActSizingWork actSizingWork = ProcessValSpeQActuatorSizingInput(vsActSizingData);

                VSActuatorSizing(ref actSizingWork);

                ProcessValSpeQActuatorSizingOutput(actSizingWork, ref vsActSizingData);
            }
            catch (Exception e)
            {
                vsActSizingData.sErrorMessage = e.ToString();
                return (-1);
            }
            finally
            {
                dataConn.Close();
            }

            return (0);
        }

        #endregion

        #region Misc Procedures

        /// <summary>
        /// Copies the request into work, fills in missing fluid and pipe data, and validates each
        /// case. A case ends up invalid, not rejected, when it lacks inputs or fails a pressure
        /// check; only the case where no case is valid at all becomes an error.
        /// </summary>
        private void ProcessInput(ref SizingData sizeData)
        {
            work.valveSeries = sizeData.valveSeries;
            work.trimType = sizeData.trimType;
            work.valveSizeId = sizeData.valveSizeId;
            work.bodyMatId = sizeData.bodyMatId;
            work.ratingClassId = sizeData.ratingClassId;
            work.fluidData = sizeData.fluidData;
            work.inletPipeData = sizeData.inletPipeData;
            work.outletPipeData = sizeData.outletPipeData;

            // Outside ValSpeQ, fluid properties are looked up by GetFluidData_New; ValSpeQ callers
            // supply their own fluid data.
            if (!bValSpeQSizing)
            {
                GetFluidData_New(ref work.fluidData);
            }

            if (bValSpeQSizing && work.fluidData.fluidState != FluidState.Liquid)
            {
                if (eq(work.fluidData.molWt, 0.0))
                {
                    work.fluidData.molWt = work.fluidData.specGrav * 28.97;
                }
                else if (eq(work.fluidData.specGrav, 0.0))
                {
                    work.fluidData.specGrav = work.fluidData.molWt / 28.97;
                }
            }

            // Convert Spec Grav <-> Mol Weight (MW)
            if (work.fluidData.fluidState != FluidState.Liquid)
            {
                // For gases the missing one of molecular weight and specific gravity comes from
                // the other through the molecular weight of air, 28.97: a specific gravity of 0.6
                // gives 0.6 × 28.97 = 17.38. When both are non-zero neither is changed.
                if (eq(work.fluidData.molWt, 0.0))
                {
                    work.fluidData.molWt = work.fluidData.specGrav * 28.97;
                }
                else if (eq(work.fluidData.specGrav, 0.0))
                {
                    work.fluidData.specGrav = work.fluidData.molWt / 28.97;
                }
            }

            // Set default Fb = 1.0 for liquids
            // Set default Fb = 0.4 for multi-component liquids
            if (work.fluidData.fluidState == FluidState.Liquid && eq(work.fluidData.fb, 0.0))
            {
                work.fluidData.fb = work.fluidData.multiComponent ? 0.4 : 1.0;
            }

            // Pipe dimensions are looked up by size and schedule only outside ValSpeQ; ValSpeQ
            // uses the pipe data as passed in.
            if (!bValSpeQSizing)
            {
                work.inletPipeData = GetPipeData(work.inletPipeData.sizeId, work.inletPipeData.scheduleId);
                work.outletPipeData = GetPipeData(work.outletPipeData.sizeId, work.outletPipeData.scheduleId);
            }
            work.lengthUnits = sizeData.lengthUnits;
            // The ValSpeQ path gets a pipe noise factor of 0.0 instead of the value looked up for
            // the outlet pipe.
            work.pipeNoiseFactor = bValSpeQSizing == false? GetPipeNoiseFactor(work.outletPipeData.sizeId, work.outletPipeData.scheduleId) : 0.0;
            work.atmPress = sizeData.atmPress;
            work.defaultCompViscFlag = sizeData.defaultCompViscFlag;            
            work.inputDeltaP = sizeData.inputDeltaP;
            work.inputPctOpen = sizeData.inputPctOpen;
            work.velUnits = sizeData.velUnits;
            work.maxUserNoiseLevel = sizeData.maxUserNoiseLevel;
            work.maxUserLiquidVelocity = sizeData.maxUserLiquidVelocity;
            work.cvOversizeFactor = sizeData.cvOversizeFactor;
            work.buriedDepth = sizeData.buriedDepth;
            // The requested Air Juyector flag is cleared right after this: because && binds
            // tighter than ||, it is turned off when the series is none of TBall, V0_35K, V0_36K
            // or Camflex_35K, or when the fluid is a liquid.
            work.attenujet = sizeData.attenujet;

            // Limit Air Juyectors to Rotary Globe Ball and DuraV 3.5 Classic g&h and Camflex 3.5 sizes
            // Limit to gas media
            if (work.valveSeries != ValveSeries.TBall && work.valveSeries != ValveSeries.V0_35K &&
                work.valveSeries != ValveSeries.V0_36K && work.valveSeries != ValveSeries.Camflex_35K ||
                work.fluidData.fluidState == FluidState.Liquid) work.attenujet = false;
            work.vsCalcTypeId = sizeData.vsCalcTypeId;

            // Get valve limits.
            GetValveLimits();

            // The cases are copied into a new ArrayList, so validation and sizing change
            // work.allCaseData and not the caller's list until ProcessOutput.
            work.allCaseData = new ArrayList(sizeData.caseData);
            // Set true when any case has passed the checks up to the vapor-pressure tests; stays
            // false for an empty case list, which then raises the no-valid-input error.
            bool atLeastOneCaseIsValid = false;
            for (int i = 0; i < work.allCaseData.Count; i++)
            {
                SizingCase sizeCase = (SizingCase)work.allCaseData[i];

                // Case numbers in messages are 1-based.
                work.currentCase = i + 1;
                // check if case input is valid
                sizeCase.valid = sizeCase.inletPress.Assigned() &&
                                 gt(sizeCase.inletPress.value, 0.0) &&
                                 sizeCase.inletTemp.Assigned() &&
                                 sizeCase.flowRate.Assigned() &&
                                 (sizeData.inputPctOpen || gt(sizeCase.flowRate.value, 0.0));
                // At least one of outlet pressure and delta P has to be positive. Next, liquids
                // without the default flag need a vapor pressure and gases without it need a
                // non-zero compressibility; then the other pressure value is derived, so inlet 100
                // with delta P 30 gives outlet 70 in the inlet's unit.
                if (lte(sizeCase.outletPress.value, 0.0) && lte(sizeCase.deltaP, 0.0))
                {
                    sizeCase.valid = false;
                }
                // Check if Z is available
                if (work.fluidData.fluidState == FluidState.Liquid && !work.defaultCompViscFlag) sizeCase.valid = sizeCase.valid && sizeCase.vaporPress.Assigned();
                else if (!work.defaultCompViscFlag) sizeCase.valid = sizeCase.valid && !eq(sizeCase.compressibility, 0.0);
                // Calculate outletPress from deltaP (or vice-versa)
                if (work.inputDeltaP) sizeCase.outletPress.Assign(sizeCase.inletPress.value - sizeCase.deltaP, sizeCase.inletPress.uomId);
                else sizeCase.deltaP = sizeCase.inletPress.value - sizeCase.outletPress.value;

                // A custom liquid (fluidId 0) with no vapor pressure cannot be sized, because
                // SizeAllCasesNew only calculates vapor pressure for database fluids.
                if (sizeCase.valid && work.fluidData.fluidState == FluidState.Liquid && work.fluidData.fluidId == 0 &&
                    eq(sizeCase.vaporPress.value, 0.0))
                {
                    work.msgList.AddMessage(WARN_VAPOR_PRESS_REQUIRED_FOR_CUSTOM_FLUID, false, work.currentCase.ToString());
                    sizeCase.valid = false;
                }

                // Vapor pressure is absolute, so the outlet pressure is converted from gauge with
                // the request's atmospheric pressure before the comparison.
                if (sizeCase.valid && work.fluidData.fluidState == FluidState.Liquid && sizeCase.vaporPress >=
                    (sizeCase.outletPress.GaugeToAbs(sizeData.atmPress)))
                {
                    work.msgList.AddMessage(WARN_VAPOR_PRESS_EXCEEDS_INLET_OUTLET_PRESS, false, work.currentCase.ToString());
                    sizeCase.valid = false;
                }

                // The flag is taken before the outlet-versus-inlet check, so a case that fails
                // only that check still counts as valid input for the error below.
                if (!atLeastOneCaseIsValid) atLeastOneCaseIsValid = sizeCase.valid;
                // Outlet at or above inlet gives zero or negative delta P, so the case is warned
                // and excluded.
                if (sizeCase.valid && sizeCase.outletPress >= sizeCase.inletPress)
                {
                    work.msgList.AddMessage(WARN_INLET_PRESS_MUST_BE_GREATER_THAN_OUTLET_PRESS, false, work.currentCase.ToString());
                    sizeCase.valid = false;
                }
                // Changes to sizeCase reach the list only through this write-back.
                work.allCaseData[i] = sizeCase;
            }
            // Added with the error flag, so the caller skips sizing.
            if (!atLeastOneCaseIsValid) work.msgList.AddMessage(ERR_NO_VALID_INPUT_VALS, true);
        }
        /// <summary>
        /// Replaces the caller's case list with a copy of the sized cases and returns the rated
        /// valve and Air Juyector Cv, the combined Cv and the fluid data completed during input
        /// processing.
        /// </summary>
        private void ProcessOutput(ref SizingData sizeData)
        {
            // assign output structure created during sizing
            sizeData.caseData.Clear();
            sizeData.caseData = new ArrayList(work.allCaseData);
            sizeData.valveRatedCv = work.valveCv;
            sizeData.attenujetRatedCv = work.ajData.cv;
            sizeData.overallCv = work.overallCv;
            sizeData.fluidData = work.fluidData;
        }

        /// <summary>
        /// Sizes each valid case against the selected valve. Valve factors and rated Cv are loaded
        /// once; each case then goes through compressibility, density, vapor pressure, optional Air
        /// Juyector pressure, Cv or flow, full-open flow and pressure drop, velocity, noise and
        /// error checks, and is written back to work.allCaseData. A case that fails part-way is
        /// marked invalid and skipped.
        /// </summary>
        private void SizeAllCasesNew()
        {
            // Get Machinist Factors and Valve fL Factor
            LoadSizingCalcData(work.valveSeries, work.trimType, work.valveSizeId, work.attenujet);

            // Get C100V for valve alone
            work.valveCv = GetValveCv(100.0);

            // Get Air Jector Cv and calculate overall CV based on CV valve and AJ in series
            work.overallCv = work.valveCv;
            // The valve and Air Juyector act in series, so 1/Cv² = 1/Cvv² + 1/Cva²; with both at
            // 100 the overall Cv is √5000 ≈ 70.7. An Air Juyector Cv of zero turns the Air
            // Juyector off and overallCv stays the valve Cv.
            if (work.attenujet)
            {
                work.ajData = GetAJData(work.valveSizeId, work.outletPipeData.scheduleId);
                if (eq(work.ajData.cv, 0.0))
                {
                    work.attenujet = false;
                }
                else
                {
                    work.overallCv = Math.Sqrt(1.0 / (1.0 / Math.Pow(work.valveCv, 2.0) + 1.0 / Math.Pow(work.ajData.cv, 2.0)));
                }
            }

            // work.currentCase is set before any message is added, because messages use it for the
            // case number.
            for (int i = 0; i < work.allCaseData.Count; i++)
            {
                SizingCase sizeCase = (SizingCase)work.allCaseData[i];
                if (sizeCase.valid)
                {
                    work.currentCase = i + 1;
                    // Calculate compressibilities
                    if (work.defaultCompViscFlag) sizeCase.compressibility = CalcZ_New(sizeCase.inletPress, work.atmPress, sizeCase.inletTemp, work.fluidData);
                    // Standard and normal compressibilities are always calculated; the actual one
                    // only replaces the input value when defaultCompViscFlag is set.
                    sizeCase.compressibilityStd = CalcZ_New(work.pressStd, work.atmPress, work.tempStd, work.fluidData);
                    sizeCase.compressibilityNorm = CalcZ_New(work.pressNorm, work.atmPress, work.tempNorm, work.fluidData);

                    // Calculate Density (can't get molWt without clicking on default compViscFlag)
                    sizeCase.density.actual = CalcDensity(work.fluidData.fluidState, sizeCase.inletPress, work.atmPress,
                        sizeCase.inletTemp, work.fluidData.molWt, sizeCase.compressibility, work.fluidData.specGrav);
                    // Densities at actual, standard and normal conditions share molecular weight
                    // and specific gravity but each uses its own pressure, temperature and
                    // compressibility.
                    sizeCase.density.std = CalcDensity(work.fluidData.fluidState, work.pressStd, work.atmPress,
                        work.tempStd, work.fluidData.molWt, sizeCase.compressibilityStd, work.fluidData.specGrav);
                    sizeCase.density.norm = CalcDensity(work.fluidData.fluidState, work.pressNorm, work.atmPress,
                        work.tempNorm, work.fluidData.molWt, sizeCase.compressibilityNorm, work.fluidData.specGrav);

                    // Get vapor pressure from regressed function (bara) if it's 0 - only if fluid is in database
                    if (work.fluidData.fluidState == FluidState.Liquid && work.fluidData.fluidId > 0 &&
                        eq(sizeCase.vaporPress.value, 0.0))
                    {
                        // The regressed value is in bar absolute and is converted to the absolute
                        // unit that matches the inlet pressure unit.
                        TValue vaporPress = CalcVaporPressureBara(sizeCase.inletTemp);
                        sizeCase.vaporPress = vaporPress.ConvertTo(GetAbsolutePressureUOM((UOM)sizeCase.inletPress.uomId), work.atmPress);
                        // This repeats the ProcessInput vapor-pressure check, which could not run
                        // while the value was still zero.
                        if (sizeCase.vaporPress >= sizeCase.outletPress.ConvertTo(sizeCase.vaporPress.uomId, work.atmPress))
                        {
                            work.msgList.AddMessage(WARN_VAPOR_PRESS_EXCEEDS_INLET_OUTLET_PRESS, false, work.currentCase.ToString());
                            sizeCase.valid = false;
                            // Written back here, because continue skips the write-back at the end
                            // of the loop.
                            work.allCaseData[i] = sizeCase;
                            continue;
                        }
                    }

                    // Do Air Juyector calcs
                    if (work.attenujet)
                    {
                        // The intermediate pressure is the pressure between the valve and the Air
                        // Juyector. NaN or a value at or above inlet means the pair cannot pass
                        // the flow.
                        sizeCase.intPress = CalcIntPress(sizeCase, work.fluidData, work.valveSizeId, work.ajData);
                        if (double.IsNaN(sizeCase.intPress.value) || sizeCase.intPress >= sizeCase.inletPress.ConvertTo(sizeCase.intPress.uomId, work.atmPress))
                        {
                            // The stored copy is reloaded before it is marked invalid, so the
                            // compressibilities and densities calculated above are not kept for
                            // this case.
                            sizeCase = (SizingCase)work.allCaseData[i];
                            sizeCase.valid = false;
                            work.allCaseData[i] = sizeCase;
                            work.msgList.AddMessage(WARN_REQ_CV_EXCEEDS_RATED_CV, false, work.currentCase.ToString());
                            continue;
                        }
                    }

                    // Calculate valveCv from flowRate (or vice-versa)
                    if (!bValSpeQSizing || (bValSpeQSizing && work.vsCalcTypeId == (int)VSCalcType.Cv))
                    {
                        // ValSpeQ only reaches this block for the Cv calculation type; other
                        // ValSpeQ types leave valveCv as supplied.
                        if (!work.inputPctOpen)
                        {
                            // With flow given, CalcReqCv returns the required Cv; a negative
                            // result means the flow cannot be passed.
                            sizeCase.valveCv = CalcReqCv(sizeCase);
                        }
                        else
                        {
                            // With percent open given, GetValveFactors sets work.cv and the other
                            // factors for that opening, and a flow calculation then gives the
                            // flow, choked state and xSizing for the case.
                            GetValveFactors(sizeCase.pctOpen);
                            sizeCase.valveCv = work.cv;
                            SizingInput actSizingInput = BuildSizingInputStruct(sizeCase, CalcType.Flow);
                            SizingOutput actSizingOutput = SizeOneCase_New(actSizingInput);
                            sizeCase.flowRate = actSizingOutput.flow;
                            work.chokedFlow = actSizingOutput.chokedFlow;
                            work.xSizing = actSizingOutput.xSizing;
                        }
                    }

                    // A negative Cv signals that the flow cannot be passed. The case is marked
                    // invalid and written back before it is skipped.
                    if (lt(sizeCase.valveCv, 0.0))
                    {
                        work.msgList.AddMessage(WARN_REQ_CV_EXCEEDS_RATED_CV, false, work.currentCase.ToString());
                        sizeCase.valid = false;
                        work.allCaseData[i] = sizeCase;
                        continue;
                    }

                    // Store results in SizingCase structure
                    sizeCase.attenujetCv = work.ajData.cv;
                    // Same series formula as overallCv, using this case's required valve Cv.
                    sizeCase.cvTotal = work.attenujet == false ? sizeCase.valveCv : (Math.Sqrt(1.0 / (1.0 / (Math.Pow(sizeCase.valveCv, 2.0)) + 1.0 / (Math.Pow(sizeCase.attenujetCv, 2.0)))));
                    sizeCase.xSizing = work.xSizing;
                    sizeCase.chokedFlow = work.chokedFlow;
                    sizeCase.valveFL = work.valveFL;
                    // Calc Critical Pressure for Two Phase Flow
                    if (bValSpeQSizing && work.fluidData.fluidState == FluidState.Liquid)
                    {
                        // Only for ValSpeQ liquids: critical FL and the minimum diameter for the
                        // user's maximum liquid velocity. A valve inlet smaller than that diameter
                        // gives a warning without a case number.
                        sizeCase.criticalFL = CalcCriticalFL(sizeCase.inletPress, sizeCase.outletPress, sizeCase.vaporPress,
                            work.fluidData.critPress, work.atmPress);
                        sizeCase.maxLiquidVelocityDiameter = CalcMaxLiquidVelocityDiameter(sizeCase.flowRate,
                            work.fluidData.specGrav, work.maxUserLiquidVelocity, work.lengthUnits);
                        if (lt(GetValveSizeData(work.valveSizeId).inlet_size_in, sizeCase.maxLiquidVelocityDiameter.ConvertTo(UOM.inch).value))
                        {
                            work.msgList.AddMessage(WARN_BODY_VELOCITY_EXCEEDED, false);
                        }
                    }

                    // When the input was flow, xSizing and chokedFlow above come from whatever
                    // values work holds at that point.
                    sizeCase.xt = work.xt;

                    // Calculate Percent Open from Cv (or vice-versa)
                    if (!work.inputPctOpen) sizeCase.pctOpen = GetPctOpenFromCv(sizeCase.valveCv);
                    // Percent open maps linearly onto 90 degrees of rotation: 50 % gives 45°.
                    sizeCase.degOpen = sizeCase.pctOpen / 100.0 * 90.0;
                    if (!work.attenujet)
                    {
                        // GetValveFactors(100.0) leaves work's valve factors at the full-open
                        // values for the rest of this case.
                        GetValveFactors(100.0);
                        SizingInput actSizingInput = BuildSizingInputStruct(sizeCase, CalcType.Flow);
                        SizingOutput actSizingOutput = SizeOneCase_New(actSizingInput);
                        sizeCase.fullOpenFlow = actSizingOutput.flow;
                    }
                    else
                    {
                        // With an Air Juyector, full-open flow is found by bisection because the
                        // intermediate pressure must be solved at each trial flow.
                        sizeCase.fullOpenFlow = CalcFullOpenFlowAttenujet(sizeCase);
                    }
                    // Flow 50 against a full-open flow of 200 gives pctFlow 25.
                    sizeCase.pctFlow = sizeCase.flowRate.value / sizeCase.fullOpenFlow.value * 100.0;

                    // Calc full-open DP
                    // This should account for attenujet.
                    sizeCase.fullOpenDP = CalcFullOpenDP(sizeCase);

                    // Sigma calculations can add errors; an error stops the whole pass here, so
                    // this case is not written back and later cases are not sized.
                    if (work.fluidData.fluidState == FluidState.Liquid) DoSigmaCalcs(ref sizeCase);

                    // Inlet pressure too low if there is an error (bail before error)
                    if (work.msgList.HasErrors()) return;

                    // Calc velocities (liquid or gas) and noise levels (use compressibility.std and density.std)
                    if (work.fluidData.fluidState != FluidState.Liquid)
                    {
                        // Gas velocities use densities evaluated at outlet pressure and inlet
                        // temperature with this case's three compressibilities, in kg/m³.
                        CCalcCommon.Compressibilities comp = new CCalcCommon.Compressibilities
                        {
                            actual = sizeCase.compressibility,
                            norm = sizeCase.compressibilityNorm,
                            std = sizeCase.compressibilityStd
                        };
                        CCalcCommon.Densities density = CalcDensities(sizeCase.outletPress, work.atmPress, sizeCase.inletTemp, work.fluidData, UOM.kgm3, comp);

                        // Outlet velocity uses the valve size; downstream velocity uses the outlet
                        // pipe inside diameter.
                        sizeCase.outletVelocity = CalcGasVelocity_New(sizeCase.flowRate, sizeCase.outletPress, work.atmPress,
                            density, GetValveSizeData(work.valveSizeId).size_in);
                        sizeCase.downstreamPipeVelocity = CalcGasVelocity_New(sizeCase.flowRate, sizeCase.outletPress, work.atmPress,
                            density, work.outletPipeData.id_in);

                        // Gas noise results also carry the Mach numbers at the valve outlet and in
                        // the downstream pipe.
                        NoiseCalcOutput noiseResults = CalcNoiseLevel_New(sizeCase);
                        sizeCase.noiseLevel = noiseResults.noiseLevel;
                        sizeCase.outletMach = noiseResults.outletMach;
                        sizeCase.downstreamPipeMach = noiseResults.downstreamPipeMach;
                    }
                    else //Liquid
                    {
                        // Liquid velocity depends only on flow, diameter and specific gravity.
                        sizeCase.outletVelocity = CalcLiqVelocity(sizeCase.flowRate, GetValveSizeData(work.valveSizeId).size_in, work.fluidData.specGrav);
                        sizeCase.downstreamPipeVelocity = CalcLiqVelocity(sizeCase.flowRate, work.outletPipeData.id_in, work.fluidData.specGrav);
                        sizeCase.noiseLevel = CalcLiqNoiseLevel(sizeCase).noiseLevel;
                    }

                    //Get Sonic Diameter
                    if (bValSpeQSizing)
                    {
                        //Gas & Vapor
                        if (work.fluidData.fluidState == FluidState.Gas)
                        {
                            // For sizing purposes, use data for a density offset at outlet pressure (i.e., flowState 1 density is not iterated in FlowStateMatrix)
                            double z_out = CalcZ_New(sizeCase.outletPress, work.atmPress, sizeCase.inletTemp, work.fluidData);
                            // Outlet density is calculated with the outlet compressibility and a
                            // specific gravity of 0.0, so it depends on molecular weight alone.
                            double rho_out = CalcDensity(work.fluidData.fluidState, sizeCase.outletPress, work.atmPress,
                                sizeCase.inletTemp, work.fluidData.molWt, z_out, 0.0, UOM.kgm3).value;
                            TValue rho_offset = new TValue() { value = rho_out, uomId = (Int32)UOM.kgm3 };
                            CalcSonicDiameter(sizeCase.flowRate, sizeCase.density, sizeCase.outletPress, work.atmPress,
                                work.fluidData.specHtRatio, rho_offset, ref sizeCase.sonicDiameter, ref sizeCase.sonicDiameter3rd);
                            // Both sonic diameters are converted to the caller's length units.
                            sizeCase.sonicDiameter = sizeCase.sonicDiameter.ConvertTo(work.lengthUnits);
                            sizeCase.sonicDiameter3rd = sizeCase.sonicDiameter3rd.ConvertTo(work.lengthUnits);
                        }
                        else
                        {
                            // Every state other than Gas, including Liquid, gets a flow state
                            // instead of sonic diameters.
                            sizeCase.flowStateId = DetermineFlowState(sizeCase);
                        }                        
                    }

                    // Check for errors and warnings
                    DoErrorChecks(sizeCase);

                    // update working arry
                    work.allCaseData[i] = sizeCase;
                }
            }
        }

        /// <summary>
        /// Finds, by bisection on a copy of the case, the flow at which the valve reaches 100 %
        /// open with the Air Juyector downstream; the caller's case is not changed.
        /// </summary>
        private TValue CalcFullOpenFlowAttenujet(SizingCase sizeCase)
        {
            SizingCase sizeCaseTmp = sizeCase;

            // The intial guess is an algebraic solution that does not work
            // at low DPs across a choked orifice

            // Use a bisectional method to find flow rate & DP at 100 pctOpen
            double minFlow = sizeCaseTmp.flowRate.value;
            // minFlow starts at the case flow, which the valve can pass; maxFlow is set once a
            // flow that cannot be passed is found.
            double maxFlow = 0.0;

            // If the case is already within 0.001 of 100 % open, both loops are skipped and the
            // case flow is returned.
            if (gt(Math.Abs(100.0 - sizeCaseTmp.pctOpen), 0.001))
            {
                // Expands the flow until the required Cv turns negative, which brackets the
                // full-open flow between minFlow and maxFlow.
                while (gte(sizeCaseTmp.valveCv, 0.0))
                {
                    if (sizeCaseTmp.flowRate == sizeCase.flowRate)
                    {
                        // The first step scales flow by rated Cv over required Cv: a required Cv
                        // of 40 against a rated 100 multiplies flow by 2.5. Later steps double it.
                        sizeCaseTmp.flowRate.value *= work.valveCv / sizeCase.valveCv;
                    }
                    else
                    {
                        sizeCaseTmp.flowRate.value *= 2.0;
                    }

                    sizeCaseTmp.intPress = CalcIntPress(sizeCaseTmp, work.fluidData, work.valveSizeId, work.ajData);
                    // An unsolvable intermediate pressure is treated like a flow that cannot pass,
                    // which ends the expansion.
                    if (double.IsNaN(sizeCaseTmp.intPress.value) || gte(sizeCaseTmp.intPress.value, sizeCaseTmp.inletPress.ConvertTo(sizeCaseTmp.intPress.uomId, work.atmPress).value))
                    {
                        sizeCaseTmp.valveCv = -1.0;
                    }
                    else
                    {
                        sizeCaseTmp.valveCv = CalcReqCv(sizeCaseTmp);
                    }
                }
            }
            maxFlow = sizeCaseTmp.flowRate.value;

            // Bissect to find the C100V
            int j = 0;
            // Capped at 1000 iterations, as in CalcFullOpenDP. If the cap is reached, the last
            // midpoint's flow is returned even though it has not converged.
            while (gt(Math.Abs(100.0 - sizeCaseTmp.pctOpen), 0.001) && j <= 1000)
            {
                j++;
                // The next trial flow is the midpoint; pctOpen is only updated when the
                // intermediate pressure is solvable.
                sizeCaseTmp.flowRate.value = (minFlow + maxFlow) / 2.0;
                sizeCaseTmp.intPress = CalcIntPress(sizeCaseTmp, work.fluidData, work.valveSizeId, work.ajData);
                // Failures lower the upper bound without recomputing pctOpen, so the loop
                // continues.
                if (double.IsNaN(sizeCaseTmp.intPress.value) || sizeCaseTmp.intPress >= sizeCaseTmp.inletPress.ConvertTo(sizeCaseTmp.intPress.uomId, work.atmPress))
                {
                    maxFlow = sizeCaseTmp.flowRate.value;
                    continue;
                }

                sizeCaseTmp.valveCv = CalcReqCv(sizeCaseTmp);
                sizeCaseTmp.pctOpen = GetPctOpenFromCv(sizeCaseTmp.valveCv);
                // A negative Cv means the trial flow is too high; otherwise it is below full open
                // and becomes the new lower bound.
                if (lt(sizeCaseTmp.valveCv, 0.0))
                {
                    maxFlow = sizeCaseTmp.flowRate.value;
                }
                else
                {
                    minFlow = sizeCaseTmp.flowRate.value;
                }
            }

            // Returned in the case's flow unit, since only the value is changed.
            return sizeCaseTmp.flowRate;
        }

        /// <summary>
        /// Bisects the outlet pressure of a copy of the case until the valve is 100 % open at the
        /// case flow, then returns inlet minus that outlet value. If the case is already within
        /// 0.001 of 100 % the loop is skipped and the case's own difference is returned.
        /// </summary>
        private double CalcFullOpenDP(SizingCase sizeCase)
        {
            SizingCase sizeCaseTmp = sizeCase;

            // Use a bisectional method to find AJ DP at 100 pctOpen
            double minDP = sizeCaseTmp.inletPress.value;
            // In spite of the names, minDP is the upper outlet-pressure bound, starting at the
            // inlet value, and maxDP is the lower bound, starting at 0.0; with an inlet of 100 the
            // first trial outlet is 50.
            double maxDP = 0.0;

            int j = 0;
            while (gt(Math.Abs(100.0 - sizeCaseTmp.pctOpen), 0.001) && j <= 1000)
            {
                j++;
                sizeCaseTmp.outletPress.value = (maxDP + minDP) / 2.0;

                // With an Air Juyector, an unsolvable intermediate pressure means too little
                // pressure drop, so the upper bound moves down.
                if ( work.attenujet == true)
                {
                    sizeCaseTmp.intPress = CalcIntPress(sizeCaseTmp, work.fluidData, work.valveSizeId, work.ajData);

                    if (double.IsNaN(sizeCaseTmp.intPress.value) || sizeCaseTmp.intPress >= sizeCaseTmp.inletPress.ConvertTo(sizeCaseTmp.intPress.uomId, work.atmPress))
                    {
                        minDP = sizeCaseTmp.outletPress.value;
                        continue;
                    }
                }

                sizeCaseTmp.valveCv = CalcReqCv(sizeCaseTmp);
                sizeCaseTmp.pctOpen = GetPctOpenFromCv(sizeCaseTmp.valveCv);
                // A negative Cv means the outlet is too high to pass the flow, so the upper bound
                // comes down; otherwise the lower bound rises toward full open.
                if (lt(sizeCaseTmp.valveCv, 0.0))
                {
                    minDP = sizeCaseTmp.outletPress.value;
                }
                else
                {
                    maxDP = sizeCaseTmp.outletPress.value;
                }
            }

            return sizeCaseTmp.inletPress.value - sizeCaseTmp.outletPress.value;
        }

        /// <summary>
        /// Steps the intermediate pressure down from just below inlet in steps of 0.01 and compares
        /// the valve flow (inlet to intermediate) with the Air Juyector flow (intermediate to
        /// outlet). It stops once the valve flow is no longer below the Air Juyector flow or the
        /// pressure reaches outlet, returning the last Air Juyector flow, or 0.0 if it reached
        /// outlet.
        /// </summary>
        private TValue CalcFullOpenFlowAttenujet_Old(SizingCase sizeCase)
        {
            TValue retFlow = new TValue();
            SizingCase sizeCaseTmp = sizeCase;
            SizingInput sizeInput = new SizingInput();

            // Step the AJ intPress down to find the flow at 100 pctOpen
            TValue flow = new TValue();

            // Algebraic solution does not work at low DPs across a choked orifice
            sizeCaseTmp.intPress.Assign(sizeCaseTmp.inletPress.value - 0.01, sizeCaseTmp.inletPress.uomId);

            TValue flowSmall = new TValue();

            do
            {
                sizeInput = BuildSizingInputStruct(sizeCaseTmp, CalcType.Flow);
                sizeInput.inletPress = sizeCaseTmp.inletPress;
                sizeInput.outletPress = sizeCaseTmp.intPress;
                sizeInput.compressibility = CalcZ_New(sizeInput.inletPress, work.atmPress, sizeInput.inletTemp, work.fluidData);
                sizeInput.density.actual = CalcDensity(FluidState.Gas, sizeInput.inletPress, work.atmPress,
                    sizeInput.inletTemp, work.fluidData.molWt, sizeInput.compressibility, work.fluidData.specGrav);
                flow = SizeOneCase_New(sizeInput).flow;

                // Pipe geometry factors for the Air Juyector use its own xt, FL and Cv with the
                // valve size as both inlet and outlet diameter; fp feeds the second flow
                // calculation.
                double dSizeIdVal = GetSizeIdData(work.valveSizeId).size_in;
                double fp = 0.0, flp = 0.0, xtp = 0.0;
                CalcPipeGeometryFactors(work.ajData.xt, work.ajData.fl, work.ajData.cv,
                    dSizeIdVal, dSizeIdVal, work.outletPipeData.id_in, ref fp, ref flp, ref xtp);

                sizeInput = BuildSizingInputStruct(sizeCaseTmp, CalcType.Flow);
                sizeInput.inletPress = sizeCaseTmp.intPress;
                sizeInput.outletPress = sizeCase.outletPress;
                sizeInput.fp = fp;
                sizeInput.xt = work.ajData.xt;
                sizeInput.cv = work.ajData.cv;
                sizeInput.fl = work.ajData.fl;
                sizeInput.compressibility = CalcZ_New(sizeInput.inletPress, work.atmPress, sizeInput.inletTemp, work.fluidData);
                sizeInput.density.actual = CalcDensity(FluidState.Gas, sizeInput.inletPress, work.atmPress,
                    sizeInput.inletTemp, work.fluidData.molWt, sizeInput.compressibility, work.fluidData.specGrav);
                // The Air Juyector flow uses the intermediate pressure as its inlet and the
                // original case outlet pressure.
                flowSmall = SizeOneCase_New(sizeInput).flow;

                // The decrement happens after the flows are calculated, so the exit test below
                // sees a pressure one step under the one used for flowSmall.
                sizeCaseTmp.intPress.value -= 0.01;
            } while (sizeCaseTmp.intPress > sizeCaseTmp.outletPress && flow < flowSmall);

            if (sizeCaseTmp.intPress <= sizeCaseTmp.outletPress)
                retFlow = new TValue { value = 0.0, uomId = sizeCase.flowRate.uomId };
            else retFlow = flowSmall;

            return retFlow;
        }

        /// <summary>
        /// Calculates the AJ intermediate pressure (absolute).
        /// </summary>
        /// <param name="inletPress">TValue, Inlet pressure</param>
        /// <param name="outletPress">TValue, Outlet pressure</param>        
        /// <param name="cvv">double, Valve Cv</param>
        /// <param name="cva">double, Attenujet (AJ) Cv</param>
        /// <param name="fpv">double, Valve piping geometry factor</param>
        /// <param name="fpa">double, AJ piping geometry factor</param>
        /// <param name="fk">double, Ratio of specific heats factor</param>
        /// <param name="xtv">double, Valve pressure differential ratio factor</param>
        /// <param name="xta">double, AJ pressure differential ratio factor</param>
        /// <returns>double, Intermediate pressure</returns>
        private TValue CalcFullOpenAJIntPress(TValue inletPress, TValue outletPress, double cvv, double cva, double fpv, double fpa, double fk, double xtv, double xta)
        {
            // Solves the intermediate pressure in closed form for valve and Air Juyector in
            // series, working in kPa absolute.
            TValue intPress = new TValue();

            double Pin = inletPress.ConvertTo(UOM.kPaa, work.atmPress).value;
            double Pout = outletPress.ConvertTo(UOM.kPaa, work.atmPress).value;

            // L is the squared ratio of the geometry-corrected Cv values: cvv·fpv = 100 and
            // cva·fpa = 50 give L = 4.
            double L = Math.Pow(((cvv * fpv) / (cva * fpa)), 2.0);

            // Pint combines L, fk, xtv, xta, Pin and Pout in one expression; the result is already
            // in kPaa.
            double Pint = ((6.0 - 12.0 * fk * xtv) * L - 18.0 * Math.Pow(fk, 2.0) * Math.Pow(xta, 2.0) + 12.0 * fk * xta + 6.0 * Pout) / (6.0 + 6.0 * L / Pin);

            intPress.Assign(Pint, UOM.kPaa); // abs

            return intPress;
        }

        #endregion
    }
}

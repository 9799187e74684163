/*
 * Fills an interop-facing actuator sizing record from a shared working struct, loads valve and
 * actuator factors into that working struct, and reads cylinder and spring ids from two actuator
 * master tables. The nested structs and enums declared here carry valve, actuator and flow-sizing
 * data through the calculator, and ICVCalc exposes a COM interface over the class. One
 * VSActSizingWork value, passed by ref, is shared by the public methods and the output mapper. The
 * mapper reads the ids, torques and error code that the other methods and their helpers store in
 * it. GetVSActuatorCylinderData also shares the class's dataConn and parms fields, and it must
 * call SetParms before each GetDataTable call.
 */
using System;
using System.Collections;
using System.Data;

namespace CVCalc
{
    public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
    {
        /// <summary>
        /// Copies sizing results from work into vsData field by field, after first calling
        /// ClearVSActuatorOutputs. Any output this method leaves unwritten keeps whatever that call
        /// leaves in it. For example, when seatType is neither Metal nor Soft, the three
        /// required-torque outputs are never assigned here.
        /// </summary>
        private void ProcessValSpeQActuatorSizingOutput(VSActSizingWork work, ref ValSpeQBelnetorActuatorSizingData vsData)
        {
            ClearVSActuatorOutputs(ref vsData);
            vsData.dSupplyPressure = work.supplyPress.value;
            // The supply pressure's unit id is converted to the caller's numbering using the UOM
            // id type. The value itself is copied without unit conversion.
            vsData.iCalibrationPressureUOM = CVRIDToVSID(work.supplyPress.uomId, IDType.UOM);
            // The temperature factor is copied straight from the valve data, with no dependence on
            // seat type.
            vsData.dTempFactor = work.valve.tempFactor;

            // Seat type picks which set of valve torques is reported: Metal (18) takes the
            // metal-seat fields and Soft (19) takes the soft-seat fields. A default-initialised
            // seatType of 0 matches neither branch, so the shutoff, control and control-at-100
            // outputs are skipped.
            if (work.valve.seatType == ValveSeatType.Metal)
            {
                vsData.dTorqueShutoff = work.valve.reqTorqueShutoffMetal;
                vsData.dTorqueControl = work.valve.reqTorqueCtrlMetal;
                vsData.dTorqueControl100 = work.valve.reqTorqueCtrlMetal100;
            }
            else if (work.valve.seatType == ValveSeatType.Soft)
            {
                vsData.dTorqueShutoff = work.valve.reqTorqueShutoffSoft;
                vsData.dTorqueControl = work.valve.reqTorqueCtrlSoft;
                vsData.dTorqueControl100 = work.valve.reqTorqueCtrlSoft100;
            }

            // Both cylinders are copied the same way, whatever the actuator action. Each output
            // reports the area and torque values stored on work.actuator.cylinder1 and cylinder2
            // when this method runs.
            vsData.dCylinder1Area = work.actuator.cylinder1.area;
            vsData.dCylinder1TorqueCylinder = work.actuator.cylinder1.torqueCyl;
            vsData.dCylinder1TorqueSpringUncompressed = work.actuator.cylinder1.torqueSpringUncomp;
            vsData.dCylinder1TorqueSpringCompressed = work.actuator.cylinder1.torqueSpringComp;
            vsData.dCylinder1TorqueNet = work.actuator.cylinder1.torqueNet;
            vsData.dCylinder1TorqueRun = work.actuator.cylinder1.torqueRun;

            vsData.dCylinder2Area = work.actuator.cylinder2.area;
            vsData.dCylinder2TorqueCylinder = work.actuator.cylinder2.torqueCyl;
            vsData.dCylinder2TorqueSpringUncompressed = work.actuator.cylinder2.torqueSpringUncomp;
            vsData.dCylinder2TorqueSpringCompressed = work.actuator.cylinder2.torqueSpringComp;
            vsData.dCylinder2TorqueNet = work.actuator.cylinder2.torqueNet;
            vsData.dCylinder2TorqueRun = work.actuator.cylinder2.torqueRun;

            // Only DoubleActing forces the combined spring-plus-cylinder net torque to 0.0.
            // SingleActing takes work.actuator.torqueNet, and so does any other action value,
            // including a default 0, because it falls into the else branch.
            if (work.actuator.action == VSActuatorAction.DoubleActing)
            {
                vsData.dTorqueCylinderNetWithSpring = 0.0;
            }
            else
            {
                vsData.dTorqueCylinderNetWithSpring = work.actuator.torqueNet;
            }

            // Note the pairing here: dTorqueCylinderNet is filled from torqueCylinder, not from
            // torqueNet. torqueNet is reported only through dTorqueCylinderNetWithSpring above.
            vsData.dTorqueMaxRunning = work.actuator.torqueRun;
            vsData.dTorqueCylinderNet = work.actuator.torqueCylinder;
            vsData.dTorqueSpringUncompressed = work.actuator.torqueSpringUncomp;
            vsData.dTorqueSpringCompressed = work.actuator.torqueSpringComp;

            // The error id is copied first and then used to look up its message text, so the
            // message always matches the id stored in vsData.
            vsData.iErrorID = work.errorCode;
            vsData.sErrorMessage = GetErrorMsgFromID(vsData.iErrorID);
        }

        /// <summary>
        /// Loads sizing factors into the caller's work struct in place. Valve data is always
        /// reloaded. Actuator data is loaded only when a model is chosen, and the action is derived
        /// from the model before the actuator loader runs.
        /// </summary>
        public void GetVSActuatorSizingFactors(ref VSActSizingWork work)
        {
            // The loader's returned struct replaces work.valve as a whole, so the result holds
            // only what LoadVSActSizingValveData puts in it.
            work.valve = LoadVSActSizingValveData(work.valve);
            // A model of VSActuatorModel.None (0) means no actuator is chosen, so a
            // default-initialised work struct skips the actuator lookup entirely.
            if (work.actuator.model != VSActuatorModel.None)
            {
                // The action is set on work.actuator before that struct is passed to
                // LoadVSActuatorData. The copy the loader receives already carries the action, and
                // the returned struct replaces the whole actuator.
                work.actuator.action = GetVSActuatorAction(work.actuator.model);
                work.actuator = LoadVSActuatorData(work.actuator);
            }
        }

        /// <summary>
        /// Resolves the actuator's cylinder ids from work.actuator.sizeId and its four spring ids
        /// from work.actuator.springId, each with its own single-row lookup. Both queries run
        /// before any result is read. Only the first row of each result is used.
        /// </summary>
        public void GetVSActuatorCylinderData(ref VSActSizingWork work)
        {
            // The "?" placeholder is positional and is bound from the parms field. SetParms must
            // therefore run immediately before each GetDataTable call, or a query would reuse the
            // previous query's parameter.
            string sql = "SELECT CYLINDER1_SIZE_ID AS CYL1, CYLINDER2_SIZE_ID AS CYL2 FROM BELNETOR_ACTUATOR_SIZE_M WHERE BELNETOR_ACTUATOR_SIZE_ID = ?";
            SetParms(new object[] { work.actuator.sizeId });
            DataTable dtCylSize = GetDataTable(dataConn, sql, parms);

            sql = "SELECT CYLINDER1_SPRING1_ID AS CYL1_SPR1, CYLINDER1_SPRING2_ID AS CYL1_SPR2, CYLINDER2_SPRING1_ID AS CYL2_SPR1, CYLINDER2_SPRING2_ID AS CYL2_SPR2 FROM BELNETOR_ACTUATOR_SPRING_M WHERE BELNETOR_ACTUATOR_SPRING_ID = ?";
            SetParms(new object[] { work.actuator.springId });
            DataTable dtSpringSize = GetDataTable(dataConn, sql, parms);

            try
            {
                // If the size lookup returns no row, nothing in work changes. That holds even when
                // the spring lookup found a row, because spring ids are only read inside this
                // branch.
                if (dtCylSize != null && dtCylSize.Rows.Count > 0)
                {
                    DataRow cylSizeData = dtCylSize.Rows[0];
                    // Column aliases CYL1 and CYL2 from the SELECT are how the values are
                    // addressed here. Renaming an alias in the SQL would require the same change
                    // on these lines.
                    work.actuator.cylinder1.id = ConvertToInt32(cylSizeData["CYL1"]);
                    work.actuator.cylinder2.id = ConvertToInt32(cylSizeData["CYL2"]);

                    // Spring ids are filled only when both lookups return a row. With a size row
                    // but no spring row, the cylinder ids are updated and the spring ids keep
                    // their earlier values.
                    if (dtSpringSize != null && dtSpringSize.Rows.Count > 0)
                    {
                        DataRow springData = dtSpringSize.Rows[0];

                        work.actuator.cylinder1.spring1.id = ConvertToInt32(springData["CYL1_SPR1"]);
                        work.actuator.cylinder1.spring2.id = ConvertToInt32(springData["CYL1_SPR2"]);
                        work.actuator.cylinder2.spring1.id = ConvertToInt32(springData["CYL2_SPR1"]);
                        work.actuator.cylinder2.spring2.id = ConvertToInt32(springData["CYL2_SPR2"]);
                    }
                }
            }
            finally
            {
                // Both tables are disposed in finally, so they are released whether or not the row
                // reads throw.
                if (dtSpringSize != null) dtSpringSize.Dispose();
                if (dtCylSize != null) dtCylSize.Dispose();
            }
        }
        #region "ICVCalc Methods"
        /// <summary>
        /// Explicit interface implementation, so this method is reachable only through an ICVCalc
        /// reference; it simply forwards the path to the base class.
        /// </summary>
        void ICVCalc.SetDataSource(string sourceFile)
        {
            base.SetDataSource(sourceFile);
        }
        #endregion

        #region "Data Structures"
        /// <summary>
        /// Five torque values, each carrying its own unit as a TValue. Because this is a struct,
        /// calling ConvertTo or AssignUOM on a copy, such as one read out of a collection, changes
        /// only that copy.
        /// </summary>
        public struct ValveTorques
        {
            public TValue run;
            public TValue bto;
            public TValue eto;
            public TValue btc;
            public TValue etc;

            /// <summary>
            /// Each field is replaced by the value TValue.ConvertTo returns, so all five end up in
            /// newUom. The assignment back is needed; without it the converted results would be
            /// discarded.
            /// </summary>
            public void ConvertTo(UOM newUom)
            {
                run = run.ConvertTo(newUom);
                bto = bto.ConvertTo(newUom);
                eto = eto.ConvertTo(newUom);
                btc = btc.ConvertTo(newUom);
                etc = etc.ConvertTo(newUom);
            }

            /// <summary>
            /// Unlike ConvertTo, this only relabels the unit id on all five fields and leaves the
            /// numbers unchanged. For example, a run value of 50 stays 50 under the new unit.
            /// </summary>
            public void AssignUOM(UOM uomIn)
            {
                run.uomId = (int)uomIn;
                bto.uomId = (int)uomIn;
                eto.uomId = (int)uomIn;
                btc.uomId = (int)uomIn;
                etc.uomId = (int)uomIn;
            }
        }

        /// <summary>
        /// Members run from 1 to 16 with no 0 member, so a default-initialised ActuatorSeries field
        /// holds a value that names no series.
        /// </summary>
        public enum ActuatorSeries : int
        {
            RSD_AC = 1,
            RSD_B = 2,
            RSD_C = 3,
            RSD_30 = 4,
            RSD_40 = 5,
            RSD_60 = 6,
            LD_D = 7,
            LD_R = 8,
            LPSR_D = 9,
            LPSR_R = 10,
            LPDA = 11,
            RPDA = 12,
            RPSR = 13,
            SYDA = 14,
            SYSR = 15,
            BASIC = 16,
        }

        /// <summary>
        /// Input for actuator sizing. The two safety factors are plain doubles, while pressures and
        /// temperature carry their units as TValue.
        /// </summary>
        public struct ActuatorSizingInput
        {
            public ValveSeries valveSeries;
            public TrimType trimType;
            public int valveSizeId;
            public int ratingClassId;
            public ActuatorSeries actSeries;
            public FailPosition failPosition;
            public double shutoffSafetyFactor;
            public double controlSafetyFactor;
            public TValue maxDP;
            public TValue temp;
            public TValue supplyPress;
            public TValue atmPress;
            public ActuatorType actType;
            public bool surgeDesign;
        }

        /// <summary>
        /// Sizing results are returned as strings, not numbers or ids.
        /// </summary>
        public struct ActuatorSizingOutput
        {
            public string modelNumber;
            public string bore;
            public string stroke;
            public string spring;
        }

        /// <summary>
        /// None is 5, not 0, so a default-initialised ActuatorType is not None.
        /// </summary>
        public enum ActuatorType : int
        {
            SpringReturnDiaphragm = 1,
            SpringReturnPiston = 2,
            DoubleActingPiston = 3,
            MotorOperated = 4,
            None = 5,
            SpringReturnFailClosed = 6,
            SpringReturnFailOpen = 7,
        }

        public struct AttenujetData
        {
            public double cv;
            public double xt;
            public double fl;
            public double fd;
        }

        /// <summary>
        /// These numbers do not line up with VSCalcType: 3 is DP here but P1 there, and 4 is
        /// FlowFunction here but P2 there.
        /// </summary>
        public enum CalcType : int
        {
            Cv = 1,
            Flow = 2,
            DP = 3,
            FlowFunction = 4,
        }

        /// <summary>
        /// Working state for a flow sizing run, including many lookup tables. Since this is a
        /// struct holding DataTable and ArrayList references, copying it copies the references.
        /// Every copy therefore shares the same tables and case list.
        /// </summary>
        public struct CalcWork
        {
            public ValveSeries valveSeries;
            public TrimType trimType;
            public int valveSizeId;
            public int bodyMatId;
            public int ratingClassId;
            public int currentCase;
            public int iecTrimTypeId;
            public int vsCalcTypeId;
            public FluidData fluidData;
            public PipeData inletPipeData;
            public PipeData outletPipeData;
            public UOM lengthUnits;
            public TValue atmPress;
            public TValue buriedDepth;
            public TValue pressStd;
            public TValue pressNorm;
            public TValue tempStd;
            public TValue tempNorm;
            public bool defaultCompViscFlag;
            public bool inputDeltaP;
            public bool chokedFlow;
            public bool attenujet;
            public bool inputPctOpen;
            public UOM velUnits;
            public TValue maxUserNoiseLevel;
            public TValue maxUserLiquidVelocity;
            public double cvOversizeFactor;
            /// <summary>
            /// An untyped ArrayList, so elements come back as object and must be cast when read.
            /// </summary>
            public ArrayList allCaseData;
            public double c1;
            public double cv;
            public double xt;
            public double valveFL;
            public double valveFd;
            public double xtp;
            public double fp;
            public double flp;
            public double xSizing;
            public double valveCv;
            public double overallCv;
            public double pipeNoiseFactor;
            public AttenujetData ajData;
            public CalcMessageList msgList;
            public DataTable dtFreqData;
            public DataTable dtActSpringData;
            public DataTable dtActuatorData;
            public DataTable dtStrokeCodeVals;
            public DataTable dtValveSizes;
            public DataTable dtLimits;
            public DataTable dtBGNoiseFactors;
            public DataTable dtFLData;
            public DataTable dtFdData;
            public DataTable dtXtData;
            public DataTable dtCvData;
            public DataTable dtNoiseConstants;
            public DataTable dtNoiseCurveData;
            public DataTable dtSigmaData;
            public DataTable dtSigmaRefData;
            public DataTable dtXfzData;
            public DataTable dtAetaData;
            public DataTable dtAJData;
            public DataTable dtYPlotData;
            public DataTable dtHolesPerCvData;
            public DataTable dtD0Data;
            public DataTable dtFluidData;
        }

        /// <summary>
        /// NotApplicable is 0, so a default FailPosition means not applicable. The numbers differ
        /// from VSFailPosition: Open is 1 here but 2 there, so converting between the two needs a
        /// mapping, not a cast.
        /// </summary>
        public enum FailPosition : int
        {
            NotApplicable = 0,
            Open = 1,
            Close = 2,
        }

        /// <summary>
        /// Numbered from 1, so a default 0 is neither Critical nor Subcritical.
        /// </summary>
        public enum FlowType : int
        {
            Critical = 1,
            Subcritical = 2,
        }

        /// <summary>
        /// Results of a noise calculation. The level carries its unit as a TValue; the regime is a
        /// bare int and the Mach numbers are plain doubles.
        /// </summary>
        public struct NoiseCalcOutput
        {
            public TValue noiseLevel;
            public int noiseRegime;
            public double outletMach;
            public double downstreamPipeMach;
        }

        public struct NoiseData
        {
            public double pctOpen;
            public double fl;
            public double fd;
            public double an;
            public double st;
            public double rw;
            public double beta;
            public double xfz;
        }

        /// <summary>
        /// Inputs and results for one operating case. A default-initialised case has valid set to
        /// false.
        /// </summary>
        public struct SizingCase
        {
            public bool valid;
            public TValue inletPress;
            public TValue outletPress;
            public TValue intPress;
            public TValue flowRate;
            public TValue inletTemp;
            public TValue viscosity;
            public TValue vaporPress;
            public Densities density;
            public double deltaP;
            public double compressibility;
            public double compressibilityStd;
            public double compressibilityNorm;
            public double cvTotal;
            public double fpCvTotal;
            public double degOpen;
            public double pctOpen;
            public double pctFlow;
            public double fullOpenDP;
            public double outletMach;
            public double downstreamPipeMach;
            public double sigmaService;
            public double sigmaRecommended;
            public double serviceFL;
            public double valveCv;
            public double attenujetCv;
            public double xSizing;
            public bool chokedFlow;
            public double valveFL;
            public double valveFd;
            public double reducerCv;
            public double increaserCv;
            public TValue fullOpenFlow;
            public TValue noiseLevel;
            public TValue outletVelocity;
            public TValue downstreamPipeVelocity;
            public TValue sonicDiameter;
            public TValue sonicDiameter3rd;
            public double criticalFL;
            public TValue maxLiquidVelocityDiameter;
            /// <summary>
            /// Held as a plain int, not as one of the flow-state enums declared here.
            /// </summary>
            public int flowStateId;
            public double xt;
        }

        /// <summary>
        /// Holds the same valve, pipe, fluid and user-limit fields as CalcWork but none of its
        /// lookup tables. It adds rated Cv values and a separate default-vapor-pressure flag.
        /// </summary>
        public struct SizingData
        {
            public ValveSeries valveSeries;
            public TrimType trimType;
            public int valveSizeId;
            public int bodyMatId;
            public int ratingClassId;
            public int iecTrimTypeId;
            public int vsCalcTypeId;
            public FluidData fluidData;
            public PipeData inletPipeData;
            public PipeData outletPipeData;
            public UOM lengthUnits;
            public TValue atmPress;
            public TValue buriedDepth;
            public bool defaultCompViscFlag;
            public bool defaultVaporPressFlag;
            public bool inputDeltaP;
            public bool attenujet;
            public bool inputPctOpen;
            public UOM velUnits;
            public TValue maxUserNoiseLevel;
            public TValue maxUserLiquidVelocity;
            public double cvOversizeFactor;
            public ArrayList caseData;
            public double overallCv;
            public double valveRatedCv;
            public double attenujetRatedCv;
        }

        /// <summary>
        /// Input to a single sizing calculation. calcType picks which quantity is solved for; the
        /// other values are given as inputs.
        /// </summary>
        public struct SizingInput
        {
            public CalcType calcType;
            public bool defaultCompViscFlag;
            public bool inputDeltaP;
            public TValue inletPress;
            public TValue outletPress;
            public TValue atmPress;
            public TValue flowRate;
            public TValue inletTemp;
            public TValue viscosity;
            public TValue vaporPress;
            public Densities density;
            public double deltaP;
            public double specGrav;
            public double compressibility;
            public double c1;
            public double cv;
            public double xt;
            public double fl;
            public double fp;
        }

        /// <summary>
        /// Results of a single sizing calculation. Unit-bearing results are TValue; ratios and
        /// percentages are plain doubles.
        /// </summary>
        public struct SizingOutput
        {
            public bool chokedFlow;
            public double reqCv;
            public double cvTotal;
            public double fpCvTotal;
            public double degOpen;
            public double pctOpen;
            public double pctFlow;
            public double outletMach;
            public double downstreamPipeMach;
            public double sigmaService;
            public double sigmaRecommended;
            public double compressibility;
            public double dP;
            public double xSizing;
            public double flowFunctionVal;
            public TValue flow;
            public TValue noiseLevel;
            public TValue outletVelocity;
            public TValue downstreamPipeVelocity;
            public TValue viscosity;
            public TValue vaporPress;
        }

        /// <summary>
        /// Values start at 100 and are not in name order: QTCV_T3 is 114, QTCV_T4 is 112, Any is
        /// 113, and 111 is unused. Compare members directly rather than relying on ranges or
        /// arithmetic.
        /// </summary>
        public enum TrimType : int
        {
            EqualPct = 100,
            Linear = 101,
            OneStage_EqualPct_LowNoise = 102,
            OneStage_Linear_LowNoise = 103,
            TwoStage_EqualPct_LowNoise = 104,
            TwoStage_Linear_LowNoise = 105,
            ThreeStage_EqualPct_LowNoise = 106,
            ThreeStage_Linear_LowNoise = 107,
            FPCV_T0 = 108,
            QTCV_T1 = 109,
            QTCV_T2 = 110,
            QTCV_T3 = 114,
            QTCV_T4 = 112,
            Any = 113,
        }

        /// <summary>
        /// One actuator cylinder with two springs. id and the spring ids are filled by
        /// GetVSActuatorCylinderData; area and the torque fields are copied to output by
        /// ProcessValSpeQActuatorSizingOutput.
        /// </summary>
        public struct VSActCylinder
        {
            public int id;
            public string description;
            public double bore;
            public double stroke;
            public VSActSpring spring1;
            public VSActSpring spring2;
            public double area;
            public double torqueCyl;
            public double torqueSpringUncomp;
            public double torqueSpringComp;
            public double torqueNet;
            public double torqueRun;
        }

        /// <summary>
        /// Valve inputs and factors for actuator sizing. seatType decides which pair of metal or
        /// soft required torques the output mapper reports.
        /// </summary>
        public struct VSActSizingValveData
        {
            public ValveSupplier supplier;
            public int valveSizeId;
            public int ratingClassId;
            public ValveSeatType seatType;
            public FailPosition failPosition;
            public double pressFactor;
            public double constFactor;
            public double softSeatFactor;
            public double metalSeatFactor;
            public double shaftDiameter;
            public double tempFactor;
            public double reqTorqueCtrlMetal;
            public double reqTorqueCtrlMetal100;
            public double reqTorqueCtrlSoft;
            public double reqTorqueCtrlSoft100;
            public double reqTorqueShutoffMetal;
            public double reqTorqueShutoffSoft;
        }

        /// <summary>
        /// The one struct passed by ref through the actuator sizing methods. errorCode is what the
        /// output mapper reports as iErrorID and resolves to a message.
        /// </summary>
        public struct VSActSizingWork
        {
            public TValue supplyPress;
            public TValue atmPress;
            public TValue temperature;
            public TValue controlPressureDrop;
            public TValue shutoffPressureDrop;
            public double controlTorqueSafetyFactor;
            public double shutoffTorqueSafetyFactor;
            public double auxSafetyFactor;
            public VSActSizingValveData valve;
            public VSActuator actuator;
            public int errorCode;
        }

        /// <summary>
        /// One spring's id, description, deflection and rate.
        /// </summary>
        public struct VSActSpring
        {
            public int id;
            public string description;
            public double deflection;
            public double rate;
        }

        /// <summary>
        /// model decides whether actuator data is loaded at all, and action is derived from it. The
        /// cylinder data sits in cylinder1 and cylinder2 alongside whole-actuator torques.
        /// </summary>
        public struct VSActuator
        {
            public VSActuatorModel model;
            public int sizeId;
            public int springId;
            public VSActuatorAction action;
            public VSActCylinder cylinder1;
            public VSActCylinder cylinder2;
            public double torqueNet;
            public double torqueRun;
            public double torqueCylinder;
            public double torqueSpringUncomp;
            public double torqueSpringComp;
        }

        /// <summary>
        /// Values are 2 and 3 with no 0 member. A default action therefore matches neither, and the
        /// output mapper treats it like SingleActing.
        /// </summary>
        public enum VSActuatorAction : int
        {
            SingleActing = 2,
            DoubleActing = 3,
        }

        /// <summary>
        /// The nonzero values are fixed ids, not a sequence; only None at 0 has special meaning in
        /// GetVSActuatorSizingFactors.
        /// </summary>
        public enum VSActuatorModel : int
        {
            None = 0,
            RPSR = 41,
            RPDA = 42,
        }

        public enum VSCalcType : int
        {
            Cv = 1,
            Flow = 2,
            P1 = 3,
            P2 = 4,
        }

        /// <summary>
        /// Closed is 1 and Open is 2, the reverse of FailPosition's numbering.
        /// </summary>
        public enum VSFailPosition : int
        {
            Closed = 1,
            Open = 2,
        }

        /// <summary>
        /// Numbered from 1, so a default 0 names no state.
        /// </summary>
        public enum VSFlowState : int
        {
            Subcritical = 1,
            Cavitation = 2,
            Flashing = 3,
            Incipient = 4,
            Laminar = 5,
            Transitional = 6,
            SigmaOK = 7,
            SeeSigma = 8,
        }

        /// <summary>
        /// Numbers are not in name order: QTCV_T3 is 138 and QTCV_T4 is 137, while the _AJ members
        /// run 139 to 142 in name order.
        /// </summary>
        public enum VSTrimType : int
        {
            FPCV_TO = 134,
            QTCV_T1 = 135,
            QTCV_T2 = 136,
            QTCV_T3 = 138,
            QTCV_T4 = 137,
            QTCV_T1_AJ = 139,
            QTCV_T2_AJ = 140,
            QTCV_T3_AJ = 141,
            QTCV_T4_AJ = 142,
        }

        public enum VSValveModel : int
        {
            TBall_D = 77,
            TBall_G = 78,
            TBall_T = 79,
        }

        /// <summary>
        /// Flat interop record for actuator sizing, built from ints, doubles and one BStr string so
        /// it can cross a COM boundary by ref. UOM fields hold ids in the caller's numbering, as
        /// converted by CVRIDToVSID in the output mapper.
        /// </summary>
        public struct ValSpeQBelnetorActuatorSizingData
        {
            public int iValveSupplierID;
            public int iValveSizeID;
            public int iRatingClassID;
            public int iSeatTypeID;
            public int iAirActionID;
            public int iActuatorModelID;
            public int iActuatorSizeID;
            public int iActuatorSpringID;
            public int iPressureUOM;
            public int iTempUOM;
            public int iAtmPressureUOM;
            public int iCalibrationPressureUOM;
            public double dSupplyPressure;
            public double dAtmPressure;
            public double dTemperature;
            public double dMinInletPressure;
            public double dControlPressureDrop;
            public double dShutoffPressureDrop;
            public double dControlTorqueSafetyFactor;
            public double dShutoffTorqueSafetyFactor;
            public double dAuxiliarySafetyFactor;
            public double dTorqueShutoff;
            public double dTorqueControl;
            public double dTorqueControl100;
            public double dTempFactor;
            public double dTorqueSpringCompressed;
            public double dTorqueSpringUncompressed;
            public double dTorqueMaxRunning;
            public double dTorqueCylinderNet;
            public double dTorqueCylinderNetWithSpring;
            public double dCylinder1Area;
            public double dCylinder1TorqueCylinder;
            public double dCylinder1TorqueSpringUncompressed;
            public double dCylinder1TorqueSpringCompressed;
            public double dCylinder1TorqueNet;
            public double dCylinder1TorqueRun;
            public double dCylinder2Area;
            public double dCylinder2TorqueCylinder;
            public double dCylinder2TorqueSpringUncompressed;
            public double dCylinder2TorqueSpringCompressed;
            public double dCylinder2TorqueNet;
            public double dCylinder2TorqueRun;
            public double dDynamicResponsePercent;
            public int iErrorID;
            /// <summary>
            /// Marshals the message as a COM BSTR when the struct crosses to unmanaged code.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string sErrorMessage;
        }

        /// <summary>
        /// Flat interop record for valve sizing, passed by ref through ICVCalc. It carries pipe and
        /// valve ids, process conditions, fluid properties, unit ids and results together.
        /// iEnterPressureDrop is an int flag rather than a bool.
        /// </summary>
        public struct ValSpeQBelnetorSizingData
        {
            public int iInletPipeSizeID;
            public int iInletPipeScheduleID;
            public double dInletPipeOD;
            public double dInletPipeWall;
            public int iOutletPipeSizeID;
            public int iOutletPipeScheduleID;
            public double dOutletPipeOD;
            public double dOutletPipeWall;
            public int iValveModelID;
            public int iTrimTypeID;
            public int iValveInletSizeID;
            public double dValveInletSize;
            public int iValveOutletSizeID;
            public double dValveOutletSize;
            public int iValveSizeID;
            public double dFlowRate;
            public double dInletPressure;
            public double dOutletPressure;
            public double dPressureDrop;
            public double dInletTemp;
            public double dVaporPressure;
            public double dBuriedDepth;
            public double dAtmPressure;
            public int iEnterPressureDrop;
            public int iCalcTypeID;
            public int iFluidTypeID;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string sFluidName;
            public double dZ;
            public double dMW;
            public double dk;
            public double dCritPress;
            public double dCritTemp;
            public double dViscosity;
            public double dGf;
            public double dFb;
            public double dMaxUserNoiseLevel;
            public double dMaxUserLiquidVelocity;
            public double dCvOversizeFactor;
            public int iFlowUOM;
            public int iPressureUOM;
            public int iTempUOM;
            public int iVelocityUOM;
            public int iDepthUOM;
            public int iViscosityUOM;
            public int iPipeValveSizeUOM;
            public int iAtmPressureUOM;
            public double dValveRatedCv;
            public double dAttenujetRatedCv;
            public double dOverallRatedCv;
            public double dRequiredCvTotal;
            public double dDegreesOpen;
            public double dPctOpen;
            public double dPctFlow;
            public double dFullOpenFlow;
            public double dNoiseLevelDBA;
            public double dOutletVelocity;
            public double dDownstreamVelocity;
            public double dOutletMach;
            public double dDownstreamMach;
            public double dSigmaService;
            public double dSigmaRecommended;
            public double dFL;
            public double dCriticalFL;
            public double dSonicDiameter;
            public double dSonicDiameter3rd;
            public double dMaxLiquidVelocityDiameter;
            public double dXt;
            public double dFullOpenDP;
            public int iFlowStateID;
            public int iErrorID;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            public string sErrorMessage;
        }

        /// <summary>
        /// Values 18 and 19 with no 0 member. A default seat type selects neither torque set in the
        /// output mapper.
        /// </summary>
        public enum ValveSeatType : int
        {
            Metal = 18,
            Soft = 19,
        }

        /// <summary>
        /// Numbered 1 to 18 with no 0 member, so a default-initialised ValveSeries names no series.
        /// </summary>
        public enum ValveSeries : int
        {
            TBall = 1,
            V0_35K = 2,
            V0_36K = 3,
            _41005 = 4,
            CVET = 5,
            CVEZ = 6,
            Series_45 = 7,
            Camflex_35K = 8,
            AT_82_Series = 9,
            AT_88_Series = 10,
            AT_92_30_Series = 11,
            AT_92_60_Series = 12,
            C5 = 13,
            Cavitrol = 14,
            DirectSprung = 15,
            ESII = 16,
            V150_300 = 17,
            V260_160 = 18,
        }

        /// <summary>
        /// Numbered from 1, so a default 0 names no supplier.
        /// </summary>
        public enum ValveSupplier : int
        {
            Delta = 1,
            Grove = 2,
            TK = 3,
        }
        #endregion
    }
    #region "Interfaces"
    /// <summary>
    /// The fixed Guid gives the interface a stable COM identity, so it must stay unchanged for
    /// existing callers to bind.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1729CC9C-C692-4655-9D08-9A485CDDC3F3")]
    internal interface ICVCalc
    {
        void SetDataSource(string sourceFile);
        /// <summary>
        /// Both sizing entry points take the interop record by ref, so results are written back
        /// into the caller's struct, and each returns an int.
        /// </summary>
        int ValSpeQBelnetorSizing(ref CCVCalc.ValSpeQBelnetorSizingData vsSizingData);
        int ValSpeQBelnetorSizing_Test(ref CCVCalc.ValSpeQBelnetorSizingData vsSizingData);
    }
    #endregion
}

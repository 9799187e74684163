/*
 * Provides the calculation helpers for valve sizing and for actuator torque sizing. The
 * valve-sizing helpers compute sonic and velocity-limited diameters, the FL and Fb factors, a
 * flow-state classification, and densities at actual, standard and normal conditions. The actuator
 * path has a fixed order. ProcessValSpeQActuatorSizingInput builds a VSActSizingWork from the raw
 * input and fills in default pressures. VSActuatorSizing then computes the valve's required
 * torques, the actuator torques summed over one or two cylinders, and finally a warning code. Each
 * database lookup calls SetParms first, and the next GetScalar or GetDataTable call on dataConn
 * passes the resulting parms.
 */
using System;
using CalcCommon;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using static CalcCommon.CCalcCommon;
namespace CVCalc
{
	public partial class CCVCalc : CalcCommon.CCalcCommon, ICVCalc
	{

		/// <summary>
		/// Converts flow to scfd, outlet pressure to psia and density to lb/ft3, computes the
		/// diameter in inches, and writes both results into the caller's ref values through Assign.
		/// </summary>
		private void CalcSonicDiameter(TValue flowRate, Densities densities, TValue outletPress, TValue atmPress, double k, TValue outletDensity, ref TValue sonicDiam, ref TValue sonicDiam3rd)
		{
			double flowScfd = flowRate.ConvertTo(UOM.scfd, densities, FluidState.Gas).value;
			double p2 = outletPress.ConvertTo(UOM.psia, atmPress).value;
			double rho2 = outletDensity.ConvertTo(UOM.lbft3).value;

			// Example: 10000 scfd, p2 = 100 psia, k = 1.3, rho2 = 0.5 lb/ft3 gives √(10000/√65) ≈ 35.22,
			// times 1.05 ≈ 36.98 in.
			double diam = 1.05 * Math.Sqrt(flowScfd / Math.Sqrt(p2 * k * rho2));
			// The second result is the first scaled by 1.732; the example's 36.98 in becomes about
			// 64.05 in.
			double diam3rd = 1.732 * diam;
			sonicDiam.Assign(diam, UOM.inch);
			sonicDiam3rd.Assign(diam3rd, UOM.inch);
		}

		/// <summary>
		/// Returns 0 when the lookup yields null. The unboxing cast expects the column value to
		/// come back as an Int32.
		/// </summary>
		private int GetIECTrimType(int vsTrimTypeId)
		{
			string sql = "SELECT IEC_ID FROM TRIMTYPE_M WHERE TRIM_TYPE_ID = ?";
			SetParms(new object[] { vsTrimTypeId });
			return (int)(GetScalar(dataConn, sql, parms) ?? 0);
		}

		/// <summary>
		/// A zero input falls back to 1 for a single-component liquid or 0.4 otherwise. IEC trim
		/// types 3 and 4 then override any value, including a nonzero input. Example: fbIn 0.7,
		/// trim 3, "Water" gives 0.4.
		/// </summary>
		private double CalcFb_ValSpeQ(double fbIn, string fluidName, int iecTrimTypeId)
		{
			double fb = fbIn;
			if (eq(fb, 0))
			{
				fb = IsSingleComponentLiquid_ValSpeQ(fluidName) ? 1 : .4;
			}

			if (iecTrimTypeId == 3 || iecTrimTypeId == 4)
			{
				fb = IsSingleComponentLiquid_ValSpeQ(fluidName) ? .4 : .16;
			}

			return fb;

		}

		//check from given list
		private bool IsSingleComponentLiquid_ValSpeQ(string fluidName)
		{
			foreach (string value in new List<string> { "AMMONIA", "NH3", "WATER", "H2O", "H20", "COND" })
			{
				if (fluidName.ToUpper().Contains(value))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Converts all four pressures to psia against work.atmPress. Returns 0 when vapor pressure
		/// is at or above outlet pressure. Otherwise it computes √((p1−p2)/(p1−FF·pv)), where FF =
		/// 0.96 − 0.28·√(pv/pc). Example: p1 100, p2 60, pv 10, pc 3200 give FF ≈ 0.9444, so
		/// √(40/90.56) ≈ 0.665.
		/// </summary>
		private double CalcCriticalFL(TValue inletPress, TValue outletPress, TValue vaporPress, TValue critPress, TValue atmPress)
		{
			double p1 = inletPress.ConvertTo(UOM.psia, work.atmPress).value;
			double p2 = outletPress.ConvertTo(UOM.psia, work.atmPress).value;
			double pv = vaporPress.ConvertTo(UOM.psia, work.atmPress).value;
			double pc = critPress.ConvertTo(UOM.psia, work.atmPress).value;

			double rtnFL = 0;
			if (gte(pv, p2))
			{
				return rtnFL;
			}
			rtnFL = Math.Sqrt((p1 - p2) / (p1 - (.96 - (.28 * Math.Sqrt(pv / pc))) * pv));
			return rtnFL;

		}

		/// <summary>
		/// Converts flow to m3/h using the specific gravity and velocity to m/s. Computes the
		/// diameter in mm, then returns it converted to outputUnits.
		/// </summary>
		private TValue CalcMaxLiquidVelocityDiameter(TValue flowRate, double specGrav, TValue maxVelocity, UOM outputUnits)
		{
			TValue rtnVal = new TValue();
			double q = flowRate.ConvertTo(UOM.m3PerHr, specGrav, false).value;
			double maxV = maxVelocity.ConvertTo(UOM.ms).value;

			// Example: 100 m3/h at 25 m/s gives 18.8·√4 = 37.6 mm before conversion to the output
			// units.
			double Db = 18.8 * Math.Sqrt(q / maxV);
			rtnVal.Assign(Db, UOM.mm);
			rtnVal = rtnVal.ConvertTo(outputUnits);
			return rtnVal;
		}

		/// <summary>
		/// Pressures come from the sizing case and critical pressure from work.fluidData. FL and
		/// Xfz are read at the case's percent open.
		/// </summary>
		private int DetermineFlowState(SizingCase sizeCase)
		{
			int rtnState = 0;
			double p1 = sizeCase.inletPress.ConvertTo(UOM.psia, work.atmPress).value;
			double p2 = sizeCase.outletPress.ConvertTo(UOM.psia, work.atmPress).value;
			double pv = sizeCase.vaporPress.ConvertTo(UOM.psia, work.atmPress).value;
			double pc = work.fluidData.critPress.ConvertTo(UOM.psia, work.atmPress).value;


			double FL = GetValveFL(sizeCase.pctOpen);
			double Xfz = GetValveXfz(sizeCase.pctOpen);

			double dP = p1 - p2;
			// Choked pressure drop is FL²·(p1 − FF·pv). Example: p1 100, pv 10, pc 3200, FL 0.9
			// give 0.81·90.56 ≈ 73.35 psi.
			double chokedPress = (p1 - (.96 - .28 * Math.Sqrt(pv / pc)) * pv) * Math.Pow(FL, 2);
			double Xf = dP / (p1 - pv);

			// Flashing is tested first, so an outlet at or below vapor pressure is never reported
			// as cavitation.
			if (lte(p2, pv))
			{
				rtnState = (int)VSFlowState.Flashing;
			}
			else if (gt(dP, chokedPress))
			{
				rtnState = (int)VSFlowState.Cavitation;
			}
			else
			{
				rtnState = (int)VSFlowState.Subcritical;
				// Here dP is at most the choked drop, so Xf alone decides. With p2 60, Xf = 40/90
				// ≈ 0.44, which is incipient when Xfz is 0.4.
				if (gte(Xf, Xfz) && lt(dP, chokedPress))
				{
					rtnState = (int)VSFlowState.Incipient;
				}
				else if (lt(Xf, Xfz))
				{
					rtnState = (int)VSFlowState.Subcritical;
				}
				else if (gt(dP, chokedPress))
				{
					rtnState = (int)VSFlowState.Cavitation;
				}
			}
			// Choked and incipient cavitation results are reclassified by sigma: recommended at or
			// below service sigma means no damage expected.
			if (rtnState == (int)VSFlowState.Cavitation || rtnState == (int)VSFlowState.Incipient)
			{
				if (lte(sizeCase.sigmaRecommended, sizeCase.sigmaService))
				{
					rtnState = (int)VSFlowState.SigmaOK;  // Cavitation without damage
				}
				else
				{
					rtnState = (int)VSFlowState.SeeSigma;  // Possible cavitation damage
				}
			}

			return rtnState;
		}

		/// <summary>
		/// Compressibilities are computed only when cmp.actual ≤ 0, which includes the default
		/// argument. A caller-supplied cmp with a positive actual value is used as given for the
		/// standard and normal densities too. Standard and normal densities use the reference
		/// pressures and temperatures held in work.
		/// </summary>
		private Densities CalcDensities(TValue pressure, TValue atmPress, TValue temp, FluidData fluidData, UOM uomOut = UOM.kgm3, Compressibilities cmp = default(Compressibilities))
		{
			Densities den = new Densities();
			if (lte(cmp.actual, 0))
			{
				cmp = CalcCompressibilities(pressure, atmPress, temp, fluidData);
			}
			den.actual = CalcDensity(fluidData.fluidState, pressure, atmPress, temp, fluidData.molWt, cmp.actual, fluidData.specGrav, uomOut);
			den.std = CalcDensity(fluidData.fluidState, work.pressStd, atmPress, work.tempStd, fluidData.molWt, cmp.std, fluidData.specGrav, uomOut);
			den.norm = CalcDensity(fluidData.fluidState, work.pressNorm, atmPress, work.tempNorm, fluidData.molWt, cmp.norm, fluidData.specGrav, uomOut);
			return den;
		}
		/// <summary>
		/// Evaluates CalcZ_New at the actual conditions and at work's standard and normal reference
		/// conditions.
		/// </summary>
		private Compressibilities CalcCompressibilities(TValue pressure, TValue atmPress, TValue temp, FluidData fluidData)
		{
			return new Compressibilities()
			{
				actual = CalcZ_New(pressure, atmPress, temp, fluidData),
				std = CalcZ_New(work.pressStd, atmPress, work.tempStd, fluidData),
				norm = CalcZ_New(work.pressNorm, atmPress, work.tempNorm, fluidData)
			};
		}

		/**
		 * VALSPEQ FUNCTIONS
		 */
		private void VSActuatorSizing(ref VSActSizingWork work)
		{
			// Valve torques are always computed. The actuator torques and the comparison run only
			// when an actuator model is selected, and the comparison reads both sets, so it must
			// come last.
			VSCalcValveTorques(ref work);
			if (work.actuator.model != VSActuatorModel.None)
			{
				VSCalcActuatorTorques(ref work);
				VSCheckTorques(ref work);
			}
		}

		/// <summary>
		/// Each required torque is (pressFactor·ΔP +
		/// constFactor)·seatFactor·tempFactor·safetyFactor·auxSafetyFactor. ΔP is the control or
		/// shutoff drop in psig.
		/// </summary>
		private void VSCalcValveTorques(ref VSActSizingWork work)
		{
			double tempF = work.temperature.ConvertTo(UOM.degF).value;
			double pressFactor = work.valve.pressFactor;
			double constFactor = work.valve.constFactor;
			double softSeatFactor = work.valve.softSeatFactor;
			double metalSeatFactor = work.valve.metalSeatFactor;
			double prCtrl = work.controlPressureDrop.ConvertTo(UOM.psig, work.atmPress).value;
			double prShutoff = work.shutoffPressureDrop.ConvertTo(UOM.psig, work.atmPress).value;
			double safFactorCtrl = work.controlTorqueSafetyFactor;
			double safFactorShutoff = work.shutoffTorqueSafetyFactor;
			double auxSafFactor = work.auxSafetyFactor;

			double tempFactor = 0;
			double tShutOffSoft = 0;
			double tCtrlSoft = 0;
			double tShutOffMetal = 0;
			double tCtrlMetal = 0;

			// Only Delta and Grove valves get the quadratic temperature factor; at 100 °F it is
			// 1.2593 − 0.517 + 0.2 = 0.9423. All other suppliers use 1.
			if (InList<ValveSupplier>(work.valve.supplier, ValveSupplier.Delta, ValveSupplier.Grove))
			{
				tempFactor = 1.2593 - .00517 * tempF + 2.0e-5 * Math.Pow(tempF, 2);
			}
			else
			{
				tempFactor = 1.0;
			}
			// Example: pressFactor 0.5, constFactor 100, shutoff 285 psig, seat factor 1.2,
			// temperature factor 1, safety 1.5 gives 242.5·1.2·1.5 = 436.5.
			tShutOffSoft = (pressFactor * prShutoff + constFactor) * softSeatFactor * tempFactor * safFactorShutoff;
			tCtrlSoft = (pressFactor * prCtrl + constFactor) * softSeatFactor * tempFactor * safFactorCtrl;
			// The 100 torques apply only to RPSR fail-open actuators and use a fixed drop of 100.
			// Otherwise they are 0. Unlike the four torques below, they are not multiplied by
			// auxSafFactor.
			double tCtrlSoft100 = work.actuator.model == VSActuatorModel.RPSR && work.valve.failPosition == FailPosition.Open
			  ? (pressFactor * 100 + constFactor) * softSeatFactor * tempFactor * safFactorCtrl : 0;
			tShutOffMetal = (pressFactor * prShutoff + constFactor) * metalSeatFactor * tempFactor * safFactorShutoff;
			tCtrlMetal = (pressFactor * prCtrl + constFactor) * metalSeatFactor * tempFactor * safFactorCtrl;
			double tCtrlMetal100 = work.actuator.model == VSActuatorModel.RPSR && work.valve.failPosition == FailPosition.Open
			  ? (pressFactor * 100 + constFactor) * metalSeatFactor * tempFactor * safFactorCtrl : 0;

			tShutOffSoft = tShutOffSoft * auxSafFactor;
			tCtrlSoft = tCtrlSoft * auxSafFactor;
			tShutOffMetal = tShutOffMetal * auxSafFactor;
			tCtrlMetal = tCtrlMetal * auxSafFactor;

			work.valve.tempFactor = tempFactor;
			work.valve.reqTorqueShutoffSoft = tShutOffSoft;
			work.valve.reqTorqueCtrlSoft = tCtrlSoft;
			work.valve.reqTorqueCtrlSoft100 = tCtrlSoft100;
			work.valve.reqTorqueShutoffMetal = tShutOffMetal;
			work.valve.reqTorqueCtrlMetal = tCtrlMetal;
			work.valve.reqTorqueCtrlMetal100 = tCtrlMetal100;
		}

		/// <summary>
		/// The totals are first overwritten from cylinder1, so repeated calls do not accumulate.
		/// Cylinder2 is added only when its id is positive.
		/// </summary>
		private void VSCalcActuatorTorques(ref VSActSizingWork work)
		{
			work.actuator.cylinder1 = VSCalcSingleCylinderTorques(work.actuator.cylinder1, work.supplyPress, work.atmPress, work.actuator.model);
			work.actuator.torqueNet = work.actuator.cylinder1.torqueNet;
			work.actuator.torqueRun = work.actuator.cylinder1.torqueRun;
			work.actuator.torqueCylinder = work.actuator.cylinder1.torqueCyl;
			work.actuator.torqueSpringUncomp = work.actuator.cylinder1.torqueSpringUncomp;
			work.actuator.torqueSpringComp = work.actuator.cylinder1.torqueSpringComp;

			if (work.actuator.cylinder2.id > 0)
			{
				work.actuator.cylinder2 = VSCalcSingleCylinderTorques(work.actuator.cylinder2, work.supplyPress, work.atmPress, work.actuator.model);
				work.actuator.torqueNet += work.actuator.cylinder2.torqueNet;
				work.actuator.torqueRun += work.actuator.cylinder2.torqueRun;
				work.actuator.torqueCylinder += work.actuator.cylinder2.torqueCyl;
				work.actuator.torqueSpringUncomp += work.actuator.cylinder2.torqueSpringUncomp;
				work.actuator.torqueSpringComp += work.actuator.cylinder2.torqueSpringComp;
			}
		}

		/// <summary>
		/// Area is πd²/4. Cylinder torque is 0.95·ps·area·stroke/2; with bore 4 in, 80 psig and
		/// stroke 4 in it is about 1910.
		/// </summary>
		private VSActCylinder VSCalcSingleCylinderTorques(VSActCylinder cylinderIn, TValue supplyPress, TValue atmPress, VSActuatorModel actModel)
		{
			VSActCylinder cylinder = cylinderIn;
			double ps = supplyPress.ConvertTo(UOM.psig, atmPress).value;
			double d = cylinderIn.bore;
			double stroke = cylinderIn.stroke;
			double k1 = cylinder.spring1.rate;
			double k2 = cylinder.spring2.rate;
			double d1 = cylinder.spring1.deflection;
			double d2 = cylinder.spring2.deflection;

			double area = 0;
			double tCylinder = 0;
			double tSpringUnc = 0;
			double tSpringC = 0;
			double tNet = 0;
			double tRun = 0;
			double a;

			area = Math.Pow(d, 2) * Math.PI / 4;
			tCylinder = .95 * ps * area * stroke / 2; //0.95 is safety factor
			// Spring torques stay 0 unless spring1 has an id. Spring2 is included whenever its id
			// is nonzero. The uncompressed torque uses deflection minus stroke, and the compressed
			// torque uses full deflection.
			if (cylinder.spring1.id > 0)
			{
				if (cylinder.spring2.id == 0)
				{
					tSpringUnc = .95 * (d1 - stroke) * k1 * stroke / 2;
				}
				else
				{
					tSpringUnc = .95 * ((d1 - stroke) * k1 + (d2 - stroke) * k2) * stroke / 2;
				}
				if (cylinder.spring2.id == 0)
				{
					tSpringC = .95 * k1 * d1 * stroke / 2;
				}
				else
				{
					tSpringC = .95 * (k1 * d1 + k2 * d2) * stroke / 2;
				}
			}
			tNet = tCylinder - tSpringC;
			// The lever arm is 0.7071·stroke. RPDA uses the full air force. RPSR subtracts the
			// spring force at mid-stroke. Any other model leaves the run torque at 0.
			a = 0.7071 * stroke;
			if (actModel == VSActuatorModel.RPDA)
			{
				tRun = ps * area * a;
			}
			else if (actModel == VSActuatorModel.RPSR)
			{
				if (cylinder.spring2.id == 0)
				{
					tRun = (ps * area - k1 * (d1 - stroke / 2)) * a;
				}
				else
				{
					tRun = (ps * area - (k1 * (d1 - stroke / 2) + k2 * (d2 - stroke / 2))) * a;
				}

			}

			cylinder.area = area;
			cylinder.torqueCyl = tCylinder;
			cylinder.torqueSpringUncomp = tSpringUnc;
			cylinder.torqueSpringComp = tSpringC;
			cylinder.torqueNet = tNet;
			cylinder.torqueRun = tRun;

			return cylinder;
		}

		/// <summary>
		/// Each check runs only while error is still 0, so the first failing check sets the code.
		/// An incoming nonzero errorCode is kept unchanged. Comparisons are strict, so an actuator
		/// torque equal to the requirement fails. Seat types other than Metal and Soft leave the
		/// code untouched.
		/// </summary>
		private void VSCheckTorques(ref VSActSizingWork work)
		{
			int error = work.errorCode;
			double tCylinder = work.actuator.torqueCylinder;
			double tSpringUnc = work.actuator.torqueSpringUncomp;
			double tSpringC = work.actuator.torqueSpringComp;
			double tNet = work.actuator.torqueNet;
			double tSoShut = work.valve.reqTorqueShutoffSoft;
			double tSoCtrl = work.valve.reqTorqueCtrlSoft;
			double tMShut = work.valve.reqTorqueShutoffMetal;
			double tMCtrl = work.valve.reqTorqueCtrlMetal;
			double tSoCtrl100 = work.valve.reqTorqueCtrlSoft100;
			double tMCtrl100 = work.valve.reqTorqueCtrlMetal100;

			if (work.valve.seatType == ValveSeatType.Metal)
			{
				if (work.actuator.action == VSActuatorAction.DoubleActing)
				{
					// Double-acting actuators need cylinder torque above the larger of the shutoff
					// and control requirements.
					error = (error == 0 ? gt(tCylinder, Math.Max(tMShut, tMCtrl)) ? 0 : WARN_DA_TC_GT_TRSMS_TRCMS : error);
				}
				else
				{
					if (work.valve.failPosition == FailPosition.Close)
					{
						error = (error == 0 ? gt(tSpringUnc, Math.Max(tMShut, tMCtrl)) ? 0 : WARN_FC_TSU_GT_TRSMS_TRCMS : error);
						error = (error == 0 ? gt(tNet, Math.Max(tMShut, tMCtrl)) ? 0 : WARN_FC_TA_GT_TRSMS_TRCMS : error);
					}
					else if (work.valve.failPosition == FailPosition.Open)
					{
						// Fail-open adds a third check: uncompressed spring torque against the
						// torque required at 100.
						error = (error == 0 ? gt(tSpringC, Math.Max(tMShut, tMCtrl)) ? 0 : WARN_FO_TSC_GT_TRSMS_TRCMS : error);
						error = (error == 0 ? gt(tNet, Math.Max(tMShut, tMCtrl)) ? 0 : WARN_FO_TA_GT_TRSMS_TRCMS : error);
						error = (error == 0 ? gt(tSpringUnc, tMCtrl100) ? 0 : WARN_FO_TSU_GT_TRCMS100 : error);
					}
				}
			}
			else if (work.valve.seatType == ValveSeatType.Soft)
			{
				if (work.actuator.action == VSActuatorAction.DoubleActing)
				{
					error = (error == 0 ? gt(tCylinder, Math.Max(tSoShut, tSoCtrl)) ? 0 : WARN_DA_TC_GT_TRSSS_TRCSS : error);
				}
				else
				{
					if (work.valve.failPosition == FailPosition.Close)
					{
						error = (error == 0 ? gt(tSpringUnc, Math.Max(tSoShut, tSoCtrl)) ? 0 : WARN_FC_TSU_GT_TRSSS_TRCSS : error);
						error = (error == 0 ? gt(tNet, Math.Max(tSoShut, tSoCtrl)) ? 0 : WARN_FC_TA_GT_TRSSS_TRCSS : error);
					}
					else if (work.valve.failPosition == FailPosition.Open)
					{
						error = (error == 0 ? gt(tSpringC, Math.Max(tSoShut, tSoCtrl)) ? 0 : WARN_FO_TSC_GT_TRSSS_TRCSS : error);
						error = (error == 0 ? gt(tNet, Math.Max(tSoShut, tSoCtrl)) ? 0 : WARN_FO_TA_GT_TRSSS_TRCSS : error);
						error = (error == 0 ? gt(tSpringUnc, tSoCtrl100) ? 0 : WARN_FO_TSU_GT_TRCSS100 : error);
					}
				}
			}
			work.errorCode = error;
		}

		/// <summary>
		/// Selects by supplier, size, rating class and seat type, and reads only the first row.
		/// With no row, the input values are returned unchanged. The finally block disposes the
		/// table even when a conversion throws.
		/// </summary>
		private VSActSizingValveData LoadVSActSizingValveData(VSActSizingValveData vdata)
		{
			VSActSizingValveData rtnRec = vdata;

			string sql = "SELECT PRESSURE_FACTOR, CONSTANT_FACTOR, SEAT_FACTOR, SHAFT_DIAMETER FROM BELNETOR_FACTORS WHERE SUPPLIER_ID = ? AND SIZE_ID = ? AND RATING_CLASS_ID = ? AND SEAT_RING_TYPE_ID = ?";

			SetParms(new object[] {
				(int)vdata.supplier,
				vdata.valveSizeId,
				vdata.ratingClassId,
				(int)vdata.seatType
			});

			DataTable table = GetDataTable(dataConn, sql, parms);
			try
			{
				if (table.Rows.Count > 0)
				{
					DataRow vRow = table.Rows[0];
					rtnRec.pressFactor = ConvertToDouble(vRow["PRESSURE_FACTOR"]);
					rtnRec.constFactor = ConvertToDouble(vRow["CONSTANT_FACTOR"]);
					// Both seat factors come from the same SEAT_FACTOR column of the row chosen
					// for this seat type.
					rtnRec.softSeatFactor = ConvertToDouble(vRow["SEAT_FACTOR"]);
					rtnRec.metalSeatFactor = ConvertToDouble(vRow["SEAT_FACTOR"]);
					rtnRec.shaftDiameter = ConvertToDouble(vRow["SHAFT_DIAMETER"]);
				}
			}
			finally
			{
				table.Clear();
				table.Dispose();
			}

			return rtnRec;
		}

		/// <summary>
		/// The outer loop always queries cylinder1 and queries cylinder2 only when its id is
		/// positive. The inner loop does the same for spring1 and spring2 of each cylinder. Each
		/// item is stored back into its slot before the loop moves on.
		/// </summary>
		private VSActuator LoadVSActuatorData(VSActuator actData)
		{
			VSActuator rtnRec = actData;
			DataTable table = null;
			string sqlCyl = "SELECT BORE_IN AS BORE, STROKE_IN AS STROKE FROM BELNETOR_CYLINDER_SIZE_M WHERE CYLINDER_SIZE_ID = ?";
			string sqlSpring = "SELECT SPRING_DEFLECTION_IN AS DEFLECTION, SPRING_RATE_LBS_PER_IN AS RATE FROM BELNETOR_SPRING_M WHERE SPRING_NUMBER_ID = ?";

			try
			{
				int n = 1;
				VSActCylinder cylinder = rtnRec.cylinder1;
				do
				{
					SetParms(new object[] { cylinder.id });
					table = GetDataTable(dataConn, sqlCyl, parms);
					if (table.Rows.Count > 0)
					{
						cylinder.bore = ConvertToDouble(table.Rows[0]["BORE"]);
						cylinder.stroke = ConvertToDouble(table.Rows[0]["STROKE"]);
					}

					int m = 1;
					VSActSpring spring = cylinder.spring1;
					do
					{
						SetParms(new object[] { spring.id });
						table = GetDataTable(dataConn, sqlSpring, parms);
						if (table.Rows.Count > 0)
						{
							spring.deflection = ConvertToDouble(table.Rows[0]["DEFLECTION"]);
							spring.rate = ConvertToDouble(table.Rows[0]["RATE"]);
						}

						if (m == 1)
						{
							cylinder.spring1 = spring;
							spring = cylinder.spring2;
						}
						else
						{
							cylinder.spring2 = spring;
						}
						m++;
					} while (m <= 2 && spring.id > 0);

					if (n == 1)
					{
						rtnRec.cylinder1 = cylinder;
						cylinder = rtnRec.cylinder2;
					}
					else
					{
						rtnRec.cylinder2 = cylinder;
					}
					n++;
				} while (n <= 2 && cylinder.id > 0);

			}
			finally
			{
				if (table != null)
				{
					table.Clear();
					table.Dispose();
				}
			}

			return rtnRec;
		}

		/// <summary>
		/// Reads the action id for the model and casts it directly to VSActuatorAction.
		/// </summary>
		private VSActuatorAction GetVSActuatorAction(VSActuatorModel model)
		{
			string sql = "SELECT ACTUATOR_ACTION_ID FROM ACTUATORMODEL_M WHERE ACTUATOR_MODEL_ID = ?";

			SetParms(new object[] { (int)model });

			return (VSActuatorAction)ConvertToInt32(GetScalar(dataConn, sql, parms));
		}

		/// <summary>
		/// Zeroes every output and clears the message, so results from a previous run are not
		/// reported again.
		/// </summary>
		private void ClearVSActuatorOutputs(ref ValSpeQBelnetorActuatorSizingData vsData)
		{
			vsData.dTempFactor = 0;
			vsData.dTorqueShutoff = 0;
			vsData.dTorqueControl = 0;
			vsData.dTorqueControl100 = 0;
			vsData.dCylinder1Area = 0;
			vsData.dCylinder1TorqueCylinder = 0;
			vsData.dCylinder1TorqueSpringUncompressed = 0;
			vsData.dCylinder1TorqueSpringCompressed = 0;
			vsData.dCylinder1TorqueNet = 0;
			vsData.dCylinder1TorqueRun = 0;
			vsData.dCylinder2Area = 0;
			vsData.dCylinder2TorqueCylinder = 0;
			vsData.dCylinder2TorqueSpringUncompressed = 0;
			vsData.dCylinder2TorqueSpringCompressed = 0;
			vsData.dCylinder2TorqueNet = 0;
			vsData.dCylinder2TorqueRun = 0;
			vsData.dTorqueCylinderNetWithSpring = 0;
			vsData.dTorqueMaxRunning = 0;
			vsData.dTorqueCylinderNet = 0;
			vsData.dTorqueSpringUncompressed = 0;
			vsData.dTorqueSpringCompressed = 0;
			vsData.dDynamicResponsePercent = 0;
			vsData.iErrorID = 0;
			vsData.sErrorMessage = "";
		}

		/// <summary>
		/// Maps the input ids through VSIDToCVRID, copies values and safety factors, and then
		/// applies defaults. Cylinder data is loaded only when an actuator model id is given.
		/// </summary>
		private VSActSizingWork ProcessValSpeQActuatorSizingInput(ValSpeQBelnetorActuatorSizingData vsData)
		{

			VSActSizingWork tmpWork = new VSActSizingWork();

			tmpWork.valve.supplier = (ValveSupplier)vsData.iValveSupplierID;
			tmpWork.valve.valveSizeId = vsData.iValveSizeID;
			tmpWork.valve.ratingClassId = vsData.iRatingClassID;
			tmpWork.valve.seatType = (ValveSeatType)VSIDToCVRID(vsData.iSeatTypeID, IDType.seatringType);
			tmpWork.valve.failPosition = (FailPosition)VSIDToCVRID(vsData.iAirActionID, IDType.airActions);

			if (vsData.iActuatorModelID != 0)
			{
				tmpWork.actuator.model = (VSActuatorModel)vsData.iActuatorModelID;
				tmpWork.actuator.sizeId = vsData.iActuatorSizeID;
				tmpWork.actuator.springId = vsData.iActuatorSpringID;
				GetVSActuatorCylinderData(ref tmpWork);
			}

			UOM prsUom = (UOM)VSIDToCVRID(vsData.iPressureUOM, IDType.UOM);
			UOM tempUom = (UOM)VSIDToCVRID(vsData.iTempUOM, IDType.UOM);
			UOM atmPresUom = (UOM)VSIDToCVRID(vsData.iAtmPressureUOM, IDType.UOM);
			UOM calPresUom = (UOM)VSIDToCVRID(vsData.iCalibrationPressureUOM, IDType.UOM);

			// A supply pressure of zero or less falls back to 125 psig. A positive value is read
			// in the calibration pressure units.
			if (gt(vsData.dSupplyPressure, 0))
			{
				tmpWork.supplyPress.Assign(vsData.dSupplyPressure, calPresUom);
			}
			else
			{
				tmpWork.supplyPress.Assign(125, UOM.psig);
			}
			tmpWork.atmPress.Assign(vsData.dAtmPressure, atmPresUom);
			tmpWork.temperature.Assign(vsData.dTemperature, tempUom);
			tmpWork.controlPressureDrop.Assign(vsData.dControlPressureDrop, prsUom);
			tmpWork.shutoffPressureDrop.Assign(vsData.dShutoffPressureDrop, prsUom);
			tmpWork.controlTorqueSafetyFactor = vsData.dControlTorqueSafetyFactor;
			tmpWork.shutoffTorqueSafetyFactor = vsData.dShutoffTorqueSafetyFactor;
			tmpWork.auxSafetyFactor = vsData.dAuxiliarySafetyFactor;

			GetVSActuatorSizingFactors(ref tmpWork);

			// A zero shutoff drop takes a value from the rating class. An unlisted class leaves it
			// at 0, so the control drop below also becomes 0.
			if (lte(tmpWork.shutoffPressureDrop.value, 0))
			{
				switch (tmpWork.valve.ratingClassId)
				{
					case (int)ANSIRatingClass.Class150:
						tmpWork.shutoffPressureDrop.Assign(285, UOM.psig);
						break;
					case (int)ANSIRatingClass.Class300:
						tmpWork.shutoffPressureDrop.Assign(740, UOM.psig);
						break;
					case 35: //AnsiComposite
						tmpWork.shutoffPressureDrop.Assign(990, UOM.psig);
						break;
					case (int)ANSIRatingClass.Class600:
						tmpWork.shutoffPressureDrop.Assign(1480, UOM.psig);
						break;
					case (int)ANSIRatingClass.Class900:
						tmpWork.shutoffPressureDrop.Assign(2200, UOM.psig);
						break;
					case (int)ANSIRatingClass.Class1500:
						tmpWork.shutoffPressureDrop.Assign(3705, UOM.psig);
						break;
					case (int)ANSIRatingClass.Class2500:
						tmpWork.shutoffPressureDrop.Assign(6170, UOM.psig);
						break;
					default:
						break;
				}
			}

			if (lte(tmpWork.controlPressureDrop.value, 0))
			{
				// This default runs after the shutoff default and keeps the shutoff drop's units.
				// Class300 gives 740 psig shutoff and 370 psig control.
				tmpWork.controlPressureDrop.Assign(tmpWork.shutoffPressureDrop.value * .5, tmpWork.shutoffPressureDrop.uomId);
			}

			// A zero or negative atmospheric pressure becomes 14.7 psia.
			if (lte(tmpWork.atmPress.value, 0))
			{
				tmpWork.atmPress.Assign(14.7, UOM.psia);
			}

			return tmpWork;
		}
	}
}

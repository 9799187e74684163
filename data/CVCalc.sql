-- CVCalc database: schema and sample rows (SQLite).
-- Valve curves, limits and actuator figures are sample values written for this file; pipe
-- dimensions (ASME B36.10 schedule 40), fluid properties, A-weighting and B16.34 ratings are
-- real figures. Ids match the enums of CCVCalc: ValveSeries TBall = 1, CVET = 5; TrimType
-- Linear = 101, FPCV_T0 = 108, QTCV_T1 = 109; valve and pipe size ids are the nominal inches
-- (2, 3, 4, 6, 8); pipe schedule 40 has id 40. Integer columns are INT (read as Int32).

-- Sizes -----------------------------------------------------------------------------------
CREATE TABLE VALVE_SIZE_PLUS_REDUCED_PORT_M (VALVE_SIZE_ID INT, VALVE_SIZE_REF TEXT, VALVE_SIZE_IN REAL, VALVE_SIZE_MM REAL, INLET_SIZE_IN REAL, INLET_SIZE_MM REAL);
INSERT INTO VALVE_SIZE_PLUS_REDUCED_PORT_M VALUES
 (2, '2"', 2, 50.8, 2, 50.8), (3, '3"', 3, 76.2, 3, 76.2), (4, '4"', 4, 101.6, 4, 101.6),
 (6, '6"', 6, 152.4, 6, 152.4), (8, '8"', 8, 203.2, 8, 203.2),
 (104, '6"x4" RP', 4, 101.6, 6, 152.4);

CREATE TABLE PIPE_DATA_M (PIPE_SIZE_ID INT, PIPE_SCHEDULE_ID INT, NOMINAL_SIZE_IN REAL, OD_IN REAL, WALL_THICKNESS_IN REAL);
INSERT INTO PIPE_DATA_M VALUES
 (2, 40, 2, 2.375, 0.154), (3, 40, 3, 3.5, 0.216), (4, 40, 4, 4.5, 0.237), (6, 40, 6, 6.625, 0.280), (8, 40, 8, 8.625, 0.322);

CREATE TABLE PIPE_NOISE_REDUCTION_FACTOR_S (PIPE_SIZE_ID INT, PIPE_SCHEDULE_ID INT, NOISE_FACTOR REAL);
INSERT INTO PIPE_NOISE_REDUCTION_FACTOR_S VALUES (2, 40, 6.0), (3, 40, 5.0), (4, 40, 4.0), (6, 40, 3.0), (8, 40, 2.0);

-- ASME B16.34 standard class working pressures, material group 1.1 (carbon steel, id 1)
CREATE TABLE ASME_B1634_S (RATING_CLASS_ID INT, BODY_MAT_ID INT, TEMP_DEGF REAL, MAX_PRESS_PSIG REAL);
INSERT INTO ASME_B1634_S VALUES
 (1, 1, 100, 285), (1, 1, 200, 260), (1, 1, 300, 230), (1, 1, 400, 200), (1, 1, 500, 170),
 (2, 1, 100, 740), (2, 1, 200, 680), (2, 1, 300, 655), (2, 1, 400, 635), (2, 1, 500, 605),
 (3, 1, 100, 1480), (3, 1, 200, 1360), (3, 1, 300, 1310), (3, 1, 400, 1265), (3, 1, 500, 1205);

-- One-third-octave bands 12.5 Hz to 20 kHz and their A-weighting (dB)
CREATE TABLE FREQUENCY_AWEIGHTING_FACTOR_S (FREQUENCY REAL, A_WEIGHTING_FACTOR REAL);
INSERT INTO FREQUENCY_AWEIGHTING_FACTOR_S VALUES
 (12.5, -63.4), (16, -56.7), (20, -50.5), (25, -44.7), (31.5, -39.4), (40, -34.6), (50, -30.2),
 (63, -26.2), (80, -22.5), (100, -19.1), (125, -16.1), (160, -13.4), (200, -10.9), (250, -8.6),
 (315, -6.6), (400, -4.8), (500, -3.2), (630, -1.9), (800, -0.8), (1000, 0.0), (1250, 0.6),
 (1600, 1.0), (2000, 1.2), (2500, 1.3), (3150, 1.2), (4000, 1.0), (5000, 0.5), (6300, -0.1),
 (8000, -1.1), (10000, -2.5), (12500, -4.3), (16000, -6.6), (20000, -9.3);

CREATE TABLE BELOW_GRADE_NOISE_FACTOR_S (DEPTH REAL, FACTOR REAL);
INSERT INTO BELOW_GRADE_NOISE_FACTOR_S VALUES (2, -10), (4, -15), (6, -20);

-- Fluids: air, methane, water (Antoine constants for mmHg and deg C)
CREATE TABLE FLUID_M (FLUID_ID INT, FLUID_NAME TEXT, SPECIFIC_GRAVITY REAL, MOLECULAR_WEIGHT REAL, SPECIFIC_HEAT_RATIO REAL,
 PRESS_CRIT_BARA REAL, TEMP_CRIT_DEGC REAL, MINTEMP_DEGC REAL, MAXTEMP_DEGC REAL, PV_A REAL, PV_B REAL, PV_C REAL, FB REAL, BULK_MODULUS_GPA REAL);
INSERT INTO FLUID_M VALUES
 (1, 'AIR', 1.0, 28.97, 1.4, 37.86, -140.6, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
 (2, 'METHANE', 0.554, 16.04, 1.31, 45.99, -82.6, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
 (3, 'WATER', 1.0, 18.015, 1.33, 220.64, 373.95, 1, 100, 8.07131, 1730.63, 233.426, 1.0, 2.2);

-- Limits per series, trim and below-grade flag
CREATE TABLE VALVE_LIMITS_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, BELOW_GRADE_FLAG INT, MAX_OUTLET_VEL_FPS REAL, MAX_DS_VEL_FPS REAL,
 MAX_OUTLET_MACH REAL, MAX_NOISE REAL, MAX_DP_PSI REAL, MIN_CTRL_PCT_CV REAL, MAX_CTRL_PCT_CV REAL);
INSERT INTO VALVE_LIMITS_S VALUES
 (1, 108, 0, 400, 400, NULL, 110, 1500, 10, 90), (1, 109, 0, 400, 400, NULL, 110, 1500, 10, 90),
 (1, 109, 1, 400, 400, NULL, 95, 1500, 10, 90), (5, 101, 0, 400, 400, NULL, 110, 1500, 10, 90);

-- Valve curves against % open (new path)
CREATE TABLE VALVE_CV_PCT_OPEN_L (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, VALVE_SIZE_ID INT, PCT_OPEN REAL, CV_VALUE REAL);
INSERT INTO VALVE_CV_PCT_OPEN_L VALUES
 (1, 109, 4, 0, 0), (1, 109, 4, 10, 4), (1, 109, 4, 25, 20), (1, 109, 4, 50, 80), (1, 109, 4, 75, 170), (1, 109, 4, 100, 260),
 (1, 108, 4, 0, 0), (1, 108, 4, 10, 10), (1, 108, 4, 25, 50), (1, 108, 4, 50, 150), (1, 108, 4, 75, 300), (1, 108, 4, 100, 450),
 (5, 101, 4, 0, 0), (5, 101, 4, 100, 160);

CREATE TABLE VALVE_FL_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, FL REAL);
INSERT INTO VALVE_FL_S VALUES (1, 109, 0, 0.9), (1, 109, 50, 0.8), (1, 109, 100, 0.65), (1, 108, 0, 0.85), (1, 108, 100, 0.6), (5, 101, 0, 0.9), (5, 101, 100, 0.85);

CREATE TABLE VALVE_FD_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, FD REAL);
INSERT INTO VALVE_FD_S VALUES (1, 109, 0, 0.2), (1, 109, 100, 0.5), (1, 108, 0, 0.3), (1, 108, 100, 0.7), (5, 101, 0, 0.3), (5, 101, 100, 0.5);

CREATE TABLE VALVE_XT_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, XT REAL);
INSERT INTO VALVE_XT_S VALUES (1, 109, 0, 0.8), (1, 109, 50, 0.6), (1, 109, 100, 0.4), (1, 108, 0, 0.7), (1, 108, 100, 0.3), (5, 101, 0, 0.75), (5, 101, 100, 0.7);

CREATE TABLE VALVE_XFZ_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, XFZ REAL);
INSERT INTO VALVE_XFZ_S VALUES (1, 109, 0, 0.3), (1, 109, 100, 0.2), (1, 108, 0, 0.3), (1, 108, 100, 0.2), (5, 101, 0, 0.3), (5, 101, 100, 0.25);

CREATE TABLE VALVE_AETA_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, AETA REAL);
INSERT INTO VALVE_AETA_S VALUES (1, 109, 0, -4.2), (1, 109, 100, -3.8), (1, 108, 0, -4.0), (1, 108, 100, -3.6), (5, 101, 0, -4.0), (5, 101, 100, -4.0);

CREATE TABLE D0_FACTOR_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, D0 REAL);
INSERT INTO D0_FACTOR_S VALUES (1, 109, 0, 0.3), (1, 109, 100, 1.0), (1, 108, 0, 0.3), (1, 108, 100, 1.0), (5, 101, 0, 0.5), (5, 101, 100, 1.0);

-- Noise
CREATE TABLE NOISE_CONSTANTS_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, AN REAL, ST REAL, RW REAL, B REAL);
INSERT INTO NOISE_CONSTANTS_S VALUES (1, 108, -4.0, 0.2, 0.25, 0.93), (1, 109, -4.0, 0.2, 0.25, 0.93), (5, 101, -4.0, 0.2, 0.25, 0.93);

-- Trim attenuation in dB: the columns from ONE to Y8 are the terms of a polynomial in x
-- (fraction open) and y (pressure drop ratio); LIMIT is the least attenuation.
CREATE TABLE NOISE_CURVE_DATA_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, ATTENUJET INT, "LIMIT" REAL, ONE REAL, X REAL, Y REAL, X2Y REAL, Y8 REAL);
INSERT INTO NOISE_CURVE_DATA_S VALUES
 (1, 108, 0, 0, 0, 0, 0, 0, 0), (1, 108, 1, 0, 0, 0, 0, 0, 0),
 (1, 109, 0, -2, -12, 6, -4, 2, 0), (1, 109, 1, -5, -18, 6, -4, 2, 0);

CREATE TABLE YPLOT_COEFF_S (VALVE_SIZE_ID INT, C1 REAL, C2 REAL, C3 REAL, C4 REAL);
INSERT INTO YPLOT_COEFF_S VALUES (2, 0.5, 1.0, 0, 0), (3, 0.6, 1.0, 0, 0), (4, 0.7, 1.0, 0, 0), (6, 0.8, 1.0, 0, 0), (8, 0.9, 1.0, 0, 0);

CREATE TABLE HOLES_PER_CV_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, HOLES_PER_CV REAL, LD REAL);
INSERT INTO HOLES_PER_CV_S VALUES (1, 109, 2.0, 2.0);

-- Attenujet: coefficients per size and its Cv per outlet pipe schedule
CREATE TABLE ATTENUJET_DATA_S (SIZE_ID INT, XT REAL, FL REAL, FD REAL);
INSERT INTO ATTENUJET_DATA_S VALUES (4, 0.5, 0.85, 0.3);
CREATE TABLE ATTENUJET_CV_L (SIZE_ID INT, OUTLET_PIPE_SCH_ID INT, CV REAL);
INSERT INTO ATTENUJET_CV_L VALUES (4, 40, 300);

-- Liquid sigma: recommended (manufacturer's) sigma against % open, and its scaling reference
CREATE TABLE VALVE_SIGMA_MR_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, SIGMA_MR REAL);
INSERT INTO VALVE_SIGMA_MR_S VALUES (1, 109, 0, 1.5), (1, 109, 50, 2.0), (1, 109, 100, 3.0);
CREATE TABLE VALVE_SIGMA_REF_DATA_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, REF_VALVE_SIZE_ID INT, REF_P1_PV_VAL REAL, A REAL, B REAL);
INSERT INTO VALVE_SIGMA_REF_DATA_S VALUES (1, 109, 2, 6.9, 0.28, 0.068);

-- Older globe path (CVET, CVEZ, Series 45): rated Cv, FL by degrees open, Fd by flow fraction
CREATE TABLE VALVE_CV_L (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, VALVE_SIZE_ID INT, CV_VALUE REAL);
INSERT INTO VALVE_CV_L VALUES (5, 101, 2, 50), (5, 101, 3, 100), (5, 101, 4, 160);
CREATE TABLE FL_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, DEG_OPEN REAL, FL REAL);
INSERT INTO FL_S VALUES (5, 101, 0, 0.9), (5, 101, 90, 0.85);
CREATE TABLE FD_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PHI REAL, FD REAL);
INSERT INTO FD_S VALUES (5, 101, 0, 0.3), (5, 101, 1, 0.5);
CREATE TABLE FL_V0_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, FL REAL);
CREATE TABLE FD_V0_S (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PCT_OPEN REAL, FD REAL);
-- C1 by pipe/valve ratio (ball, butterfly, eccentric disk) and by valve size (globe)
CREATE TABLE VALVE_PIPERATIO_C1_L (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, PIPE_VALVE_RATIO REAL, C1_VALUE REAL);
INSERT INTO VALVE_PIPERATIO_C1_L VALUES (10, 101, 1.0, 25), (10, 101, 1.5, 22), (10, 101, 2.0, 20);
CREATE TABLE VALVE_SIZE_C1_L (VALVE_SERIES_ID INT, TRIM_TYPE_ID INT, VALVE_SIZE_ID INT, C1_VALUE REAL);
INSERT INTO VALVE_SIZE_C1_L VALUES (2, 101, 2, 33), (2, 101, 4, 34), (5, 101, 2, 33), (5, 101, 3, 34), (5, 101, 4, 35);

-- Actuator selection (GetActuator). Valve torque coefficients R (N*m) and m (N*m per psi) per
-- valve size and rating class; springs and actuators are sample figures in the units the
-- torque formulas take (supply pressure in kPa gauge).
CREATE TABLE ACTUATOR_R_M_VALS_S (VALVE_SIZE_ID INT, RATING_CLASS_ID INT, ACTUATOR_R_VAL REAL, ACTUATOR_M_VAL REAL);
INSERT INTO ACTUATOR_R_M_VALS_S VALUES (4, 1, 100, 0.5), (4, 2, 120, 0.5), (6, 1, 200, 1.0);

CREATE TABLE ACTUATOR_SPRING_M (ACTUATOR_SPRING_ID INT, ACTUATOR_SPRING_REF TEXT, FORCE_REQ REAL, SPRING_RATE REAL, DEFLECT_NEED REAL);
INSERT INTO ACTUATOR_SPRING_M VALUES (1, '8', 100, 50, 4), (2, '10', 150, 80, 4), (3, '12', 250, 120, 4), (4, '14', 400, 200, 4);

CREATE TABLE ACTUATOR_NUMBER_M (ACTUATOR_NUMBER_ID INT, ACTUATOR_NUMBER_REF TEXT, DOUBLE_ACTING_FLAG INT, SURGE_DESIGN_FLAG INT,
 DOUBLE_ACTING_COEFF REAL, DOUBLE_CYL_FLAG INT, BORE_VAL_1 REAL, STROKE_VAL_1 REAL, SPRING_CODE_1 TEXT, BORE_VAL_2 REAL, STROKE_VAL_2 REAL,
 SPRING_CODE_2 TEXT, BORE_STROKE_SORT INT, SPRING_SORT INT);
INSERT INTO ACTUATOR_NUMBER_M VALUES
 (1, 'RPSR-10-1', 0, 0, NULL, 0, 1.0, 2, '10', NULL, NULL, NULL, 1, 10),
 (2, 'RPSR-12-1X', 0, 0, NULL, 0, 1.0, 2, '12', NULL, NULL, NULL, 1, 13),
 (3, 'RPSR-12-1', 0, 0, NULL, 0, 1.0, 2, '12', NULL, NULL, NULL, 1, 12),
 (4, 'RPSR-8-1', 0, 0, NULL, 0, 1.0, 2, '8', NULL, NULL, NULL, 1, 8),
 (5, 'RPSR-10-15', 0, 0, NULL, 0, 1.5, 2, '10', NULL, NULL, NULL, 2, 10),
 (6, 'RPSR-14-15', 0, 0, NULL, 0, 1.5, 2, '14', NULL, NULL, NULL, 2, 14),
 (7, 'RPSR-D-10', 0, 0, NULL, 1, 1.0, 2, '10', 1.0, 2, '10', 0, 10),
 (8, 'RPSR-S-12', 0, 1, NULL, 0, 1.5, 2, '12', NULL, NULL, NULL, 2, 12),
 (9, 'RPDA-1', 1, 0, 0.1, 0, 1.0, 2, NULL, NULL, NULL, NULL, 1, NULL),
 (10, 'RPDA-3', 1, 0, 0.3, 0, 1.5, 2, NULL, NULL, NULL, NULL, 2, NULL),
 (11, 'RPDA-10', 1, 0, 1.0, 0, 2.0, 3, NULL, NULL, NULL, NULL, 3, NULL);

-- Reduced-port 6"x4" valve (size 104)
INSERT INTO VALVE_CV_PCT_OPEN_L VALUES
 (1, 109, 104, 0, 0), (1, 109, 104, 10, 3), (1, 109, 104, 25, 15), (1, 109, 104, 50, 60), (1, 109, 104, 75, 130), (1, 109, 104, 100, 200),
 (1, 108, 104, 0, 0), (1, 108, 104, 25, 40), (1, 108, 104, 50, 120), (1, 108, 104, 100, 350);

-- The outside sizing program's parallel set (same columns). Here they show the same sample rows.
CREATE VIEW BELNETOR_VALVE_SIZE_PLUS_REDUCED_PORT_M AS SELECT * FROM VALVE_SIZE_PLUS_REDUCED_PORT_M;
CREATE VIEW BELNETOR_FREQUENCY_AWEIGHTING_FACTOR_S AS SELECT * FROM FREQUENCY_AWEIGHTING_FACTOR_S;
CREATE VIEW BELNETOR_BELOW_GRADE_NOISE_FACTOR_S AS SELECT * FROM BELOW_GRADE_NOISE_FACTOR_S;
CREATE VIEW BELNETOR_VALVE_LIMITS_S AS SELECT * FROM VALVE_LIMITS_S;
CREATE VIEW BELNETOR_VALVE_CV_PCT_OPEN_L AS SELECT * FROM VALVE_CV_PCT_OPEN_L;
CREATE VIEW BELNETOR_VALVE_FL_S AS SELECT * FROM VALVE_FL_S;
CREATE VIEW BELNETOR_VALVE_FD_S AS SELECT * FROM VALVE_FD_S;
CREATE VIEW BELNETOR_VALVE_XT_S AS SELECT * FROM VALVE_XT_S;
CREATE VIEW BELNETOR_VALVE_XFZ_S AS SELECT * FROM VALVE_XFZ_S;
CREATE VIEW BELNETOR_VALVE_AETA_S AS SELECT * FROM VALVE_AETA_S;
CREATE VIEW BELNETOR_D0_FACTOR_S AS SELECT * FROM D0_FACTOR_S;
CREATE VIEW BELNETOR_NOISE_CONSTANTS_S AS SELECT * FROM NOISE_CONSTANTS_S;
CREATE VIEW BELNETOR_NOISE_CURVE_DATA_S AS SELECT * FROM NOISE_CURVE_DATA_S;
CREATE VIEW BELNETOR_VALVE_SIGMA_MR_S AS SELECT * FROM VALVE_SIGMA_MR_S;
CREATE VIEW BELNETOR_VALVE_SIGMA_REF_DATA_S AS SELECT * FROM VALVE_SIGMA_REF_DATA_S;
CREATE VIEW BELNETOR_ATTENUJET_DATA_S AS SELECT * FROM ATTENUJET_DATA_S;
CREATE VIEW BELNETOR_ATTENUJET_SIZING_CV_L AS SELECT * FROM ATTENUJET_CV_L;

-- Outside program ids: ID_TYPE 1 valve model, 2 trim, 3 pipe size, 4 pipe schedule, 5 unit,
-- 6 fluid state, 7 seat type, 8 air action (VSFailPosition 1 closed, 2 open).
CREATE TABLE BELNETOR_VALSPEQ_ID_MAP (ID_TYPE INT, VALSPEQ_ID INT, CVRSPEQ_ID INT);
INSERT INTO BELNETOR_VALSPEQ_ID_MAP VALUES
 (1, 77, 1), (1, 78, 1), (1, 79, 1),
 (2, 134, 108), (2, 135, 109), (2, 136, 110), (2, 137, 112), (2, 138, 114), (2, 139, 109), (2, 140, 110), (2, 141, 114), (2, 142, 112),
 (3, 202, 2), (3, 203, 3), (3, 204, 4), (3, 206, 6), (3, 208, 8),
 (4, 1, 40),
 (5, 301, 11), (5, 302, 1), (5, 303, 12), (5, 304, 2), (5, 305, 13), (5, 306, 3), (5, 310, 21), (5, 311, 22),
 (5, 320, 31), (5, 321, 32), (5, 322, 41), (5, 323, 42), (5, 324, 51), (5, 330, 91), (5, 331, 92),
 (5, 340, 71), (5, 341, 72), (5, 350, 111), (5, 360, 131),
 (6, 1, 1), (6, 2, 2), (6, 3, 2),
 (7, 18, 18), (7, 19, 19),
 (8, 1, 2), (8, 2, 1);

CREATE TABLE BELNETOR_VALSPEQ_REDUCED_PORT_MAP (VALSPEQ_INLET_SIZE_ID INT, VALSPEQ_VALVE_SIZE_ID INT, CVRSPEQ_ID INT);
INSERT INTO BELNETOR_VALSPEQ_REDUCED_PORT_MAP VALUES (206, 204, 104);

-- IEC trim type of the outside program's trims (3 and 4 set Fb)
CREATE TABLE TRIMTYPE_M (TRIM_TYPE_ID INT, IEC_ID INT);
INSERT INTO TRIMTYPE_M VALUES (134, 1), (135, 1), (136, 2), (137, 4), (138, 3), (139, 1), (140, 2), (141, 3), (142, 4);

-- Messages for the outside program: its code (VALSPEQ_ID, here the message's own id), the
-- severity (1 error, 2 warning) and rank that choose one code, and the text.
CREATE TABLE BELNETOR_ERROR_MSG_M (ERROR_MSG_ID INT, VALSPEQ_ID INT, ERROR_MSG_REF TEXT);
INSERT INTO BELNETOR_ERROR_MSG_M VALUES
 (3, 3, 'CASE %0: Required Cv exceeds the rated Cv of the valve'),
 (4, 4, 'CASE %0: Noise level exceeds the valve limit'),
 (7, 7, 'CASE %0: Pressure drop exceeds the valve limit'),
 (8, 8, 'CASE %0: Required Cv is outside the control range'),
 (10, 10, 'No valid input values'),
 (11, 11, 'CASE %0: Inlet pressure must be greater than outlet pressure'),
 (12, 12, 'CASE %0: Possible cavitation'),
 (14, 14, 'CASE %0: Vapor pressure required for a custom fluid'),
 (17, 17, 'CASE %0: Vapor pressure exceeds the inlet or outlet pressure'),
 (1040, 1040, 'Required Cv exceeds the oversized valve rating'),
 (2010, 2010, 'Noise level exceeds the specified limit'),
 (5140, 5140, 'Body velocity exceeds the maximum liquid velocity');
CREATE TABLE ERROR_M (ERROR_NO INT, SEVERITY_ID INT, ERROR_RANK INT);
INSERT INTO ERROR_M VALUES
 (3, 2, 10), (4, 2, 20), (7, 2, 30), (8, 2, 60), (10, 1, 10), (11, 2, 5), (12, 2, 40), (14, 2, 6), (17, 2, 7),
 (1040, 2, 15), (2010, 2, 25), (5140, 2, 50);

-- Outside program's actuator sizing: valve torque factors per supplier (1 Delta, 2 Grove, 3 TK),
-- size, rating class and seat (18 metal, 19 soft); torque = (PRESSURE_FACTOR * dP psi +
-- CONSTANT_FACTOR) * SEAT_FACTOR * temperature factor * safety factors.
CREATE TABLE BELNETOR_FACTORS (SUPPLIER_ID INT, SIZE_ID INT, RATING_CLASS_ID INT, SEAT_RING_TYPE_ID INT,
 PRESSURE_FACTOR REAL, CONSTANT_FACTOR REAL, SEAT_FACTOR REAL, SHAFT_DIAMETER REAL);
INSERT INTO BELNETOR_FACTORS VALUES
 (1, 4, 1, 18, 0.5, 200, 1.2, 1.25), (1, 4, 1, 19, 0.5, 200, 1.0, 1.25), (1, 4, 2, 18, 0.5, 200, 1.2, 1.5),
 (2, 4, 1, 18, 0.55, 220, 1.2, 1.25), (3, 4, 1, 18, 0.4, 150, 1.1, 1.25), (3, 4, 1, 19, 0.4, 150, 0.9, 1.25);

-- Actuator models (41 RPSR, 42 RPDA) and their action (2 single acting, 3 double acting)
CREATE TABLE ACTUATORMODEL_M (ACTUATOR_MODEL_ID INT, ACTUATOR_ACTION_ID INT);
INSERT INTO ACTUATORMODEL_M VALUES (41, 2), (42, 3);

-- Actuator sizes and spring sets name cylinders and springs (0: none)
CREATE TABLE BELNETOR_ACTUATOR_SIZE_M (BELNETOR_ACTUATOR_SIZE_ID INT, CYLINDER1_SIZE_ID INT, CYLINDER2_SIZE_ID INT);
INSERT INTO BELNETOR_ACTUATOR_SIZE_M VALUES (10, 1, 0), (20, 1, 1), (30, 2, 0);
CREATE TABLE BELNETOR_ACTUATOR_SPRING_M (BELNETOR_ACTUATOR_SPRING_ID INT, CYLINDER1_SPRING1_ID INT, CYLINDER1_SPRING2_ID INT,
 CYLINDER2_SPRING1_ID INT, CYLINDER2_SPRING2_ID INT);
INSERT INTO BELNETOR_ACTUATOR_SPRING_M VALUES (100, 1, 0, 0, 0), (200, 1, 2, 1, 0), (300, 0, 0, 0, 0);
CREATE TABLE BELNETOR_CYLINDER_SIZE_M (CYLINDER_SIZE_ID INT, BORE_IN REAL, STROKE_IN REAL);
INSERT INTO BELNETOR_CYLINDER_SIZE_M VALUES (1, 6, 4), (2, 8, 4);
CREATE TABLE BELNETOR_SPRING_M (SPRING_NUMBER_ID INT, SPRING_DEFLECTION_IN REAL, SPRING_RATE_LBS_PER_IN REAL);
INSERT INTO BELNETOR_SPRING_M VALUES (1, 8, 100), (2, 8, 60);

INSERT INTO BELNETOR_ERROR_MSG_M VALUES
 (5321, 5321, 'Double acting: cylinder torque must exceed the soft seat shutoff and control torques'),
 (5322, 5322, 'Double acting: cylinder torque must exceed the metal seat shutoff and control torques'),
 (5323, 5323, 'Fail close: uncompressed spring torque must exceed the soft seat shutoff and control torques'),
 (5324, 5324, 'Fail close: actuator net torque must exceed the soft seat shutoff and control torques'),
 (5325, 5325, 'Fail close: uncompressed spring torque must exceed the metal seat shutoff and control torques'),
 (5326, 5326, 'Fail close: actuator net torque must exceed the metal seat shutoff and control torques'),
 (5327, 5327, 'Fail open: compressed spring torque must exceed the soft seat shutoff and control torques'),
 (5328, 5328, 'Fail open: actuator net torque must exceed the soft seat shutoff and control torques'),
 (5329, 5329, 'Fail open: uncompressed spring torque must exceed the soft seat control torque at 100 psi'),
 (5330, 5330, 'Fail open: compressed spring torque must exceed the metal seat shutoff and control torques'),
 (5331, 5331, 'Fail open: actuator net torque must exceed the metal seat shutoff and control torques'),
 (5332, 5332, 'Fail open: uncompressed spring torque must exceed the metal seat control torque at 100 psi');

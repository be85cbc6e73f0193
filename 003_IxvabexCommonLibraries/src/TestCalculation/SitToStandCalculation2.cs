/*
 * Turns a recording of acceleration (in g) and orientation quaternions from a sit-to-stand test
 * into repetition events, phase markers, scores and graph series. The constructor stores the raw
 * samples and profile values. GetSitToStandScore resamples both streams onto one shared grid, then
 * runs the step methods in a fixed order; each step reads private fields filled by earlier steps
 * and writes new ones. DoStep1_Z finds vertical motion and standing peaks; DoStep2 and DoStep3
 * place bottoms, back positions and phase edges; DoStep1_X and DoStep1_Y anchor horizontal motion
 * on those points; DoStep4 and DoStep5 turn speed, drift and timing into scores. GetScoreBreakdown
 * and the graph getters only read fields that scoring fills.
 */
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Utils;
using Ixvabex.Common.Libraries.WebViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MotionData = Ixvabex.Common.Libraries.TestData.MotionData;
using SitToStandScoreBreakdown = Ixvabex.Common.Libraries.TestData.SitToStandScoreBreakdown2;

namespace Ixvabex.Common.Libraries.TestCalculation
{

	/// <summary>
	/// Array access below mostly goes through MVal, MRange and SetMVal. The code counts those
	/// positions from 1 and uses negative positions from the end, so -1 is the last element. The
	/// plain indexer used in a few loops counts from 0, so take care when mixing the two styles.
	/// </summary>
	public class SitToStandCalculation2 : MatlabAbstractions
	{
		public List<string> TEMP_ExportData = null;

		public IEnumerable<object> TEMP_ExportData2 = null;

		public IEnumerable<object> TEMP_ExportData3 = null;

		/// <summary>
		/// Acceleration in m/s² along the sensor's own axes, with the gravity estimate removed.
		/// DoStep1_Z fills these with one value per resampled sample.
		/// </summary>
		MatlabArray linearACCx = null;
		MatlabArray linearACCy = null;
		MatlabArray linearACCz = null;
		/// <summary>
		/// Tait-Bryan angles per sample from MathExtensions.GetTaitBryanAngles, used as radians by
		/// the sin and cos calls. DoStep1_Z unwraps psi and shifts it to start near zero; phi
		/// extremes anchor most event searches.
		/// </summary>
		MatlabArray phi = null;
		MatlabArray psi = null;
		MatlabArray theta = null;
		/// <summary>
		/// Distance of (psi, phi, theta) from their averages over the first 100 samples. It is
		/// built in DoStep3 and used to find still periods around each back position.
		/// </summary>
		MatlabArray Euler_change_norm = null;
		/// <summary>
		/// Vertical displacement after both drift corrections of DoStep1_Z. DoStep2 and DoStep3
		/// search it for peaks, bottoms and phase edges.
		/// </summary>
		MatlabArray Dz = null;
		/// <summary>
		/// A 0/1 mask over samples marking the back position chosen for each repetition.
		/// Backposition holds the matching sample indices.
		/// </summary>
		MatlabIndexArray Backpos = null;
		/// <summary>
		/// Display copies of the displacement, velocity and acceleration axes. DoStep1_Y fills them
		/// in an axis order that depends on OsType; DoStep4 measures drift on DispX, DispY and
		/// DispZ.
		/// </summary>
		MatlabArray DispX = null;
		MatlabArray DispY = null;
		MatlabArray DispZ = null;
		MatlabArray DispDX = null;
		MatlabArray DispDY = null;
		MatlabArray DispDZ = null;
		MatlabArray DispVX = null;
		MatlabArray DispVY = null;
		MatlabArray DispVZ = null;
		MatlabArray DispAX = null;
		MatlabArray DispAY = null;
		MatlabArray DispAZ = null;
		/// <summary>
		/// Height range of each repetition, from its back position to the next standing peak. It
		/// feeds work, power, the lateral thresholds and avg_rising_height.
		/// </summary>
		MatlabArray max_Height = null;
		double rep_work = 0;
		/// <summary>
		/// Rising power per repetition from DoStep4. Work is divided by the rise length in samples
		/// and multiplied by 1000, which gives joules per second when samples are 1 ms apart.
		/// </summary>
		MatlabArray rep_power_con = null;
		MatlabArray Speed = null;
		MatlabIndexArray stand_pos2 = null;
		MatlabIndexArray seat1 = null;
		MatlabIndexArray seat2 = null;
		MatlabIndexArray stand_pos1 = null;
		MatlabArray avg_V_con = null;
		MatlabArray avg_V_momentum_no_null = null;
		/// <summary>
		/// Sample indices of the four phase edges of each repetition, taken in DoStep4 from the
		/// seat1, seat2, stand_pos2 and stand_pos1 masks.
		/// </summary>
		MatlabIndexArray stand_ecc = null;
		MatlabIndexArray stand_con = null;
		MatlabIndexArray seat_ecc = null;
		MatlabIndexArray seat_con = null;

		/// <summary>
		/// 0/1 masks from DoStep2. stand has a 1 where Dz first rises td above a stand bottom; sit
		/// has a 1 where Dz first falls td below a peak. sum(stand) becomes the repetition count.
		/// </summary>
		MatlabIndexArray stand = null;
		MatlabIndexArray sit = null;
		/// <summary>
		/// Masks marking the nearest non-still sample before and after each back position, found in
		/// DoStep3.
		/// </summary>
		MatlabIndexArray momentum1 = null;
		MatlabIndexArray momentum2 = null;
		/// <summary>
		/// Per-sample phase masks for the s9 chart. Each mask is 1 across one phase of every
		/// repetition.
		/// </summary>
		MatlabIndexArray landing = null;
		MatlabIndexArray seated = null;
		MatlabIndexArray raising = null;
		MatlabIndexArray standing = null;
		MatlabIndexArray falling = null;
		MatlabIndexArray momentum = null;
		/// <summary>
		/// Peak masks and index lists for phi, found with windows of ±500 and ±200 samples. The
		/// ±200 list, phi_max200, drives the velocity corrections and the choice of back positions.
		/// </summary>
		MatlabIndexArray phi_peak_pos500 = null;
		MatlabIndexArray phi_max500 = null;
		MatlabIndexArray phi_peak_pos200 = null;
		MatlabIndexArray phi_max200 = null;
		/// <summary>
		/// Indices of the stand_pos2 points. Their count becomes SitToStandCount.
		/// </summary>
		MatlabIndexArray Stand2Sit = null;

		MatlabIndexArray Stand = null;
		MatlabIndexArray Sit = null;
		/// <summary>
		/// Sample interval in seconds used by every trapezoid integration. It matches the divisions
		/// by 1000 elsewhere that turn sample counts into seconds.
		/// </summary>
		const double dt = 0.001;

		MatlabArray Dx = null;
		MatlabArray Dy = null;
		MatlabArray vec_direction = null;
		MatlabArray AccXonX = null;
		MatlabArray AccYonX = null;
		MatlabArray AccZonX = null;


		MatlabArray AccXonY = null;
		MatlabArray AccYonY = null;
		MatlabArray AccZonY = null;
		MatlabArray AccXonZ = null;
		MatlabArray AccYonZ = null;
		MatlabArray AccZonZ = null;

		/// <summary>
		/// Copy of dz_peak_location. DoStep4 uses it as the standing end of each repetition's drift
		/// line.
		/// </summary>
		MatlabIndexArray Fullstand = null;
		/// <summary>
		/// Signed sideways (DS) and along-path (DF) offsets of the most recent repetition only.
		/// D_LR and D_F collect them across all repetitions.
		/// </summary>
		MatlabArray DS = null;
		MatlabArray DF = null;

		/// <summary>
		/// Lateral penalty per repetition for each side and phase, where 0 is best. Their means
		/// give the side scores, and 100 minus their average gives lateral_score.
		/// </summary>
		MatlabArray left_scores_con = null;
		MatlabArray right_scores_con = null;
		MatlabArray left_scores_ecc = null;
		MatlabArray right_scores_ecc = null;
		/// <summary>
		/// Acceleration rotated into a level frame using the three angles, then negated. The z
		/// projection drives vertical motion; x and y drive the horizontal axes.
		/// </summary>
		MatlabArray AccProjectiononX = null;
		MatlabArray AccProjectiononY = null;
		MatlabArray AccProjectiononz = null;
		MatlabArray Az = null;

		/// <summary>
		/// Vertical velocity and displacement. The copies ending in 1 are snapshots taken before
		/// drift correction. The copies ending in 2 are detrended versions, used for peak search
		/// and the s12 graph.
		/// </summary>
		MatlabArray vz = null;
		MatlabArray vz1 = null;
		MatlabArray vz2 = null;
		MatlabArray dz = null;
		MatlabArray dz1 = null;
		MatlabArray dz2 = null;
		MatlabIndexArray standpoint = null;
		/// <summary>
		/// Sample indices of the standing peaks found in DoStep1_Z, in increasing order. Almost
		/// every later step walks consecutive pairs of these.
		/// </summary>
		MatlabIndexArray dz_peak_location = null;



		/// <summary>
		/// Masks set in DoStep2. sit_bot_location marks the first deep minimum after each peak;
		/// stand_bot_location marks the last deep minimum before the next rise.
		/// </summary>
		MatlabIndexArray sit_bot_location = null;
		MatlabIndexArray stand_bot_location = null;
		/// <summary>
		/// Copies of the bottom masks taken in DoStep3. Their indices t1 and t2 bound the landing
		/// phase.
		/// </summary>
		MatlabIndexArray touch1 = null;
		MatlabIndexArray touch2 = null;

		MatlabArray vx = null;
		MatlabArray vx1 = null;
		MatlabArray vx2 = null;
		MatlabArray dx = null;
		MatlabArray dx1 = null;
		MatlabArray Ax = null;
		MatlabArray Ay = null;
		MatlabArray vy = null;
		MatlabArray vy1 = null;
		MatlabArray vy2 = null;
		MatlabArray dy = null;
		MatlabArray dy1 = null;
		MatlabArray dy2 = null;
		/// <summary>
		/// Per-sample sideways, forward and vertical displacement measured from each repetition's
		/// back position. DoStep4 builds them and DoStep5 scores them.
		/// </summary>
		MatlabArray D_LR = null;
		MatlabArray D_F = null;
		MatlabArray D_V = null;
		/// <summary>
		/// Sideways distance that counts as drift, for the rising and the sitting movement. DoStep5
		/// sets both from repetition heights.
		/// </summary>
		double lateral_disp_threshold = 0;
		double lateral_disp_threshold_ecc = 0;

		MatlabIndexArray t1 = null;
		MatlabIndexArray t2 = null;
		MatlabIndexArray m1 = null;
		MatlabIndexArray m2 = null;
		MatlabIndexArray sitbotpos = null;
		MatlabIndexArray standbotpos = null;
		MatlabArray top_peak = null;
		/// <summary>
		/// Sample indices of the back positions. DoStep3 sets this list twice, and DoStep1_X and
		/// DoStep1_Y use its first entry as a drift anchor.
		/// </summary>
		MatlabIndexArray Backposition = null;
		/// <summary>
		/// First sample where integrated vertical acceleration exceeds 0.01 m/s in magnitude. Every
		/// integration starts here with zero velocity and displacement.
		/// </summary>
		int begin_point = 0;
		/// <summary>
		/// Scratch slope shared by the drift corrections in several steps. Each use overwrites it,
		/// so it holds nothing meaningful between steps.
		/// </summary>
		double change = 0;
		double avg_rising_height = 0;




		/// <summary>
		/// Fatigue measures set in DoStep5: the change in repetition time and rising speed between
		/// early and late repetitions, as raw values and as percentages.
		/// </summary>
		double percent_rep_time = 0;
		double rep_time_change = 0;
		double rep_time_change_adjusted = 0;
		double standing_speed_change = 0;
		double percent_stand_speed = 0;
		double Rep_Time_consistency = 0;
		/// <summary>
		/// Per-repetition averages of three parts: trend, smoothness, and momentum (rising) or
		/// control (falling). Their means become the two strength scores.
		/// </summary>
		MatlabArray rising_speed_score = null;
		MatlabArray falling_speed_score = null;


		double avg_percent_change_stand_power = 0;
		double lateral_score = 0;
		MatlabArray rising_trend_score = null;
		MatlabArray rising_smooth_score = null;
		MatlabArray momentum_speed_score = null;
		double rising_strength_score = 0;

		MatlabArray falling_trend_score = null;
		MatlabArray falling_smooth_score = null;
		MatlabArray falling_control_score = null;
		double falling_strength_score = 0;
		/// <summary>
		/// Stays null until DoStep5 counts rises. A run that stops early therefore leaves RepCount
		/// empty.
		/// </summary>
		int? rep_number = null;

		/// <summary>
		/// Component scores that DoStep5 combines into endurance_score and then STS_score. They
		/// stay 0 when DoStep5 does not finish.
		/// </summary>
		double rep_score = 0;
		double rest_score = 0;
		double change_score = 0;
		double endurance_score = 0;
		double STS_score = 0;






		/// <summary>
		/// Collects every graph group into one flat list and pairs it with the named scores. Each
		/// group is passed to TryAdd as a lambda rather than evaluated here. Most groups cast
		/// computed arrays that start as null, so they are meant to be read after scoring.
		/// </summary>
		public WebGraphCollection GetAllGraphs()
		{
			List<List<WebScatterGraphDisplay>> final = new List<List<WebScatterGraphDisplay>>();
			final.TryAdd(() => rawMotion);
			final.TryAdd(() => quatMotion);
			final.TryAdd(() => s1);
			final.TryAdd(() => s11);
			final.TryAdd(() => s12);
			final.TryAdd(() => s20);
			final.TryAdd(() => s21);
			final.TryAdd(() => s22);
			final.TryAdd(() => s4);
			final.TryAdd(() => s7);
			final.TryAdd(() => s8);
			final.TryAdd(() => s9);
			final.TryAdd(() => AdditionalGraphs);

			// SelectMany flattens the groups into one list of displays, in the order they were
			// added.
			return new WebGraphCollection
			{
				NamedScores = TryGetNamedScores(),
				ScatterGraphs = final.SelectMany(x => x).ToList()
			};
		}

		/// <summary>
		/// Maps the score breakdown to named scores. Any exception is printed and null is returned
		/// instead, so a scoring problem does not stop the graphs from being returned.
		/// </summary>
		private List<NamedScore> TryGetNamedScores()
		{
			try
			{
				return WebGraphBuilder.MapToNamedScores(GetScoreBreakdown());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return null;
		}

		/// <summary>
		/// Copies the score fields into a breakdown object. Array-backed scores are averaged
		/// through Utilities.TryEvaluate; scalar fields are copied as they stand. RepCount stays
		/// null when DoStep5 never counted repetitions.
		/// </summary>
		public SitToStandScoreBreakdown GetScoreBreakdown()
		{
			var result = new SitToStandScoreBreakdown
			{
				RepCount = rep_number,
				RisingTrendScore = Utilities.TryEvaluate(() => mean(rising_trend_score)),
				RisingSmoothScore = Utilities.TryEvaluate(() => mean(rising_smooth_score)),
				MomentumSpeedScore = Utilities.TryEvaluate(() => mean(momentum_speed_score)),
				RisingStrengthScore = rising_strength_score,
				FallingTrendScore = Utilities.TryEvaluate(() => mean(falling_trend_score)),
				FallingSmoothScore = Utilities.TryEvaluate(() => mean(falling_smooth_score)),
				FallingControlScore = Utilities.TryEvaluate(() => mean(falling_control_score)),
				FallingStrengthScore = falling_strength_score,
				RepScore = rep_score,
				RestScore = rest_score,
				ChangeScore = change_score,
				RepTimeConsistencyScore = Rep_Time_consistency,
				EnduranceScore = endurance_score,
				LeftConScore = Utilities.TryEvaluate(() => mean(left_scores_con)),
				RightConScore = Utilities.TryEvaluate(() => mean(right_scores_con)),
				LeftEccScore = Utilities.TryEvaluate(() => mean(left_scores_ecc)),
				RightEccScore = Utilities.TryEvaluate(() => mean(right_scores_ecc)),
				LateralScore = lateral_score,
				StsOverallScore = STS_score
			};
			return result;
		}
		/// <summary>
		/// Plots the raw samples against their own graph timestamps. It reads only the lists given
		/// to the constructor, not any computed field.
		/// </summary>
		List<WebScatterGraphDisplay> rawMotion
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Raw Accel",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("x", AccelData.Select(x => x.GraphTimeStamp).ToList(), AccelData.Select(x => x.AccelerationX).ToList<double>()),
							WebGraphBuilder.BuildWebLineGraph("y", AccelData.Select(x => x.GraphTimeStamp).ToList(), AccelData.Select(x => x.AccelerationY).ToList<double>()),
							WebGraphBuilder.BuildWebLineGraph("z", AccelData.Select(x => x.GraphTimeStamp).ToList(), AccelData.Select(x => x.AccelerationZ).ToList<double>()),
						}
					},
					new WebScatterGraphDisplay
					{
						Title = "Raw Gyro",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("rx", GyroData.Select(x => x.GraphTimeStamp).ToList(), GyroData.Select(x => x.RotationX).ToList()),
							WebGraphBuilder.BuildWebLineGraph("ry", GyroData.Select(x => x.GraphTimeStamp).ToList(), GyroData.Select(x => x.RotationY).ToList()),
							WebGraphBuilder.BuildWebLineGraph("rz", GyroData.Select(x => x.GraphTimeStamp).ToList(), GyroData.Select(x => x.RotationZ).ToList()),
						}
					},
					new WebScatterGraphDisplay
					{
						Title = "Raw Quaternion",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("qw", QuaternionData.Select(x => x.GraphTimeStamp).ToList(), QuaternionData.Select(x => x.QW).ToList()),
							WebGraphBuilder.BuildWebLineGraph("qx", QuaternionData.Select(x => x.GraphTimeStamp).ToList(), QuaternionData.Select(x => x.QX).ToList()),
							WebGraphBuilder.BuildWebLineGraph("qy", QuaternionData.Select(x => x.GraphTimeStamp).ToList(), QuaternionData.Select(x => x.QY).ToList()),
							WebGraphBuilder.BuildWebLineGraph("qz", QuaternionData.Select(x => x.GraphTimeStamp).ToList(), QuaternionData.Select(x => x.QZ).ToList()),
						}
					},
				};
				return result;
			}
		}
		/// <summary>
		/// Shows the angles and the gravity-free acceleration from DoStep1_Z. These series are
		/// built from the value lists alone, with no timestamps passed.
		/// </summary>
		List<WebScatterGraphDisplay> quatMotion
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Tait Bryan Angles",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("psi", (List<double>)psi),
							WebGraphBuilder.BuildWebLineGraph("phi", (List<double>)phi),
							WebGraphBuilder.BuildWebLineGraph("theta", (List<double>)theta)
						}
					},
					new WebScatterGraphDisplay {
						Title = "Acceleration No Gravity",
						Series = new List<WebScatterGraphSeries>
						{

							WebGraphBuilder.BuildWebLineGraph("x (no G)", (List<double>)linearACCx),
							WebGraphBuilder.BuildWebLineGraph("y (no G)", (List<double>)linearACCy),
							WebGraphBuilder.BuildWebLineGraph("z (no G)", (List<double>)linearACCz)
						}
					}
				};
				return result;
			}
		}
		/// <summary>
		/// Event masks are multiplied by the largest absolute value of the plotted signal, so each
		/// marked sample appears as a spike reaching the signal's full height. The ?? fallbacks
		/// substitute an empty mask when one was never set.
		/// </summary>
		List<WebScatterGraphDisplay> s1
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Phi",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("phi", (List<double>)phi),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)((Backpos ?? new MatlabIndexArray()) * max(abs(phi)))),
							WebGraphBuilder.BuildWebLineGraph("Seated Position", (List<double>)((sit ?? new MatlabIndexArray()) * max(abs(phi)))),
							WebGraphBuilder.BuildWebLineGraph("Standing Position", (List<double>)((stand ?? new MatlabIndexArray()) * max(abs(phi))))
						}
					},
					new WebScatterGraphDisplay {
						Title = "Euler Distance Norm",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Euler change norm", (List<double>)Euler_change_norm),
						}
					},
				};
				return result;
			}
		}
		/// <summary>
		/// Overlays drift-corrected vertical displacement, velocity and acceleration. Spikes mark
		/// the sit and stand bottoms, scaled to the largest absolute Dz.
		/// </summary>
		List<WebScatterGraphDisplay> s11
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay
					{
						Title = "Vertical Displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Vertical Displacement", (List<double>)Dz),
							WebGraphBuilder.BuildWebLineGraph("Vertical Velocity", (List<double>)vz),
							WebGraphBuilder.BuildWebLineGraph("Vertical Acceleration", (List<double>)Az),
							WebGraphBuilder.BuildWebLineGraph("Sit Bottom Location", (List<double>)((sit_bot_location ?? new MatlabIndexArray()) * max(abs(Dz)))),
							WebGraphBuilder.BuildWebLineGraph("Stand Bottom Location", (List<double>)((stand_bot_location ?? new MatlabIndexArray()) * max(abs(Dz))))
						}
					},
				};
				return result;
			}
		}
		/// <summary>
		/// Plots the detrended dz2 and vz2 copies used for the peak search, not the final Dz.
		/// </summary>
		List<WebScatterGraphDisplay> s12
		{
			get
			{
				var result = new List<WebScatterGraphDisplay>
				{

					new WebScatterGraphDisplay {
						Title = "Vertical Displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Vertical Displacement", (List<double>)dz2),
							WebGraphBuilder.BuildWebLineGraph("Vertical Velocity", (List<double>)vz2)
						}
					},
				};
				return result;
			}
		}
		/// <summary>
		/// Plots the display axes chosen at the end of DoStep1_Y. The Right, Up and Back labels
		/// follow that OS-dependent mapping.
		/// </summary>
		List<WebScatterGraphDisplay> s20
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Acceleration XYZ",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Acceleration Right", (List<double>)DispAX),
							WebGraphBuilder.BuildWebLineGraph("Acceleration Up", (List<double>)DispAY),
							WebGraphBuilder.BuildWebLineGraph("Acceleration Back", (List<double>)DispAZ)
						}
					},
				};
				return result;
			}
		}
		List<WebScatterGraphDisplay> s21
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Velocity XYZ",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Velocity Right", (List<double>)DispVX),
							WebGraphBuilder.BuildWebLineGraph("Velocity Up", (List<double>)DispVY),
							WebGraphBuilder.BuildWebLineGraph("Velocity Back", (List<double>)DispVZ)
						}
					},
				};
				return result;
			}
		}
		List<WebScatterGraphDisplay> s22
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Displacement XYZ",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Displacement Right", (List<double>)DispDX),
							WebGraphBuilder.BuildWebLineGraph("Displacement Up", (List<double>)DispDY),
							WebGraphBuilder.BuildWebLineGraph("Displacement Back", (List<double>)DispDZ)
						}
					},
				};
				return result;
			}
		}
		/// <summary>
		/// Overlays speed with the four phase-edge masks. stand_pos2 and seat1 bound the eccentric
		/// (sitting) movement; seat2 and stand_pos1 bound the concentric (rising) movement, the
		/// same pairing DoStep4 uses.
		/// </summary>
		List<WebScatterGraphDisplay> s4
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "movement speed (modulus of linear velocity)",
						YLabel = "m/s",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Linear speed", (List<double>)Speed),
							WebGraphBuilder.BuildWebLineGraph("eccentric stand points", (List<double>)(stand_pos2 * max(abs(Speed)))),
							WebGraphBuilder.BuildWebLineGraph("eccentric seat points", (List<double>)(seat1 * max(abs(Speed)))),
							WebGraphBuilder.BuildWebLineGraph("concentric seat points", (List<double>)(seat2 * max(abs(Speed)))),
							WebGraphBuilder.BuildWebLineGraph("concentric stand points", (List<double>)(stand_pos1 * max(abs(Speed))))
						}
					}
				};
				return result;
			}
		}
		/// <summary>
		/// Shows the drift series from DoStep4 with markers at the start of seating and at the back
		/// positions. These arrays are read directly, so this group needs DoStep3 and DoStep4 to
		/// have run.
		/// </summary>
		List<WebScatterGraphDisplay> s7
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Lateral displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Lateral displacement", (List<double>)D_LR),
							WebGraphBuilder.BuildWebLineGraph("Start Of Seated Position", (List<double>)(seat1 * max(abs(D_LR)))),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)(Backpos * max(abs(D_LR))))
						}
					},
					new WebScatterGraphDisplay {
						Title = "Forward displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Forward displacement", (List<double>)D_F),
							WebGraphBuilder.BuildWebLineGraph("Start Of Seated Position", (List<double>)(seat1 * max(abs(D_F)))),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)(Backpos * max(abs(D_F))))
						}
					},
					new WebScatterGraphDisplay {
						Title = "Vertical displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Vertical displacement", (List<double>)D_V),
							WebGraphBuilder.BuildWebLineGraph("Start Of Seated Position", (List<double>)(seat1 * max(abs(D_V)))),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)(Backpos * max(abs(D_V))))
						}
					}
				};
				return result;
			}
		}
		/// <summary>
		/// Combines phi, the Euler norm and vertical displacement with every event mask from
		/// DoStep3. This lets each phase edge be checked against the signals that chose it.
		/// </summary>
		List<WebScatterGraphDisplay> s8
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Phi",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Phi", (List<double>)phi),
							WebGraphBuilder.BuildWebLineGraph("Seated Position", (List<double>)(sit * max(abs(phi)))),
							WebGraphBuilder.BuildWebLineGraph("Standing Position", (List<double>)(stand * max(abs(phi))))
						}
					},
					new WebScatterGraphDisplay {
						Title = "Euler change Norm",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Euler Change Norm", (List<double>)Euler_change_norm),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)(Backpos * max(abs(Euler_change_norm)))),
							WebGraphBuilder.BuildWebLineGraph("Start Of Momentum Position", (List<double>)(momentum1 * max(abs(Euler_change_norm))))
						}
					},
					new WebScatterGraphDisplay {
						Title = "Vertical displacement",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("Vertical Displacement", (List<double>)DispZ),
							WebGraphBuilder.BuildWebLineGraph("Full Back Position", (List<double>)(Backpos * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("Start Of Momentum Position", (List<double>)(momentum1 * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("End Of Momentum Position", (List<double>)(momentum2 * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("Start Of Seated Position", (List<double>)(seat1 * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("End Of Seated Position", (List<double>)(seat2 * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("Start Of Standing Position", (List<double>)(stand_pos1 * max(abs(DispZ)))),
							WebGraphBuilder.BuildWebLineGraph("End Of Standing Position", (List<double>)(stand_pos2 * max(abs(DispZ))))
						}
					}
};
				return result;
			}
		}
		/// <summary>
		/// Scales the phase masks to 0.5 so the phase bands sit at a fixed height beside the
		/// vertical displacement curve.
		/// </summary>
		List<WebScatterGraphDisplay> s9
		{
			get
			{
				var result = new List<WebScatterGraphDisplay> {
					new WebScatterGraphDisplay {
						Title = "Vertical displacement with all phases",
						Series = new List<WebScatterGraphSeries>
						{
							WebGraphBuilder.BuildWebLineGraph("landing", (List<double>)(landing * .5)),
							WebGraphBuilder.BuildWebLineGraph("seated", (List<double>)(seated * .5)),
							WebGraphBuilder.BuildWebLineGraph("raising", (List<double>)(raising * .5)),
							WebGraphBuilder.BuildWebLineGraph("standing", (List<double>)(standing * .5)),
							WebGraphBuilder.BuildWebLineGraph("falling", (List<double>)(falling * .5)),
							WebGraphBuilder.BuildWebLineGraph("momentum", (List<double>)(momentum * .5)),
							WebGraphBuilder.BuildWebLineGraph("vertical displacement", (List<double>)DispZ)
						}
					}
				};
				return result;
			}
		}

		/// <summary>
		/// Raw sample lists as given to the constructor, with acceleration in g. The sample-count
		/// check, the resampling and the raw graphs read them.
		/// </summary>
		List<MotionData> AccelData { get; set; }

		List<MotionData> GyroData { get; set; }

		List<QuaternionData> QuaternionData { get; set; }

		/// <summary>
		/// Resampled streams of equal length, where item i of each refers to the same moment. All
		/// calculation steps read these rather than the raw lists.
		/// </summary>
		List<MotionData> EvenAccelData { get; set; }

		List<QuaternionData> EvenQuaternionData { get; set; }

		/// <summary>
		/// Compared case-insensitively with "ios" in DoStep1_Y to choose the display axis order, so
		/// it must not be null when scoring runs.
		/// </summary>
		string OsType { get; set; }
		/// <summary>
		/// Number of stand_pos2 points found by scoring. SetPowerData needs it to be above 0.
		/// </summary>
		public int SitToStandCount { get; set; } = 0;

		private double? _heightMeters;
		private double? _weightKilos;
		public double? HeightMeters { get => _heightMeters; set => _heightMeters = value; }
		public double? WeightKilos { get => _weightKilos; set => _weightKilos = value; }
		public double? ProfileBmi { get; set; }
		public double? StsMeanVelocity { get; set; }
		public double? StsMeanForce { get; set; }
		public double? StsMeanPower { get; set; }
		public double? AllometricStsPower { get; set; }
		public double? RelativeStsPower { get; set; }

		/// <summary>
		/// Mass in kg used for repetition work in DoStep4.
		/// </summary>
		double body_weight { get; set; }

		public double? CountdownTimeMs { get; set; }
		public DateTime? TestStartDate { get; set; }
		public List<int> StandDetectedMs { get; set; }
		public List<int> SitDetectedMs { get; set; }
		/// <summary>
		/// Failures of DoStep4 and DoStep5 collected by TryRunStep. A non-empty list means the
		/// scores from those steps may be partial.
		/// </summary>
		public List<Exception> Exceptions = new List<Exception>();
		private List<WebScatterGraphDisplay> AdditionalGraphs = new List<WebScatterGraphDisplay>();
		/// <summary>
		/// Only stores inputs and converts units; no calculation runs until GetSitToStandScore is
		/// called.
		/// </summary>
		public SitToStandCalculation2(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData, double? countdownTimeMs, DateTime? testStartDate, double? profileHeight, double? profileWeight, string osType)
		{
			CountdownTimeMs = countdownTimeMs;
			TestStartDate = testStartDate;
			// Profile height arrives in inches and weight in pounds. Both are converted by
			// extension methods on the nullable values.
			HeightMeters = profileHeight.InchesToMeters();
			WeightKilos = profileWeight.PoundsToKg();
			// Falls back to 67 kg when no weight is known, so work and power always have a mass.
			// For example, a 150 lb profile gives about 68 kg instead.
			body_weight = WeightKilos ?? 67;
			AccelData = accelDataInGs;
			GyroData = gyroData;
			QuaternionData = quaternionData;
			OsType = osType;
		}

		/// <summary>
		/// Entry point for scoring. It resamples the raw streams and runs every calculation step,
		/// leaving the results in fields for GetScoreBreakdown and the graph getters.
		/// </summary>
		public void GetSitToStandScore()
		{
			LogTimeStamp();
			// A recording with 2000 or fewer accel or quaternion samples returns without scoring,
			// so every score field keeps its initial value.
			if (AccelData.Count <= 2000 || QuaternionData.Count <= 2000)
				return;
			// A countdown time is preferred over a start date. With neither, the method throws
			// before any calculation.
			if (CountdownTimeMs != null)
				GetEvenlySpacedData(CountdownTimeMs.Value);
			else if (TestStartDate != null)
				GetEvenlySpacedData(TestStartDate.Value);
			else throw new Exception("No start time or date recorded for test!!!");
			LogTimeStamp();
			CalculateSitToStandScore();
		}

		/// <summary>
		/// Keeps only samples after the countdown, takes the time span both streams cover, caps it
		/// at 30 s, resamples each stream, and trims them to equal length.
		/// </summary>
		private void GetEvenlySpacedData(double countdownTimeMs)
		{
			CountdownTimeMs = countdownTimeMs;
			const double graceMs = 30000;
			var accelData = AccelData
				.Where(x => x.SensorTimestampMs > countdownTimeMs)
				.ToList();
			var quatData = QuaternionData
				.Where(x => x.SensorTimestampMs > countdownTimeMs)
				.ToList();

			// start is the later of the two first timestamps and stop the earlier of the two last
			// ones, so the window lies inside both streams. First and Last throw if no sample
			// follows the countdown.
			var start = Math.Max(accelData.First().SensorTimestampMs, quatData.First().SensorTimestampMs);
			var stop = Math.Min(accelData.Last().SensorTimestampMs, quatData.Last().SensorTimestampMs);
			// Example: a start of 5000 ms with data up to 50000 ms gives a stop of 35000.
			stop = Math.Min(stop, start + graceMs);

			var evenAccel = MathExtensions.GetEvenlySpacedData(accelData, 1, start, stop, true);
			var evenQuat = MathExtensions.GetEvenlySpacedData(quatData, 1, start, stop);

			// The two resampled lists can differ in length. Trimming both to the shorter one keeps
			// sample i paired across them.
			var maxSize = Math.Min(evenAccel.Count, evenQuat.Count);
			if (evenAccel.Count > maxSize)
				evenAccel = evenAccel.Take(maxSize).ToList();
			if (evenQuat.Count > maxSize)
				evenQuat = evenQuat.Take(maxSize).ToList();

			EvenAccelData = evenAccel;
			EvenQuaternionData = evenQuat;
		}
		/// <summary>
		/// Same resampling, but keyed on OccurredOn counted from the start date. This path has no
		/// shared start and stop and no 30 s cap.
		/// </summary>
		private void GetEvenlySpacedData(DateTime testStartDate)
		{
			TestStartDate = testStartDate;

			var accelData = AccelData
				.Where(x => Extensions.Extensions.GetMsSince(x.OccurredOn, testStartDate) > 0)
				.ToList();
			var evenAccel = MathExtensions.GetEvenlySpacedData_OccurredOn(accelData, 1, testStartDate, true);

			var quatData = QuaternionData
				.Where(x => Extensions.Extensions.GetMsSince(x.OccurredOn, testStartDate) > 0)
				.ToList();
			var evenQuat = MathExtensions.GetEvenlySpacedData_OccurredOn(quatData, 1, testStartDate);

			var maxSize = Math.Min(evenAccel.Count, evenQuat.Count);
			if (evenAccel.Count > maxSize)
				evenAccel = evenAccel.Take(maxSize).ToList();
			if (evenQuat.Count > maxSize)
				evenQuat = evenQuat.Take(maxSize).ToList();

			EvenAccelData = evenAccel;
			EvenQuaternionData = evenQuat;
		}

		/// <summary>
		/// Order matters. DoStep1_X and DoStep1_Y read Backposition from DoStep3 and peaks from
		/// DoStep1_Z, so they run after DoStep3. The first five steps are not guarded, so their
		/// exceptions reach the caller.
		/// </summary>
		private void CalculateSitToStandScore()
		{
			DoStep1_Z();
			DoStep2();
			DoStep3();
			DoStep1_X();
			DoStep1_Y();

			// DoStep4 and DoStep5 are guarded, so their failures end up in Exceptions. DoStep5
			// reads fields that DoStep4 sets, so it depends on DoStep4 having finished.
			TryRunStep(DoStep4);
			TryRunStep(DoStep5);
			// SitToStandCount is the number of stand_pos2 points, or 0 when there are none.
			SitToStandCount = Stand2Sit?.Count ?? 0;
		}

		/// <summary>
		/// Runs one step, records any exception in Exceptions and does not rethrow it, so the next
		/// step still runs.
		/// </summary>
		private void TryRunStep(Action func)
		{
			try
			{
				func();
			}
			catch (Exception ex)
			{
				Exceptions.Add(ex);
			}
		}

		/// <summary>
		/// Turns quaternions and acceleration into gravity-free vertical motion and finds the
		/// standing peaks. It computes the angles, finds phi peaks, removes gravity, rotates
		/// acceleration into a level frame and integrates from begin_point. Drift is corrected
		/// twice: acceleration is shifted so velocity returns to zero at each phi peak, then
		/// velocity is shifted so every standing peak has the same height.
		/// </summary>
		private void DoStep1_Z()
		{
			LogTimeStamp();

			var accelData = EvenAccelData;
			var quatData = EvenQuaternionData;

			// test2, test3 and test4 are the raw accel axes in g, paired with the angle arrays
			// sample by sample.
			MatlabArray test2 = new MatlabArray(accelData.Select(i => i.AccelerationX).ToList());
			MatlabArray test3 = new MatlabArray(accelData.Select(i => i.AccelerationY).ToList());
			MatlabArray test4 = new MatlabArray(accelData.Select(i => i.AccelerationZ).ToList());

			List<double> A1 = quatData.Select(i => i.QW).ToList();
			List<double> B1 = quatData.Select(i => i.QX).ToList();
			List<double> C1 = quatData.Select(i => i.QY).ToList();
			List<double> D1 = quatData.Select(i => i.QZ).ToList();
			var taitBryanAngles = MathExtensions.GetTaitBryanAngles(A1, B1, C1, D1);

			theta = new MatlabArray(taitBryanAngles.Select(x => x.theta));
			phi = new MatlabArray(taitBryanAngles.Select(x => x.phi));
			psi = new MatlabArray(taitBryanAngles.Select(x => x.psi));

			// Unwraps psi. A jump of more than 1.5π between neighbours is undone by ±2π. Example:
			// 3.1 followed by -3.1 is a drop of 6.2, so the second value becomes about 3.18.
			for (int i = 2; i <= length(psi); i++)
			{
				if (psi.MVal(i) - psi.MVal(i - 1) > Math.PI * 1.5)
					psi.SetMVal(i, psi.MVal(i) - 2 * Math.PI);
				else if (psi.MVal(i - 1) - psi.MVal(i) > Math.PI * 1.5)
					psi.SetMVal(i, psi.MVal(i) + 2 * Math.PI);
			}

			// Shifts psi so its first 10 samples average 0.
			double mean1 = mean(psi.MRange(1, 10));
			psi -= mean1;

			double mean2 = mean(phi); //# Mean value of phi

			// A phi peak must exceed the overall mean of phi and be the largest value within ±500
			// samples (or up to the end, near the tail). After a hit the scan skips 101 samples.
			// The scan starts at sample 501 and stops 100 samples before the end.
			int nonseparated_boundary500 = 500;

			phi_peak_pos500 = zeros_index(1, length(phi));
			for (int i = nonseparated_boundary500 + 1; i <= length(phi) - 100; i++)
			{
				if (i > length(phi) - nonseparated_boundary500)
				{
					if (phi.MVal(i) > mean2 && phi.MVal(i) == max(phi.MRange(i - nonseparated_boundary500, -1)))
					{
						phi_peak_pos500.SetMVal(i, 1);
						i += 100;
					}
				}
				else
				{
					if (phi.MVal(i) > mean2 && phi.MVal(i) == max(phi.MRange(i - nonseparated_boundary500, i + nonseparated_boundary500)))
					{
						phi_peak_pos500.SetMVal(i, 1);
						i += 100;
					}
				}
			}
			phi_max500 = find(phi_peak_pos500, number => number == 1);

			// The same search with a ±200 window gives phi_max200, which drives the drift
			// corrections and the back positions.
			int nonseparated_boundary200 = 200;
			phi_peak_pos200 = zeros_index(1, length(phi));
			for (int i = nonseparated_boundary200 + 1; i <= length(phi) - 100; i++)
			{
				if (i > length(phi) - nonseparated_boundary200)
				{
					if (phi.MVal(i) > mean2 && phi.MVal(i) == max(phi.MRange(i - nonseparated_boundary200, -1)))
					{
						phi_peak_pos200.SetMVal(i, 1);
						i += 100;
					}
				}
				else
				{
					if (phi.MVal(i) > mean2 && phi.MVal(i) == max(phi.MRange(i - nonseparated_boundary200, i + nonseparated_boundary200)))
					{
						phi_peak_pos200.SetMVal(i, 1);
						i += 100;
					}
				}
			}
			phi_max200 = find(phi_peak_pos200, number => number == 1);
			LogTimeStamp();

			// With g = -1, these are the gravity components in g along the sensor axes, derived
			// from theta and phi.
			double g = -1;
			var temp1 = new MatlabArray(taitBryanAngles.Select(i => -g * Math.Sin(i.theta)).ToList());
			var temp2 = new MatlabArray(taitBryanAngles.Select(i => g * Math.Cos(i.theta) * Math.Sin(i.phi)).ToList());
			var temp3 = new MatlabArray(taitBryanAngles.Select(i => g * Math.Cos(i.theta) * Math.Cos(i.phi)).ToList());

			// Subtracting the gravity components removes gravity, and multiplying by 9.81 converts
			// g to m/s².
			linearACCx = (test2 - temp1) * 9.81;
			linearACCy = (test3 - temp2) * 9.81;
			linearACCz = (test4 - temp3) * 9.81;


			LogTimeStamp();
			// The three projections use terms of the rotation built from phi, theta and psi. Each
			// sum is negated before use.
			AccXonZ = -1 * linearACCx * sin(theta); // minus 1 depending on rotation direction
			AccYonZ = linearACCy * sin(phi) * cos(theta);
			AccZonZ = linearACCz * cos(phi) * cos(theta);
			AccProjectiononz = -1 * (AccXonZ + AccYonZ + AccZonZ);

			AccXonX = linearACCx * cos(psi) * cos(theta);
			AccYonX = linearACCy * (-1 * cos(phi) * sin(psi) + cos(psi) * sin(phi) * sin(theta));
			AccZonX = linearACCz * (sin(phi) * sin(psi) + cos(psi) * cos(phi) * sin(theta));
			AccProjectiononX = -1 * (AccXonX + AccYonX + AccZonX);


			AccXonY = linearACCx * cos(theta) * sin(psi);
			AccYonY = linearACCy * (cos(phi) * cos(psi) + sin(psi) * sin(phi) * sin(theta));
			AccZonY = linearACCz * (-1 * sin(phi) * cos(psi) + sin(psi) * cos(phi) * sin(theta));
			AccProjectiononY = -1 * (AccXonY + AccYonY + AccZonY);

			// Example: if the running sum of Az × 0.001 first exceeds 0.01 m/s in magnitude at
			// sample 800, integration starts there. If it never does, begin_point stays 0.
			begin_point = 0;
			for (int i = 2; i <= length(AccProjectiononz); i++)
			{
				if (abs(sum(AccProjectiononz.MRange(1, i) * dt)) > 0.01)
				{
					begin_point = i;
					break;
				}
			}

			// Velocity and displacement start at 0 at begin_point. Values before it are left
			// unset.
			vz = new MatlabArray();
			dz = new MatlabArray();
			vz.SetMVal(begin_point, 0);
			dz.SetMVal(begin_point, 0);
			Az = new MatlabArray(AccProjectiononz);

			// Trapezoid rule: v(i) = v(i-1) + (a(i-1) + a(i)) × dt / 2. Example: accelerations of
			// 1 and 3 m/s² add 0.002 m/s.
			for (int i = begin_point + 1; i <= length(Az); i++)
			{
				vz.SetMVal(i, vz.MVal(i - 1) + (Az.MVal(i - 1) + Az.MVal(i)) * dt / 2.0);
			}
			vz1 = new MatlabArray(vz);

			// First drift correction. The velocity gained between phi peaks is treated as error:
			// dividing it by the elapsed seconds gives a constant that is subtracted from Az over
			// that span.
			for (int t = 1; t <= length(phi_max200); t++)
			{
				if (t == 1)
				{
					// The first span runs from begin_point to the first phi peak. Example: 0.3 m/s
					// at a peak 1000 samples after begin_point gives change = 0.3 × 1000 / 1000 =
					// 0.3 m/s². Removing that over 1 s brings the re-integrated velocity to about
					// zero there.
					change = vz.MVal(phi_max200.MVal(1)) * 1000 / (phi_max200.MVal(1) - begin_point);
					Az.SetMRange(begin_point, phi_max200.MVal(1), Az.MRange(begin_point, phi_max200.MVal(1)) - change);
				}
				else
				{
					if (t < length(phi_max200))
					{
						change = (vz.MVal(phi_max200.MVal(t)) - vz.MVal(phi_max200.MVal(t - 1))) * 1000 / (phi_max200.MVal(t) - phi_max200.MVal(t - 1));
						Az.SetMRange(phi_max200.MVal(t - 1) + 1, phi_max200.MVal(t), Az.MRange(phi_max200.MVal(t - 1) + 1, phi_max200.MVal(t)) - change);
					}
					else
					{
						// The last peak's slope is applied from the previous peak through the end
						// of the array (-1), so the tail takes on the last span's correction.
						change = (vz.MVal(phi_max200.MVal(t)) - vz.MVal(phi_max200.MVal(t - 1))) * 1000 / (phi_max200.MVal(t) - phi_max200.MVal(t - 1));
						Az.SetMRange(phi_max200.MVal(t - 1) + 1, -1, Az.MRange(phi_max200.MVal(t - 1) + 1, -1) - change);
					}
				}
			}

			// Velocity is re-integrated from the corrected acceleration before it is integrated
			// again into displacement.
			for (int i = begin_point + 1; i <= length(Az); i++)
			{
				vz.SetMVal(i, vz.MVal(i - 1) + (Az.MVal(i - 1) + Az.MVal(i)) * dt / 2.0);
			}

			for (int i = begin_point + 1; i <= length(vz) - 1; i++)
			{
				dz.SetMVal(i, dz.MVal(i - 1) + (vz.MVal(i - 1) + vz.MVal(i)) * dt / 2.0);
			}

			dz1 = new MatlabArray(dz);
			LogTimeStamp();

			// vz2 and dz2 are copies for the peak search. The detrend and shift below change only
			// dz2, leaving dz for the final correction.
			vz2 = new MatlabArray(vz);
			dz2 = new MatlabArray(dz);
			// Detrending covers only begin_point onward. The second SetMRange shifts that span so
			// dz2 is exactly 0 at begin_point.
			dz2.SetMRange(begin_point, -1, detrend(dz2.MRange(begin_point, -1), 2));
			dz2.SetMRange(begin_point, -1, (dz2.MRange(begin_point, -1) - dz2.MVal(begin_point)));
			standpoint = zeros_index(1, length(dz2));
			dz_peak_location = new MatlabIndexArray();

			// arr(i) is the largest phi within ±200 samples of i, so phi(i) == arr(i) marks a
			// local phi maximum. Only samples 201 to length-200 are filled.
			MatlabArray arr = new MatlabArray();
			for (int i = 201; i <= length(phi) - 200; i++)
				arr.SetMVal(i, max(phi.MRange(i - 200, i + 200)));


			// dz2_down is the slot for the next peak, one more than the number of peaks found so
			// far. dz2_up is both the half-width of the maximum window and the jump after each
			// hit. dz2_down_condition says whether dz2 has fallen enough since the last peak for
			// another to be accepted.
			int dz2_down = 1;
			int dz2_up = 400;
			int cDx2 = dz2_up + 1;
			bool dz2_down_condition = true;
			while (cDx2 <= length(dz2) - dz2_up)
			{
				// The first peak must be the maximum within ±400 samples and at least 0.2 above
				// the lowest earlier dz2. Example: a candidate at 0.45 with an earlier low of 0.1
				// passes, since 0.45 > 0.3.
				bool dz2_up_condition = dz2_down == 1
					&& dz2.MVal(cDx2) == max(dz2.MRange(cDx2 - dz2_up, cDx2 + dz2_up))
					&& dz2.MVal(cDx2) > min(dz2.MRange(1, cDx2)) + 0.2;
				if (dz2_up_condition)
				{
					// The accepted peak is moved to the nearest local phi maximum. The search
					// scans backward from just before the candidate and forward from it, each
					// stopping at the first sample where phi equals arr.
					int Max_pos1 = cDx2 - 1;
					for (; Max_pos1 >= 201; Max_pos1--)
					{
						var dz_min_phi = arr.MVal(Max_pos1);
						if (phi.MVal(Max_pos1) == dz_min_phi)
							break;
					}

					int Max_pos2 = cDx2;
					for (; Max_pos2 <= length(dz2) - 200; Max_pos2++)
					{
						var dz_min_phi = arr.MVal(Max_pos2);
						if (phi.MVal(Max_pos2) == dz_min_phi)
							break;
					}
					// The closer of the two positions wins, and a tie goes to the backward one.
					// The search then jumps dz2_up samples plus the loop's own step and waits for
					// dz2 to fall before accepting another peak.
					if ((cDx2 - Max_pos1) <= (Max_pos2 - cDx2))
					{
						dz_peak_location.SetMVal(dz2_down, Max_pos1);
						cDx2 += dz2_up;
						dz2_down++;
						dz2_down_condition = false;
					}
					else
					{
						dz_peak_location.SetMVal(dz2_down, Max_pos2);
						cDx2 += dz2_up;
						dz2_down++;
						dz2_down_condition = false;
					}
				}
				else
				{
					// A later peak also needs the re-armed flag. It must rise above the lowest dz2
					// since the previous peak by min(0.2, half of that drop). Example: previous
					// peak 0.5 and low 0.2 give a drop of 0.3, so the candidate must exceed 0.35.
					var dz2_down_condition2 = dz2_down > 1
							&& dz2.MVal(cDx2) == max(dz2.MRange(cDx2 - dz2_up, cDx2 + dz2_up))
							&& dz2_down_condition
							&& dz2.MVal(cDx2) > min(dz2.MRange(dz_peak_location.MVal(dz2_down - 1), cDx2)) + min(0.2, (dz2.MVal(dz_peak_location.MVal(dz2_down - 1)) - min(dz2.MRange(dz_peak_location.MVal(dz2_down - 1), cDx2))) / 2);
					if (dz2_down_condition2)
					{
						int Max_pos0 = cDx2 - 1;
						for (; Max_pos0 >= 201; Max_pos0--)
						{
							var dz_min_phi = arr.MVal(Max_pos0);
							if (phi.MVal(Max_pos0) == dz_min_phi)
								break;
						}

						int Max_pos3 = cDx2;
						for (; Max_pos3 <= length(dz2) - 200; Max_pos3++)
						{
							var dz_min_phi = arr.MVal(Max_pos3);
							if (phi.MVal(Max_pos3) == dz_min_phi)
								break;

						}
						if ((cDx2 - Max_pos0) <= (Max_pos3 - cDx2))
						{
							dz_peak_location.SetMVal(dz2_down, Max_pos0);
							cDx2 += dz2_up;
							dz2_down++;
							dz2_down_condition = false;
						}
						else
						{
							dz_peak_location.SetMVal(dz2_down, Max_pos3);
							cDx2 += dz2_up;
							dz2_down++;
							dz2_down_condition = false;
						}

					}
				}

				// Re-arms the search once dz2 falls. With one peak found, dz2 must drop below half
				// that peak's height; after that, more than 0.2 below the latest peak. Example: a
				// first peak of 0.5 re-arms once dz2 < 0.25.
				if ((dz2_down == 2 && dz2.MVal(cDx2) < dz2.MVal(dz_peak_location.MVal(dz2_down - 1)) / 2))
					dz2_down_condition = true;
				else if (dz2_down > 2 && dz2.MVal(cDx2) < dz2.MVal(dz_peak_location.MVal(dz2_down - 1)) - 0.2)
					dz2_down_condition = true;
				cDx2++;
			}

			LogTimeStamp();
			// standpoint gets a 1 at each accepted peak. dz_peak_location keeps the indices that
			// every later step uses.
			standpoint.SetMVals(dz_peak_location, 1);
			double t10;
			// t10 is the target height for the first peak: dz2 at that peak, or 0.4 when no peak
			// was found.
			if (!isempty(dz_peak_location))
			{
				t10 = dz2.MVal(dz_peak_location.MVal(1));
			}
			else
			{
				t10 = 0.4;
			}

			int nn;

			// Second correction, run only with two or more peaks. It shifts vz so dz at the first
			// peak equals t10 and dz at each later peak equals dz at the peak before, so all
			// standing heights match the first.
			if (length(dz_peak_location) > 1)
			{
				for (nn = 1; nn <= length(dz_peak_location); nn++)
				{
					if (nn == 1)
					{
						// Example: dz is 0.55 at one peak and 0.45 at the peak before, 2000
						// samples apart. change = 0.1 × 1000 / 2000 = 0.05 m/s, and removing it
						// over 2 s lowers that peak by 0.1.
						change = (dz.MVal(dz_peak_location.MVal(nn)) - t10) * 1000 / (dz_peak_location.MVal(nn) - begin_point);
						vz.SetMRange(begin_point, dz_peak_location.MVal(nn), vz.MRange(begin_point, dz_peak_location.MVal(nn)) - change);
					}
					else
					{
						change = (dz.MVal(dz_peak_location.MVal(nn)) - dz.MVal(dz_peak_location.MVal(nn - 1))) * 1000 / (dz_peak_location.MVal(nn) - dz_peak_location.MVal(nn - 1));
						vz.SetMRange(dz_peak_location.MVal(nn - 1) + 1, dz_peak_location.MVal(nn), vz.MRange(dz_peak_location.MVal(nn - 1) + 1, dz_peak_location.MVal(nn)) - change);
					}
				}
			}

			// Final displacement integration over the corrected velocity. Dz is then taken as a
			// new copy of dz.
			for (int i = begin_point + 1; i <= length(vz); i++)
			{
				dz.SetMVal(i, dz.MVal(i - 1) + (vz.MVal(i - 1) + vz.MVal(i)) * dt / 2.0);
			}

			Dz = new MatlabArray(dz);
			LogTimeStamp();
		}

		/// <summary>
		/// Builds x displacement in the same way as the vertical one, but anchors drift on points
		/// found later. Velocity is shifted so dx is zero at the first back position and equal at
		/// consecutive standing peaks. It needs Backposition from DoStep3.
		/// </summary>
		private void DoStep1_X()
		{
			vx = new MatlabArray();
			dx = new MatlabArray();
			vx.SetMVal(begin_point, 0);
			dx.SetMVal(begin_point, 0);
			// Ax is linearly detrended and shifted so its first sample is 0, removing a constant
			// acceleration offset before integration.
			Ax = MatlabExtensions.LinearDetrend(AccProjectiononX);
			Ax -= Ax.MVal(1);

			for (int i = begin_point + 1; i <= length(Ax); i++)
			{
				vx.SetMVal(i, vx.MVal(i - 1) + (Ax.MVal(i - 1) + Ax.MVal(i)) * dt / 2.0);
			}
			LogTimeStamp();
			vx1 = new MatlabArray(vx);
			// vx is detrended from begin_point onward and shifted to start at 0. vx1 and vx2 keep
			// the before and after copies.
			vx.SetMRange(begin_point, -1, detrend(vx.MRange(begin_point, -1), 2));
			vx.SetMRange(begin_point, -1, (vx.MRange(begin_point, -1) - vx.MVal(begin_point)));
			vx2 = new MatlabArray(vx);
			LogTimeStamp();
			for (int cx = begin_point + 1; cx <= length(vx); cx++)
			{
				dx.SetMVal(cx, dx.MVal(cx - 1) + (vx.MVal(cx - 1) + vx.MVal(cx)) * dt / 2.0);
			}
			dx1 = new MatlabArray(dx);
			// Example: dx of 0.2 m at a first back position 2000 samples after begin_point gives
			// change = 0.1 m/s. Removing that over 2 s returns dx to about 0 there.
			change = dx.MVal(Backposition.MVal(1)) * 1000 / (Backposition.MVal(1) - begin_point);
			vx.SetMRange(begin_point, Backposition.MVal(1), vx.MRange(begin_point, Backposition.MVal(1)) - change);
			for (int i = begin_point + 1; i <= length(vx); i++)
			{
				dx.SetMVal(i, dx.MVal(i - 1) + (vx.MVal(i - 1) + vx.MVal(i)) * dt / 2.0);
			}

			// Each span between standing peaks is then shifted so dx ends at the value it had at
			// the previous peak. This pass is skipped unless there are at least two peaks.
			if (length(dz_peak_location) > 1)
			{
				for (int i = 2; i <= length(dz_peak_location); i++)
				{
					change = (dx.MVal(dz_peak_location.MVal(i)) - dx.MVal(dz_peak_location.MVal(i - 1))) * 1000 / (dz_peak_location.MVal(i) - dz_peak_location.MVal(i - 1));
					vx.SetMRange(dz_peak_location.MVal(i - 1) + 1, dz_peak_location.MVal(i), vx.MRange(dz_peak_location.MVal(i - 1) + 1, dz_peak_location.MVal(i)) - change);
				}
			}

			for (int i = begin_point + 1; i <= length(vx); i++)
			{
				dx.SetMVal(i, dx.MVal(i - 1) + (vx.MVal(i - 1) + vx.MVal(i)) * dt / 2.0);
			}

			Dx = dx * 1;
			LogTimeStamp();
		}

		/// <summary>
		/// Builds y displacement with both correction styles. First, acceleration is shifted so
		/// velocity returns to zero at each phi peak, as for z. Then velocity is detrended and
		/// anchored on the first back position and the standing peaks, as for x. It ends by mapping
		/// all three axes into the display arrays.
		/// </summary>
		private void DoStep1_Y()
		{
			vy = new MatlabArray();
			dy = new MatlabArray();
			vy.SetMVal(begin_point, 0);
			dy.SetMVal(begin_point, 0);
			Ay = new MatlabArray(AccProjectiononY);
			for (int i = begin_point + 1; i <= length(Ay); i++)
			{
				vy.SetMVal(i, vy.MVal(i - 1) + (Ay.MVal(i - 1) + Ay.MVal(i)) * dt / 2.0);
			}

			LogTimeStamp();
			vy1 = new MatlabArray(vy);

			for (int i = 1; i <= length(phi_max200); i++)
			{
				if (i == 1)
				{
					// Unlike the z version, the first span here starts at sample 1, and the slope
					// divides by the peak index itself rather than by its distance from
					// begin_point.
					change = vy.MVal(phi_max200.MVal(1)) * 1000 / (phi_max200.MVal(1));
					Ay.SetMRange(1, phi_max200.MVal(1), Ay.MRange(1, phi_max200.MVal(1)) - change);
				}
				else
				{
					if (i < length(phi_max200))
					{
						change = (vy.MVal(phi_max200.MVal(i)) - vy.MVal(phi_max200.MVal(i - 1))) * 1000 / (phi_max200.MVal(i) - phi_max200.MVal(i - 1));
						Ay.SetMRange(phi_max200.MVal(i - 1) + 1, phi_max200.MVal(i), Ay.MRange(phi_max200.MVal(i - 1) + 1, phi_max200.MVal(i)) - change);
					}
					else
					{
						change = (vy.MVal(phi_max200.MVal(i)) - vy.MVal(phi_max200.MVal(i - 1))) * 1000 / (phi_max200.MVal(i) - phi_max200.MVal(i - 1));
						Ay.SetMRange(phi_max200.MVal(i - 1) + 1, -1, Ay.MRange(phi_max200.MVal(i - 1) + 1, -1) - change);
					}
				}
			}

			for (int i = begin_point + 1; i <= length(Ay); i++)
			{
				vy.SetMVal(i, vy.MVal(i - 1) + (Ay.MVal(i - 1) + Ay.MVal(i)) * dt / 2.0);
			}

			// vy gets two detrend passes: detrend of order 2 from begin_point onward, then
			// QuadraticDetrend over the whole array. A final shift makes vy start at 0.
			vy.SetMRange(begin_point, -1, detrend(vy.MRange(begin_point, -1), 2));
			vy = MatlabExtensions.QuadraticDetrend(vy);
			vy -= vy.MVal(1);
			LogTimeStamp();
			vy2 = new MatlabArray(vy);

			for (int i = begin_point + 1; i <= length(vy); i++)
			{
				dy.SetMVal(i, dy.MVal(i - 1) + (vy.MVal(i - 1) + vy.MVal(i)) * dt / 2.0);
			}
			dy1 = new MatlabArray(dy);
			// Anchors drift on the first back position. The velocity offset that integrates to dy
			// there is removed from begin_point up to that point.
			change = dy.MVal(Backposition.MVal(1)) * 1000 / (Backposition.MVal(1) - begin_point);
			vy.SetMRange(begin_point, Backposition.MVal(1), vy.MRange(begin_point, Backposition.MVal(1)) - change);
			for (int i = begin_point + 1; i <= length(vy); i++)
			{
				dy.SetMVal(i, dy.MVal(i - 1) + (vy.MVal(i - 1) + vy.MVal(i)) * dt / 2.0);
			}
			if (length(dz_peak_location) > 1)
			{
				for (int i = 2; i <= length(dz_peak_location); i++)
				{
					change = (dy.MVal(dz_peak_location.MVal(i)) - dy.MVal(dz_peak_location.MVal(i - 1))) * 1000 / (dz_peak_location.MVal(i) - dz_peak_location.MVal(i - 1));
					vy.SetMRange(dz_peak_location.MVal(i - 1) + 1, dz_peak_location.MVal(i), vy.MRange(dz_peak_location.MVal(i - 1) + 1, dz_peak_location.MVal(i)) - change);
				}
			}

			// This last integration starts at sample 2 rather than begin_point, so dy is rebuilt
			// over the whole array.
			for (int i = 2; i <= length(vy); i++)
			{
				dy.SetMVal(i, dy.MVal(i - 1) + (vy.MVal(i - 1) + vy.MVal(i)) * dt / 2.0);
			}
			Dy = dy * 1;
			LogTimeStamp();

			// For "ios", display x is Dx and display back is -Dy; any other OsType swaps them (x
			// from Dy, back from -Dx). Up is always Dz, and the velocity and acceleration blocks
			// below use the same mapping. DispX and DispY keep the unmapped Dx and Dy.
			if (OsType.ToLower() == "ios")
			{
				DispX = new MatlabArray(Dx);
				DispY = new MatlabArray(Dy);
				DispDX = 1 * Dx;
				DispDY = 1 * Dz;
				DispDZ = -1 * Dy;
			}
			else
			{
				DispX = new MatlabArray(Dx);
				DispY = new MatlabArray(Dy);
				DispDX = 1 * Dy;
				DispDY = 1 * Dz;
				DispDZ = -1 * Dx;
			}
			DispZ = new MatlabArray(Dz);
			if (OsType.ToLower() == "ios")
			{
				DispVX = 1 * vx;
				DispVY = 1 * vz;
				DispVZ = -1 * vy;
			}
			else
			{
				DispVX = 1 * vy;
				DispVY = 1 * vz;
				DispVZ = -1 * vx;
			}

			if (OsType.ToLower() == "ios")
			{
				DispAX = 1 * Ax;
				DispAY = 1 * Az;
				DispAZ = -1 * Ay;
			}
			else
			{
				DispAX = 1 * Ay;
				DispAY = 1 * Az;
				DispAZ = -1 * Ax;
			}
			LogTimeStamp();
		}

		/// <summary>
		/// Between each pair of standing peaks in Dz, finds where the body lands on the seat and
		/// the last bottom before it rises again. It then marks where each fall and rise crosses
		/// the margin td. DoStep3 uses the bottoms and marks, and sum(stand) later becomes the
		/// repetition count.
		/// </summary>
		private void DoStep2()
		{
			// Height of Dz at each standing peak, in peak order.
			top_peak = Dz.MVals(dz_peak_location);
			// Half-width of the window in which a sample must be the minimum to count as a bottom.
			const int time_window_step2 = 300;
			sit_bot_location = zeros_index(1, length(Dz));
			MatlabArray dz_down = new MatlabArray();
			stand_bot_location = zeros_index(1, length(Dz));
			MatlabArray dz_stand_down = new MatlabArray();

			// Current stand-bottom candidate for the peak being scanned. A later qualifying
			// minimum clears the old mark and takes its place.
			int tempQuatIndex = 0;
			for (int i = 1; i <= length(top_peak); i++)
			{
				if (i < length(top_peak))
				{
					bool searching = true;
					// Scans from this peak to the next, testing every sample that is the lowest
					// within ±300 samples.
					for (int n = dz_peak_location.MVal(i); n <= dz_peak_location.MVal(i + 1); n++)
					{
						if (Dz.MVal(n) == min(Dz.MRange(n - time_window_step2, n + time_window_step2)))
						{
							// For the first peak, a minimum counts if it is more than 0.25 below
							// that peak; for example, a peak of 0.5 accepts minima below 0.25. The
							// first such minimum becomes both the sit bottom and a stand bottom.
							// Each later one moves the stand bottom forward, so it ends as the
							// last deep minimum before the next peak.
							if (searching && i == 1 && Dz.MVal(n) < top_peak.MVal(1) - 0.25)
							{
								sit_bot_location.SetMVal(n, 1);
								dz_down.SetMVal(i, Dz.MVal(n));
								tempQuatIndex = n;
								stand_bot_location.SetMVal(tempQuatIndex, 1);
								searching = false;
							}
							else if (!searching && i == 1 && Dz.MVal(n) < top_peak.MVal(1) - 0.25)
							{
								stand_bot_location.SetMVal(tempQuatIndex, 0);
								tempQuatIndex = n;
								stand_bot_location.SetMVal(tempQuatIndex, 1);
							}
							else if (searching && i > 1 && top_peak.MVal(i) - Dz.MVal(n) > (top_peak.MVal(i - 1) - dz_down.MVal(i - 1)) / 2)
							{
								// For later peaks the depth test is relative: the drop from this
								// peak must exceed half the previous repetition's drop. Example: a
								// previous peak of 0.5 and bottom of 0.1 mean this drop must
								// exceed 0.2.
								sit_bot_location.SetMVal(n, 1);
								tempQuatIndex = n;
								stand_bot_location.SetMVal(tempQuatIndex, 1);
								dz_down.SetMVal(i, Dz.MVal(n));
								searching = false;
							}
							else if (!searching && i > 1 && top_peak.MVal(i) - Dz.MVal(n) > (top_peak.MVal(i) - dz_down.MVal(i)) / 2)
							{
								// Once the sit bottom is set, the test uses this repetition's own
								// drop, dz_down(i), instead of the previous one.
								stand_bot_location.SetMVal(tempQuatIndex, 0);
								tempQuatIndex = n;
								stand_bot_location.SetMVal(tempQuatIndex, 1);
							}
						}
					}
				}
				else if (i == length(top_peak) && dz_peak_location.MVal(i) < length(Dz) - time_window_step2)
				{
					// After the last peak there is no next peak. The scan runs to 300 samples
					// before the end and stops at the first qualifying minimum, which becomes both
					// the sit bottom and the stand bottom.
					for (int n = dz_peak_location.MVal(i); n <= length(Dz) - time_window_step2; n++)
					{
						if (n <= length(Dz) - time_window_step2 && Dz.MVal(n) == min(Dz.MRange(n - time_window_step2, n + time_window_step2)))
						{
							if (i == 1 && Dz.MVal(n) < top_peak.MVal(1) - 0.25)
							{
								sit_bot_location.SetMVal(n, 1);
								dz_down.SetMVal(i, Dz.MVal(n));
								stand_bot_location.SetMVal(n, 1);
								break;
							}
							if (i > 1 && top_peak.MVal(i) - Dz.MVal(n) > (top_peak.MVal(i - 1) - dz_down.MVal(i - 1)) / 2)
							{
								sit_bot_location.SetMVal(n, 1);
								stand_bot_location.SetMVal(n, 1);
								dz_down.SetMVal(i, Dz.MVal(n));
								break;
							}
						}
					}
				}
			}
			LogTimeStamp();

			// Looks back from the first peak for the nearest local minimum, marking the bottom
			// before the first rise. Near the start, the window is cut to begin at sample 1.
			for (int i = dz_peak_location.MVal(1); i >= 1; i--)
			{
				if (i > time_window_step2 && Dz.MVal(i) == min(Dz.MRange(i - time_window_step2, i + time_window_step2)))
				{
					stand_bot_location.SetMVal(i, 1);
					break;
				}
				else if (i <= time_window_step2 && Dz.MVal(i) == min(Dz.MRange(1, i + time_window_step2)))
				{
					stand_bot_location.SetMVal(i, 1);
					break;
				}
			}

			// Height of Dz at each stand bottom, in index order, used as the base of each rise
			// test.
			dz_stand_down = Dz.MVals(find(stand_bot_location, number => number == 1));
			int fd = length(dz_down);
			// difftd pairs the first fd peaks with their bottoms, relying on dz_down having been
			// filled without gaps.
			MatlabArray difftd = top_peak.MRange(1, fd) - dz_down;
			LogTimeStamp();
			// td is half the average drop. Example: drops of 0.4 and 0.5 give td = 0.225, so a sit
			// starts where Dz falls 0.225 below its peak.
			double td = mean(difftd) / 2;
			sitbotpos = find(sit_bot_location, number => number == 1);
			standbotpos = find(stand_bot_location, number => number == 1);
			LogTimeStamp();

			stand = zeros_index(1, length(Dz));
			sit = zeros_index(1, length(Dz));

			// For each sit bottom, marks the first sample after its peak that falls below the peak
			// height minus td.
			for (int i = 1; i <= length(sitbotpos); i++)
			{
				for (int j = dz_peak_location.MVal(i); j <= sitbotpos.MVal(i); j++)
				{
					if (Dz.MVal(j) < top_peak.MVal(i) - td)
					{
						sit.SetMVal(j, 1);
						break;
					}
				}
			}

			// If the last peak had no sit bottom, the same margin test runs from that peak to the
			// end.
			if (length(dz_peak_location) > length(sitbotpos))
			{
				for (int i = dz_peak_location.MVal(-1); i <= length(Dz); i++)
				{
					if (Dz.MVal(i) < top_peak.MVal(-1) - td)
					{
						sit.SetMVal(i, 1);
						break;
					}
				}
			}

			// A stand mark is the first sample after a stand bottom that rises above that bottom
			// plus td. If the first stand bottom comes before the first peak, bottom i rises
			// toward peak i. Otherwise it rises toward peak i+1, and the last bottom is not
			// searched.
			for (int i = 1; i <= length(dz_peak_location); i++)
			{
				if (standbotpos.MVal(1) < dz_peak_location.MVal(1))
				{
					for (int j = standbotpos.MVal(i); j <= dz_peak_location.MVal(i); j++)
					{
						if (Dz.MVal(j) > dz_stand_down.MVal(i) + td)
						{
							stand.SetMVal(j, 1);
							break;
						}
					}
				}
				else
				{
					if (i < length(dz_peak_location))
					{
						for (int j = standbotpos.MVal(i); j <= dz_peak_location.MVal(i + 1); j++)
						{
							if (Dz.MVal(j) > dz_stand_down.MVal(i) + td)
							{
								stand.SetMVal(j, 1);
								break;
							}
						}
					}
				}
			}

			// If no bottom comes before the first peak, the first rise is marked by scanning back
			// from that peak to the last sample below the peak height minus td.
			if (standbotpos.MVal(1) > dz_peak_location.MVal(1))
			{
				for (int i = dz_peak_location.MVal(1) - 1; i >= 1; i--)
				{
					if (Dz.MVal(i) < top_peak.MVal(1) - td)
					{
						stand.SetMVal(i, 1);
						break;
					}
				}
			}

			// A last stand bottom after the last peak and within the final 2000 samples still gets
			// a rise mark, searched up to the end of the data.
			if (standbotpos.MVal(-1) > dz_peak_location.MVal(-1) && standbotpos.MVal(-1) > length(Dz) - 2000)
			{
				for (int i = standbotpos.MVal(-1); i <= length(Dz); i++)
				{
					if (Dz.MVal(i) > dz_stand_down.MVal(-1) + td)
					{
						stand.SetMVal(i, 1);
						break;
					}
				}
			}
			LogTimeStamp();
		}

		/// <summary>
		/// Chooses a back position for each repetition, finds still periods, and derives the phase
		/// edges seat1, seat2, stand_pos1 and stand_pos2 plus the per-sample phase masks. It reads
		/// peaks and bottoms from the earlier steps. Its index lists feed DoStep1_X, DoStep1_Y,
		/// DoStep4 and DoStep5.
		/// </summary>
		private void DoStep3()
		{
			Backpos = zeros_index(1, length(Dz));

			// sitbotmask(i) is 1 when the i-th sit bottom and the i-th stand bottom are the same
			// sample, and 2 when they differ. The two lists are compared by position.
			MatlabArray sitbotmask = zeros(1, length(sitbotpos));

			for (int i = 1; i <= length(sitbotpos); i++)
			{
				if (!(sitbotpos.MVal(i) == standbotpos.MVal(i)))
					sitbotmask.SetMVal(i, 2);
				else
					sitbotmask.SetMVal(i, 1);
			}

			// Between consecutive peaks, the first phi_max200 peak after the earlier standing peak
			// is taken as the back position if it comes before the next standing peak.
			for (int i = 1; i <= length(dz_peak_location) - 1; i++)
			{
				var phi_all_max = phi_max200.MVals(find(phi_max200, number => number > dz_peak_location.MVal(i)));
				if (!isempty(phi_all_max) && phi_all_max.MVal(1) < dz_peak_location.MVal(i + 1))
				{
					Backpos.SetMVal(phi_all_max.MVal(1), 1);
				}
				else
				{
					bool found_max1 = false;
					// Fallback when the bottoms coincide: find the nearest phi local minimum
					// within ±200 samples before and after the sit bottom. The closer one is used
					// if it is under 200 samples away (a tie goes to the front); otherwise the sit
					// bottom itself is used.
					if (sitbotmask.MVal(i) == 1 && sitbotpos.MVal(i) < length(Dz) - 200)
					{
						int front_min2 = sitbotpos.MVal(i);
						for (; front_min2 >= 201; front_min2--)
						{
							var front_min = min(phi.MRange(front_min2 - 200, front_min2 + 200));
							if (phi.MVal(front_min2) == front_min)
								break;
						}

						int max_back2 = sitbotpos.MVal(i);
						for (; max_back2 <= length(Dz) - 200; max_back2++)
						{
							var min_back_index = min(phi.MRange(max_back2 - 200, max_back2 + 200));
							if (phi.MVal(max_back2) == min_back_index)
								break;
						}

						// Try front
						if (sitbotpos.MVal(i) - front_min2 < 200 && sitbotpos.MVal(i) - front_min2 <= max_back2 - sitbotpos.MVal(i))
						{
							Backpos.SetMVal(front_min2, 1);
						}
						// Try Back
						else if (max_back2 - sitbotpos.MVal(i) < 200 && max_back2 - sitbotpos.MVal(i) < sitbotpos.MVal(i) - front_min2)
						{
							Backpos.SetMVal(max_back2, 1);
						}
						// Fallback
						else
						{
							Backpos.SetMVal(sitbotpos.MVal(i), 1);
						}
					}
					else if (sitbotmask.MVal(i) == 2 && standbotpos.MVal(i) < length(Dz) - 200)
					{
						// Fallback when the bottoms differ: use the first phi local maximum or
						// minimum strictly between them. If there is none, found_max1 stays true
						// and the sit bottom is used.
						found_max1 = true;
						for (int h = sitbotpos.MVal(i) + 1; h <= standbotpos.MVal(i) - 1; h++)
						{
							if (phi.MVal(h) == max(phi.MRange(h - 200, h + 200)) || phi.MVal(h) == min(phi.MRange(h - 200, h + 200)))
							{
								Backpos.SetMVal(h, 1);
								found_max1 = false;
								break;
							}
						}
						if (found_max1)
							Backpos.SetMVal(sitbotpos.MVal(i), 1);
					}
				}
			}

			LogTimeStamp();
			// Lists the marked samples in order. A final back position after the last standing
			// peak is dropped here.
			Backposition = find(Backpos, number => number == 1);
			if (Backposition.MVal(-1) > dz_peak_location.MVal(-1))
			{
				Backposition.RemoveMVal(-1);
			}

			seat1 = zeros_index(1, length(Dz));
			momentum1 = zeros_index(1, length(Dz));
			momentum2 = zeros_index(1, length(Dz));
			seat2 = zeros_index(1, length(Dz));
			// Reference angles: averages over the first 100 samples, taken as the starting
			// posture.
			var head_initial = mean(psi.MRange(1, 100));
			var chest_initial = mean(phi.MRange(1, 100));
			var pelvis_initial = mean(theta.MRange(1, 100));
			Euler_change_norm = new MatlabArray();

			// Each value is the Euclidean distance from the starting posture, built with the
			// 0-based indexer. Example: differences of 0.03, 0.04 and 0 give 0.05.
			for (int yy = 0; yy < psi.Count; yy++)
			{
				double temp_norm_head = psi[yy] - head_initial;
				double temp_norm_chest = phi[yy] - chest_initial;
				double temp_norm_pelvis = theta[yy] - pelvis_initial;
				Euler_change_norm.Add(Math.Sqrt(temp_norm_head * temp_norm_head + temp_norm_chest * temp_norm_chest + temp_norm_pelvis * temp_norm_pelvis));
			}
			LogTimeStamp();
			MatlabIndexArray euler_static = new MatlabIndexArray();

			// Finds still periods. A 51-sample window (k to k+50) in which both phi and the Euler
			// norm vary by less than 0.01 is marked static, and the scan then jumps half a window;
			// otherwise it moves on one sample.
			int variation_norm = 50;
			int kEuerNormStatic = 1;
			while (kEuerNormStatic < (length(Dz) - variation_norm))
			{
				if ((max(phi.MRange(kEuerNormStatic, kEuerNormStatic + variation_norm)) - min(phi.MRange(kEuerNormStatic, kEuerNormStatic + variation_norm)) < 0.01) && (max(Euler_change_norm.MRange(kEuerNormStatic, kEuerNormStatic + variation_norm)) - min(Euler_change_norm.MRange(kEuerNormStatic, kEuerNormStatic + variation_norm)) < 0.01))
				{
					euler_static.SetMRange(kEuerNormStatic, kEuerNormStatic + variation_norm, 1);
					kEuerNormStatic += variation_norm / 2;
				}
				else
				{
					kEuerNormStatic++;
				}
			}
			// Sets the last sample to 0 so the momentum searches treat the end as not still.
			euler_static.SetMVal(length(Dz), 0);
			touch1 = new MatlabIndexArray(sit_bot_location);
			touch2 = new MatlabIndexArray(stand_bot_location);

			// The average spacing of standing peaks bounds how far the momentum searches look.
			// Example: peaks at 1000, 3500 and 6000 give 2500.
			var peak_diff = diff(dz_peak_location);

			int mean_peak_diff = round(mean(peak_diff));

			// For each back position, marks the nearest non-still samples before and after it, at
			// most mean_peak_diff samples away. If the whole range is still, nothing is marked.
			for (int cBackposition = 1; cBackposition <= length(Backposition); cBackposition++)
			{
				for (int cRepIndex = Backposition.MVal(cBackposition) - 1; cRepIndex >= Backposition.MVal(cBackposition) - mean_peak_diff; cRepIndex--)
				{
					if (euler_static.MVal(cRepIndex) == 0)
					{
						momentum1.SetMVal(cRepIndex, 1);
						break;
					}
				}
				for (int cRepIndex = Backposition.MVal(cBackposition) + 1; cRepIndex <= Backposition.MVal(cBackposition) + mean_peak_diff; cRepIndex++)
				{
					if (euler_static.MVal(cRepIndex) == 0)
					{
						momentum2.SetMVal(cRepIndex, 1);
						break;
					}
				}
			}

			// Walking back from each sit bottom, seat1 marks the first sample more than 5 mm above
			// it.
			for (int jm = 1; jm <= length(sitbotpos); jm++)
			{
				for (int dz3 = sitbotpos.MVal(jm) - 1; dz3 >= 1; dz3--)
				{
					if (Dz.MVal(dz3) - Dz.MVal(sitbotpos.MVal(jm)) > 0.005)
					{
						seat1.SetMVal(dz3, 1);
						break;
					}
				}
			}

			// Walking forward from each stand bottom, seat2 marks the first sample more than 5 mm
			// above it, where the rise begins.
			for (int jm = 1; jm <= length(standbotpos); jm++)
			{
				for (int dz3 = standbotpos.MVal(jm) + 1; dz3 <= length(Dz); dz3++)
				{
					if (Dz.MVal(dz3) - Dz.MVal(standbotpos.MVal(jm)) > 0.005)
					{
						seat2.SetMVal(dz3, 1);
						break;
					}
				}
			}
			LogTimeStamp();

			stand_pos1 = zeros_index(1, length(Dz));
			stand_pos2 = zeros_index(1, length(Dz));

			Stand = find(stand, number => number == 1);
			Sit = find(sit, number => number == 1);

			// After each rise mark, stand_pos1 marks the first sample with phi within 0.1 of phi
			// at the matching peak and Dz within 0.01 of that peak's height. The matching peak is
			// the same index or the next one, chosen by the same rule as in DoStep2.
			for (int ii = 1; ii <= length(dz_peak_location); ii++)
			{
				if (Stand.MVal(1) < dz_peak_location.MVal(1))
				{
					for (int jj = Stand.MVal(ii); jj <= dz_peak_location.MVal(ii); jj++)
					{
						if (phi.MVal(jj) > phi.MVal(dz_peak_location.MVal(ii)) - 0.1 && Dz.MVal(jj) > top_peak.MVal(ii) - 0.01)
						{
							stand_pos1.SetMVal(jj, 1);
							break;
						}
					}
				}
				else
				{
					if (ii < length(dz_peak_location))
					{
						for (int jj = Stand.MVal(ii); jj <= dz_peak_location.MVal(ii + 1); jj++)
						{
							if (phi.MVal(jj) > phi.MVal(dz_peak_location.MVal(ii + 1)) - 0.1 && Dz.MVal(jj) > top_peak.MVal(ii + 1) - 0.01)
							{
								stand_pos1.SetMVal(jj, 1);
								break;
							}
						}
					}
				}

				// Searching back from each sit mark toward its rise mark, stand_pos2 marks the
				// last sample that still passes the same phi and height test; this is where
				// standing ends.
				if (ii <= length(Sit))
				{
					for (int jj = Sit.MVal(ii); jj >= Stand.MVal(ii); jj--)
					{
						if (phi.MVal(jj) > phi.MVal(dz_peak_location.MVal(ii)) - 0.1 && Dz.MVal(jj) > top_peak.MVal(ii) - 0.01)
						{
							stand_pos2.SetMVal(jj, 1);
							break;
						}
					}
				}

				// When the last peak has no sit mark, the end of standing is searched forward from
				// that peak to the end of the data.
				if (ii == length(dz_peak_location) && ii > length(Sit))
				{
					for (int jj = dz_peak_location.MVal(-1); jj <= length(Dz); jj++)
					{
						if (phi.MVal(jj) > phi.MVal(dz_peak_location.MVal(-1)) - 0.1 && Dz.MVal(jj) > top_peak.MVal(-1) - 0.01)
						{
							stand_pos2.SetMVal(jj, 1);
							break;
						}
					}
				}
			}
			LogTimeStamp();

			// f holds the stand_pos1 indices; stand_pos1_3 drops the last entry and stand_pos1_2
			// drops the first.
			var f = find(stand_pos1, number => number == 1);
			var stand_pos1_3 = f.MRange(1, -2);
			var stand_pos1_2 = f.MRange(2, -1);

			var stand_pos2_f = find(stand_pos2, number => number == 1);
			var seat1_f = find(seat1, number => number == 1);
			var seat2_f = find(seat2, number => number == 1);
			m1 = find(momentum1, number => number == 1);
			m2 = find(momentum2, number => number == 1);
			t1 = find(touch1, number => number == 1);
			t2 = find(touch2, number => number == 1);
			seated = zeros_index(1, length(Dz));
			// Phase masks are filled per back position by pairing the k-th entry of each edge
			// list, so the lists must line up by repetition. Seated runs from seat1 to seat2,
			// raising from seat2 to stand_pos1, and standing from stand_pos1 to stand_pos2.
			for (int i = 1; i <= length(Backposition); i++)
			{
				seated.SetMRange(seat1_f.MVal(i), seat2_f.MVal(i), 1);

			}
			raising = zeros_index(1, length(Dz));
			standing = zeros_index(1, length(Dz));
			for (int num = 1; num <= length(Backposition); num++)
			{
				raising.SetMRange(seat2_f.MVal(num), f.MVal(num), 1);
				if (num <= length(stand_pos2_f))
				{
					standing.SetMRange(f.MVal(num), stand_pos2_f.MVal(num), 1);
				}
			}

			falling = zeros_index(1, length(Dz));
			landing = zeros_index(1, length(Dz));
			momentum = zeros_index(1, length(Dz));

			// momentum runs from m1 to m2, landing from t1 (the sit bottom) to seat1, and falling
			// from stand_pos2 to t1.
			for (int num = 1; num <= length(Backposition); num++)
			{
				momentum.SetMRange(m1.MVal(num), m2.MVal(num), 1);
				landing.SetMRange(t1.MVal(num), seat1_f.MVal(num), 1);
				falling.SetMRange(stand_pos2_f.MVal(num), t1.MVal(num), 1);
			}
			LogTimeStamp();
			// Backposition is read again from the mask, so a final back position removed earlier
			// is present again for DoStep4 and DoStep5.
			Backposition = find(Backpos, number => number == 1);
			// Trims Sit and Stand into matching order. Sits before the first stand are dropped, a
			// last stand or sit within 1000 samples of the end is dropped, and sits after the last
			// stand are removed.
			while (Sit.MVal(1) < Stand.MVal(1))
			{
				Sit.RemoveMVal(1);
			}

			if (Stand.MVal(-1) > length(Dz) - 1000)
			{
				Stand.RemoveMVal(-1);
			}

			if (Sit.MVal(-1) > length(Dz) - 1000)
			{
				Sit.RemoveMVal(-1);
			}

			while (Sit.MVal(-1) > Stand.MVal(-1))
			{
				Sit.RemoveMVal(-1);
			}

			var backRange = ArrayFromRange(Backposition.MVal(1), Backposition.MVal(-1), 1);

			// Reads the indices from a copy of stand_pos2. Their count becomes SitToStandCount.
			var standPos2Copy = new MatlabIndexArray(stand_pos2);
			Stand2Sit = find(standPos2Copy, mask => mask == 1);
			// Copies the standing peaks for DoStep4.
			Fullstand = new MatlabIndexArray(dz_peak_location);
			LogTimeStamp();

			LogTimeStamp();
		}

		/// <summary>
		/// Measures sideways and forward drift from the straight path between each back position
		/// and the neighbouring standing peaks. It also computes vertical travel, height, work and
		/// rising power per repetition, and scores each rise and fall from its speed curve. DoStep5
		/// reads the drift arrays, max_Height, the edge lists and avg_V_con.
		/// </summary>
		private void DoStep4()
		{
			// vec_direction is the difference between the median x and y at the stand-to-sit
			// points and the median x and y at the back positions.
			var medianBackX = median(Dx.MVals(Backposition));
			var medianStandX = median(Dx.MVals(Stand2Sit));
			var medianBackY = median(Dy.MVals(Backposition));
			var medianStandY = median(Dy.MVals(Stand2Sit));
			vec_direction = new MatlabArray(new double[] { medianStandX - medianBackX, medianStandY - medianBackY });
			// Converts the four edge masks to index lists. seat_ecc and stand_ecc bound each
			// sitting movement; seat_con and stand_con bound each rising movement.
			seat_ecc = find(seat1, i => i == 1);
			seat_con = find(seat2, i => i == 1);
			stand_ecc = find(stand_pos2, i => i == 1);
			stand_con = find(stand_pos1, i => i == 1);


			// A sitting edge after the last standing peak belongs to no complete repetition, so it
			// is removed.
			if (seat_ecc.MVal(-1) > dz_peak_location.MVal(-1))
			{
				seat_ecc.RemoveMVal(-1);
			}

			if (stand_ecc.MVal(-1) > dz_peak_location.MVal(-1))
			{
				stand_ecc.RemoveMVal(-1);

			}

			var Disp_x0 = median(DispX.MVals(seat_ecc));
			var Disp_x = median(DispX.MVals(stand_ecc));
			var Disp_y0 = median(DispY.MVals(seat_ecc));
			var Disp_y = median(DispY.MVals(stand_ecc));
			var Dz0 = median(DispZ.MVals(seat_ecc));
			var Dzz = median(DispZ.MVals(stand_ecc));
			var dispXeccSitAction = DispX.MVals(seat_ecc);
			var dispXconStandAction = DispX.MVals(seat_con);
			var dispXback = DispX.MVals(Backposition);
			var dispXeccStandAction = DispX.MVals(stand_ecc);
			var dispXconSitAction = DispX.MVals(stand_con);
			var dispXfullStand = DispX.MVals(Fullstand);

			var dispYeccSitAction = DispY.MVals(seat_ecc);
			var dispYconStandAction = DispY.MVals(seat_con);
			var dispYback = DispY.MVals(Backposition);
			var dispYeccStandAction = DispY.MVals(stand_ecc);
			var dispYconSitAction = DispY.MVals(stand_con);
			var dispYfullStand = DispY.MVals(Fullstand);

			var dispZeccSitAction = DispZ.MVals(seat_ecc);
			var dispZconStandAction = DispZ.MVals(seat_con);
			var dispZback = DispZ.MVals(Backposition);
			var dispZeccStandAction = DispZ.MVals(stand_ecc);
			var dispZconSitAction = DispZ.MVals(stand_con);
			var dispZfullStand = DispZ.MVals(Fullstand);


			DS = new MatlabArray();
			DF = new MatlabArray();
			D_LR = new MatlabArray();
			D_F = new MatlabArray();
			// Samples up to the first standing peak get zero drift. This keeps appended values
			// aligned with sample indices: the first appended value belongs to Fullstand(1)+1.
			D_LR.SetMRange(1, Fullstand.MVal(1), 0);
			D_F.SetMRange(1, Fullstand.MVal(1), 0);
			LogTimeStamp();
			// Each back position k splits the path in two. Standing peak k to back position k is
			// measured against the line from back k to peak k; back k to standing peak k+1 is
			// measured against the line toward peak k+1. This needs one more standing peak than
			// back positions.
			for (int dartky = 1; dartky <= length(Backposition); dartky++)
			{
				double back = dispXback.MVal(dartky);
				double backY = dispYback.MVal(dartky);
				double seat = dispXfullStand.MVal(dartky);
				double seatY = dispYfullStand.MVal(dartky);

				// m is the line direction from the back point to the standing point, and perpCross
				// is m turned by 90°. Example: m = (0.1, 0.2) gives perpCross = (-0.2, 0.1).
				var m = new MatlabArray(seat - back, new[] { seatY - backY });
				var perpCross = new MatlabArray(-(seatY - backY), new[] { seat - back });
				MatlabArray Dispx_test = DispX.MRange(Fullstand.MVal(dartky) + 1, Backposition.MVal(dartky));
				MatlabArray Dispy_test = DispY.MRange(Fullstand.MVal(dartky) + 1, Backposition.MVal(dartky));
				// numerator is each sample's distance from the line through the back point along
				// m, using |x·m2 − y·m1 + c| / |m|. denominator is the distance from the
				// perpendicular line, which is the offset along m.
				MatlabArray numerator = abs(Dispx_test * m.MVal(2) - Dispy_test * m.MVal(1) + m.MVal(1) * backY - m.MVal(2) * back) / sqrt(power(m.MVal(1), 2) + power(m.MVal(2), 2));
				MatlabArray denominator = abs(Dispx_test * perpCross.MVal(2) - Dispy_test * perpCross.MVal(1) + perpCross.MVal(1) * backY - perpCross.MVal(2) * back) / sqrt(power(perpCross.MVal(1), 2) + power(perpCross.MVal(2), 2));
				MatlabMatrix mats1 = new MatlabMatrix(Dispx_test - back, Dispy_test - backY, zeros(length(Dispx_test), 1));
				MatlabMatrix secondmats = repmat(new MatlabArray(m.MVal(1), new[] { m.MVal(2), 0d }), length(Dispx_test), 1);
				MatlabMatrix thirdmats = repmat(new MatlabArray(perpCross.MVal(1), new[] { perpCross.MVal(2), 0d }), length(Dispx_test), 1);
				// The z part of the cross product of (offset, 0) with (m, 0) tells which side of
				// the line a sample is on, and negative values get a negative distance. Example: m
				// = (1, 0) and offset (0, 1) give z = 0·0 − 1·1 = −1, so that distance is negated.
				MatlabMatrix test1 = cross(mats1, secondmats, 2);
				var testfindwhatwant1 = find<double>(test1.GetColumn(3), match => match < 0);
				numerator.SetMVals(testfindwhatwant1, -1 * numerator.MVals(testfindwhatwant1));
				MatlabMatrix test2 = cross(mats1, thirdmats, 2);
				var testfindwhatwant2 = find<double>(test2.GetColumn(3), match => match < 0);
				denominator.SetMVals(testfindwhatwant2, -1 * denominator.MVals(testfindwhatwant2));

				// Second half: the same measurement against the line from the same back point to
				// the next standing peak.
				seat = dispXfullStand.MVal(dartky + 1);
				seatY = dispYfullStand.MVal(dartky + 1);

				m = new MatlabArray(seat - back, new[] { seatY - backY });
				perpCross = new MatlabArray(-(seatY - backY), new[] { seat - back });
				Dispx_test = DispX.MRange(Backposition.MVal(dartky) + 1, Fullstand.MVal(dartky + 1));
				Dispy_test = DispY.MRange(Backposition.MVal(dartky) + 1, Fullstand.MVal(dartky + 1));

				MatlabArray numerator1 = abs(Dispx_test * m.MVal(2) - Dispy_test * m.MVal(1) + m.MVal(1) * backY - m.MVal(2) * back) / sqrt(power(m.MVal(1), 2) + power(m.MVal(2), 2));
				MatlabArray denominator1 = abs(Dispx_test * perpCross.MVal(2) - Dispy_test * perpCross.MVal(1) + perpCross.MVal(1) * backY - perpCross.MVal(2) * back) / sqrt(power(perpCross.MVal(1), 2) + power(perpCross.MVal(2), 2));
				mats1 = new MatlabMatrix(Dispx_test - back, Dispy_test - backY, zeros(length(Dispx_test), 1));
				secondmats = repmat(new MatlabArray(m.MVal(1), new[] { m.MVal(2), 0d }), length(Dispx_test), 1);
				thirdmats = repmat(new MatlabArray(perpCross.MVal(1), new[] { perpCross.MVal(2), 0d }), length(Dispx_test), 1);
				test1 = cross(mats1, secondmats, 2);
				testfindwhatwant1 = find<double>(test1.GetColumn(3), match => match < 0);
				numerator1.SetMVals(testfindwhatwant1, -1 * numerator1.MVals(testfindwhatwant1));
				test2 = cross(mats1, thirdmats, 2);
				testfindwhatwant2 = find<double>(test2.GetColumn(3), match => match < 0);
				denominator1.SetMVals(testfindwhatwant2, -1 * denominator1.MVals(testfindwhatwant2));

				// DS and DF hold this repetition's two halves end to end, and are appended to D_LR
				// and D_F.
				DS = new MatlabArray(new MatlabArray(numerator).AppendRange(numerator1));
				DF = new MatlabArray(new MatlabArray(denominator).AppendRange(denominator1));
				D_LR.AddRange(DS);
				D_F.AddRange(DF);
			}
			D_LR.SetMVal(length(DispX), 0);
			D_F.SetMVal(length(DispX), 0);
			LogTimeStamp();
			MatlabArray pos = new MatlabArray();
			MatlabArray d11 = new MatlabArray();
			D_V = new MatlabArray();
			max_Height = zeros(1, length(Backposition));
			rep_work = 0;
			rep_power_con = zeros(1, length(Backposition));
			// D_V starts with zeros before the first standing peak. Each repetition then appends
			// the samples after peak k up to peak k+1, minus the height at back position k.
			D_V.SetMRange(1, Fullstand.MVal(1) - 1, 0);
			MatlabArray min_z = new MatlabArray();
			MatlabArray max_z = new MatlabArray();
			for (int i3 = 1; i3 <= length(Backposition); i3++)
			{
				pos = DispZ.MRange(Fullstand.MVal(i3) + 1, Fullstand.MVal(i3 + 1));

				double z_dif = dispZback.MVal(i3);
				d11 = pos - z_dif;
				D_V.AddRange(d11);
				MatlabArray rep_z = DispZ.MRange(Backposition.MVal(i3), Fullstand.MVal(i3 + 1));
				min_z.SetMVal(i3, min(rep_z));
				max_z.SetMVal(i3, max(rep_z));
				// The height is the vertical range from the back position to the next standing
				// peak. Work is 0.9 × body_weight × 9.8 × height, and power divides it by the rise
				// length in samples, times 1000. Example: 67 kg and 0.4 m give 236.4 J, and an
				// 800-sample rise gives 295.5.
				max_Height.SetMVal(i3, max(rep_z) - min(rep_z));
				rep_work = 0.9 * body_weight * 9.8 * max_Height.MVal(i3);
				rep_power_con.SetMVal(i3, rep_work / (stand_con.MVal(i3 + 1) - seat_con.MVal(i3 + 1)) * 1000);

			}
			D_V.SetMVal(length(DispX), 0);

			LogTimeStamp();
			// Speed is the magnitude of the x, y and z velocity components.
			Speed = sqrt(vz * vz + vx * vx + vy * vy);

			MatlabMatrix subSpeedE = new MatlabMatrix();
			MatlabMatrix subSpeedC = new MatlabMatrix();
			avg_V_con = zeros(1, length(seat_ecc));
			avg_V_momentum_no_null = new MatlabArray();
			for (int i = 1; i <= length(seat_ecc); i++)
			{
				// Entry i of subSpeedE is the speed curve of sitting movement i, from stand_ecc(i)
				// to seat_ecc(i).
				subSpeedE.SetMVal(i, Speed.MRange(stand_ecc.MVal(i), seat_ecc.MVal(i)));
				if (i < length(stand_con))
				{
					// Sitting movement i is paired with the rise at index i+1. avg_V_con(i) is
					// that rise's mean speed.
					subSpeedC.SetMVal(i, Speed.MRange(seat_con.MVal(i + 1), stand_con.MVal(i + 1)));
					avg_V_con.SetMVal(i, mean(subSpeedC.MVal(i)));
				}
			}
			LogTimeStamp();
			var rising_trend_num = zeros(1, length(subSpeedC));
			var rising_trend_score_a = zeros(1, length(subSpeedC));
			var rising_trend_score_b = zeros(1, length(subSpeedC));

			rising_smooth_score = zeros(1, length(subSpeedC));
			momentum_speed_score = zeros(1, length(subSpeedC));

			// Maximum number of against-the-trend bumps counted toward the smoothness score.
			var threshold = 10;
			for (int i = 1; i <= length(subSpeedC); i++)
			{
				var var0 = subSpeedC.MVal(i);
				// Each curve is divided at 40%, 60% and 50% of its length. Example: 1000 samples
				// give 400, 600 and 500.
				var index_stand1_temp = round(length(var0) * 2 / 5d);
				var index_stand2_temp = round(length(var0) * 3 / 5d);
				var index_stand3_temp = round(length(var0) / 2d);
				// score_a rewards an early minimum in the first 40%. Example: a minimum at sample
				// 40 of 400 gives 100 × (1 − 0.1)² = 81.
				var dif_stand_temp = minindex(var0.MRange(1, index_stand1_temp));
				rising_trend_score_a.SetMVal(i, 100 * power(1 - (double)dif_stand_temp / index_stand1_temp, 2));
				var temp_new_min = min(var0.MRange(index_stand2_temp + 1, -1));
				var temp_new_min_index = minindex(var0.MRange(index_stand2_temp + 1, -1));
				// temp_new_max is the absolute index of the minimum in the last 40%, and score_b
				// rewards it being near the end. Example: at sample 990 of 1000 it gives 100 × (1
				// − 10/401)² ≈ 95.1.
				var temp_new_max = index_stand2_temp + temp_new_min_index;
				rising_trend_score_b.SetMVal(i, 100 * power(1 - (double)(length(var0) - temp_new_max) / (length(var0) - index_stand2_temp + 1), 2));
				// The fastest point between the early and late minima should sit near the middle.
				// A late peak is penalised with a square and an early one with a cube. Example: a
				// peak at 550, middle 500, late minimum 990 give 100 × (1 − 50/490)² ≈ 80.6.
				temp_new_min_index = maxindex(var0.MRange(dif_stand_temp + 1, temp_new_max));
				var temp_index_with_dif = dif_stand_temp + temp_new_min_index;
				var temp_new_dif = temp_index_with_dif - index_stand3_temp;
				if (temp_new_dif >= 0)
					rising_trend_num.SetMVal(i, 100 * power(1 - (double)temp_new_dif / (temp_new_max - index_stand3_temp), 2));
				else
					rising_trend_num.SetMVal(i, 100 * power(1 + (double)temp_new_dif / (index_stand3_temp - dif_stand_temp + 1), 3));
				// Counts bumps against the expected low–high–low shape: local maxima on the
				// stretches that should rise, and local minima on the stretches that should fall.
				var local_min_counter = 0;
				if (dif_stand_temp > 1)
				{
					for (int j = 2; j <= dif_stand_temp; j++)
					{
						if (var0.MVal(j) > var0.MVal(j - 1) && var0.MVal(j) >= var0.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_index_with_dif > dif_stand_temp + 1)
				{
					for (int j = dif_stand_temp + 1; j <= temp_index_with_dif - 1; j++)
					{
						if (var0.MVal(j) < var0.MVal(j - 1) && var0.MVal(j) <= var0.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_index_with_dif < temp_new_max - 1)
				{
					for (int j = temp_index_with_dif + 1; j <= temp_new_max - 1; j++)
					{
						if (var0.MVal(j) > var0.MVal(j - 1) && var0.MVal(j) >= var0.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_new_max < length(var0) - 1)
				{
					for (int j = temp_new_max + 1; j <= length(var0) - 1; j++)
					{
						if (var0.MVal(j) < var0.MVal(j - 1) && var0.MVal(j) <= var0.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				// Example: 3 bumps give 100 × (1 − 3/10)² = 49; 10 or more give 0.
				rising_smooth_score.SetMVal(i, 100 * power(1 - min((double)local_min_counter, (double)threshold) / threshold, 2));
				MatlabArray speedsub = var0 - avg_V_con.MVal(i);
				// Compares how far the starting speed is below the mean with the larger of that
				// and the late minimum's shortfall. Example: mean 0.5, start 0.1 and late minimum
				// 0.2 give 0.4/0.4 = 100. A start of 0.3 gives about 66.7, and a start above the
				// mean gives 0.
				momentum_speed_score.SetMVal(i, 100 * (abs(min(0d, speedsub.MVal(1))) / abs(min(speedsub.MVal(1), temp_new_min - avg_V_con.MVal(i)))));
			}
			// The trend score averages its three parts, and each rise's speed score averages
			// trend, smoothness and momentum.
			rising_trend_score = (rising_trend_score_a + rising_trend_num + rising_trend_score_b) / 3;
			rising_speed_score = (rising_trend_score + rising_smooth_score + momentum_speed_score) / 3;

			// Falling!
			MatlabArray falling_trend_score_a = zeros(1, length(subSpeedE));
			MatlabArray falling_trend_num = zeros(1, length(subSpeedE));
			MatlabArray falling_trend_score_b = zeros(1, length(subSpeedE));

			falling_smooth_score = zeros(1, length(subSpeedE));
			falling_control_score = zeros(1, length(subSpeedE));

			// Sitting movements use the same split, trend and smoothness tests. The middle-peak
			// exponents are 4 after the middle and 2 before it, and a control score replaces
			// momentum.
			for (int i = 1; i <= length(subSpeedE); i++)
			{
				var var1 = subSpeedE.MVal(i);
				var index_stand1_temp = round(length(var1) * 2 / 5d);
				var index_stand2_temp = round(length(var1) * 3 / 5d);
				var index_stand3_temp = round(length(var1) / 2d);
				var falling_min = min(var1.MRange(1, index_stand1_temp));
				var dif_stand_temp = minindex(var1.MRange(1, index_stand1_temp));
				falling_trend_score_a.SetMVal(i, 100 * power(1 - (double)dif_stand_temp / index_stand1_temp, 2));
				var temp_new_min_index = minindex(var1.MRange(index_stand2_temp + 1, -1));
				var temp_new_max = index_stand2_temp + temp_new_min_index;
				falling_trend_score_b.SetMVal(i, 100 * power(1 - (double)(length(var1) - temp_new_max) / (length(var1) - index_stand2_temp + 1), 2));
				temp_new_min_index = maxindex(var1.MRange(dif_stand_temp + 1, temp_new_max));
				var temp_index_with_dif = dif_stand_temp + temp_new_min_index;
				var temp_new_dif = temp_index_with_dif - index_stand3_temp;
				if (temp_new_dif >= 0)
					falling_trend_num.SetMVal(i, 100 * power(1 - (double)temp_new_dif / (temp_new_max - index_stand3_temp), 4));
				else
					falling_trend_num.SetMVal(i, 100 * power(1 + (double)temp_new_dif / (index_stand3_temp - dif_stand_temp + 1), 2));

				var local_min_counter = 0;
				if (dif_stand_temp > 1)
				{
					for (int j = 2; j <= dif_stand_temp; j++)
					{
						if (var1.MVal(j) > var1.MVal(j - 1) && var1.MVal(j) >= var1.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_index_with_dif > dif_stand_temp + 1)
				{
					for (int j = dif_stand_temp + 1; j <= temp_index_with_dif - 1; j++)
					{
						if (var1.MVal(j) < var1.MVal(j - 1) && var1.MVal(j) <= var1.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_index_with_dif < temp_new_max - 1)
				{
					for (int j = temp_index_with_dif + 1; j <= temp_new_max - 1; j++)
					{
						if (var1.MVal(j) > var1.MVal(j - 1) && var1.MVal(j) >= var1.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				if (temp_new_max < length(var1) - 1)
				{
					for (int j = temp_new_max + 1; j <= length(var1) - 1; j++)
					{
						if (var1.MVal(j) < var1.MVal(j - 1) && var1.MVal(j) <= var1.MVal(j + 1))
							local_min_counter += 1;
					}
				}
				falling_smooth_score.SetMVal(i, 100 * power(1 - min((double)local_min_counter, (double)threshold) / threshold, 2));
				MatlabArray speedsub = var1 - falling_min;
				// Control measures the end speed against the peak, both taken above the early
				// minimum: 100 × (max − end) / max, capped at 100. Example: a peak of 0.6 and an
				// end of 0.06 give 90.
				falling_control_score.SetMVal(i, min(100, 100 * ((max(speedsub) - speedsub.MVal(-1)) / max(speedsub))));
			}
			falling_trend_score = (falling_trend_score_a + falling_trend_num + falling_trend_score_b) / 3;
			falling_speed_score = (falling_trend_score + falling_smooth_score + falling_control_score) / 3;
		}

		/// <summary>
		/// Scores sideways ixvabex, rest, consistency, endurance and the overall result from the
		/// phase points found earlier.
		/// </summary>
		private void DoStep5()
		{
			// Thresholds scale with repetition height but are capped. Rising uses min(0.025, 10%
			// of the mean height); sitting uses min(0.02, 10% of the smallest height). Example: a
			// mean height of 0.4 gives 0.025.
			lateral_disp_threshold = min(.025, .1 * mean(max_Height));
			lateral_disp_threshold_ecc = min(.02, .1 * min(max_Height));
			MatlabArray area_seat_ecc = zeros(1, length(seat_ecc));
			MatlabArray area_seat_con = zeros(1, length(seat_ecc));
			MatlabArray D_F_max_min = zeros(1, length(seat_ecc));


			// For each sitting movement, every sideways sample beyond the threshold adds |lateral|
			// × vertical step. area_seat_ecc sums the left side (negative D_LR) and area_seat_con
			// the right side. A slice's first sample is skipped because it has no previous step.
			for (int jgema = 1; jgema <= length(seat_ecc); jgema++)
			{
				var subD_LR_seat = D_LR.MRange(stand_ecc.MVal(jgema), seat_ecc.MVal(jgema));
				MatlabArray subD_F_seat = D_V.MRange(stand_ecc.MVal(jgema), seat_ecc.MVal(jgema));
				// The normaliser is vertical range × threshold, so 100 means drifting at least the
				// threshold over the whole travel. Example: a 0.4 range with 0.025 gives 0.01,
				// which a 0.05 offset held over 0.2 of the travel reaches.
				D_F_max_min.SetMVal(jgema, abs(max(subD_F_seat) - min(subD_F_seat)) * lateral_disp_threshold_ecc);
				var left_locs_1_temp = find(subD_LR_seat, n => n < -lateral_disp_threshold_ecc);
				var right_locs_1_temp = find(subD_LR_seat, n => n > lateral_disp_threshold_ecc);

				double temp_area = 0;
				if (!isempty(left_locs_1_temp))
				{
					for (int nIndex = 1; nIndex <= length(left_locs_1_temp); nIndex++)
					{
						if (left_locs_1_temp.MVal(nIndex) > 1)
							temp_area += abs(subD_LR_seat.MVal(left_locs_1_temp.MVal(nIndex)) * (subD_F_seat.MVal(left_locs_1_temp.MVal(nIndex)) - subD_F_seat.MVal(left_locs_1_temp.MVal(nIndex) - 1)));
					}
				}
				area_seat_ecc.SetMVal(jgema, temp_area);
				temp_area = 0;
				if (!isempty(right_locs_1_temp))
				{
					for (int nIndex = 1; nIndex <= length(right_locs_1_temp); nIndex++)
					{
						if (right_locs_1_temp.MVal(nIndex) > 1)
							temp_area += abs(subD_LR_seat.MVal(right_locs_1_temp.MVal(nIndex)) * (subD_F_seat.MVal(right_locs_1_temp.MVal(nIndex)) - subD_F_seat.MVal(right_locs_1_temp.MVal(nIndex) - 1)));
					}
				}
				area_seat_con.SetMVal(jgema, temp_area);
			}
			LogTimeStamp();

			MatlabArray area_stand_ecc = zeros(1, length(seat_ecc));

			MatlabArray area_stand_con = zeros(1, length(seat_ecc));
			MatlabArray D_F_max_min_stand = zeros(1, length(seat_ecc));
			// Rising movements start from the second seat_con and stand_con pair and are stored at
			// jgema-1, the same pairing as rep_power_con. area_stand_ecc gets the left side and
			// area_stand_con the right.
			for (int jgema = 2; jgema <= length(stand_con); jgema++)
			{
				MatlabArray subD_LR_stand = D_LR.MRange(seat_con.MVal(jgema), stand_con.MVal(jgema));
				MatlabArray subD_F_stand = D_V.MRange(seat_con.MVal(jgema), stand_con.MVal(jgema));
				D_F_max_min_stand.SetMVal(jgema - 1, abs(max(subD_F_stand) - min(subD_F_stand)) * lateral_disp_threshold);
				var left_locs_1_temp = find(subD_LR_stand, n => n < -lateral_disp_threshold);
				var right_locs_1_temp = find(subD_LR_stand, n => n > lateral_disp_threshold);

				double temp_area = 0;
				if (!isempty(left_locs_1_temp))
				{
					int nIndex = 1;
					for (; nIndex <= length(left_locs_1_temp); nIndex++)
					{
						if (left_locs_1_temp.MVal(nIndex) > 1)
							temp_area += abs(subD_LR_stand.MVal(left_locs_1_temp.MVal(nIndex)) * (subD_F_stand.MVal(left_locs_1_temp.MVal(nIndex)) - subD_F_stand.MVal(left_locs_1_temp.MVal(nIndex) - 1)));
					}
				}
				area_stand_ecc.SetMVal(jgema - 1, temp_area);

				temp_area = 0;
				if (!isempty(right_locs_1_temp))
				{
					int nIndex = 1;
					for (; nIndex <= length(right_locs_1_temp); nIndex++)
					{
						if (right_locs_1_temp.MVal(nIndex) > 1)
							temp_area += abs(subD_LR_stand.MVal(right_locs_1_temp.MVal(nIndex)) * (subD_F_stand.MVal(right_locs_1_temp.MVal(nIndex)) - subD_F_stand.MVal(right_locs_1_temp.MVal(nIndex) - 1)));
					}
				}
				area_stand_con.SetMVal(jgema - 1, temp_area);


			}
			LogTimeStamp();

			MatlabArray area_seat_ecc_fwd = zeros(1, length(seat_ecc));
			MatlabArray area_seat_con_fwd = zeros(1, length(seat_ecc));
			MatlabArray D_F_max_min_fwd = zeros(1, length(seat_ecc));
			MatlabArray max_D_LR_left_ecc = zeros(1, length(seat_ecc));
			MatlabArray max_D_LR_right_ecc = zeros(1, length(seat_ecc));
			// The same area measure against forward displacement D_F, using LateralArea, plus the
			// largest left and right excursion of each sitting movement.
			for (int jgema = 1; jgema <= length(seat_ecc); jgema++)
			{
				MatlabArray subD_LR_seat = D_LR.MRange(stand_ecc.MVal(jgema), seat_ecc.MVal(jgema));
				MatlabArray subD_F_seat = D_F.MRange(stand_ecc.MVal(jgema), seat_ecc.MVal(jgema));
				max_D_LR_left_ecc.SetMVal(jgema, abs(min(0d, min(subD_LR_seat))));
				max_D_LR_right_ecc.SetMVal(jgema, max(0d, max(subD_LR_seat)));
				D_F_max_min_fwd.SetMVal(jgema, abs(max(subD_F_seat) - min(subD_F_seat)) * lateral_disp_threshold_ecc);
				var left_locs = find(subD_LR_seat, n => n < -lateral_disp_threshold_ecc);
				var right_locs = find(subD_LR_seat, n => n > lateral_disp_threshold_ecc);
				area_seat_ecc_fwd.SetMVal(jgema, LateralArea(subD_LR_seat, subD_F_seat, left_locs));
				area_seat_con_fwd.SetMVal(jgema, LateralArea(subD_LR_seat, subD_F_seat, right_locs));
			}
			LogTimeStamp();

			MatlabArray area_stand_ecc_fwd = zeros(1, length(seat_ecc));
			MatlabArray area_stand_con_fwd = zeros(1, length(seat_ecc));
			MatlabArray D_F_max_min_stand_fwd = zeros(1, length(seat_ecc));
			MatlabArray max_D_LR_left_con = zeros(1, length(seat_ecc));
			MatlabArray max_D_LR_right_con = zeros(1, length(seat_ecc));
			// The same for rising movements, with the same offset to the second pair.
			for (int jgema = 2; jgema <= length(stand_con); jgema++)
			{
				MatlabArray subD_LR_stand = D_LR.MRange(seat_con.MVal(jgema), stand_con.MVal(jgema));
				MatlabArray subD_F_stand = D_F.MRange(seat_con.MVal(jgema), stand_con.MVal(jgema));
				max_D_LR_left_con.SetMVal(jgema - 1, abs(min(0d, min(subD_LR_stand))));
				max_D_LR_right_con.SetMVal(jgema - 1, max(0d, max(subD_LR_stand)));
				D_F_max_min_stand_fwd.SetMVal(jgema - 1, abs(max(subD_F_stand) - min(subD_F_stand)) * lateral_disp_threshold);
				var left_locs = find(subD_LR_stand, n => n < -lateral_disp_threshold);
				var right_locs = find(subD_LR_stand, n => n > lateral_disp_threshold);
				area_stand_ecc_fwd.SetMVal(jgema - 1, LateralArea(subD_LR_stand, subD_F_stand, left_locs));
				area_stand_con_fwd.SetMVal(jgema - 1, LateralArea(subD_LR_stand, subD_F_stand, right_locs));
			}
			LogTimeStamp();

			// Phase durations in seconds from sample differences. Rise and seated time use the
			// next seat_con and stand_con entries. Example: stand_con 1000 and stand_ecc 1800 give
			// 0.8 s standing.
			MatlabArray falling_time = zeros(1, length(Backposition));
			MatlabArray rising_time = zeros(1, length(Backposition));
			MatlabArray seated_time = zeros(1, length(Backposition));
			MatlabArray standing_time = zeros(1, length(Backposition));
			for (int i3 = 1; i3 <= length(Backposition); i3++)
			{
				standing_time.SetMVal(i3, (stand_ecc.MVal(i3) - stand_con.MVal(i3)) / 1000d);
				seated_time.SetMVal(i3, (seat_con.MVal(i3 + 1) - seat_ecc.MVal(i3)) / 1000d);
				falling_time.SetMVal(i3, (seat_ecc.MVal(i3) - stand_ecc.MVal(i3)) / 1000d);
				rising_time.SetMVal(i3, (stand_con.MVal(i3 + 1) - seat_con.MVal(i3 + 1)) / 1000d);
			}
			MatlabArray rep_time = standing_time + falling_time + seated_time + rising_time;
			MatlabArray rest_time = standing_time + seated_time;

			// Rest score is 100 × (1 − ((rest − 0.2) / 5)²), with a floor of 0. Example: 1.2 s
			// gives 96; 0.2 s or less gives 100; 5.2 s or more gives 0.
			const double rest_time_threshold = 0.2;
			const int rest_time_range = 5;
			MatlabArray rest_scores = new MatlabArray();
			for (int i3 = 1; i3 <= length(rest_time); i3++)
			{
				rest_scores.SetMVal(i3, max(0d, 100 * (1 - power(max(0d, (rest_time.MVal(i3) - rest_time_threshold) / rest_time_range), 2))));
			}
			rest_score = mean(rest_scores);

			rep_time_change = 0;
			rep_time_change_adjusted = 0;
			percent_rep_time = 0;

			standing_speed_change = 0;
			percent_stand_speed = 0;

			double rep_time_log_threshold = 2;

			// Compares early and late repetitions: by halves below 6 repetitions, first and last 3
			// below 12, otherwise first and last thirds.
			if (length(rep_time) < 6)
			{
				int median_rep = round(length(rep_time) / 2d);
				rep_time_change = mean(rep_time.MRange(median_rep + 1, -1)) - mean(rep_time.MRange(1, median_rep));
				// The change is scaled by the cube root of (early mean / 2). Example: early 2 s
				// and late 2.5 s give a change of 0.5, a factor of 1, and percent_rep_time of 25.
				rep_time_change_adjusted = rep_time_change * power(mean(rep_time.MRange(1, median_rep)) / rep_time_log_threshold, 1d / 3d);
				percent_rep_time = (rep_time_change_adjusted / mean(rep_time.MRange(1, median_rep)) * 100);
				standing_speed_change = mean(avg_V_con.MRange(median_rep + 1, -1)) - mean(avg_V_con.MRange(1, median_rep));
				percent_stand_speed = (standing_speed_change / mean(avg_V_con.MRange(1, median_rep)) * 100);
			}
			else if (length(rep_time) < 12)
			{
				rep_time_change = mean(rep_time.MRange(-3, -1)) - mean(rep_time.MRange(1, 3));
				rep_time_change_adjusted = rep_time_change * power(mean(rep_time.MRange(1, 3)) / rep_time_log_threshold, 1d / 3d);

				percent_rep_time = (rep_time_change_adjusted / mean(rep_time.MRange(1, 3))) * 100;
				standing_speed_change = mean(avg_V_con.MRange(-3, -1)) - mean(avg_V_con.MRange(1, 3));
				percent_stand_speed = (standing_speed_change / mean(avg_V_con.MRange(1, 3)) * 100);
			}
			else
			{
				var threeToOne = round(length(rep_time) / 3d);
				var twoToThree = round(2 * length(rep_time) / 3d);
				rep_time_change = mean(rep_time.MRange(twoToThree + 1, -1)) - mean(rep_time.MRange(1, threeToOne));
				rep_time_change_adjusted = rep_time_change * power(mean(rep_time.MRange(1, threeToOne)) / rep_time_log_threshold, 1d / 3d);
				percent_rep_time = (rep_time_change_adjusted / mean(rep_time.MRange(1, threeToOne))) * 100;
				standing_speed_change = mean(avg_V_con.MRange(twoToThree + 1, -1)) - mean(avg_V_con.MRange(1, threeToOne));
				percent_stand_speed = (standing_speed_change / mean(avg_V_con.MRange(1, threeToOne)) * 100);
			}
			LogTimeStamp();

			// Drops low values before averaging height. None are dropped below 6 repetitions. Up
			// to 12, the smallest of the first 3 and of the last 3 are dropped; above that, the
			// smallest in each third.
			MatlabArray test12 = new MatlabArray(max_Height.ToList());
			avg_rising_height = 0;
			if (length(Backposition) < 6)
			{
				avg_rising_height = mean(test12);
			}
			else if (length(Backposition) < 13)
			{
				int indexBeg = minindex(test12.MRange(1, 3));
				test12.RemoveMVal(indexBeg);
				indexBeg = minindex(test12.MRange(-3, -1));
				// -4 + indexBeg maps positions 1 to 3 within the last three to -3 to -1 from the
				// end.
				test12.RemoveMVal(-4 + indexBeg);
				avg_rising_height = mean(test12);
			}
			else
			{
				// Removals go from the last third to the first, so earlier positions are still
				// valid when their turn comes.
				var temp1 = round(length(Backposition) / 3d);
				var temp2 = round(2d * length(Backposition) / 3d);
				var test_new1 = test12.MRange(temp2, -1);
				var test_newval1 = minindex(test_new1);
				test12.RemoveMVal(temp2 + test_newval1 - 1);

				var test_new2 = test12.MRange(temp1, temp2);
				var test_newval2 = minindex(test_new2);
				test12.RemoveMVal(temp1 + test_newval2 - 1);

				var test_new3 = test12.MRange(1, temp1);
				var test_newval3 = minindex(test_new3);
				test12.RemoveMVal(test_newval3);
				avg_rising_height = mean(test12);
			}
			LogTimeStamp();

			MatlabArray left_ecc_penalty = zeros(1, length(Backposition));
			MatlabArray left_con_penalty = zeros(1, length(Backposition));
			MatlabArray right_ecc_penalty = zeros(1, length(Backposition));
			MatlabArray right_con_penalty = zeros(1, length(Backposition));
			MatlabArray left_ecc_area_score = zeros(1, length(Backposition));
			MatlabArray left_con_area_score = zeros(1, length(Backposition));
			MatlabArray right_ecc_area_score = zeros(1, length(Backposition));
			MatlabArray right_con_area_score = zeros(1, length(Backposition));
			left_scores_con = zeros(1, length(Backposition));
			right_scores_con = zeros(1, length(Backposition));
			left_scores_ecc = zeros(1, length(Backposition));
			right_scores_ecc = zeros(1, length(Backposition));

			// Multipliers of the threshold for rising penalties. Above 6× gives 100, then 75, 60,
			// 45 and 30, and anything above 1× gives 15.
			const int num_top_penalty = 6;
			const int num_silver_penalty = 5;
			const int num_bronze_penalty = 4;
			const int num_next_level_penalty = 3;
			const int num_next_next_level_penalty = 2;

			for (int i3 = 1; i3 <= length(Backposition); i3++)
			{
				// Area scores average the vertical and forward ratios, each capped at 100. The
				// left rising score reads area_stand_ecc and the right reads area_stand_con,
				// because those arrays hold the left and right sides of the rise.
				double vertical_score = min(100, area_stand_ecc.MVal(i3) / D_F_max_min_stand.MVal(i3) * 100);
				double forward_score = min(100, area_stand_ecc_fwd.MVal(i3) / D_F_max_min_stand_fwd.MVal(i3) * 100);
				left_con_area_score.SetMVal(i3, (vertical_score + forward_score) / 2);

				vertical_score = min(100, area_seat_ecc.MVal(i3) / D_F_max_min.MVal(i3) * 100);
				forward_score = min(100, area_seat_ecc_fwd.MVal(i3) / D_F_max_min_fwd.MVal(i3) * 100);
				left_ecc_area_score.SetMVal(i3, (vertical_score + forward_score) / 2);

				vertical_score = min(100, area_stand_con.MVal(i3) / D_F_max_min_stand.MVal(i3) * 100);
				forward_score = min(100, area_stand_con_fwd.MVal(i3) / D_F_max_min_stand_fwd.MVal(i3) * 100);
				right_con_area_score.SetMVal(i3, (vertical_score + forward_score) / 2);

				vertical_score = min(100, area_seat_con.MVal(i3) / D_F_max_min.MVal(i3) * 100);
				forward_score = min(100, area_seat_con_fwd.MVal(i3) / D_F_max_min_fwd.MVal(i3) * 100);
				right_ecc_area_score.SetMVal(i3, (vertical_score + forward_score) / 2);

				// Example: a threshold of 0.025 and a largest left excursion of 0.08 exceed 3×
				// (0.075) but not 4×, giving 45.
				if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold * num_top_penalty)
				{
					left_con_penalty.SetMVal(i3, 100);
				}
				else if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold * num_silver_penalty)
				{
					left_con_penalty.SetMVal(i3, 75);
				}
				else if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold * num_bronze_penalty)
					left_con_penalty.SetMVal(i3, 60);
				else if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold * num_next_level_penalty)
					left_con_penalty.SetMVal(i3, 45);
				else if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold * num_next_next_level_penalty)
					left_con_penalty.SetMVal(i3, 30);
				else if (max_D_LR_left_con.MVal(i3) > lateral_disp_threshold)
					left_con_penalty.SetMVal(i3, 15);

				if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold * num_top_penalty)
				{
					right_con_penalty.SetMVal(i3, 100);
				}
				else if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold * num_silver_penalty)
				{
					right_con_penalty.SetMVal(i3, 75);
				}
				else if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold * num_bronze_penalty)
					right_con_penalty.SetMVal(i3, 60);
				else if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold * num_next_level_penalty)
					right_con_penalty.SetMVal(i3, 45);
				else if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold * num_next_next_level_penalty)
					right_con_penalty.SetMVal(i3, 30);
				else if (max_D_LR_right_con.MVal(i3) > lateral_disp_threshold)
					right_con_penalty.SetMVal(i3, 15);



				// Sitting penalties use five tiers of lateral_disp_threshold_ecc: 100, 80, 60, 40
				// and 20.
				if (max_D_LR_left_ecc.MVal(i3) > lateral_disp_threshold_ecc * 5)
				{
					left_ecc_penalty.SetMVal(i3, 100);
				}
				else if (max_D_LR_left_ecc.MVal(i3) > lateral_disp_threshold_ecc * 4)
				{
					left_ecc_penalty.SetMVal(i3, 80);
				}
				else if (max_D_LR_left_ecc.MVal(i3) > lateral_disp_threshold_ecc * 3)
					left_ecc_penalty.SetMVal(i3, 60);
				else if (max_D_LR_left_ecc.MVal(i3) > lateral_disp_threshold_ecc * 2)
					left_ecc_penalty.SetMVal(i3, 40);
				else if (max_D_LR_left_ecc.MVal(i3) > lateral_disp_threshold_ecc)
					left_ecc_penalty.SetMVal(i3, 20);

				if (max_D_LR_right_ecc.MVal(i3) > lateral_disp_threshold_ecc * 5)
				{
					right_ecc_penalty.SetMVal(i3, 100);
				}
				else if (max_D_LR_right_ecc.MVal(i3) > lateral_disp_threshold_ecc * 4)
				{
					right_ecc_penalty.SetMVal(i3, 80);
				}
				else if (max_D_LR_right_ecc.MVal(i3) > lateral_disp_threshold_ecc * 3)
					right_ecc_penalty.SetMVal(i3, 60);
				else if (max_D_LR_right_ecc.MVal(i3) > lateral_disp_threshold_ecc * 2)
					right_ecc_penalty.SetMVal(i3, 40);
				else if (max_D_LR_right_ecc.MVal(i3) > lateral_disp_threshold_ecc)
					right_ecc_penalty.SetMVal(i3, 20);

				// Each side's repetition score averages its penalty and its area score, so 0 means
				// no drift.
				left_scores_con.SetMVal(i3, (left_con_penalty.MVal(i3) + left_con_area_score.MVal(i3)) / 2);
				right_scores_con.SetMVal(i3, (right_con_penalty.MVal(i3) + right_con_area_score.MVal(i3)) / 2);
				left_scores_ecc.SetMVal(i3, (left_ecc_penalty.MVal(i3) + left_ecc_area_score.MVal(i3)) / 2);
				right_scores_ecc.SetMVal(i3, (right_ecc_penalty.MVal(i3) + right_ecc_area_score.MVal(i3)) / 2);
			}
			// lateral_score is 100 minus the average of the four side scores.
			lateral_score = 100 - (mean(left_scores_con) + mean(right_scores_con) + mean(left_scores_ecc) + mean(right_scores_ecc)) / 4;
			LogTimeStamp();

			// Consistency averages five TimeConsistencyScore results. The phase scores use a
			// quarter of the 2 s scale.
			double rep_time_score = TimeConsistencyScore(rep_time, rep_time_log_threshold);
			double falling_time_score = TimeConsistencyScore(falling_time, rep_time_log_threshold / 4);
			double rising_time_score = TimeConsistencyScore(rising_time, rep_time_log_threshold / 4);
			double seated_time_score = TimeConsistencyScore(seated_time, rep_time_log_threshold / 4);
			double standing_time_score = TimeConsistencyScore(standing_time, rep_time_log_threshold / 4);
			Rep_Time_consistency = (rep_time_score + falling_time_score + rising_time_score + seated_time_score + standing_time_score) / 5;
			LogTimeStamp();

			int fail_score = 25;
			// Each stand mark counts as one repetition.
			rep_number = sum(stand);

			// Example: 5 repetitions give 100 × ln 5 / ln 25 = 50. 25 or more give 100, and 1
			// gives 0.
			rep_score = max(0, min(100, 100 * (log(rep_number.Value) / log(fail_score))));

			rising_strength_score = mean(rising_speed_score);
			falling_strength_score = mean(falling_speed_score);
			double difVar = 0;
			double maxThreshold = 100;
			var percentagedif = percent_rep_time;
			// With difVar 0 and maxThreshold 100, this equals 100 × ((100 − p) / 100)³, clamped to
			// 0–100. Example: p = 25 gives about 42.2, and any p of 0 or less gives 100.
			percentagedif = max(0, min(100, 100 * power((percentagedif - maxThreshold) / (difVar - maxThreshold), 3)));
			var maxAgainst = 100;
			if (length(Backposition) >= 6) // If have enough data, we calc average of the first 3 and last 3
			{
				var last3 = mean(rep_power_con.MRange(-3, -1));
				var first = mean(rep_power_con.MRange(1, 3));
				avg_percent_change_stand_power = ((last3 - first) / first) * 100;
			}
			else if (length(Backposition) > 1)
			{
				int med = round(length(Backposition) / 2d); // Else we calc the average of the first half and second half
				var last = mean(rep_power_con.MRange(med + 1, -1));
				var first = mean(rep_power_con.MRange(1, med));
				avg_percent_change_stand_power = ((last - first) / first) * 100;
			}
			else
			{
				avg_percent_change_stand_power = 0;
			}
			// The power change uses the same mapping: 100 × ((x + 100) / 100)³, clamped. Example:
			// a 20% drop gives 51.2, and any increase gives 100.
			double percent_change_stand_power2 = max(0, min(100, 100 * power(((avg_percent_change_stand_power + maxAgainst) / maxAgainst), 3)));

			change_score = (percentagedif + percent_change_stand_power2) / 2;

			// Endurance averages repetition count, change, consistency and rest. The overall score
			// averages rising strength, falling strength, endurance and lateral_score.
			endurance_score = (rep_score + change_score + Rep_Time_consistency + rest_score) / 4;
			STS_score = (rising_strength_score + falling_strength_score + endurance_score + lateral_score) / 4;
		}

		/// <summary>
		/// Sums |lateral| × displacement step at the given 1-based locations. Location 1 is skipped
		/// because it has no previous sample to form a step.
		/// </summary>
		private static double LateralArea(MatlabArray lateral, MatlabArray displacement, MatlabIndexArray locations)
		{
			double area = 0;
			for (int nIndex = 1; nIndex <= length(locations); nIndex++)
			{
				if (locations.MVal(nIndex) > 1)
					area += abs(lateral.MVal(locations.MVal(nIndex)) * (displacement.MVal(locations.MVal(nIndex)) - displacement.MVal(locations.MVal(nIndex) - 1)));
			}
			return area;
		}

		/// <summary>
		/// Measures spread around the mean time, scaled by the cube root of mean/scale and taken as
		/// a percent of the mean, each capped at 100. Example: times 1.8 and 2.2 with scale 2 give
		/// a deviation of 0.2, a factor of 1, 10%, and a score of 90.
		/// </summary>
		private static double TimeConsistencyScore(MatlabArray times, double scale)
		{
			MatlabArray deviation = abs(times - mean(times)) * power(mean(times) / scale, 1d / 3d);
			return 100 - mean(min(100, deviation / mean(times) * 100));
		}

		/// <summary>
		/// Prints a tagged line with the caller position filled in by CallerLineNumber and the UTC
		/// time to a ten-thousandth of a second, giving a timing trace through the steps.
		/// </summary>
		private void LogTimeStamp([CallerLineNumber] int lineNumber = 0)
		{
			Console.WriteLine($"asdf: {lineNumber} at {DateTime.UtcNow:hh:mm:ss.ffff}");
		}

		/// <summary>
		/// Returns one row per index of DispDX with the mapped displacement, velocity and
		/// acceleration and the three angles at that index. Every one of those arrays must be at
		/// least as long as DispDX, so scoring must have run.
		/// </summary>
		public IEnumerable<object> ExportTestXyzData()
		{
			var final = DispDX
				.Select((x, i) => new
				{
					Index = i,
					DispDX = DispDX[i],
					DispDY = DispDY[i],
					DispDZ = DispDZ[i],
					DispVX = DispVX[i],
					DispVY = DispVY[i],
					DispVZ = DispVZ[i],
					DispAX = DispAX[i],
					DispAY = DispAY[i],
					DispAZ = DispAZ[i],
					phi = phi[i],
					psi = psi[i],
					theta = theta[i]
				}).ToList();
			return final;
		}

		/// <summary>
		/// Returns the median and its first position in the unsorted list. For an even count it
		/// takes the upper middle value instead of averaging, so the result is a list element.
		/// Example: {4, 1, 3, 2} gives 3 at position 2.
		/// </summary>
		private static Tuple<double, int> FindMedianPos(List<double> B)
		{

			double myMedian;
			if (B.Count % 2 == 1) // if pos is odd get the median pos
			{
				myMedian = MathExtensions.Median(B);
			}
			else // if pos is even take the upper of the two middle numbers
			{
				IOrderedEnumerable<double> temp = B.OrderBy(x => x);
				myMedian = temp.ElementAt(B.Count / 2);
			}

			int posOfMedian = B.IndexOf(myMedian);
			return new Tuple<double, int>(myMedian, posOfMedian);
		}

		/// <summary>
		/// Estimates mean sit-to-stand velocity, force and power from profile height, weight and
		/// the repetition count over a 30 s test. It also computes BMI and power divided by height
		/// squared and by BMI.
		/// </summary>
		void SetPowerData()
		{
			// Lifted comparisons on nullable values are false when a value is null, so nothing is
			// set unless height, weight and count are all known and above 0.
			if (HeightMeters > 0 && WeightKilos > 0 && SitToStandCount > 0)
			{
				ProfileBmi = WeightKilos / (HeightMeters * HeightMeters);

				const double testValueInInches = 17; // 17 inch chair is used as default
				var chairHeightMeters = UnitConversion.InchesToMeters(testValueInInches);
				// Travel per movement is half the body height minus a 17-inch chair, about 0.43 m.
				var heightToBottom = (HeightMeters * .5) - chairHeightMeters;
				const double timeSecs = 30;
				// Each repetition has a rise and a sit, so one movement lasts half of 30 s divided
				// by the count. Example: 1.7 m and 10 repetitions give 0.418 m over 1.5 s, about
				// 0.279 m/s.
				var testIterationDurationSecs = timeSecs / SitToStandCount * 0.5; // (due to seated to stand, and stand to seat)
				StsMeanVelocity = heightToBottom / testIterationDurationSecs;
				const double repWeightKg = 0.9;
				StsMeanForce = WeightKilos * repWeightKg * 9.81;
				StsMeanPower = StsMeanVelocity * StsMeanForce;
				// Example: 70 kg gives a force of about 618 N and a power of about 172 W. Dividing
				// by 1.7² gives about 59.6.
				AllometricStsPower = StsMeanPower / Math.Pow(HeightMeters.Value, 2);
				RelativeStsPower = AllometricStsPower / ProfileBmi;
			}

		}
	}
}

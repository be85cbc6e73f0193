/*
 * Picks the next frame count (tier) to show in an inspection-time test and scores the finished
 * run. Each public staircase method takes the trials so far and rebuilds per-tier tallies for
 * tiers 1–29 through GetTierProgressDictionary. The newer rules also derive a ceiling pair with
 * GetCeiling, and a null result means testing stops. GetScore_New reuses the same tallies and
 * ceilings, fits a line to percent correct over the five or six tiers below the ceiling, and turns
 * the point where that line crosses 66% into a score capped at 493. The practice and older
 * staircases work from frame counts and pass/fail alone.
 */
namespace Ixvabex.Common.Libraries.TestCalculation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ixvabex.Common.Libraries.Extensions;
	using Ixvabex.Common.Libraries.TestData;

	public class InspectionTimeCalculation
	{
		/// <summary>
		/// Tally for one tier: trials answered and answered correctly, whether the tier needs five
		/// answers, and whether those answers were interrupted by trials at other tiers.
		/// </summary>
		private class GroupHolder
		{
			public int FrameCount;
			public int AnsweredCount;
			public int CorrectCount;
			public bool IsFiveCount;
			public bool IsSplitFiveCount;
			/// <summary>
			/// A tier counts as done at 5 answers for the five-answer tiers, at 4 or more once such
			/// a tier's trials were split, and at exactly 4 for every other tier.
			/// </summary>
			public bool IsFull => (this.IsFiveCount && this.AnsweredCount == 5) || (this.IsSplitFiveCount && this.AnsweredCount >= 4) || (!this.IsFiveCount && this.AnsweredCount == 4);
		}

		/// <summary>
		/// Tiers that need five answers instead of four; any tier not listed needs four.
		/// </summary>
		private readonly List<int> FiveCountTiers = new List<int> { 9, 17, 25, 29 };

		/// <summary>
		/// Fixed practice descent 30, 15, 9, 3, 1; any other frame count, including 1, returns null
		/// to end practice.
		/// </summary>
		public int? GetNextTestFrameCount_Practice(InspectionTimeTrialData currentResult)
		{
			if (currentResult.FrameCount == 30)
			{
				return 15;
			}
			else if (currentResult.FrameCount == 15)
			{
				return 9;
			}
			else if (currentResult.FrameCount == 9)
			{
				return 3;
			}
			else if (currentResult.FrameCount == 3)
			{
				return 1;
			}

			return null;
		}

		/// <summary>
		/// Builds one entry for every tier 1 to 29, including tiers never tried (AnsweredCount 0);
		/// trials at frame counts outside that range are ignored.
		/// </summary>
		private Dictionary<int, GroupHolder> GetTierProgressDictionary(List<InspectionTimeTrialData> allTrials)
		{
			var tierProgress = new Dictionary<int, GroupHolder>();
			for (var tier = 1; tier <= 29; tier++)
			{
				var trialsInTier = allTrials
					.Where(x => x.FrameCount == tier)
					.OrderBy(x => x.TrialNumber)
					.ToList();
				var isFiveCount = this.FiveCountTiers.Contains(tier);
				var groupHolder = new GroupHolder
								{
									FrameCount = tier,
									AnsweredCount = trialsInTier.Count(),
									CorrectCount = trialsInTier.Count(x => x.IsCorrect),
									IsFiveCount = isFiveCount
								};
				// A five-answer tier is marked split when its trial numbers, taken in order, skip
				// a value, e.g. trials 7, 8, 11 at tier 17, because another tier was tested in
				// between.
				if (isFiveCount)
				{
					InspectionTimeTrialData prevTrial = null;
					foreach (var trial in trialsInTier)
					{
						if (prevTrial != null)
						{
							if (trial.TrialNumber != prevTrial.TrialNumber + 1)
							{
								groupHolder.IsSplitFiveCount = true;
								break;
							}
						}
						prevTrial = trial;
					}
				}

				tierProgress.Add(tier, groupHolder);
			}

			return tierProgress;
		}

		/// <summary>
		/// Scans from tier 29 downward over full tiers only. Item1 is the ceiling: one above the
		/// first tier t in 4–28, met going down, where t and t+1 are both full and all correct,
		/// e.g. 15 when 14 and 15 are that pair. Item2 is the max ceiling: the top of the first run
		/// of six consecutive full tiers, e.g. 23 when 18–23 are full; the scan stops there. Either
		/// is 0 when not found.
		/// </summary>
		private Tuple<int, int> GetCeiling(Dictionary<int, GroupHolder> tierProgress)
		{
			var ceilingTier = 0;
			var maxCeilingTier = 0;
			for (var tier = 29; tier >= 1; tier--)
			{
				var currentTier = tierProgress[tier];
				if (!currentTier.IsFull)
				{
					continue;
				}

				if (tier <= 28 && tier >= 4 && ceilingTier == 0)
				{
					var nextTier = tierProgress[tier + 1];
					if (currentTier.IsFull && currentTier.CorrectCount == currentTier.AnsweredCount
						&& nextTier.IsFull && nextTier.CorrectCount == nextTier.AnsweredCount)
					{
						ceilingTier = tier + 1;
					}
				}

				// tier <= 24 keeps tier + 5 within 29.
				if (tier <= 24)
				{
					var pastTiers = new List<GroupHolder>
									{
										currentTier,
										tierProgress[tier + 1],
										tierProgress[tier + 2],
										tierProgress[tier + 3],
										tierProgress[tier + 4],
										tierProgress[tier + 5]
									};
					if (pastTiers.All(x => x.IsFull))
					{
						maxCeilingTier = tier + 5;
						break;
					}
				}
			}

			return new Tuple<int, int>(ceilingTier, maxCeilingTier);
		}

		/// <summary>
		/// Main staircase. Starts at 9; otherwise it finishes the current tier first, stops once a
		/// ceiling is confirmed, and picks the next tier from the last tier's result.
		/// </summary>
		public int? GetNextTestFrameCount_New(List<InspectionTimeTrialData> allTrials)
		{
			if (!allTrials.Any())
			{
				return 9;
			}

			var lastTier = allTrials.Last().FrameCount;
			var tierProgress = this.GetTierProgressDictionary(allTrials);

			// A failed trial at tier 29 ends the test at once.
			if (lastTier == 29 && allTrials.Last().IsFailure)
			{
				return null;
			}
			else if (!tierProgress[lastTier].IsFull)
			{
				if (tierProgress[lastTier].IsFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return lastTier;
					}
					else if (tierProgress[lastTier].IsSplitFiveCount)
					{
						return lastTier;
					}
				}
				else
				{
					return lastTier;
				}
			}

			// A run of six full tiers ends the test; so does a ceiling whose own tier and the four
			// below it are all full.
			var (ceiling, maxCeiling) = this.GetCeiling(tierProgress);
			if (maxCeiling > 0)
			{
				return null;
			}
			if (ceiling > 0 && ceiling > 4) // if 4, they won't be able to do 4-stair-down 
			{
				// ceiling must have full prior 5 tiers to pass, otherwise keep testing
				var priorTiers = new List<GroupHolder>
								{
									tierProgress[ceiling],
									tierProgress[ceiling - 1],
									tierProgress[ceiling - 2],
									tierProgress[ceiling - 3],
									tierProgress[ceiling - 4],
								};
				if (priorTiers.All(x => x.IsFull))
				{
					return null;
				}
			}

			// Fixed jumps from the five-answer tiers 9 and 17 when their answers were unbroken:
			// all correct moves down to 5 or 13, any wrong moves up to 17 or 25.
			if (lastTier == 9 && !tierProgress[9].IsSplitFiveCount)
			{
				if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
				{
					return 5;
				}
				else
				{
					return 17;
				}
			}
			else if (lastTier == 17 && !tierProgress[17].IsSplitFiveCount)
			{
				if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
				{
					return 13;
				}
				else
				{
					return 25;
				}
			}
			else
			{
				// Latest trial at a different tier, i.e. the tier tested just before the current
				// block; null when every trial so far was at lastTier.
				var nextLowestNotPerformedTierPost = allTrials.LastOrDefault(x => x.FrameCount != lastTier);
				// If every answer here was correct and the previous tier was not the one just
				// below, drop four tiers (not below 1), then climb past full tiers to the first
				// unfinished one, e.g. lastTier 12 with 8 and 9 full returns 10. Climbing past 29
				// restarts at 29 and walks down to the highest unfinished tier.
				if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount
					&& nextLowestNotPerformedTierPost != null && nextLowestNotPerformedTierPost.FrameCount != lastTier - 1)
				{
					var down4 = lastTier - 4;
					if (down4 < 1)
					{
						down4 = 1;
					}

					bool passedAscendingLimit = false;
					var down4Tier = tierProgress[down4];
					while (down4Tier != null && down4Tier.IsFull)
					{
						down4++;
						if (down4 == 30)
						{
							passedAscendingLimit = true;
							break;
						}

						down4Tier = tierProgress[down4];
					}

					if (passedAscendingLimit)
					{
						down4 = 29;
						down4Tier = tierProgress[down4];
						while (down4Tier != null && down4Tier.IsFull)
						{
							down4--;
							down4Tier = tierProgress[down4];
						}
					}

					return down4;
				}
				else if (ceiling != 0 && lastTier >= ceiling)
				{
					// at ceiling or higher; incorrect, go below
					var pass = lastTier - 1;
					if (pass < 1)
					{
						pass = 1;
					}

					bool passedDescendingLimit = false;
					var passTier = tierProgress[pass];
					while (passTier != null && passTier.IsFull)
					{
						pass--;
						if (pass == 1)
						{
							passedDescendingLimit = true; // 	just go ahead and go back up
							break;
						}

						passTier = tierProgress[pass];
					}

					if (passedDescendingLimit)
					{
						pass = 1;
						passTier = tierProgress[pass];
						while (passTier != null && passTier.IsFull)
						{
							pass++;
							passTier = tierProgress[pass];
						}
					}

					return pass;
				}
				else
				{
					// Otherwise step up one tier (at most 29) and climb past full tiers, stopping
					// at maxTier. maxCeiling is 0 here because a positive one already returned
					// null, so the bound is the ceiling or 30. E.g. with ceiling 20 and tiers 18
					// and 19 full, starting at 18 climbs to 20, then walks back down from 19 to
					// the first unfinished tier.
					var fail = lastTier + 1;
					if (fail > 29)
					{
						fail = 29;
					}

					bool passedAscendingLimit = false;
					var maxTier = ceiling > 0 ? ceiling : maxCeiling > 0 ? maxCeiling : 30;
					var failTier = tierProgress[fail];
					while (failTier != null && failTier.IsFull)
					{
						fail++;
						if (fail >= maxTier)
						{
							passedAscendingLimit = true;
							break;
						}

						failTier = tierProgress[fail];
					}

					if (passedAscendingLimit)
					{
						fail--;
						failTier = tierProgress[fail];
						while (failTier != null && failTier.IsFull)
						{
							fail--;
							failTier = tierProgress[fail];
						}
					}

					return fail;
				}
			}
		}

		/// <summary>
		/// Variant staircase with the same start and tier-finishing rules. A non-zero max ceiling
		/// ends the test. A ceiling sends testing to the highest unfinished tier among it and the
		/// four below it, and once tier 29 has answers, to the highest unfinished tier among 29–24;
		/// it returns null when those are all full. Otherwise tiers 5, 9, 13, 17, 21 and 25 jump to
		/// fixed tiers, down when all answers were correct and up otherwise, and any other tier
		/// moves to the next unfinished tier above.
		/// </summary>
		public int? GetNextTestFrameCount_New_Unused(List<InspectionTimeTrialData> allTrials)
		{
			if (!allTrials.Any())
			{
				// start
				return 9;
			}

			var lastTier = allTrials.Last().FrameCount;
			var tierProgress = this.GetTierProgressDictionary(allTrials);

			if (lastTier == 29 && allTrials.Last().IsFailure)
			{
				return null;
			}
			else if (!tierProgress[lastTier].IsFull)
			{
				if (tierProgress[lastTier].IsFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return lastTier;
					}
					else if (tierProgress[lastTier].IsSplitFiveCount)
					{
						return lastTier;
					}
				}
				else
				{
					return lastTier;
				}
			}

			var (ceiling, maxCeiling) = this.GetCeiling(tierProgress);
			if (maxCeiling != 0)
			{
				return null;
			}
			else if (ceiling != 0)
			{
				// A non-zero ceiling is at least 5 (one above a pair starting at 4 or higher), so
				// ceiling − 4 stays a valid tier.
				for (int i = 0; i < 5; i++)
				{
					if (!tierProgress[ceiling - i].IsFull)
					{
						return (ceiling - i);
					}
				}

				return null;
			}
			else if (tierProgress[29].AnsweredCount > 0)
			{
				for (int i = 0; i < 6; i++)
				{
					if (!tierProgress[29 - i].IsFull)
					{
						return (29 - i);
					}
				}

				return null;
			}
			else
			{
				if (lastTier == 5 && !tierProgress[5].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 1;
					}
					else
					{
						return 8;
					}
				}
				else if (lastTier == 9 && !tierProgress[9].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 5;
					}
					else
					{
						return 17;
					}
				}
				else if (lastTier == 13 && !tierProgress[13].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 10;
					}
					else
					{
						return 16;
					}
				}
				else if (lastTier == 17 && !tierProgress[17].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 13;
					}
					else
					{
						return 25;
					}
				}
				else if (lastTier == 21 && !tierProgress[21].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 18;
					}
					else
					{
						return 24;
					}
				}
				else if (lastTier == 25 && !tierProgress[25].IsSplitFiveCount)
				{
					if (tierProgress[lastTier].AnsweredCount == tierProgress[lastTier].CorrectCount)
					{
						return 21;
					}
					else
					{
						return 29;
					}
				}
				else
				{
					for (int i = lastTier + 1; i <= 29; i++)
					{
						if (!tierProgress[i].IsFull)
						{
							return i;
						}
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Returns a score from 0 to 493 (29 × 17, i.e. 17 points per tier). A wrong answer at tier
		/// 29 gives the maximum at once. With no ceiling of either kind the multiplier stays 0, no
		/// regression runs, and the score is 0.
		/// </summary>
		public double GetScore_New(List<InspectionTimeTrialData> allTrials)
		{
			double score = 0.0;

			try
			{
				Dictionary<int, GroupHolder> tierProgress = this.GetTierProgressDictionary(allTrials);

				if (tierProgress[29].CorrectCount < tierProgress[29].AnsweredCount)
				{
					return 493.0;
				}

				var (ceiling, maxCeiling) = this.GetCeiling(tierProgress);

				double frameExposure = 0.0;
				int groupStart = 0;
				int multiplier = 0;

				// A max ceiling always uses six tiers; a ceiling uses six when the tier five below
				// it is full, else five.
				if (maxCeiling != 0)
				{
					groupStart = maxCeiling;
					multiplier = 6;
				}
				else
				{
					if (ceiling != 0)
					{
						groupStart = ceiling;
						multiplier = ceiling > 5 && tierProgress[ceiling - 5].IsFull ? 6 : 5;
					}
				}

				if (multiplier == 5)
				{
					List<GroupHolder> fiveDownCounts = new List<GroupHolder>()
													{
														tierProgress[groupStart],
														tierProgress[groupStart - 1],
														tierProgress[groupStart - 2],
														tierProgress[groupStart - 3],
														tierProgress[groupStart - 4]
													};

				    // x runs from 1 at groupStart to 5 at groupStart − 4, so y is percent correct
				    // against distance below the starting tier.
				    List<double> xVals = new List<double>() { 1, 2, 3, 4, 5 };
					MathExtensions.LinearRegression(
						xVals.ToArray(),
						fiveDownCounts.Select(x => (x.CorrectCount * 100.0) / x.AnsweredCount).ToArray(),
						0,
						5,
						out _,
						out var yIntercept,
						out var slope);


					// geeZero is the x at which the fitted line reaches 66% correct. With a flat
					// line it is instead (answered − 2 × wrong) / answered × 5, e.g. 20 answers
					// with 3 wrong give 14 / 20 × 5 = 3.5.
					double geeZero;
					if (slope == 0)
					{
						var total = fiveDownCounts.Sum(x => x.AnsweredCount);
						var corrective = fiveDownCounts.Sum(x => x.AnsweredCount - x.CorrectCount);
						geeZero = ((double)(total - (corrective * 2)) / total) * fiveDownCounts.Count;													
					}
					else
					{
						geeZero = (66 - yIntercept) / slope;
					}

					// Maps the crossing to a tier score. A crossing past the last point scores
					// four tiers below groupStart, one before the first point scores groupStart
					// itself, and a line rising with x scores two below. Otherwise the score is
					// groupStart − geeZero + 1 tiers, e.g. groupStart 20 and geeZero 3 give 18 ×
					// 17 = 306.
					if (geeZero > 5.0)
					{
						score = ((groupStart) - 4) * 17;
					}
					else if (geeZero < 0)
					{
						score = (groupStart) * 17;
					}
					else if (slope > 0)
					{
						score = ((groupStart) - 2) * 17;
					}
					else
					{
						score = ((groupStart) - geeZero + 1) * 17;
					}
				}
				else if (multiplier == 6)
				{
					List<GroupHolder> sixDownCounts = new List<GroupHolder>()
													{
														tierProgress[groupStart],
														tierProgress[groupStart - 1],
														tierProgress[groupStart - 2],
														tierProgress[groupStart - 3],
														tierProgress[groupStart - 4],
														tierProgress[groupStart - 5]
													};

					List<double> xVals = new List<double>() { 1, 2, 3, 4, 5, 6 };
					MathExtensions.LinearRegression(
						xVals.ToArray(),
						sixDownCounts.Select(x => (x.CorrectCount * 100.0) / x.AnsweredCount).ToArray(),
						0,
						6,
						out _,
						out var yIntercept,
						out var slope);

					double geeZero;
					if (slope == 0)
					{
						var total = sixDownCounts.Sum(x => x.AnsweredCount);
						// As in the five-point branch: (answered − 2 × wrong) / answered × 6.
						geeZero = ((double)(total - (sixDownCounts.Sum(x => x.AnsweredCount - x.CorrectCount) * 2)) / total) * sixDownCounts.Count;
					}
					else
					{
						geeZero = (66 - yIntercept) / slope;
					}

					// Same mapping over six points: past x = 6 scores five tiers below, and a
					// rising line two and a half below.
					if (geeZero > 6.0)
					{
						score = ((groupStart) - 5) * 17;
					}
					else if (geeZero < 0)
					{
						score = (groupStart) * 17;
					}
					else if (slope > 0)
					{
						score = ((groupStart) - 2.5) * 17;
					}
					else
					{
						score = ((groupStart) - geeZero + 1) * 17;
					}
				}

				// Needed because the last case can exceed tier 29, e.g. groupStart 29 and geeZero
				// 0.5 give 29.5 × 17 = 501.5, capped to 493.
				score = Math.Min(Math.Max(score, 0.0), 493.0);
			}
			catch (Exception)
			{
				throw;
			}

			return score;
		}

		/// <summary>
		/// Older entry point. Starts at 15; otherwise it rebuilds each trial as a frame count plus
		/// IsFailure (the opposite of IsCorrect), dropping trial numbers. It passes the last trial
		/// as the current result and the rest as history.
		/// </summary>
		public int? GetNextTestFrameCount_Old(List<InspectionTimeTrialData> levels)
		{
			if (!levels.Any())
			{
				return 15;
			}

			var converted = levels.Select(x => new InspectionTimeTrialData { FrameCount = x.FrameCount, IsFailure = !x.IsCorrect });
			var current = converted.LastOrDefault();
			var previous = converted.Take(levels.Count - 1).ToList();


			return this.GetNextTestFrameCount_Old(previous, current);
		}

		/// <summary>
		/// Older one-step staircase driven by the current result and the trial before it; null ends
		/// the test. priorFail is true when the previous trial passed or there is none, so the
		/// first branch below means two passes in a row.
		/// </summary>
		public int? GetNextTestFrameCount_Old(List<InspectionTimeTrialData> previousTrialResults, InspectionTimeTrialData currentResult)
		{
			var priorHighestFail = 0;
			var useCoarse = false;
			var nextTest = 1;
			bool priorPass = !currentResult.IsFailure;
			bool priorFail = previousTrialResults.LastOrDefault()?.IsFailure != true;
			int currentFrameCount = currentResult.FrameCount;
			int? priorFrameCount = previousTrialResults.LastOrDefault()?.FrameCount;
			// priorHighestFail is the highest frame count failed at least twice in the history, 0
			// if none.
			var fails = previousTrialResults.Where(x => x != null && x.IsFailure).GroupBy(x => x.FrameCount);
			var failedMoreThanOnceAtLevel = fails.Where(x => x.Count() >= 2);
			if (failedMoreThanOnceAtLevel.Any())
			{
				priorHighestFail = failedMoreThanOnceAtLevel.Max(x => x.Key);
			}

			// Twenty or more earlier trials end the test whatever the result.
			if (previousTrialResults.Count() >= 20)
			{
				// trial error if exceeds 20
				useCoarse = true;
			}
			else if (priorPass && priorFail)
			{
				// Two passes in a row stop the test if the previous trial was at frame count 1.
				// They also stop it if the current tier is at most one above priorHighestFail and
				// equals the previous tier, and repeat the tier if it differs, e.g.
				// priorHighestFail 6, current 7, previous 8 repeats 7. Otherwise they move down
				// one, kept within 1–40.
				if (priorFrameCount == 1)
				{
					if (priorFrameCount == 1)
					{
						useCoarse = true;
					}
					else
					{
						nextTest = currentFrameCount;
					}
				}
				else if (currentFrameCount - 1 <= priorHighestFail)
				{
					if (currentFrameCount == priorFrameCount)
					{
						useCoarse = true;
					}
					else
					{
						nextTest = currentFrameCount;
					}
				}
				else
				{
					nextTest = Math.Min(40, Math.Max(1, currentFrameCount - 1));
				}
			}
			else if (priorPass && !priorFail)
			{
				// A pass after a fail repeats the current frame count; a fail moves up one, at
				// most 40.
				nextTest = currentFrameCount;
			}
			else
			{
				nextTest = Math.Min(40, Math.Max(1, currentFrameCount + 1));
			}

			return useCoarse ? (int?)null : nextTest;
		}
	}
}

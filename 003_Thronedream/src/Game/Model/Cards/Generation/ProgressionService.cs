/*
 * Computes the value window that generated player cards must fall in, and marks when a game has
 * reached mid-game. GetCardValueRange turns the resource generation reported by the resource
 * service into one converted total, then narrows that total with four tunable console variables
 * injected through the constructor. CalculateSetIsInMidGame returns a possibly updated copy of the
 * game state instead of changing it in place.
 */
using System;
using System.Collections.Immutable;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Cards.Generation
{
	internal partial class ProgressionService : IProgressionService
	{
		private readonly IResourceService ResourceService;
		private readonly IGameParameters GameParameters;

		/// <summary>
		/// Each bound is read through .Value on every call rather than cached here.
		/// </summary>
		private readonly MinimumValueBoundConsoleVar MinimumValueBound;
		private readonly MaximumValueBoundConsoleVar MaximumValueBound;
		private readonly MinMaximumValueBoundConsoleVar MinMaximumValueBound;
		private readonly MaximumValueRangeConsoleVar MaximumValueRange;

		public ProgressionService
		(
			IResourceService resourceService,
			IGameParameters gameParameters,
			MinimumValueBoundConsoleVar minimumValueBound,
			MaximumValueBoundConsoleVar maximumValueBound,
			MinMaximumValueBoundConsoleVar minMaximumValueBound,
			MaximumValueRangeConsoleVar maximumValueRange
		)
		{
			this.ResourceService = resourceService;
			this.GameParameters = gameParameters;

			this.MinimumValueBound = minimumValueBound;
			this.MaximumValueBound = maximumValueBound;
			this.MinMaximumValueBound = minMaximumValueBound;
			this.MaximumValueRange = maximumValueRange;
		}

		public (double lower, double upper) GetCardValueRange(GameState state)
		{
			// Only the first returned element feeds the range. Its converted total, plus the
			// state's and the game parameters' modifiers, is floored at the initial generation
			// amount.
			var (rpt, acp) = this.ResourceService.CalculateResourceGeneration(state);

			// Base value is the maximum of calc(rpt) and InitialResourceGenerationValue
			// this limits starting generation to InitialResourceGenerationValue
			var convertedRpt = Math.Max(((ResourceAmount)rpt).ConvertedTotal + state.ResourceGenerationConvertedTotalModifier + this.GameParameters.CardValueMaxResourceGenerationModifier, this.GameParameters.InitialResourceGenerationAmount);

			// lowerBound is the HIGHER of the (minimumValue (0.7x) and (value - maximumValueRange/2))
			var lowerBound = (double)this.MinimumValueBound.Value * convertedRpt;
			// Example with a converted total of 20, a 0.7 multiplier and a range of 8: 0.7 x 20 =
			// 14 and 20 - 8/2 = 16, so the lower bound is 16. A zero range skips this clamp and
			// leaves only the multiplier.
			if(this.MaximumValueRange.Value != 0.0f) lowerBound = Math.Max(lowerBound, convertedRpt - this.MaximumValueRange.Value*0.5);

			// upperBound is the LOWER of the (maximumBound (1.3x) and (value + maximumValueRange/2)), but at least the minimum maximum bound (10)
			var upperBound = (double)this.MaximumValueBound.Value * convertedRpt;
			// Same example: 1.3 x 20 = 26 is capped at 20 + 4 = 24, which gives a window of 16 to
			// 24.
			if(this.MaximumValueRange.Value != 0.0f) upperBound = Math.Min(upperBound, convertedRpt + this.MaximumValueRange.Value*0.5);
			// This step runs last, so it overrides the range cap. With a total of 5, the upper
			// bound of 6.5 rises to 10, while the lower bound stays at 0.7 x 5 = 3.5.
			upperBound = Math.Max(upperBound, this.MinMaximumValueBound.Value);

			return (lowerBound, upperBound);
		}

		public GameState CalculateSetIsInMidGame(GameState state)
		{
			// The flag is only ever set here, never cleared. Once it is true, the check is
			// skipped. The same instance is returned unless the flag actually changes.
			if(!state.IsInMidGame && this.IsInMidGame(state)) state = state.WithIsInMidGame(true);

			return state;
		}

		private static readonly ImmutableArray<int> MidGameActsByDifficulty = ImmutableArray.Create(3, 3, 2, 2, 1);

		/// <summary>
		/// Multiplier on the converted total for the lower bound. When the range variable is
		/// nonzero, the range clamp can only raise the result.
		/// </summary>
		[
			ConsoleVar(
				"CardGeneration_PlayerCardRange_LowerValueBound",
				0.7f,
				"The lower bound of the (unscaled) value range of generated player cards (as a fraction of RPT)."
			)
		]
		public class MinimumValueBoundConsoleVar : ConsoleVariableFloat
		{
		}

		[
			ConsoleVar(
				"CardGeneration_PlayerCardRange_UpperValueBound",
				1.3f,
				"The upper bound of the (unscaled) value range of generated player cards (as a fraction of RPT)."
			)
		]
		public class MaximumValueBoundConsoleVar : ConsoleVariableFloat
		{
		}

		[
			ConsoleVar(
				"CardGeneration_PlayerCardRange_MinUpperValueBound",
				10.0f,
				"The minimum upper bound of the (unscaled) value range of generated player cards, as an absolute value. This is necessary to support location cards in the very early game."
			)
		]
		public class MinMaximumValueBoundConsoleVar : ConsoleVariableFloat
		{
		}

		[
			ConsoleVar(
				"CardGeneration_PlayerCardRange_MaximumValueRange",
				8.0f,
				"The maximum (unscaled) value range of generated player cards (e.g. at 10 and RPT 20, cards can at most be 15-25 value). If zero, the value range is determined by the lower and upper bounds only."
			)
		]
		public class MaximumValueRangeConsoleVar : ConsoleVariableFloat
		{
		}
	}
}

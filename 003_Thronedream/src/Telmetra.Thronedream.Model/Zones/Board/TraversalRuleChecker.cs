/*
 * Decides whether a single step between two locations is allowed under a set of TraversalRules
 * flags, where a null card means an empty location. Each of the four empty/occupied combinations
 * needs its own From and To flags. When an end is occupied, the step also needs matching access
 * directions unless the corresponding Ignores flag is set.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model
{
	namespace Zones.Board
	{
		internal class TraversalRuleChecker
		{
			public bool CanTraverse(TraversalRules traversalRules, AccessDirectionFlags directionStartToEnd, Card? startLocation = null, Card? endLocation = null)
			{
				// An occupied end location must be open back toward the start, which is the
				// inverted step direction.
				AccessDirectionFlags invDirectionStartToEnd = directionStartToEnd.Invert();

				bool traversibilityIsPossible;
				if (startLocation == null)
				{
					traversibilityIsPossible = traversalRules.HasFlag(TraversalRules.AllowMovementFromEmpty);
					if (endLocation == null)
					{
						// Stepping from empty to empty needs only the two flags, with no access
						// direction check.
						traversibilityIsPossible = traversibilityIsPossible && traversalRules.HasFlag(TraversalRules.AllowMovementToEmpty);
					}
					else
					{
						traversibilityIsPossible = traversibilityIsPossible && traversalRules.HasFlag(TraversalRules.AllowMovementToOccupied) && (traversalRules.HasFlag(TraversalRules.EmptyToOccupiedIgnoresAccessLinks) || (endLocation.AccessDirection & invDirectionStartToEnd) == invDirectionStartToEnd);
					}
				}
				else
				{
					traversibilityIsPossible = traversalRules.HasFlag(TraversalRules.AllowMovementFromOccupied);
					if (endLocation == null)
					{
						// Leaving an occupied location requires every flag of the step direction
						// to be set in the start card's AccessDirection.
						traversibilityIsPossible = traversibilityIsPossible && traversalRules.HasFlag(TraversalRules.AllowMovementToEmpty) && (traversalRules.HasFlag(TraversalRules.OccupiedToEmptyIgnoresAccessLinks) || (startLocation.AccessDirection & directionStartToEnd) == directionStartToEnd);
					}
					else
					{
						// Between two occupied locations, both access checks must pass unless
						// OccupiedToOccupiedIgnoresAccessLinks is set.
						traversibilityIsPossible = traversibilityIsPossible && traversalRules.HasFlag(TraversalRules.AllowMovementToOccupied) && (traversalRules.HasFlag(TraversalRules.OccupiedToOccupiedIgnoresAccessLinks) || ((startLocation.AccessDirection & directionStartToEnd) == directionStartToEnd && (endLocation.AccessDirection & invDirectionStartToEnd) == invDirectionStartToEnd));
					}
				}
				return traversibilityIsPossible;
			}
		}
	}
}

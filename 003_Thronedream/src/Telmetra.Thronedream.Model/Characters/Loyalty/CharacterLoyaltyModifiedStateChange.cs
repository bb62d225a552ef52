/*
 * Records that a character's loyalty changed by Amount, with that character's ID and the game
 * state after the change.
 */
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

public class CharacterLoyaltyModifiedStateChange : StateChange
{
	public readonly int CharacterID;
	public readonly int Amount;
	public CharacterLoyaltyModifiedStateChange(
		GameState postChangeState, 
		int characterID, 
		int amount) : base(postChangeState)
	{
		CharacterID = characterID;
		Amount = amount;
	}
}

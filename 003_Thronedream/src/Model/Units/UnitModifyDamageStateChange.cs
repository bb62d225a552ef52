/*
 * Records a state change carrying a card ID and a signed damage delta, with the resulting game
 * state passed to StateChange.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.StateChanges;
#nullable disable
namespace Telmetra.Thronedream.Model.Units;

public class UnitModifyDamageStateChange : StateChange
{
    public readonly int CardID;
    public readonly int DamageDelta;

    public UnitModifyDamageStateChange(GameState postChangeState, int cardID, int damageDelta) : base(postChangeState)
    {
        CardID = cardID;
        DamageDelta = damageDelta;
    }
}

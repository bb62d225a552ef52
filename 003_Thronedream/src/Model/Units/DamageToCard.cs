/*
 * Immutable pairing of a card ID with the damage assigned to it; WithDamage returns a changed
 * copy.
 */
#nullable disable
namespace Telmetra.Thronedream.Model.Units;

public class DamageToCard
{
    public int Damage { get; }
    public int CardID { get; }

    public DamageToCard(int damage, int cardID)
    {
        Damage = damage;
        CardID = cardID;
    }

    public DamageToCard WithDamage(int damage)
        => new(damage, CardID);
}

/*
 * One row in a combat damage split: the card, the damage on it and its cap, whether the
 * distribution can change, whether this row can go down or up, and whether the card ends up
 * destroyed.
 */
namespace Telmetra.Thronedream.ViewModel.State
{
    public class DamageToCardView
    {
        public readonly CardView Card;
        public readonly int Damage;
        public readonly int MaxDamage;
        public readonly bool CanModifyDistribution;
        public readonly bool CanDecrement;
        public readonly bool CanIncrement;
        public readonly bool IsDestroyed;

        public DamageToCardView(CardView card, int damage, int maxDamage, bool canModifyDistribution, bool canDecrement, bool canIncrement, bool isDestroyed)
        {
            Card = card;
            Damage = damage;
            MaxDamage = maxDamage;
            CanModifyDistribution = canModifyDistribution;
            CanDecrement = canDecrement;
            CanIncrement = canIncrement;
            IsDestroyed = isDestroyed;
        }
    }
}

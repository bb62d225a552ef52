/*
 * An action with no data that confirms the damage distribution; both labels are fixed strings, and
 * the readable one ignores the state and services passed in.
 */
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class ConfirmDamageDistributionAction : IGameAction
    {
        public ConfirmDamageDistributionAction()
        {
        }

        public override string ToString()
        {
            return $"{nameof(ConfirmDamageDistributionAction)}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            return $"Confirm Damage Distribution";
        }
    }
}

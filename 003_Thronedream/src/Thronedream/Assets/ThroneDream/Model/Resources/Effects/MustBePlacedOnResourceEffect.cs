/*
 * Defines a placement restriction effect tied to one resource. Its description names that
 * resource, and ToEffectCore hands the same resource to the core effect. The player explanation is
 * a single static list shared by every instance.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Text;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    internal class MustBePlacedOnResourceEffect : EffectBase
    {
        private static readonly List<string> _PlayerExplanations = new List<string>
        {
            $"<title>Placing Restriction</title> - Can only be played on locations that can produce the specified resource"
        };

        /// <summary>
        /// Set once in the constructor and read by both the description text and the effect core.
        /// </summary>
        public Resource Resource { get; }

        public MustBePlacedOnResourceEffect(Resource resource, double value) : base(value)
        {
            this.Resource = resource;
        }

        public override string GetDescription(EffectContext context)
        {
            return $"Must be placed on {TextEmbed.Resource(this.Resource)}";
        }

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        /// <summary>
        /// Each call builds a new core object carrying the stored resource.
        /// </summary>
        public override IEffectCore ToEffectCore(EffectContext context) => new MustBePlacedOnResourceEffectCore(this.Resource);
    }
}

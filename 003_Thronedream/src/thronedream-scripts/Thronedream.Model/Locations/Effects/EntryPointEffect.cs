/*
 * A location effect that lets units and characters be played without a character present. IsThrone
 * marks the throne variant. The flag changes only the short description and is carried into the
 * effect core. Both variants share the same player explanation text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    /// <summary>
    /// Indicates that the a unit or character can be played here without a character
    /// present. The "THRONE" card uses this.
    /// </summary>
    public class EntryPointEffect : EffectBase
    {
        /// <summary>
        /// Selects the short description "Throne" over the generic text. It is also passed to
        /// EntryPointEffectCore.
        /// </summary>
        public bool IsThrone { get; }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing, matching the isThrone and
        /// value parameters to JSON properties by name.
        /// </summary>
        [JsonConstructor]
        public EntryPointEffect(bool isThrone, double value) : base(value)
        {
            IsThrone = isThrone;
        }

        public override string GetDescription(EffectContext context)
            => IsThrone ? "Throne" : "Units can be played here without a character present";

        /// <summary>
        /// The same static list is returned whether IsThrone is true or false.
        /// </summary>
        public override System.Collections.Generic.IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
            => _PlayerExplanations;

        private static readonly List<string> _PlayerExplanations = new List<string>
        {
            "<title>Throne</title>\n\nNormally you need a character in the location you want to play a unit or character into, or in an adjacent location when you want to play another location. The throne card is exempted - you can freely play units and characters on this card, and you can freely play locations in adjacent positions.",
        };

        public override IEffectCore ToEffectCore(EffectContext context)
            => new EntryPointEffectCore(IsThrone);
    }
}

/*
 * Describes the game world as one object: a description, an alternate-history flag, non-human
 * peoples, alternate domain and military features, the level of alternate elements, and a visual
 * category. Every member is fixed at construction except the visual category. That category
 * changes only in a copy built by WithVisualCategory, which leaves the source as it was.
 */
using Newtonsoft.Json;
using System.Collections.Immutable;
using System.ComponentModel;

namespace Telmetra.Thronedream.Core {

    public class Setting {

        public readonly string Description;
        public readonly bool IsAlternateHistory;
        public readonly ImmutableArray<string> NonHumans;
        public readonly ImmutableArray<string> AlternateDomainFeatures;
        public readonly ImmutableArray<string> AlternateMilitaryFeatures;
        public readonly AlternateElementsLevel AlternateElementsLevel;

        /// <summary>
        /// A property with a private setter rather than a readonly field, so that
        /// WithVisualCategory can set it in an object initializer; JSON without it reads as
        /// AncientMedieval.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(SettingVisualCategory.AncientMedieval)]
        public SettingVisualCategory VisualCategory { get; private set; }

        public Setting(string description, bool isAlternateHistory, ImmutableArray<string> nonHumans,
                       ImmutableArray<string> alternateDomainFeatures, ImmutableArray<string> alternateMilitaryFeatures,
                       AlternateElementsLevel alternateElementsLevel, SettingVisualCategory visualCategory) {
            Description = description;
            IsAlternateHistory = isAlternateHistory;
            NonHumans = nonHumans;
            AlternateDomainFeatures = alternateDomainFeatures;
            AlternateMilitaryFeatures = alternateMilitaryFeatures;
            AlternateElementsLevel = alternateElementsLevel;
            VisualCategory = visualCategory;
        }

        /// <summary>
        /// Copies every member; the ImmutableArray values are shared with the source rather than
        /// duplicated.
        /// </summary>
        private Setting(Setting other) {
            Description = other.Description;
            IsAlternateHistory = other.IsAlternateHistory;
            NonHumans = other.NonHumans;
            AlternateDomainFeatures = other.AlternateDomainFeatures;
            AlternateMilitaryFeatures = other.AlternateMilitaryFeatures;
            AlternateElementsLevel = other.AlternateElementsLevel;
            VisualCategory = other.VisualCategory;
        }

        /// <summary>
        /// Returns a copy that differs only in visual category.
        /// </summary>
        public Setting WithVisualCategory(SettingVisualCategory visualCategory) {
            return new Setting(this) { VisualCategory = visualCategory };
        }

    }
}

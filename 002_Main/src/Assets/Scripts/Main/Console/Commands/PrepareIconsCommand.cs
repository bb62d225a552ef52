/*
 * Console command "PrepareIcons" that builds a fixed catalog of icon recipes and, when run, hands
 * each recipe to the icon preparation service one at a time while streaming progress text. The
 * constructor resolves the service and fills the catalog. Execute then walks the catalog in order,
 * awaiting each preparation before reporting it done. The nested Icon type turns a short input
 * name and output name into the source resource path and destination PNG path the service
 * receives. It can also carry a second symbol with its own color.
 */
using Telmetra.Thronedream.View.Services;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Telmetra.Thronedream.View;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class PrepareIconsCommand : ConsoleCommand
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every icon that Execute prepares.
        /// </summary>
        private readonly IIconPreparationService IconPreparationService;
        /// <summary>
        /// Fixed catalog built in the constructor; its order is the order in which icons are
        /// prepared and reported in Execute.
        /// </summary>
        private readonly List<Icon> Icons;

        public PrepareIconsCommand(IServiceProvider serviceProvider) : base("PrepareIcons", false, null)
        {
            // GetRequiredService throws if no IIconPreparationService is registered, so the
            // command cannot be constructed without one.
            IconPreparationService = serviceProvider.GetRequiredService<IIconPreparationService>();
            // Entries with seven arguments use the single-symbol Icon constructor, and those with
            // nine add a second input name and its symbol color, e.g. "crown-coin" plus
            // "character" for "le-gold-ifchar". Size 128 is used for the le- location-effect icons
            // and 64 for the metric-, stat- and embed- icons. One input can feed several outputs,
            // as "shield" does for four entries. Each output name becomes its own PNG file, so two
            // entries sharing an output name would target the same file.
            Icons = new()
            {
                new("crown-coin", "le-gold", 128, StyleConstants.GoldColor, StyleConstants.GoldColorDark, StyleConstants.GoldColor, Color.clear),
                new("crown-coin", "character", "le-gold-ifchar", 128, StyleConstants.GoldColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.GoldColorDark, StyleConstants.GoldColor, Color.clear),
                new("crown-coin", "spears", "le-gold-ifunit", 128, StyleConstants.GoldColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.GoldColorDark, StyleConstants.GoldColor, Color.clear),
                new("anvil", "le-supplies", 128, StyleConstants.SuppliesColor, StyleConstants.SuppliesColorDark, StyleConstants.SuppliesColor, Color.clear),
                new("anvil", "character", "le-supplies-ifchar", 128, StyleConstants.SuppliesColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.SuppliesColorDark, StyleConstants.SuppliesColor, Color.clear),
                new("anvil", "spears", "le-supplies-ifunit", 128, StyleConstants.SuppliesColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.SuppliesColorDark, StyleConstants.SuppliesColor, Color.clear),
                new("chess-queen", "le-influence", 128, StyleConstants.InfluenceColor, StyleConstants.InfluenceColorDark, StyleConstants.InfluenceColor, Color.clear),
                new("chess-queen", "character", "le-influence-ifchar", 128, StyleConstants.InfluenceColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.InfluenceColorDark, StyleConstants.InfluenceColor, Color.clear),
                new("chess-queen", "spears", "le-influence-ifunit", 128, StyleConstants.InfluenceColor, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.InfluenceColorDark, StyleConstants.InfluenceColor, Color.clear),
                new("healing-shield", "le-ability-targetheal", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, StyleConstants.LocationEffectAbilityBorderColor),
                new("healing-shield", "le-eotheal", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, Color.clear),
                new("stone-throne", "le-entry", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.NoCardTypeColor, Color.clear, Color.clear),
                new("bleeding-wound", "le-eot-unit-damage", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.UnitColor, Color.clear, Color.clear),
                new("tower-fall", "le-eot-loc-damage", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.LocationColor, Color.clear, Color.clear),
                new("white-tower", "le-eot-loc-repair", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.LocationColor, Color.clear, Color.clear),
                new("shaking-hands", "le-first-time-loyalty", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.CharacterColor, Color.clear, Color.clear),
                new("wrapped-heart", "le-first-time-disloyalty", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.CharacterColor, Color.clear, Color.clear),
                new("shattered-heart", "le-eot-loseloyalty", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.CharacterColor, Color.clear, Color.clear),
                new("shield", "le-lessdmg-player", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.ThreatUnitColor, Color.clear, Color.clear),
                new("shield", "le-lessdmg-enemy", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, Color.clear),
                new("plain-dagger", "le-dmgbonus-enemy", 128, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.ThreatUnitColor, Color.clear, Color.clear),
                new("arrow-flights", "le-ability-dealdamage", 128, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, StyleConstants.LocationEffectAbilityBorderColor),
                new("tower-fall", "le-pillaged", 128, StyleConstants.NegativeColor, StyleConstants.LocationColor, StyleConstants.NegativeColor, Color.clear),
                new("flying-flag", "le-unowned", 128, StyleConstants.NegativeColor, StyleConstants.LocationColor, StyleConstants.NegativeColor, Color.clear),
                new("halt", "le-cannot-move-all", 128, StyleConstants.NeutralColor, StyleConstants.LocationColor, StyleConstants.NeutralColor, Color.clear),
                new("halt", "le-cannot-move-player", 128, StyleConstants.NegativeColor, StyleConstants.LocationColor, StyleConstants.NegativeColor, Color.clear),
                new("crown-coin", "metric-gold", 64, StyleConstants.GoldColor, StyleConstants.GoldColorDark, Color.clear, Color.clear),
                new("anvil", "metric-supplies", 64, StyleConstants.SuppliesColor, StyleConstants.SuppliesColorDark, Color.clear, Color.clear),
                new("chess-queen", "metric-influence", 64, StyleConstants.InfluenceColor, StyleConstants.InfluenceColorDark, Color.clear, Color.clear),
                new("peaks", "metric-victory", 64, StyleConstants.LocationColor, StyleConstants.LocationColorDark, Color.clear, Color.clear),
                new("duration", "metric-turns", 64, StyleConstants.NoCardTypeColorLight, StyleConstants.NoCardTypeColorDark, Color.clear, Color.clear),
                new("shaking-hands", "stat-loyalty", 64, StyleConstants.CharacterColorLight, StyleConstants.CharacterColorDark, Color.clear, Color.clear),
                new("walking-boot", "stat-move", 64, StyleConstants.NoCardTypeColorLight, StyleConstants.NoCardTypeColorDark, Color.clear, Color.clear),
                new("fist", "stat-strength", 64, StyleConstants.UnitColorLight, StyleConstants.UnitColorDark, Color.clear, Color.clear),
                new("white-tower", "stat-defense", 64, StyleConstants.LocationColorLight, StyleConstants.LocationColorDark, Color.clear, Color.clear),
                new("flying-flag", "stat-control", 64, StyleConstants.LocationColorLight, StyleConstants.LocationColorDark, Color.clear, Color.clear),
                new("clockwise-rotation", "embed-exert", 64, StyleConstants.NoCardTypeColorLight, StyleConstants.NoCardTypeColorDark, Color.clear, Color.clear),
                new("shield", "embed-combatdisadv", 64, StyleConstants.LocationEffectSymbolColorNegative, StyleConstants.ThreatUnitColor, Color.clear, Color.clear),
                new("shield", "embed-combatadv", 64, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, Color.clear),
                new("sands-of-time", "embed-turns", 64, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.NoCardTypeColorDark, Color.clear, Color.clear),
                new("white-tower", "embed-rebuilds", 64, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.LocationColor, Color.clear, Color.clear),
                new("regeneration", "embed-regenerates", 64, StyleConstants.LocationEffectSymbolColorPositive, StyleConstants.UnitColor, Color.clear, Color.clear),
            };
        }

        /// <summary>
        /// As an async iterator, this runs only while the caller enumerates it, and each yield
        /// hands back one progress string before the loop continues. Icons are processed strictly
        /// one after another because each PrepareIconAsync call is awaited before the next one
        /// starts.
        /// </summary>
        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            yield return "Preparing icons...";

            foreach (var Icon in Icons)
            {
                // This string starts with a newline while "done" does not, so if the strings are
                // appended in order, each icon's arrow line and its "done" read as one line.
                yield return $"\n{Icon.InputName} -> {Icon.OutputName}... ";
                // For single-symbol icons the secondary path is null and the secondary color keeps
                // its default value. If this call throws, the exception reaches whoever is
                // enumerating, "done" is not yielded, and the remaining icons are skipped.
                await IconPreparationService.PrepareIconAsync(
                    Icon.SourceResourcePath,
                    Icon.DestPathRelativeToBase,
                    Icon.Dimension,
                    Icon.SymbolColor,
                    Icon.BackgroundColor,
                    Icon.InnerBorderColor,
                    Icon.OuterBorderColor,
                    Icon.SecondarySourceResourcePath,
                    Icon.SecondarySymbolColor
                );
                // Yielded only after the await completes, so it confirms that this icon's
                // preparation finished.
                yield return "done";
            }

            // Reached only if every icon in the catalog was prepared without an exception.
            yield return "\nIcons prepared!";
        }

        /// <summary>
        /// Immutable recipe for one output icon: every field is readonly and set only by the
        /// constructors, which derive both paths from the names given.
        /// </summary>
        private class Icon
        {
            public readonly string InputName;
            /// <summary>
            /// Null unless the nine-argument constructor was used, and the same holds for
            /// SecondarySourceResourcePath.
            /// </summary>
            public readonly string? SecondaryInputName;
            public readonly string OutputName;
            public readonly string SourceResourcePath;
            public readonly string? SecondarySourceResourcePath;
            public readonly string DestPathRelativeToBase;
            public readonly int Dimension;
            public readonly Color SymbolColor;
            public readonly Color SecondarySymbolColor;
            public readonly Color BackgroundColor;
            public readonly Color InnerBorderColor;
            public readonly Color OuterBorderColor;

            public Icon(
                string inputName,
                string outputName,
                int dimension,
                Color symbolColor,
                Color backgroundColor,
                Color innerBorderColor,
                Color outerBorderColor
            )
            {
                InputName = inputName;
                OutputName = outputName;
                // Example: input "crown-coin" gives "resource:RawIcons/crown-coin"; the name is
                // inserted as given, with no extension added.
                SourceResourcePath = $"resource:RawIcons/{inputName}";
                // Example: output "le-gold" gives "Assets\Resources\Icons\le-gold.png", which uses
                // backslash separators, unlike the forward slash in the source path.
                DestPathRelativeToBase = $"Assets\\Resources\\Icons\\{outputName}.png";
                Dimension = dimension;
                SymbolColor = symbolColor;
                BackgroundColor = backgroundColor;
                InnerBorderColor = innerBorderColor;
                OuterBorderColor = outerBorderColor;
            }

            public Icon(
                string inputName,
                string secondaryInputName,
                string outputName,
                int dimension,
                Color symbolColor,
                Color secondarySymbolColor,
                Color backgroundColor,
                Color innerBorderColor,
                Color outerBorderColor
            ) : this(inputName, outputName, dimension, symbolColor, backgroundColor, innerBorderColor, outerBorderColor)
            {
                // The chained constructor has already set the shared fields and the primary paths,
                // so only the secondary symbol's name, resource path and color are added here,
                // using the same RawIcons prefix.
                SecondaryInputName = secondaryInputName;
                SecondarySourceResourcePath = $"resource:RawIcons/{secondaryInputName}";
                SecondarySymbolColor = secondarySymbolColor;
            }
        }
    }
}

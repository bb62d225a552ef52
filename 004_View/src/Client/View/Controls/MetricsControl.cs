/*
 * Shows the player's gold, supplies and influence as three stacked rows, each with its icon,
 * amount, per-turn change and a hover tooltip. Update copies a whole MetricsView into the rows.
 * GetIconCentreRaster and ModifyAmount route a single Resource value to its row. The rows are
 * created once, in a fixed order, in the constructor.
 */
using System;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class MetricsControl : UIControl
    {
        public MetricsControl(IImageCache imageCache, TextTooltipControl textTooltipControl) : base("Metrics", "metrics-control")
        {
            GoldControl = new MetricsRowControl(imageCache.GetSprite("resource:Icons/metric-gold"), textTooltipControl);
            // The first two rows get four pixels of space below them; the last row has none, so
            // the panel ends flush.
            GoldControl.Root.style.marginBottom = 4;
            Root.Add(GoldControl.Root);

            SuppliesControl = new MetricsRowControl(imageCache.GetSprite("resource:Icons/metric-supplies"), textTooltipControl);
            SuppliesControl.Root.style.marginBottom = 4;
            Root.Add(SuppliesControl.Root);

            InfluenceControl = new MetricsRowControl(imageCache.GetSprite("resource:Icons/metric-influence"), textTooltipControl);
            InfluenceControl.Root.style.marginBottom = 0;
            Root.Add(InfluenceControl.Root);
        }

        public void Update(MetricsView metricsView)
        {
            // The format +#;-#;+0 always signs the per-turn value: 5 prints as +5, -3 as -3 and 0
            // as +0. A tooltip might read Gold: 120 (-5 / turn), followed by a blank line and the
            // explanation.
            GoldControl.Update(
                metricsView.Gold,
                metricsView.GoldPerTurn,
                $"Gold: {metricsView.Gold} ({metricsView.GoldPerTurn:+#;-#;+0} / turn)\n\n{metricsView.GoldPerTurnExplanation}");

            SuppliesControl.Update(
                metricsView.Supplies,
                metricsView.SuppliesPerTurn,
                $"Supplies: {metricsView.Supplies} ({metricsView.SuppliesPerTurn:+#;-#;+0} / turn)\n\n{metricsView.SuppliesPerTurnExplanation}");

            InfluenceControl.Update(
                metricsView.Influence,
                metricsView.InfluencePerTurn,
                $"Influence: {metricsView.Influence} ({metricsView.InfluencePerTurn:+#;-#;+0} / turn)\n\n{metricsView.InfluencePerTurnExplanation}");
        }

        /// <summary>
        /// Returns the on-screen centre of one row's icon; any value outside the three handled
        /// resources throws ArgumentException.
        /// </summary>
        public Vector2 GetIconCentreRaster(Resource resource)
        {
            switch (resource)
            {
                case Resource.Gold:
                    return GoldControl.GetIconCentreRaster();

                case Resource.Supplies:
                    return SuppliesControl.GetIconCentreRaster();

                case Resource.Influence:
                    return InfluenceControl.GetIconCentreRaster();

                default:
                    throw new ArgumentException($"Unknown resource: {resource}", nameof(resource));
            }
        }

        /// <summary>
        /// Changes only the displayed amount of one row. The per-turn value and tooltip keep what
        /// the last Update set, and the next Update overwrites the amount again.
        /// </summary>
        public void ModifyAmount(Resource resource, int amount)
        {
            switch (resource)
            {
                case Resource.Gold:
                    GoldControl.ModifyAmount(amount);
                    break;

                case Resource.Supplies:
                    SuppliesControl.ModifyAmount(amount);
                    break;

                case Resource.Influence:
                    InfluenceControl.ModifyAmount(amount);
                    break;

                default:
                    throw new ArgumentException($"Unknown resource: {resource}", nameof(resource));
            }
        }

        private readonly MetricsRowControl GoldControl;
        private readonly MetricsRowControl SuppliesControl;
        private readonly MetricsRowControl InfluenceControl;
    }
}

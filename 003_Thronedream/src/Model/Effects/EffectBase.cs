/*
 * Holds the context passed to effects (game state, owning card, service provider) and an abstract
 * base that stores an effect's numeric value and supplies default text, similarity and explanation
 * behaviour.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Effects
{
	public class EffectContext
	{
		public GameState State { get; }
		public Cards.Card Card { get; }
		public IServiceProvider ServiceProvider { get; }
		public EffectContext(GameState state, Cards.Card card, IServiceProvider serviceProvider)
			=> (State, Card, ServiceProvider) = (state, card, serviceProvider);
	}

	public abstract class EffectBase : IEffect
	{
		[JsonIgnore] public virtual double Value { get; }

		protected EffectBase(double value)
		{
			Value = value;
		}

		public override string ToString()
		{
			try
			{
				// Describes the effect with an all-null context; any subclass that reads state or
				// card throws here and falls back to the type name.
				return GetDescription(new EffectContext(null, null, null));
			}
			catch
			{
				return base.ToString();
			}
		}

		public abstract string GetDescription(EffectContext context);
		public abstract IEffectCore ToEffectCore(EffectContext context);
		/// <summary>
		/// Effects count as similar only when their runtime types match exactly, so a subclass does
		/// not match its parent type.
		/// </summary>
		public virtual bool IsSimilarTo(IEffect other) => other.GetType() == GetType();
		public virtual IReadOnlyList<string> GetPlayerExplanation(EffectContext context) => null;
	}
}

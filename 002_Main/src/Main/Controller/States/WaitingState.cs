/*
 * An interaction state that adds no handlers or entry logic.
 */
using System;

namespace Telmetra.Thronedream.Main.Controller.States
{
	internal class WaitingState : InteractionState
	{
		public WaitingState(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

	}
}

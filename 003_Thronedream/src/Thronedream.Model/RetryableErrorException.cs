/*
 * An exception that carries a function for turning a game state into one from which the failed
 * action can be retried; MakeRetryable applies that function.
 */
using System;

namespace Telmetra.Thronedream.Model;

public class RetryableErrorException : Exception {
  readonly Func<GameState, GameState> RetryableStateMaker;

  internal RetryableErrorException(Func<GameState, GameState> retryableStateMaker) : base("Executing game action has failed due to an EnrichmentOperationException, but can be retried") {
    RetryableStateMaker = retryableStateMaker;
  }

  public GameState MakeRetryable(GameState state) => RetryableStateMaker(state);
}

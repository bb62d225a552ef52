/*
 * Runs coroutines on this component for callers that are not MonoBehaviours; DelayedCall wraps its
 * action in a coroutine that waits, then calls it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    internal class CoroutineService : MonoBehaviour, ICoroutineService
    {
        public Coroutine RunCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        public void DelayedCall(float delay, Action action)
        {
            StartCoroutine(DelayedCallCoroutine(delay, action));
        }

        private IEnumerator DelayedCallCoroutine(float delay, Action action)
        {
            // The wait uses scaled game time, so the delay follows Time.timeScale.
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}

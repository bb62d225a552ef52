using System;
using System.Collections;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Runs coroutines and delayed calls for objects that are not MonoBehaviours.
    /// </summary>
    public interface ICoroutineService
    {
        Coroutine RunCoroutine(IEnumerator routine);

        /// <summary>
        /// Calls the action once, after the delay in seconds.
        /// </summary>
        void DelayedCall(float delay, Action action);
    }
}

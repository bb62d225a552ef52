using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Animation;

internal class AnimationService : MonoBehaviour, IAnimationService
{
    private readonly List<Task> AnimationTasks = new List<Task>();

    public bool IsAnimating => AnimationTasks.Count > 0;

    public event Action OnAnimating;

    public event Action OnAnimatingStop;

    private void Awake()
    {
        DOTween.Init();
        DOTween.timeScale = PlayerPrefs.GetFloat("AnimationSpeed", 1f);
    }

    public Task RegisterAnimation(Task animationTask)
    {
        AnimationTasks.Add(animationTask);
        // OnAnimating fires only when the list goes from empty to one task. Update raises
        // OnAnimatingStop once it has pruned the list back to empty.
        if (AnimationTasks.Count == 1)
        {
            OnAnimating?.Invoke();
        }

        return animationTask;
    }

    public async Task StopAllGracefully()
    {
        // Just in case any tween wasn't killed/completed properly when animations were cancelled.
        // Attempting to complete all in a while loop so that if any animations spawn new animations when being completed,
        // we also clear those out.
        while (AnimationTasks.Count > 0)
        {
            DOTween.CompleteAll();
            // Only Update removes finished tasks, so the loop must yield for the count to ever
            // drop.
            await Task.Yield();
        }
    }

    void Update()
    {
        int startCount = AnimationTasks.Count;

        for (int i = (AnimationTasks.Count - 1); i >= 0; i--)
        {
            if (AnimationTasks[i].IsCompleted)
            {
                AnimationTasks.RemoveAt(i);
            }
        }

        // This fires only on the frame the last pending task was pruned, not on every idle frame.
        if (startCount > 0 && AnimationTasks.Count == 0)
        {
            OnAnimatingStop?.Invoke();
        }
    }
}

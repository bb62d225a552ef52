/*
 * Shows a progress page that runs a ParentTask's sub-tasks one at a time on a coroutine. The
 * progress bar advances after each sub-task finishes, and any sub-task that faults is logged.
 * CurrentTask, CurrentSubTask and CurrentSubTaskIndex are shared between Show and the coroutine.
 * Showing another task replaces them, and the coroutine for the earlier task then ends without
 * calling that task's completion callback.
 */
using System.Collections;
using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.Main.Shell
{
    internal partial class TaskProgressMenuControl
    {
        private static readonly Logger Logger = Logger<TaskProgressMenuControl>.Instance;

        /// <summary>Shows the page; given a <see cref="ParentTask"/>, runs its sub-tasks one after another, then calls its completion callback.</summary>
        public void Show(object args)
        {
            Show();

            if (args is not ParentTask task)
                return;

            CurrentTask = task;
            CurrentSubTask = null;
            CurrentSubTaskIndex = 0;
            TaskLabel.text = task.Name;
            TaskProgressBar.lowValue = 0;
            // The bar counts finished sub-tasks: with 4 sub-tasks it runs from 0 to 4, moving one
            // step per sub-task.
            TaskProgressBar.highValue = task.SubTasks.Length;
            TaskProgressBar.value = 0;
            CoroutineService.RunCoroutine(RunSubTasks(task));
        }

        private IEnumerator RunSubTasks(ParentTask task)
        {
            // The loop ends once every sub-task has run, or once Show has put a different task in
            // CurrentTask.
            while (CurrentTask == task && CurrentSubTaskIndex < task.SubTasks.Length)
            {
                // Each sub-task is a factory, so its work starts only when it is reached here,
                // after the previous one has completed.
                CurrentSubTask = task.SubTasks[CurrentSubTaskIndex]();
                // Completion is polled once per coroutine step instead of awaited.
                while (!CurrentSubTask.IsCompleted)
                    yield return null;

                // A faulted sub-task is logged and passed over, but the remaining sub-tasks still
                // run and the completion callback is still invoked.
                if (CurrentSubTask.IsFaulted)
                    Logger.Error($"Task {CurrentSubTaskIndex} of '{task.Name}' failed", CurrentSubTask.Exception);

                CurrentSubTaskIndex++;
                TaskProgressBar.value = CurrentSubTaskIndex;
            }

            // A replaced task stops here. It does not clear fields that now belong to the new
            // task, and it does not invoke its own completion callback.
            if (CurrentTask != task)
                yield break;

            // Fields are cleared before the callback runs, so a callback that shows a new task
            // starts from cleared fields.
            CurrentTask = null;
            CurrentSubTask = null;
            task.CompletionCallback?.Invoke();
        }
    }
}

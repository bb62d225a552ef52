/*
 * Defines a shell menu that shows a label and a progress bar for a named job split into
 * asynchronous sub-tasks. It registers as "TaskProgressMenu" and keeps the shell and coroutine
 * services together with the state of the current job, its running sub-task and that sub-task's
 * index. The nested ParentTask bundles the job's name, its sub-task factories and a completion
 * callback.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal partial class TaskProgressMenuControl : UIControl, IShellControl
    {
        VisualElement IShellControl.Root
        {
            get { return base.Root; }
        }

        private readonly IShellService ShellService;
        private readonly ICoroutineService CoroutineService;
        private readonly Label TaskLabel;
        private readonly ProgressBar TaskProgressBar;

        /// <summary>
        /// Starts with no job and index 0, so the menu initially has nothing to track.
        /// </summary>
        private ParentTask? CurrentTask = null;
        private Task? CurrentSubTask = null;
        private int CurrentSubTaskIndex = 0;

        public TaskProgressMenuControl(
            IShellService shellService,
            ICoroutineService coroutineService
        ) : base("TaskProgressMenu", "task-progress-menu-control")
        {
            ShellService = shellService;
            CoroutineService = coroutineService;
            ShellService.RegisterControl("TaskProgressMenu", this);
            TaskLabel = Root.Q<Label>("task-label");
            TaskProgressBar = Root.Q<ProgressBar>("task-progressbar");
        }

        public class ParentTask
        {
            public readonly string Name;
            /// <summary>
            /// Each sub-task is a factory, so its Task is created only when the function is
            /// invoked, not when the ParentTask is built.
            /// </summary>
            public readonly ImmutableArray<Func<Task>> SubTasks;
            public readonly Action CompletionCallback;

            public ParentTask(
                string name,
                ImmutableArray<Func<Task>> subTasks,
                Action completionCallback
            )
            {
                Name = name;
                SubTasks = subTasks;
                CompletionCallback = completionCallback;
            }
        }
    }
}

/*
 * Gives TaskState a ThreadedTask that runs the subclass's DoTask, which reports through the
 * progress context.
 */
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public abstract class ThreadedTaskState : TaskState
    {
        protected override BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter)
        {
            return new ThreadedTask(DoTask);
        }

        protected abstract void DoTask(IProgressContext progressContext);
    }
}

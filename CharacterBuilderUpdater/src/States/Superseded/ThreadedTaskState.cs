/*
 * Runs a state's work as a ThreadedTask that calls the subclass's DoTask with the progress
 * context.
 */
namespace CharacterBuilderUpdater.States
{
    public abstract class ThreadedTaskState : TaskState
    {
        protected abstract void DoTask(IProgressContext progressContext);

        protected override BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter)
        {
            return new ThreadedTask(DoTask);
        }
    }
}

/*
 * Runs one background task per state. On StateEntered the subclass builds the task with CreateTask
 * and the owner executes it. The owner's later Finish message calls TaskFinished, which subclasses
 * override to choose the next state.
 */
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public abstract class TaskState : BaseState
    {
        private BackgroundTask task;
        public BackgroundTask Task { get { return task; } private set { task = value; OnPropertyChanged("Task"); } }

        protected abstract BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter);

        protected TaskState()
        {
            Actions[StateCommands.StateEntered] = StateEntered;
            Actions[StateCommands.Finish] = TaskFinished;
        }

        protected virtual void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
        }

        protected virtual void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            this.Task = this.CreateTask(owner, commandParameter);
            owner.ExecuteBackgroundTask(this.Task);
        }
    }
}

/*
 * Base for states that run one background task. The StateEntered command creates the task through
 * the subclass and hands it to the owner to execute. The Finish command calls TaskFinished, which
 * does nothing unless overridden. Task raises a change notification whenever it is replaced.
 */
namespace CharacterBuilderUpdater.States
{
    public abstract class TaskState : BaseState
    {
        protected TaskState()
        {
            Actions[StateCommands.StateEntered] = StateEntered;
            Actions[StateCommands.Finish] = TaskFinished;
        }

        private BackgroundTask task;
        protected abstract BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter);

        public BackgroundTask Task
        {
            get
            {
                return task;
            }
            private set
            {
                task = value;
                this.OnPropertyChanged("Task");
            }
        }

        protected virtual void TaskFinished(IHasCurrentState owner, object commandParameter) 
        {
            // Override in subclass when needed           
        }

        protected virtual void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            Task = CreateTask(owner, commandParameter);
            owner.ExecuteBackgroundTask(Task);
        }
    }
}

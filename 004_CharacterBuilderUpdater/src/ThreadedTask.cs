using System;
using CharacterBuilderUpdater.States;

namespace CharacterBuilderUpdater
{
    public class ThreadedTask : BackgroundTask
    {
        public ThreadedTask(Action<IProgressContext> action)
        {
            Action = action;
        }

        public Action<IProgressContext> Action{get;set;}

        public override void ExecuteTask(IHasCurrentState owner)
        {
            // The delegate runs on a thread-pool thread, and TaskFinished fires there after it
            // completes.
            Action.BeginInvoke(this, ActionEnded, null);
        }

        private void ActionEnded(IAsyncResult result)
        {
            FireTaskFinished();
        }
    }
}

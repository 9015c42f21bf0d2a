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
            // completes. If it throws, the window moves to FailedState instead.
            Action.BeginInvoke(this, ActionEnded, null);
        }

        private void ActionEnded(IAsyncResult result)
        {
            try
            {
                Action.EndInvoke(result);
            }
            catch (Exception e)
            {
                UIData.LogError(0, "{0} threw exception: {1}", this, e);
                DispatcherHelpers.BeginInvoke(Owner, () => Owner.CurrentState = new FailedState());
                return;
            }
            FireTaskFinished();
        }
    }
}

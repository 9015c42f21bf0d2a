/*
 * Wraps a Begin-style asynchronous call as a background task. ExecuteTask starts the handler and
 * keeps its IAsyncResult in Result for the later End call, and the completion callback raises
 * TaskFinished.
 */
using System;
using CharacterBuilderUpdater.States;

namespace CharacterBuilderUpdater
{
    public class AsyncTask : BackgroundTask
    {
        public AsyncTask(AsyncTaskHandler handler)
        {
            Handler = handler;
            IsIndeterminate = true;
        }

        public AsyncTaskHandler Handler{get;set;}

        public IAsyncResult Result{get;set;}

        public override void ExecuteTask(IHasCurrentState owner)
        {
            Result = Handler(TaskEndedCallback, this);
        }

        private void TaskEndedCallback(IAsyncResult result)
        {
            FireTaskFinished();
        }
    }
}

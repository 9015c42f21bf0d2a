/*
 * Gives TaskState an AsyncTask built around the subclass's StartTask. StartTask receives the
 * completion callback and returns the pending IAsyncResult.
 */
using System;
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public abstract class AsyncTaskState : TaskState
    {
        public AsyncTask Task { get { return base.Task as AsyncTask; } }

        protected override BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter)
        {
            return new AsyncTask(StartTask);
        }

        protected abstract IAsyncResult StartTask(AsyncCallback callback, IProgressContext progressContext);
    }
}

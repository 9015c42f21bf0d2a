/*
 * Adapts states whose work is a Begin/End asynchronous call. CreateTask wraps the subclass's
 * StartTask in an AsyncTask, and Task exposes the base task typed as AsyncTask, or null if it is
 * another type.
 */
using System;
using CharacterBuilderUpdater.KeyService;

namespace CharacterBuilderUpdater.States
{
    public abstract class AsyncTaskState : TaskState
    {
        protected abstract IAsyncResult StartTask(AsyncCallback callback, IProgressContext progressContext);

        public new AsyncTask Task
        {
            get
            {
                return base.Task as AsyncTask;
            }
        }

        protected override BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter)
        {
            return new AsyncTask(StartTask);
        }
    }
}

/*
 * Base class for work that runs off the UI thread and reports progress. Subclasses implement
 * ExecuteTask and call FireTaskFinished when they are done. Changes to Progress and
 * IsIndeterminate are raised on the owner's dispatcher.
 */
using System;
using CharacterBuilderUpdater.States;

namespace CharacterBuilderUpdater
{
    public abstract class BackgroundTask : NotifyBase, IProgressContext
    {
        double progress;
        bool isIndeterminate;

        public abstract void ExecuteTask(IHasCurrentState owner);

        public IHasCurrentState Owner{get;set;}

        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set 
            { 
                isIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }

        protected override void OnPropertyChanged(string name)
        {
            // Posting through the owner's dispatcher lets bound UI see the change on its own
            // thread. While Owner is still null, the event is raised inline on the calling thread.
            DispatcherHelpers.BeginInvoke(Owner, () => BaseOnPropertyChanged(name));
        }

        private void BaseOnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);
        }
        
        public event Action TaskFinished;

        protected void FireTaskFinished()
        {
            if (TaskFinished != null)
                TaskFinished();
        }

        public bool IsCancelled { get; set; }
    }
}

using System;
using System.Windows.Threading;

namespace CharacterBuilderUpdater.States
{
    /// <summary>
    /// A state: receives the commands the window and its tasks send it.
    /// </summary>
    public interface IHandleMessages
    {
        void HandleMessage(IHasCurrentState owner, object command, object commandParameter);
    }

    /// <summary>
    /// The window that holds the current state and runs the states' background tasks.
    /// </summary>
    public interface IHasCurrentState
    {
        IHandleMessages CurrentState { get; set; }

        Dispatcher Dispatcher { get; }

        void ExecuteBackgroundTask(BackgroundTask task);
    }

    /// <summary>
    /// What a running task reports its progress through.
    /// </summary>
    public interface IProgressContext
    {
        IHasCurrentState Owner { get; }

        double Progress { get; set; }
    }

    public delegate void StateCommandHandler(IHasCurrentState owner, object commandParameter);

    public delegate IAsyncResult AsyncTaskHandler(AsyncCallback callback, IProgressContext progressContext);

    /// <summary>
    /// The commands states handle; a button passes one as its CommandParameter.
    /// </summary>
    public enum StateCommands
    {
        LaunchCB,
        Quit,
        StateEntered,
        StateExited,
        Finish,
        Continue,
        Agree,
        TryAgain,
        OK,
        Cancel,
        Cleanup,
        Password,
        Repair
    }
}

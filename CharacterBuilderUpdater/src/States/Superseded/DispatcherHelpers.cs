/*
 * Extension methods that run work on the UI dispatcher. SendMessage uses them to route a command
 * to the owner's current state.
 */
using System;
using System.Windows.Threading;

namespace CharacterBuilderUpdater.States
{
    public static class DispatcherHelpers
    {
        #region Dispatcher Extension Methods
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            return dispatcher.BeginInvoke(action, (object[])null);
        }

        public static DispatcherOperation BeginInvoke(this IHasCurrentState owner, Action action)
        {
            // A null owner runs the action at once on the calling thread and returns null, so
            // callers must allow for a null operation.
            if (owner != null)
                return owner.Dispatcher.BeginInvoke(action);
            else
            {
                action();
                return null;
            }
        }

        public static void InvokeIfNecessary(this Dispatcher dispatcher, Action action)
        {
            // CurrentDispatcher is the calling thread's dispatcher. When it differs from the
            // target, the action is queued and this method returns before the action runs.
            if (Dispatcher.CurrentDispatcher != dispatcher)
                dispatcher.BeginInvoke(action);
            else
            {
                action();
            }
        }
        #endregion

        #region Extension Methods
        public static void SendMessage(this IHasCurrentState owner, object command, object commandParameter)
        {
            // CurrentState is read inside the lambda, so a queued message goes to the state that
            // is current when it runs, not when it was sent.
            owner.Dispatcher.InvokeIfNecessary(() => owner.CurrentState.HandleMessage(owner, command, commandParameter));
        }

        public static void SendMessage(this IHasCurrentState owner, object command)
        {
            owner.SendMessage(command, null);
        }
        #endregion
    }
}

namespace CharacterBuilderUpdater.States
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Provides some helper methods that simplify dealing with threads and dispatchers.
    /// </summary>
    public static class DispatcherHelpers
    {
        /// <summary>
        /// Posts the specified action to the dispatcher.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to invoke the action on.</param>
        /// <param name="action">The action.</param>
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            // A null array passes no arguments.
            return dispatcher.BeginInvoke(action, null);
        }

        /// <summary>
        /// Posts the specified action to the owner's dispatcher.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="action">The action.</param>
        public static DispatcherOperation BeginInvoke(this IHasCurrentState owner, Action action)
        {
            // Without an owner the action runs synchronously on the calling thread and null is
            // returned, so callers cannot count on a DispatcherOperation.
            if (owner != null)
                return owner.Dispatcher.BeginInvoke(action);
            
            // If there is no owner, just invoke inline.
            action();
            return null;
        }

        /// <summary>
        /// Invokes the specified action in a dispatcher in a thread-safe manner.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to invoke the action in.</param>
        /// <param name="action">The action to invoke.</param>
        public static void InvokeIfNecessary(this Dispatcher dispatcher, Action action)
        {
            // CurrentDispatcher belongs to the calling thread. The action finishes before this
            // method returns only on the target's own thread; elsewhere it is queued and runs
            // later.
            if (Dispatcher.CurrentDispatcher == dispatcher) {
                action();
                return;
        }
            dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Sends the specified command and parameter to the owner's current state.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="command">The command.</param>
        /// <param name="commandParameter">The command parameter.</param>
        public static void SendMessage(this IHasCurrentState owner, object command, object commandParameter)
        {
            // CurrentState is read when the queued action runs, so the message goes to whichever
            // state is current at that moment.
            InvokeIfNecessary(owner.Dispatcher, () => owner.CurrentState.HandleMessage(owner, command, commandParameter));
        }
        
        /// <summary>
        /// Sends the specified command and parameter to the owner's current state.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="command">The command.</param>
        public static void SendMessage(this IHasCurrentState owner, object command)
        {
            owner.SendMessage(command, null);
        }
    }
}

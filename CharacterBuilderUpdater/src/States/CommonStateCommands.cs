namespace CharacterBuilderUpdater.States
{
    /// <summary>
    /// Provides a set of commonly used command handlers.
    /// </summary>
    public static class CommonStateCommands
    {
        /// <summary>
        /// Creates a command handler that transitions to the specified state.
        /// </summary>
        public static StateCommandHandler GoToState<T>() where T:BaseState, new()
        {
                // Each invocation builds a fresh T, so no state instance is shared between
                // transitions.
                return (owner, parameter) => owner.CurrentState = new T();
            }
        }
    }

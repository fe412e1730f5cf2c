namespace Ilrun
{
    /// <summary>
    /// Class used to define how to initialize static types with
    /// static constructors.  
    /// </summary>
    internal class StaticConstructorState
    {
        /// <summary>
        /// Constructor which sets only the intention of whether static constructors
        /// have needed to execute or not.  Does not represent the 
        /// execution state.
        /// </summary>
        private StaticConstructorState(InternalState state)
        {
            m_state = state;
        }

        /// <summary>
        /// Constructor representing the failure state.  The type initialization exception
        /// is a slot of the type System.TypeInitializationException.
        /// </summary>
        private StaticConstructorState(Slot typeInitException)
        {
            m_state = InternalState.Failed;
            TypeInitializationException = typeInitException;
        }

        /// <summary>
        /// Constructor representing the failure state when the Interpreter thrown an exception
        /// that it can report back to the user (such as the inability to deal with an IL instruction).
        /// </summary>
        private StaticConstructorState(InterpreterExecutionException exception)
        {
            m_state = InternalState.Failed;
            InterpreterExecutionException = exception;
        }

        /// <summary>
        /// Static constructor or static field initializer has not been process
        /// </summary>
        public static readonly StaticConstructorState NotRun = new StaticConstructorState(InternalState.NotStarted);

        /// <summary>
        /// Static constructor is processing
        /// </summary>
        public static readonly StaticConstructorState InProgress = new StaticConstructorState(InternalState.InProgress);

        /// <summary>
        /// Static constructor or static field initializer successfully processed
        /// </summary>
        public static readonly StaticConstructorState Complete = new StaticConstructorState(InternalState.Complete);

        /// <summary>
        /// Failed to run static constructor or static field initializer, exception slot contains the exception.
        /// </summary>
        public readonly Slot TypeInitializationException;

        /// <summary>
        /// Interprete was unable to finish the execution cleanly
        /// </summary>
        public readonly InterpreterExecutionException InterpreterExecutionException;

        /// <summary>
        /// The state of execution.  Not meaningful unless Failed is returned.
        /// </summary>
        private readonly InternalState m_state;

        /// <summary>
        /// Internal states
        /// </summary>
        private enum InternalState
        {
            NotStarted,
            InProgress,
            Complete,
            Failed,
        }

        public override string ToString()
        {
            return m_state.ToString();
        }
        
        /// <summary>
        /// Returns a failure state based on a type initialization exception that 
        /// occured during initalization.
        /// </summary>
        /// <param name="typeInitException">The type initialization exception (if available) of the initialization</param>
        /// <returns>The failure state</returns>
        internal static StaticConstructorState GetFailedState(Slot typeInitException)
        {
            return new StaticConstructorState(typeInitException);
        }

        /// <summary>
        /// Returns a failure state based on an internal interpreter exception that
        /// occurred during initialization.
        /// </summary>
        /// <param name="exception">The internal interpreter exception</param>
        /// <returns>The failure state</returns>
        internal static StaticConstructorState GetFailedState(InterpreterExecutionException exception)
        {
            return new StaticConstructorState(exception);
        }

        /// <summary>
        /// Test if the constructor state signifies failure
        /// </summary>
        internal bool IsFailed
        {
            get
            {
                return m_state == InternalState.Failed;
            }
        }
    }
}

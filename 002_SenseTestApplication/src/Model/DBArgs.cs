using System;

namespace SenseTestApplication.Model
{
    /// <summary>
    /// Carries the DB state to DBActivated and DBUpdated subscribers.
    /// </summary>
    public class DBArgs : EventArgs
    {
        /// <summary>
        /// Current state of the DB operations.
        /// </summary>
        public DBState State { get; set; }
    }
}

namespace Lannera.Afx.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Executable.
    /// </summary>
    public abstract class Executable : IExecutable, IDisposable
    {
        /// <summary>
        /// The disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Gets or sets trace information used for ExecutionLog
        /// </summary>
        /// <value>
        /// The trace information.
        /// </value>
        public string TraceInfo { get; protected set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>
        /// The user ID.
        /// </value>
        public long UserID { get; set; }

        /// <summary>
        /// Gets or sets the settings that were placed in .config.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public Dictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public abstract void Run();

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // do nothing
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Executable"/> class.
        /// </summary>
        ~Executable()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Creates the specified type name.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="userID">The user ID.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>IExecutable.</returns>
        public static IExecutable Create(string typeName, long userID, Dictionary<string, string> settings)
        {
            IExecutable executable = (IExecutable)Activator.CreateInstance(Type.GetType(typeName));
            executable.UserID = userID;
            executable.Settings = settings;

            return executable;
        }
    }
}

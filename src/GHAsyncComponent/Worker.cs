using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Kernel;

namespace HIVE.GHAsyncComponent
{
    /// <summary>
    /// Represents a worker entity that manages task execution along with cancellation support.
    /// </summary>
    /// <typeparam name="T">The type corresponding to the Grasshopper component instance.</typeparam>
    internal sealed class Worker<T> : IDisposable where T : GH_Component
    {
        /// <summary>
        /// Represents an instance of the Grasshopper component associated with the worker objects.
        /// </summary>
        public WorkerInstance<T> Instance { get; set; }

        /// <summary>
        /// Represents a task instance associated with the worker object.
        /// </summary>
        public Task Task { get; set; }

        /// <summary>
        /// Represents the cancellation token source used for managing cancellation operations.
        /// </summary>
        /// <remarks>
        /// This property is utilized to control the cancellation of asynchronous processes
        /// associated with this worker entity. It provides the ability to signal a cancellation
        /// request, allowing for graceful handling of task termination or interruption.
        /// </remarks>
        public CancellationTokenSource CancellationSource { get; set; }

        /// <summary>
        /// Represents a worker entity responsible for managing task execution
        /// and supporting cancellation operations.
        /// </summary>
        public Worker(WorkerInstance<T> instance, Task task, CancellationTokenSource cancellationSource)
        {
            // No argument is checked for null. Cancel needs a non-null CancellationSource, while
            // Dispose accepts a null task or source, so an instance built with the parameterless
            // constructor can be disposed before its properties are set.
            Instance = instance;
            Task = task;
            CancellationSource = cancellationSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Worker{T}"/> class.
        /// </summary>
        public Worker()
        {
            // Parameterless constructor for object initializer support.
        }

        /// <summary>
        /// Sends a cancellation request to the associated background task
        /// and is generally used to interrupt ongoing asynchronous operations.
        /// </summary>
        public void Cancel() => CancellationSource.Cancel();

        /// <summary>
        /// Releases resources associated with the worker entity.
        /// Ensures that the task and cancellation resources are properly disposed if they are no longer in use.
        /// </summary>
        public void Dispose()
        {
            // Check if task was completed, if so, dispose the task.
            if (Task != null && Task.IsCompleted)
                Task.Dispose();

            // The source is disposed even if the task is still running, because Task.Dispose only
            // runs for completed tasks (it throws otherwise). After this line, Cancel throws
            // ObjectDisposedException.
            CancellationSource?.Dispose();
        }
    }
}

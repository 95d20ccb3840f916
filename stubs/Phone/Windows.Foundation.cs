// Stand-in for the WinRT async types the app uses: operations wrap a Task and can be awaited or turned back into one.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        Task Task { get; }
    }

    public interface IAsyncOperation<TResult>
    {
        Task<TResult> Task { get; }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public class AsyncAction : IAsyncAction
    {
        public AsyncAction(Task task)
        {
            Task = task;
        }

        public Task Task { get; private set; }
    }

    public class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        public Task<TResult> Task { get; private set; }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source)
        {
            return source.Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.Task;
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.Task.GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.Task.GetAwaiter();
        }
    }
}

namespace Phone.Stubs
{
    /// <summary>Shorthands for the stand-ins' WinRT results, done at once.</summary>
    internal static class Async
    {
        public static IAsyncAction Done()
        {
            return new AsyncAction(Task.CompletedTask);
        }

        /// <summary>Runs the action now; an exception it throws comes out where the result is awaited.</summary>
        public static IAsyncAction Do(Action action)
        {
            try
            {
                action();
                return Done();
            }
            catch (Exception e)
            {
                return new AsyncAction(Task.FromException(e));
            }
        }

        public static IAsyncOperation<T> Result<T>(T value)
        {
            return new AsyncOperation<T>(Task.FromResult(value));
        }

        public static IAsyncOperation<T> Result<T>(Func<T> value)
        {
            // Like Do, this calls the function at once. A thrown exception goes into a faulted
            // task, so callers see it only on await or AsTask, as they would a failed WinRT
            // operation.
            try
            {
                return new AsyncOperation<T>(Task.FromResult(value()));
            }
            catch (Exception e)
            {
                return new AsyncOperation<T>(Task.FromException<T>(e));
            }
        }
    }
}

// Stand-in for the Windows host: Windows.Foundation async types and metadata, ValueSet, and the
// System extensions that turn tasks into Windows async actions and operations and back.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        /// <summary>
        /// Unlike the Windows interfaces, which report Status and a Completed handler, these only
        /// wrap a .NET Task, which AsTask and await read directly.
        /// </summary>
        Task Task { get; }
    }

    public interface IAsyncOperation<TResult>
    {
        Task<TResult> Task { get; }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Metadata
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
        {
        }
    }
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        private sealed class AsyncAction : IAsyncAction
        {
            public Task Task { get; init; }
        }

        private sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
        {
            public Task<TResult> Task { get; init; }
        }

        public static IAsyncAction AsAsyncAction(this Task source) => new AsyncAction { Task = source };

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source) => new AsyncOperation<TResult> { Task = source };

        public static Task AsTask(this IAsyncAction source) => source.Task;

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => source.Task;

        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => source.Task.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.Task.GetAwaiter();
    }
}

// Replacement for UniTask (Cysharp.Threading.Tasks, outside code): UniTask/UniTask<T> over Task, with Delay in the loop's simulated unscaled time.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;
        internal UniTask(Task task) { this.task = task; }
        /// <summary>
        /// Unlike UniTask, which allows one await, this can be awaited any number of times.
        /// </summary>
        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        /// <summary>Completes on the loop once Time.unscaledTime has advanced by the given milliseconds.</summary>
        public static UniTask Delay(int millisecondsDelay)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Always counts unscaled time, whereas UniTask's Delay follows Time.timeScale unless
            // told to ignore it.
            PlayerLoop.After(millisecondsDelay / 1000f, () => tcs.TrySetResult(true), unscaled: true);
            return new UniTask(tcs.Task);
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        internal UniTask(Task<T> task) { this.task = task; }
        public TaskAwaiter<T> GetAwaiter() => (task ?? Task.FromResult(default(T))).GetAwaiter();
    }

    public struct UniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder b;
        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { b = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(b.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => b.SetStateMachine(sm);
        public void SetResult() => b.SetResult();
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine => b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct UniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> b;
        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { b = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(b.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => b.SetStateMachine(sm);
        public void SetResult(T result) => b.SetResult(result);
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine => b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }
}

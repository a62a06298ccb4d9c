/*
 * Runs delegates either on a new STA thread, blocking until they finish, or by posting them to the
 * current window's UIContext and returning a task that a TaskCompletionSource completes.
 * Exceptions from the delegate reach the caller: the STA runner rethrows them, while the posted
 * versions store them on the returned task.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace CytaNo.Function
{
    public class ThreadHelper
    {

        public static void STAThreadRunn(Action action)
        {
            // Written on the worker thread; Join makes sure the write has finished before it is
            // read below.
            ExceptionDispatchInfo lError = null;
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex) { lError = ExceptionDispatchInfo.Capture(ex); }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace on the
            // calling thread.
            lError?.Throw();
        }

        public static Task RunOnUIThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Post queues the callback and returns at once, so the task completes only when the
            // callback has actually run.
            GlobalHelperBase.CurrentWindow.UIContext.Post(_ =>
            {
                try
                {
                    action();  // 执行操作
                    tcs.SetResult(true);  // 设置任务结果为成功
                }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);

            return tcs.Task;  // 返回任务
        }
        public static Task<T> RunOnUIThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            GlobalHelperBase.CurrentWindow.UIContext.Post(_ =>
            {
                try
                {
                    var result = func();  // 执行操作
                    tcs.SetResult(result);  // 设置任务结果
                }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);

            return tcs.Task;  // 返回任务
        }


        public static Task<T> RunOnUIThreadAsync<T>(Func<Task<T>> aFunc)
        {
            var tcs = new TaskCompletionSource<T>();
            // The async lambda becomes a fire-and-forget callback; catching inside it is what
            // routes awaited failures into the task.
            GlobalHelperBase.CurrentWindow.UIContext.Post(async _ =>
            {
                try
                {
                    var result = await aFunc();  // 执行操作
                    tcs.SetResult(result);  // 设置任务结果
                }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);

            return tcs.Task;  // 返回任务
        }

    }

}

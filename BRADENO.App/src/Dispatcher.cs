/*
 * Adapts the service layer's dispatcher interface to Avalonia's UI thread. Each Post or PostAsync
 * overload runs the work at once when the caller is already on the UI thread. Otherwise it queues
 * the work at default priority, and the PostAsync overloads hand back a task that finishes when
 * the queued work does.
 */
using Avalonia.Threading;
using BRADENO.ServiceLayer.Abstract;
using System;
using System.Threading.Tasks;

namespace BRADENO.App;

public class Dispatcher : BRADENO.ServiceLayer.Abstract.IDispatcher
{
    public bool CheckAccess() => Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
    public void VerifyAccess() => Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();

    public void Post(Action action)
    {
        if (CheckAccess())
        {
            // Runs synchronously, so the action has finished before Post returns; the queued
            // branch returns before the action runs.
            action();
        }
        else
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(action, DispatcherPriority.Default);
        }
    }
    public Task PostAsync(Action action)
    {
        if (CheckAccess())
        {
            action();
            return Task.CompletedTask;
        }
        return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(action, DispatcherPriority.Default).GetTask();
    }
    public Task<TReturnType> PostAsync<TReturnType>(Func<TReturnType> function)
    {
        if (CheckAccess())
        {   
            // An exception from function is thrown straight to the caller here, not returned as a
            // faulted task as on the queued path.
            return Task.FromResult(function());
        }
        return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(function, DispatcherPriority.Default).GetTask();
    }
    public async Task<TReturnType> PostAsync<TReturnType>(Func<Task<TReturnType>> function)
    {
        if (CheckAccess())
        {
            return await function();
        }
        // The async lambda starts on the UI thread, and the awaited result is the inner task's
        // value, not just the moment the lambda was scheduled.
        return await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
            return await function();
        }, DispatcherPriority.Default);
    }
    /// <summary>
    /// Always queues, even on the UI thread, and nothing awaits the launcher's task, so callers get
    /// no completion or error.
    /// </summary>
    public void OpenAsync(string url) => Avalonia.Threading.Dispatcher.UIThread.Post(() => App.MyLauncher.OpenAsync(url));
}

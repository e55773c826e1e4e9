/*
 * Contract for dispatching work: checking or verifying access, posting actions without waiting or
 * as awaitable tasks with results, and opening a URL.
 */
using System;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Abstract
{
    public interface IDispatcher
    {
        bool CheckAccess();

        void VerifyAccess();
        

        void Post(Action action);

        Task PostAsync(Action action);

        Task<TReturnType> PostAsync<TReturnType>(Func<TReturnType> function);
        
        Task<TReturnType> PostAsync<TReturnType>(Func<Task<TReturnType>> function);
        
        void OpenAsync(string url);
    }
}

using System;
using System.Threading.Tasks;

namespace CorporateEmailFiling.Helper
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the asynchronous <paramref name="func"/> on the thread pool and waits for its result.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}

using System.Threading.Tasks;

namespace SymeVan.Core.LansaRen.Helpers
{
    public static class TaskAsyncHelper
    {
        public static readonly Task<bool> True = Task.FromResult(true);

        public static readonly Task<bool> False = Task.FromResult(false);

        public static readonly Task Empty = Task.CompletedTask;

        /// <summary>
        /// Lets a task run on without waiting for it; its failure is observed and dropped.
        /// </summary>
        public static void Forget(Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

/*
 * Queue processor whose items are factories for async tasks. StartProcessingItem calls the factory
 * and keeps the resulting Task, Tick reports the item finished once that task completes, and
 * CompleteItem clears it.
 */
using System;
using System.Threading.Tasks;
using BitCode;

namespace RenmeVia
{
    public class TaskQueueProcessor : QueueProcessor<Func<Task>>
    {
        private Task currentTask;
        
        public TaskQueueProcessor(IServiceUpdater updater) : base(updater, false)
        {
        }
        
        protected override void CompleteItem(Func<Task> taskFactory)
        {
            currentTask = null;
        }
        
        protected override bool Tick(Func<Task> taskFactory)
        {
            // A missing task, for example when the factory returned null, counts as finished at
            // once.
            if (currentTask is null)
            {
                return true;
            }
            
            return currentTask.IsCompleted;
        }
        
        protected override void StartProcessingItem(Func<Task> taskFactory)
        {
            currentTask = taskFactory();
        }
    }
}

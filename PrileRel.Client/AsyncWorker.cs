using System;
using System.Threading.Tasks;

namespace PrileRel.Client.AsyncWorker
{
    /// <summary>
    /// Worker.Invoke returns at once. The action runs on a thread-pool thread and is not awaited.
    /// </summary>
    public class Worker
    {
        // runs the action off the UI thread
        public void Invoke(Action action)
        {
            Task.Run(action);
        }
    }
}

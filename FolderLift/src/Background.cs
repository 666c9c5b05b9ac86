using System;
using System.Threading;
using System.Threading.Tasks;

namespace FolderLift {

    // Run work off the UI thread and deliver success/error back on it.
    // Contract: done(state, result, error) — error null on success.
    public static class Background {

        public static void Run(Func<object> work, object state, Action<object, object, string> done) {
            // Without a synchronization context, such as off the UI thread, the callback runs on
            // the current scheduler, not the UI thread.
            TaskScheduler ui = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
            // Only the base exception's message reaches done; on a fault the result is null.
            Task.Run(work).ContinueWith(t => done(state, t.IsFaulted ? null : t.Result, t.IsFaulted ? t.Exception.GetBaseException().Message : null), ui);
        }

        public static void ListDirectories(string path, object state, Action<object, object, string> done) {
            Run(() => Scanner.ListDirectories(path), state, done);
        }

        public static void Analyze(string path, CancellationToken token, object state, Action<object, object, string> done) {
            Run(() => Scanner.Analyze(path, token), state, done);
        }
    }
}

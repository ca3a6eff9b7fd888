/*
 * Test helpers: waits for the agent's asynchronous answers, running the test thread's dispatcher
 * meanwhile, as the UI thread would.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using PC.Common;
using Xunit;

namespace PanelTests
{
    static class Agent
    {
        /// <summary>
        /// Pumps this thread's dispatcher in short rounds until done returns true or ten seconds
        /// pass, then asserts done, so a timeout fails the test instead of hanging it.
        /// </summary>
        public static void RunDispatcherUntil(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < until)
            {
                // Each round queues a Background-priority item that ends the frame, so PushFrame
                // first runs every queued item of higher priority, such as answers posted back to
                // this thread, and then returns.
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Turns a callback-style call into a blocking one by passing SetResult as the callback;
        /// the test fails after ten seconds, and the dispatcher is not run while it waits.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> call)
        {
            TaskCompletionSource<T> answer = new TaskCompletionSource<T>();
            call(answer.SetResult);
            Assert.True(answer.Task.Wait(10000));
            return answer.Task.Result;
        }

        public static XmlDocument Read(string machineId)
        {
            return Wait<XmlDocument>(cb => XmlDocumentViewModel.CreateInstance(machineId).AsyncGetXmlDocument(
                XmlDocumentHelper.getXmlPath(Reserve.FuncAllType.MalDnsAnalysis), false, cb));
        }

        /// <summary>
        /// Each call gives a fresh 32-hex-digit id without dashes, so each test works on its own
        /// machine's config.
        /// </summary>
        public static string NewMachineId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}

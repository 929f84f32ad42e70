using System;
using System.Activities;
using System.Xml.Linq;
using ClassLibrary;

namespace WorkflowConsoleApplication
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                WorkflowInvoker invoker = new WorkflowInvoker(new Workflow1());
                // The extension has to be registered before Invoke, so the workflow's activities
                // can resolve it while running.
                invoker.Extensions.Add(new FileSystemWatcherExtension());
                invoker.Invoke();
            }
            catch (Exception ex)
            {
                // Only the message is printed; the stack trace is dropped.
                Console.WriteLine(ex.Message);
            }
            // Waits for Enter so the console stays open.
            Console.ReadLine();
        }
    }
}

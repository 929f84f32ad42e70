/*
 * Drives Workflow1 end to end through the invoker and checks both its console output and the path
 * that the watching activity ends up holding. Each test gets a fresh fixture that sends the
 * console to a buffer and moves into a new folder. StartWatching then runs Invoke on a background
 * thread and waits for the start message before the test touches the watched folder. The workflow
 * runs on its own thread, so results are polled through WaitUntil rather than read at once.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.IO;
using System.Reflection;
using System.Threading;
using ActivityLibrary;
using ClassLibrary;
using WorkflowConsoleApplication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs Workflow1 with FileSystemWatcherExtension under WorkflowInvoker, as Program.Main does, each
    /// test in a new current folder. The tests share the console and the current folder, so they stay
    /// in this one class, which xunit runs one test at a time.
    /// </summary>
    public class WorkflowTests
    {
        private readonly StringWriter output = new StringWriter();
        private readonly FileSystemWatcherExtension extension = new FileSystemWatcherExtension();
        private WatchFileActivity watchFile;

        public WorkflowTests()
        {
            // A random folder name under the test binaries keeps each test's files apart, so a
            // watch folder left by one test cannot affect another.
            Environment.CurrentDirectory = Directory.CreateDirectory(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Path.GetRandomFileName())).FullName;
            Console.SetOut(output);
        }

        private Thread StartWatching()
        {
            // The watch folder must exist before the workflow starts; without it, creating the
            // watcher throws, as the MissingFolder test shows.
            Directory.CreateDirectory("watch");
            Workflow1 workflow = new Workflow1();
            // This cast relies on the root being a Sequence whose first activity is the
            // WatchFileActivity; its Result later shows what the bookmark was resumed with.
            watchFile = (WatchFileActivity)((Sequence)workflow.Implementation).Activities[0];
            WorkflowInvoker invoker = new WorkflowInvoker(workflow);
            invoker.Extensions.Add(extension);
            // Invoke returns only when the workflow completes, which a watching workflow never does.
            Thread thread = new Thread(() => invoker.Invoke()) { IsBackground = true };
            thread.Start();
            WaitUntil(() => output.ToString().Contains("Start Watcher ..."));
            return thread;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms each, about ten seconds in all, then checks once
            // more so that a timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void Watch_PrintsStartAndKeepsRunning()
        {
            Thread workflow = StartWatching();

            // If Join returns false after one second, Invoke is still blocked waiting for
            // resumptions.
            Assert.False(workflow.Join(1000));
        }

        [Fact]
        public void Created_ReportsMatchingFileOnlyAndResumesWithItsPath()
        {
            StartWatching();
            // The log file is written before the text file, so the final check, made after a.txt
            // is reported, also covers it.
            File.WriteAllText("watch/b.log", "");
            File.WriteAllText("watch/a.txt", "");

            WaitUntil(() => output.ToString().Contains("File Created: watch/a.txt Created"));
            WaitUntil(() => watchFile.Result.Value == "watch/a.txt");
            Assert.DoesNotContain("b.log", output.ToString());
        }

        [Fact]
        public void Deleted_ReportsFileAndResumesWithItsPath()
        {
            Directory.CreateDirectory("watch");
            File.WriteAllText("watch/a.txt", "");
            StartWatching();
            File.Delete("watch/a.txt");

            WaitUntil(() => output.ToString().Contains("Deleted File: watch/a.txt Deleted"));
            WaitUntil(() => watchFile.Result.Value == "watch/a.txt");
        }

        [Fact]
        public void Renamed_ResumesWithNewPath()
        {
            StartWatching();
            // Reads the extension's private bookmark by reflection, so that a second watcher
            // resumes the same bookmark as the workflow's own watcher.
            Bookmark bookmark = (Bookmark)typeof(FileSystemWatcherExtension)
                .GetField("bookmark", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(extension);
            RenamingWatcher renamingWatcher = new RenamingWatcher("watch");
            extension.Start(renamingWatcher, bookmark);
            renamingWatcher.Rename("new.txt", "old.txt");

            WaitUntil(() => output.ToString().Contains("Rename File:watch/new.txt watch/old.txt"));
            WaitUntil(() => watchFile.Result.Value == "watch/new.txt");
        }

        [Fact]
        public void MissingFolder_FailsWorkflowPrintsWatcherErrorAndMainEndsAfterEnter()
        {
            // The expected message comes from the platform's own FileSystemWatcher, and the
            // workflow must fail with that same error when watch is absent.
            string error = Assert.Throws<ArgumentException>(() => new FileSystemWatcher("watch")).Message;
            WorkflowInvoker invoker = new WorkflowInvoker(new Workflow1());
            invoker.Extensions.Add(extension);
            Assert.Equal(error, Assert.Throws<ArgumentException>(() => invoker.Invoke()).Message);
            // One newline acts as pressing Enter; Peek returning -1 afterwards shows that Main
            // read it before ending.
            StringReader enter = new StringReader(Environment.NewLine);
            Console.SetIn(enter);
            // Runs the program's entry point on its own thread, so Join can limit the run to ten
            // seconds.
            Thread main = new Thread(() => typeof(Workflow1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            main.Start();

            Assert.True(main.Join(10000));
            Assert.Contains(error, output.ToString());
            Assert.Equal(-1, enter.Peek());
        }

        /// <summary>
        /// Raises Renamed through OnRenamed, since the watcher of the platform may report a rename as
        /// a created and a deleted file.
        /// </summary>
        private class RenamingWatcher : FileSystemWatcher
        {
            public RenamingWatcher(string path) : base(path)
            {
            }

            public void Rename(string name, string oldName)
            {
                // Path is the watched folder, so the event's full paths become watch/new.txt and
                // watch/old.txt, as the assertions expect.
                OnRenamed(new RenamedEventArgs(WatcherChangeTypes.Renamed, Path, name, oldName));
            }
        }
    }
}

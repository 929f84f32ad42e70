/*
 * Passes file system events into a running workflow. The workflow runtime gives this extension its
 * instance proxy through SetInstance. Start stores a bookmark and subscribes to a
 * FileSystemWatcher's create, rename and delete events. Each of those events resumes the stored
 * bookmark asynchronously, with the file's full path as the value, and CompleteResume ends that
 * resume. SetInstance and Start must both run before any event fires.
 */
using System;
using System.IO;
using System.Security;
using System.Activities.Hosting;
using System.Collections.Generic;
using System.Activities;


namespace ClassLibrary
{
    public class FileSystemWatcherExtension : IWorkflowInstanceExtension
    {
        private WorkflowInstanceProxy instance;
        private Bookmark bookmark;
        

        public void SetInstance(WorkflowInstanceProxy instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// Adds no further extensions to the workflow instance.
        /// </summary>
        IEnumerable<object> IWorkflowInstanceExtension.GetAdditionalExtensions()
        {
            yield break;
        }

        public void Start(FileSystemWatcher fileSystemWatcher, Bookmark bookmark)
        {
            this.bookmark = bookmark;
            fileSystemWatcher.Created += FileCreated;
            fileSystemWatcher.Renamed += FileRename;
            fileSystemWatcher.Deleted += FileDeleted;
            
            // Raising is switched on only after all three handlers are attached.
            fileSystemWatcher.EnableRaisingEvents = true;
            Console.WriteLine("Start Watcher ...");
        }

        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            instance.BeginResumeBookmark(bookmark, e.FullPath, CompleteResume, null);
            Console.WriteLine("File Created: " + e.FullPath + " " + e.ChangeType);
        }

        private void FileRename(object sender, RenamedEventArgs e)
        {
            // The resume value is the new path; OldFullPath is only logged.
            instance.BeginResumeBookmark(bookmark, e.FullPath, CompleteResume, null);
            Console.WriteLine("Rename File:" + e.FullPath + " " + e.OldFullPath);
        }

        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            instance.BeginResumeBookmark(bookmark, e.FullPath, CompleteResume, null);
            Console.WriteLine("Deleted File: " + e.FullPath + " " + e.ChangeType);
        }

        private void CompleteResume(IAsyncResult ar)
        {
            instance.EndResumeBookmark(ar);
        }
    }
}

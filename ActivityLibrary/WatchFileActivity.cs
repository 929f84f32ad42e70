/*
 * Waits inside a workflow for file system activity and outputs a string delivered later. Execute
 * builds a FileSystemWatcher from the Path, IncludeSubdirectories and Filter arguments, creates a
 * bookmark, and hands both to the registered FileSystemWatcherExtension. When the bookmark is
 * resumed, ResumeFileCreatedBookmark writes the resume payload into Result.
 */
using System;
using System.Activities;
using System.IO;
using ClassLibrary;

namespace ActivityLibrary
{
    public class WatchFileActivity : NativeActivity
    {
        [RequiredArgument]
        public InArgument<string> Path { get; set; }
        [RequiredArgument]
        public InArgument<bool> IncludeSubdirectories { get; set; }
        [RequiredArgument]
        public InArgument<string> Filter { get; set; }
        [RequiredArgument]
        public OutArgument<string> Result { get; set; }

        private FileSystemWatcher fileSystemWatcher = null;
        private Bookmark bookmark = null;
        private FileSystemWatcherExtension extension = null;

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // create a new file system watcher
                fileSystemWatcher = new FileSystemWatcher(context.GetValue(Path));
                fileSystemWatcher.IncludeSubdirectories = context.GetValue(IncludeSubdirectories);
                fileSystemWatcher.Filter = context.GetValue(Filter);

                // create a bookmark to be called when the file is created
                bookmark = context.CreateBookmark(
                    new BookmarkCallback(ResumeFileCreatedBookmark),
                    BookmarkOptions.MultipleResume
                    );

                // get the file system watcher extension and pass the watcher and bookmark to it
                extension = context.GetExtension<FileSystemWatcherExtension>();
                // With MultipleResume the bookmark stays open after each resume, so the activity
                // can be resumed repeatedly rather than completing on the first one.
                extension.Start(fileSystemWatcher, bookmark);
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override bool CanInduceIdle
        {
            get
            {
                // Must be true because Execute creates a bookmark, which lets the workflow go idle
                // while it waits.
                return true;                
            }
        }

        public void ResumeFileCreatedBookmark(NativeActivityContext context, Bookmark bookmark, object obj)
        {
            // The resume payload must be a string or null; any other type makes this cast throw.
            Result.Set(context, (string) obj);
        }
    }
}

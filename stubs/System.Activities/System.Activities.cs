// Stand-in for the Windows Workflow Foundation 4 runtime (System.Activities), which Mono lacks and
// no registry serves. Written from its callers in this repository, with only what they and
// Workflow1.xaml use: WorkflowInvoker runs the root activity on the caller's thread, and bookmark
// resumptions posted from other threads run there one at a time.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities.Expressions")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities.Statements")]

namespace System.Activities
{
    [ContentProperty("Implementation")]
    public abstract class Activity
    {
        public Activity Implementation { get; set; }

        internal virtual void Run(WorkflowInvoker invoker, Action completed)
        {
            if (Implementation == null)
            {
                completed();
            }
            else
            {
                Implementation.Run(invoker, completed);
            }
        }
    }

    /// <summary>
    /// Completes when Execute has returned and none of the bookmarks it created is pending.
    /// </summary>
    public abstract class NativeActivity : Activity
    {
        protected abstract void Execute(NativeActivityContext context);

        protected virtual bool CanInduceIdle
        {
            get { return false; }
        }

        internal override void Run(WorkflowInvoker invoker, Action completed)
        {
            NativeActivityContext context = new NativeActivityContext(invoker, CanInduceIdle, completed);
            Execute(context);
            context.CompleteIfIdle();
        }
    }

    public class NativeActivityContext
    {
        private readonly WorkflowInvoker invoker;
        private readonly bool canInduceIdle;
        private readonly Action completed;
        internal int PendingBookmarks;

        internal NativeActivityContext(WorkflowInvoker invoker, bool canInduceIdle, Action completed)
        {
            this.invoker = invoker;
            this.canInduceIdle = canInduceIdle;
            this.completed = completed;
        }

        public T GetValue<T>(InArgument<T> argument)
        {
            return argument.Expression.Value;
        }

        public Bookmark CreateBookmark(BookmarkCallback callback, BookmarkOptions options)
        {
            if (!canInduceIdle)
            {
                throw new InvalidOperationException("An activity that creates a bookmark must set CanInduceIdle.");
            }
            PendingBookmarks++;
            return new Bookmark { Owner = this, Callback = callback, Options = options, Pending = true };
        }

        public T GetExtension<T>() where T : class
        {
            return invoker.AllExtensions.OfType<T>().FirstOrDefault();
        }

        internal void CompleteIfIdle()
        {
            if (PendingBookmarks == 0)
            {
                completed();
            }
        }
    }

    [ContentProperty("Expression")]
    public class InArgument<T>
    {
        public Expressions.Literal<T> Expression { get; set; }
    }

    public class OutArgument<T>
    {
        public T Value { get; private set; }

        /// <summary>
        /// The stub keeps the value on the argument itself and ignores the context; in the
        /// framework the value lives in the running instance's environment and is read back through
        /// a context, not through a Value property.
        /// </summary>
        public void Set(NativeActivityContext context, T value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    public sealed class Bookmark
    {
        internal NativeActivityContext Owner;
        internal BookmarkCallback Callback;
        internal BookmarkOptions Options;
        internal bool Pending;
    }

    public delegate void BookmarkCallback(NativeActivityContext context, Bookmark bookmark, object value);

    [Flags]
    public enum BookmarkOptions
    {
        MultipleResume = 1
    }

    public enum BookmarkResumptionResult
    {
        Success,
        NotFound
    }

    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        internal readonly List<object> AllExtensions = new List<object>();

        public WorkflowInvoker(Activity workflow)
        {
            this.workflow = workflow;
        }

        /// <summary>
        /// The framework exposes a WorkflowInstanceExtensionManager here rather than a
        /// Collection&lt;object&gt;; this stub only takes objects added before Invoke, which copies
        /// them into AllExtensions.
        /// </summary>
        public Collection<object> Extensions { get; } = new Collection<object>();

        /// <summary>
        /// Runs the workflow on this thread, and the resumptions posted to it, until it completes.
        /// </summary>
        public IDictionary<string, object> Invoke()
        {
            AllExtensions.AddRange(Extensions);
            Hosting.WorkflowInstanceProxy proxy = new Hosting.WorkflowInstanceProxy(this);
            for (int i = 0; i < AllExtensions.Count; i++)
            {
                Hosting.IWorkflowInstanceExtension extension = AllExtensions[i] as Hosting.IWorkflowInstanceExtension;
                if (extension != null)
                {
                    AllExtensions.AddRange(extension.GetAdditionalExtensions());
                    extension.SetInstance(proxy);
                }
            }
            bool done = false;
            workflow.Run(this, () => done = true);
            while (!done)
            {
                work.Take()();
            }
            // This stub always returns an empty dictionary, whereas the framework's Invoke returns
            // the root activity's output argument values keyed by name.
            return new Dictionary<string, object>();
        }

        internal void Post(Action action)
        {
            work.Add(action);
        }
    }
}

namespace System.Activities.Hosting
{
    public interface IWorkflowInstanceExtension
    {
        IEnumerable<object> GetAdditionalExtensions();

        void SetInstance(WorkflowInstanceProxy instance);
    }

    public sealed class WorkflowInstanceProxy
    {
        private readonly WorkflowInvoker invoker;

        internal WorkflowInstanceProxy(WorkflowInvoker invoker)
        {
            this.invoker = invoker;
        }

        /// <summary>
        /// May be called from any thread; the bookmark's callback runs on the workflow's thread.
        /// </summary>
        public IAsyncResult BeginResumeBookmark(Bookmark bookmark, object value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<BookmarkResumptionResult> resumption = new TaskCompletionSource<BookmarkResumptionResult>(state);
            invoker.Post(() =>
            {
                resumption.SetResult(Resume(bookmark, value));
                if (callback != null)
                {
                    callback(resumption.Task);
                }
            });
            return resumption.Task;
        }

        public BookmarkResumptionResult EndResumeBookmark(IAsyncResult result)
        {
            return ((Task<BookmarkResumptionResult>)result).Result;
        }

        private static BookmarkResumptionResult Resume(Bookmark bookmark, object value)
        {
            if (!bookmark.Pending)
            {
                return BookmarkResumptionResult.NotFound;
            }
            bool removed = (bookmark.Options & BookmarkOptions.MultipleResume) == 0;
            if (removed)
            {
                bookmark.Pending = false;
                bookmark.Owner.PendingBookmarks--;
            }
            bookmark.Callback(bookmark.Owner, bookmark, value);
            if (removed)
            {
                bookmark.Owner.CompleteIfIdle();
            }
            return BookmarkResumptionResult.Success;
        }
    }
}

namespace System.Activities.Expressions
{
    /// <summary>
    /// In the framework Literal&lt;T&gt; is an activity that the runtime evaluates; here it is a
    /// plain holder that GetValue reads directly.
    /// </summary>
    public class Literal<T>
    {
        public T Value { get; set; }
    }
}

namespace System.Activities.Statements
{
    /// <summary>
    /// Runs its activities in order, each once the one before has completed.
    /// </summary>
    [ContentProperty("Activities")]
    public class Sequence : Activity
    {
        public Collection<Activity> Activities { get; } = new Collection<Activity>();

        internal override void Run(WorkflowInvoker invoker, Action completed)
        {
            RunFrom(0, invoker, completed);
        }

        private void RunFrom(int index, WorkflowInvoker invoker, Action completed)
        {
            if (index == Activities.Count)
            {
                completed();
            }
            else
            {
                Activities[index].Run(invoker, () => RunFrom(index + 1, invoker, completed));
            }
        }
    }
}

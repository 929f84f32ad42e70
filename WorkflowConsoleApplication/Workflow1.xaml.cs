/*
 * Builds the body of the Workflow1 activity from a XAML resource embedded in the assembly, writing
 * the parsed objects onto the instance under construction rather than onto a new object. The
 * constructor calls InitializeComponent, which uses FindResource to pick the resource and reads it
 * with a schema context from _XamlStaticHelper. XamlServices.Transform then streams it into a
 * XamlObjectWriter rooted at this. EndInit calls InitializeComponent again, and the _contentLoaded
 * flag turns that second call into a no-op. The helper keeps the assembly list in a strong static
 * cache and the schema context only weakly, so loads share whichever context is still alive.
 */
namespace WorkflowConsoleApplication
{
    using System;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class Workflow1 : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        
        /// <summary>
        /// Set before any loading starts, so later calls return at once even if the first load
        /// threw partway.
        /// </summary>
        private bool _contentLoaded;
        
        public Workflow1()
        {
            // Content is loaded here, so the activity is complete as soon as construction ends.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// RootObjectInstance makes the writer fill this instance instead of creating one.
        /// PrivateAccessTo and AllowProtectedMembersOnRoot let the XAML assign non-public members
        /// of Workflow1. LocalAssembly resolves XAML types declared without an assembly against
        /// this assembly. The readers and writer are disposed in the finally block even when
        /// Transform throws.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            bool isInitialized = false;
            this.BeforeInitializeComponent(ref isInitialized);
            if (isInitialized)
            {
                return;
            }
            string resourceName = this.FindResource();
            System.IO.Stream stream = typeof(Workflow1).Assembly.GetManifestResourceStream(resourceName);
            System.Xml.XmlReader xmlReader = null;
            System.Xaml.XamlReader xamlReader = null;
            System.Xaml.XamlObjectWriter xamlWriter = null;
            try
            {
                
            System.Xaml.XamlSchemaContext schemaContext = global::XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
            
                xmlReader = System.Xml.XmlReader.Create(stream);
                System.Xaml.XamlXmlReaderSettings readerSettings = new System.Xaml.XamlXmlReaderSettings();
                readerSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                readerSettings.AllowProtectedMembersOnRoot = true;
                xamlReader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext, readerSettings);
                System.Xaml.XamlObjectWriterSettings writerSettings = new System.Xaml.XamlObjectWriterSettings();
                writerSettings.RootObjectInstance = this;
                writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(Workflow1));
                xamlWriter = new System.Xaml.XamlObjectWriter(schemaContext, writerSettings);
                System.Xaml.XamlServices.Transform(xamlReader, xamlWriter);
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Dispose();
                }
                if (xamlReader != null)
                {
                    ((System.IDisposable)(xamlReader)).Dispose();
                }
                if (xamlWriter != null)
                {
                    ((System.IDisposable)(xamlWriter)).Dispose();
                }
            }
        }
        
        /// <summary>
        /// Takes the first manifest resource whose name ends in the namespace-qualified or bare
        /// Workflow1.g.xaml; a missing resource throws rather than leaving the activity empty.
        /// </summary>
        private string FindResource()
        {
            // Names are checked in the order the assembly returns them, and the first match wins;
            // for example "WorkflowConsoleApplication.Workflow1.g.xaml" matches through Contains.
            string[] names = typeof(Workflow1).Assembly.GetManifestResourceNames();
            for (int i = 0; (i < names.Length); i = (i + 1))
            {
                if ((names[i].Contains(".Workflow1.g.xaml") || names[i].Equals("Workflow1.g.xaml")))
                {
                    return names[i];
                }
            }
            throw new System.InvalidOperationException("Resource not found.");
        }
        
        /// <summary>
        /// Nothing is needed before initialization; all the work happens in EndInit.
        /// </summary>
        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
        }
        
        /// <summary>
        /// Loading from XAML calls EndInit, so the content is built there too.
        /// </summary>
        void System.ComponentModel.ISupportInitialize.EndInit()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// An empty hook that leaves isInitialized false, so InitializeComponent always goes on to
        /// load the resource.
        /// </summary>
        private void BeforeInitializeComponent(ref bool isInitialized)
        {
        }
    }
}

namespace XamlStaticHelperNamespace
{
    /// <summary>
    /// Static state shared by every XAML load in the assembly: a weakly held schema context built
    /// over an assembly list that is cached after its first successful load.
    /// </summary>
    internal class _XamlStaticHelper
    {
        
        /// <summary>
        /// Holds the last context built, or null before the first request.
        /// </summary>
        private static System.WeakReference schemaContextField;
        
        private static System.Collections.Generic.IList<System.Reflection.Assembly> assemblyListField;
        
        /// <summary>
        /// The schema context is held weakly, so it can be collected between loads and is rebuilt
        /// on the next request instead of being pinned for the process lifetime.
        /// </summary>
        internal static System.Xaml.XamlSchemaContext SchemaContext
        {
            get
            {
                System.Xaml.XamlSchemaContext schemaContext = null;
                if ((_XamlStaticHelper.schemaContextField != null))
                {
                    // Target is null once the context has been collected, and the code then falls
                    // through to build a new one.
                    schemaContext = ((System.Xaml.XamlSchemaContext)(_XamlStaticHelper.schemaContextField.Target));
                    if ((schemaContext != null))
                    {
                        return schemaContext;
                    }
                }
                // With an assembly list, type resolution is limited to those assemblies; without
                // one, the default context uses every assembly loaded in the domain.
                if ((_XamlStaticHelper.AssemblyList.Count > 0))
                {
                    schemaContext = new System.Xaml.XamlSchemaContext(_XamlStaticHelper.AssemblyList);
                }
                else
                {
                    schemaContext = new System.Xaml.XamlSchemaContext();
                }
                // Each rebuild replaces the reference, so only the newest context is tracked.
                _XamlStaticHelper.schemaContextField = new System.WeakReference(schemaContext);
                return schemaContext;
            }
        }
        
        internal static System.Collections.Generic.IList<System.Reflection.Assembly> AssemblyList
        {
            get
            {
                // Loaded once and cached; a failed load in LoadAssemblies throws here and leaves
                // the field null, so the next access retries.
                if ((_XamlStaticHelper.assemblyListField == null))
                {
                    _XamlStaticHelper.assemblyListField = _XamlStaticHelper.LoadAssemblies();
                }
                return _XamlStaticHelper.assemblyListField;
            }
        }
        
        /// <summary>
        /// Each named assembly is loaded in turn, and one failure throws out of the method,
        /// discarding the partial list.
        /// </summary>
        private static System.Collections.Generic.IList<System.Reflection.Assembly> LoadAssemblies()
        {
            System.Collections.Generic.IList<System.Reflection.Assembly> assemblyList = new System.Collections.Generic.List<System.Reflection.Assembly>();
            assemblyList.Add(_XamlStaticHelper.Load("ActivityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            assemblyList.Add(_XamlStaticHelper.Load("ClassLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            assemblyList.Add(_XamlStaticHelper.Load("Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            assemblyList.Add(_XamlStaticHelper.Load("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.ServiceModel.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblyList.Add(_XamlStaticHelper.Load("System.ServiceModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Xaml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Xml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(_XamlStaticHelper.Load("System.Xml.Linq, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            // The executing assembly is added last so types declared locally in the XAML resolve.
            assemblyList.Add(System.Reflection.Assembly.GetExecutingAssembly());
            return assemblyList;
        }
        
        /// <summary>
        /// Tries the exact full name first, then falls back to name plus public key token with no
        /// version, so a different installed version can still bind.
        /// </summary>
        private static System.Reflection.Assembly Load(string assemblyNameVal)
        {
            // A name string is parsed into parts so that the fallback path can rebuild a looser
            // name from them.
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(assemblyNameVal);
            byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
            System.Reflection.Assembly returnAssembly = null;
            try
            {
                // Any failure of the exact load, such as a version mismatch or a missing file,
                // sends control to the fallback.
                returnAssembly = System.Reflection.Assembly.Load(assemblyName.FullName);
            }
            catch (System.Exception)
            {
                // Only the simple name is kept, for example "System.Xaml" from the full
                // System.Xaml string. The token is then added back when the parsed name has one,
                // so a strong-named assembly still binds by its key.
                System.Reflection.AssemblyName assemblyNameWithoutKey = new System.Reflection.AssemblyName(assemblyName.Name);
                if ((publicKeyToken != null))
                {
                    assemblyNameWithoutKey.SetPublicKeyToken(publicKeyToken);
                }
                // An exception here is not caught and propagates to the caller.
                returnAssembly = System.Reflection.Assembly.Load(assemblyNameWithoutKey);
            }
            // On success this is the loaded assembly from either the exact or the fallback path.
            return returnAssembly;
        }
    }
}

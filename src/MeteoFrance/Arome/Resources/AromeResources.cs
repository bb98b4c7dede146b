/*
 * Gives strongly typed, read-only access to localized strings in an embedded resource set. Each
 * static property looks up the entry keyed by its own name through one lazily created
 * ResourceManager, using the Culture override when it is set. No string is cached: every read
 * performs a fresh lookup, so a change to Culture or to the current UI culture applies from the
 * next read onward.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome.Resources {
    /// <summary>
    /// Marks the class as tool-generated; DebuggerNonUserCode makes the debugger step over these
    /// members by default.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AromeResources {
        
        /// <summary>
        /// Stays null until ResourceManager is first read, then holds the one manager used by every
        /// property.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null by default, in which case GetString uses the thread's current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Internal, so only this assembly could create an instance, though every member is static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AromeResources() {
        }
        
        /// <summary>
        /// Hidden from IntelliSense under default editor settings, but still callable, for example
        /// to read other keys of the same resource set directly.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the embedded resource's namespace-qualified name in
                    // this assembly. Renaming the namespace or class without the resource makes
                    // lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Radcast.MeteoFrance.Arome.Resources.AromeResources", typeof(AromeResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Static and shared, so setting it changes lookups for every caller in the process, not
        /// just the current thread.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// The key is spelled AquisitionFailed, exactly like the property. Changing one spelling
        /// without the other breaks the lookup.
        /// </summary>
        internal static string AquisitionFailed {
            get {
                // Keys are matched case-sensitively. A key with no entry returns null, and passing
                // that null to String.Format then throws ArgumentNullException at the caller.
                return ResourceManager.GetString("AquisitionFailed", resourceCulture);
            }
        }
        
        internal static string Archiving {
            get {
                return ResourceManager.GetString("Archiving", resourceCulture);
            }
        }
        
        internal static string ArchivingFiles {
            get {
                return ResourceManager.GetString("ArchivingFiles", resourceCulture);
            }
        }
        
        internal static string AromeConnector {
            get {
                return ResourceManager.GetString("AromeConnector", resourceCulture);
            }
        }
        
        internal static string AromeSource {
            get {
                return ResourceManager.GetString("AromeSource", resourceCulture);
            }
        }
        
        internal static string AromeTask {
            get {
                return ResourceManager.GetString("AromeTask", resourceCulture);
            }
        }
        
        internal static string DataConnector {
            get {
                return ResourceManager.GetString("DataConnector", resourceCulture);
            }
        }
        
        internal static string Deleting {
            get {
                return ResourceManager.GetString("Deleting", resourceCulture);
            }
        }
        
        internal static string DeletingFiles {
            get {
                return ResourceManager.GetString("DeletingFiles", resourceCulture);
            }
        }
        
        internal static string DownloadingFiles {
            get {
                return ResourceManager.GetString("DownloadingFiles", resourceCulture);
            }
        }
        
        internal static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        internal static string ExportFolder {
            get {
                return ResourceManager.GetString("ExportFolder", resourceCulture);
            }
        }
        
        internal static string FileNameFilter {
            get {
                return ResourceManager.GetString("FileNameFilter", resourceCulture);
            }
        }
        
        internal static string FileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }
        
        internal static string FileProcessed {
            get {
                return ResourceManager.GetString("FileProcessed", resourceCulture);
            }
        }
        
        internal static string GridNameFilter {
            get {
                return ResourceManager.GetString("GridNameFilter", resourceCulture);
            }
        }
        
        internal static string IncompleteFile {
            get {
                return ResourceManager.GetString("IncompleteFile", resourceCulture);
            }
        }
        
        internal static string InvalidColumnCount {
            get {
                return ResourceManager.GetString("InvalidColumnCount", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is this class's InvalidDirectory; FTPProvider formats the one from
        /// PanthereResources instead.
        /// </summary>
        internal static string InvalidDirectory {
            get {
                return ResourceManager.GetString("InvalidDirectory", resourceCulture);
            }
        }
        
        internal static string InvalidRowCount {
            get {
                return ResourceManager.GetString("InvalidRowCount", resourceCulture);
            }
        }
        
        internal static string InvertLeftRight {
            get {
                return ResourceManager.GetString("InvertLeftRight", resourceCulture);
            }
        }
        
        internal static string InvertTopBottom {
            get {
                return ResourceManager.GetString("InvertTopBottom", resourceCulture);
            }
        }
        
        internal static string MaximumAcquisitionHistory {
            get {
                return ResourceManager.GetString("MaximumAcquisitionHistory", resourceCulture);
            }
        }
        
        internal static string NotSupportedFilename {
            get {
                return ResourceManager.GetString("NotSupportedFilename", resourceCulture);
            }
        }
        
        internal static string NullDirectory {
            get {
                return ResourceManager.GetString("NullDirectory", resourceCulture);
            }
        }
        
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        internal static string ProcessingError {
            get {
                return ResourceManager.GetString("ProcessingError", resourceCulture);
            }
        }
        
        internal static string ProcessingFile {
            get {
                return ResourceManager.GetString("ProcessingFile", resourceCulture);
            }
        }
        
        internal static string ProcessingFiles {
            get {
                return ResourceManager.GetString("ProcessingFiles", resourceCulture);
            }
        }
        
        internal static string QueryingFiles {
            get {
                return ResourceManager.GetString("QueryingFiles", resourceCulture);
            }
        }
        
        internal static string RetrieveData {
            get {
                return ResourceManager.GetString("RetrieveData", resourceCulture);
            }
        }
        
        internal static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reads the entry keyed String1; as with every accessor here, the property name is the
        /// key.
        /// </summary>
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        internal static string TimeOffsetSeconds {
            get {
                return ResourceManager.GetString("TimeOffsetSeconds", resourceCulture);
            }
        }
        
        internal static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        internal static string UseProxy {
            get {
                return ResourceManager.GetString("UseProxy", resourceCulture);
            }
        }
        
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each accessor returns the text held for the resolved culture, falling back through
        /// parent cultures to the neutral resources when an entry is missing there.
        /// </summary>
        internal static string UseSsl {
            get {
                return ResourceManager.GetString("UseSsl", resourceCulture);
            }
        }
    }
}

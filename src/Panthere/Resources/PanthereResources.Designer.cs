namespace FendaVia.Influx.Radcast.Panthere.Resources {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez le fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PanthereResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PanthereResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Radcast.Panthere.Resources.PanthereResources", typeof(PanthereResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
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
        ///   Recherche une chaîne localisée semblable à Erreur à la récupération de {0}.
        /// </summary>
        internal static string AquisitionFailed {
            get {
                return ResourceManager.GetString("AquisitionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Archiving.
        /// </summary>
        internal static string Archiving {
            get {
                return ResourceManager.GetString("Archiving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecteur de données.
        /// </summary>
        internal static string DataConnector {
            get {
                return ResourceManager.GetString("DataConnector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Deleting Files.
        /// </summary>
        internal static string Deleting {
            get {
                return ResourceManager.GetString("Deleting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors du traitement du fichier {0}.
        /// </summary>
        internal static string ErrorProcessingFile {
            get {
                return ResourceManager.GetString("ErrorProcessingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filtre par nom de fichier.
        /// </summary>
        internal static string FileNameFilter {
            get {
                return ResourceManager.GetString("FileNameFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier {0} non trouvé.
        /// </summary>
        internal static string FileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filtre par nom de maillage.
        /// </summary>
        internal static string GridNameFilter {
            get {
                return ResourceManager.GetString("GridNameFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier {0} incomplet.
        /// </summary>
        internal static string IncompleteFile {
            get {
                return ResourceManager.GetString("IncompleteFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nombre de colonnes {1} différent du nombre de colonnes attendu {0}.
        /// </summary>
        internal static string InvalidColumnCount {
            get {
                return ResourceManager.GetString("InvalidColumnCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Répertoire {0} invalide.
        /// </summary>
        internal static string InvalidDirectory {
            get {
                return ResourceManager.GetString("InvalidDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nombre de lignes {1} différent du nombre de lignes attendu {0}.
        /// </summary>
        internal static string InvalidRowCount {
            get {
                return ResourceManager.GetString("InvalidRowCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Durée maximale de l&apos;historique d&apos;acquisition.
        /// </summary>
        internal static string MaximumAcquisitionHistory {
            get {
                return ResourceManager.GetString("MaximumAcquisitionHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de fichier non reconnu {0}.
        /// </summary>
        internal static string NotSupportedFilename {
            get {
                return ResourceManager.GetString("NotSupportedFilename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire {0} inexistant et le nom du répertoire est null.
        /// </summary>
        internal static string NullDirectory {
            get {
                return ResourceManager.GetString("NullDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecteur Panthère.
        /// </summary>
        internal static string PanthereConnector {
            get {
                return ResourceManager.GetString("PanthereConnector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichiers exportés de Panthère.
        /// </summary>
        internal static string PanthereExport {
            get {
                return ResourceManager.GetString("PanthereExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Répertoire d&apos;export de Panthère.
        /// </summary>
        internal static string PanthereExportFolder {
            get {
                return ResourceManager.GetString("PanthereExportFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe utilisé pour accéder au serveur FTP Panthere.
        /// </summary>
        internal static string PantherePassword {
            get {
                return ResourceManager.GetString("PantherePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Source.
        /// </summary>
        internal static string PanthereSource {
            get {
                return ResourceManager.GetString("PanthereSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse URL du fichier Panthere.
        /// </summary>
        internal static string PanthereUrl {
            get {
                return ResourceManager.GetString("PanthereUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom d&apos;utilisateur utilisé pour accéder au serveur FTP Panthere.
        /// </summary>
        internal static string PanthereUsername {
            get {
                return ResourceManager.GetString("PanthereUsername", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error Processing.
        /// </summary>
        internal static string ProcessingError {
            get {
                return ResourceManager.GetString("ProcessingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processing File {0}.
        /// </summary>
        internal static string ProcessingFile {
            get {
                return ResourceManager.GetString("ProcessingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processing Files.
        /// </summary>
        internal static string ProcessingFiles {
            get {
                return ResourceManager.GetString("ProcessingFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Programmation d&apos;exécution.
        /// </summary>
        internal static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Décalage en seconde du fichier Panthere.
        /// </summary>
        internal static string TimeOffsetSeconds {
            get {
                return ResourceManager.GetString("TimeOffsetSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utiliser la configuration de proxy pour se connecter au(x) serveur(s) url.
        /// </summary>
        internal static string UseProxy {
            get {
                return ResourceManager.GetString("UseProxy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utiliser SSl pour se connecter au(x) serveur(s) FTP.
        /// </summary>
        internal static string UseSsl {
            get {
                return ResourceManager.GetString("UseSsl", resourceCulture);
            }
        }
    }
}

namespace FendaVia.Influx.Radcast.MeteoBlue.Resources {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MeteoBlueResources {
        
        /// <summary>
        /// Built lazily by ResourceManager and then shared by every property below.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set. A null culture falls back to the thread's current UI
        /// culture on each lookup.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor exists only because of the generator. All members are static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MeteoBlueResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance de System.Resources.ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // This check is not synchronized. A concurrent first access may create a second,
                // equivalent manager, which only costs one extra allocation.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // This base name has to equal the manifest name of the embedded MeteoBlue
                    // .resx. If they differ, every property below fails at lookup.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Radcast.MeteoBlue.Resources.MeteoBlueResources", typeof(MeteoBlueResources).Assembly);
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
        ///   Recherche une chaîne localisée semblable à API Key.
        /// </summary>
        internal static string APIKey {
            get {
                // Each lookup returns null if the key is missing from the neutral resources and
                // from the culture chain.
                return ResourceManager.GetString("APIKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Légende.
        /// </summary>
        internal static string ColorScale {
            get {
                return ResourceManager.GetString("ColorScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecteur.
        /// </summary>
        internal static string Connector {
            get {
                return ResourceManager.GetString("Connector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le connecteur de données n&apos;est pas configuré pour ce catalogue et cette zone d&apos;étude.
        /// </summary>
        internal static string DataConnectorNotConfiguredError {
            get {
                return ResourceManager.GetString("DataConnectorNotConfiguredError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de propriété date du fichier.
        /// </summary>
        internal static string DatePattern {
            get {
                return ResourceManager.GetString("DatePattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Expression régulière de la date du fichier.
        /// </summary>
        internal static string DateRegex {
            get {
                return ResourceManager.GetString("DateRegex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Discrétisation.
        /// </summary>
        internal static string DiscreteScale {
            get {
                return ResourceManager.GetString("DiscreteScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extension.
        /// </summary>
        internal static string Extension {
            get {
                return ResourceManager.GetString("Extension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de la propriété nom du fichier.
        /// </summary>
        internal static string FileNamePattern {
            get {
                return ResourceManager.GetString("FileNamePattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin d&apos;accès.
        /// </summary>
        internal static string FilePath {
            get {
                return ResourceManager.GetString("FilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Répertoire.
        /// </summary>
        internal static string Folder {
            get {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prévisions.
        /// </summary>
        internal static string Forecast {
            get {
                return ResourceManager.GetString("Forecast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Grille.
        /// </summary>
        internal static string Grid {
            get {
                return ResourceManager.GetString("Grid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les données au même horaire ne sont pas sur le même emprise. Vérifiez la zone d&apos;étude..
        /// </summary>
        internal static string GridNotTheSameError {
            get {
                return ResourceManager.GetString("GridNotTheSameError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reanalyse.
        /// </summary>
        internal static string Hindcast {
            get {
                return ResourceManager.GetString("Hindcast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle logarithmique.
        /// </summary>
        internal static string IsLogarithmic {
            get {
                return ResourceManager.GetString("IsLogarithmic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Expression régulière des coordonnées.
        /// </summary>
        internal static string LocationRegex {
            get {
                return ResourceManager.GetString("LocationRegex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur max.
        /// </summary>
        internal static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résolution maximale des prévisionss au format image..
        /// </summary>
        internal static string MaximumBitmapResolution {
            get {
                return ResourceManager.GetString("MaximumBitmapResolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecteur de données MétéoBlue.
        /// </summary>
        internal static string MeteoBlueConnector {
            get {
                return ResourceManager.GetString("MeteoBlueConnector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier Météo Blue.
        /// </summary>
        internal static string MeteoBlueEntity {
            get {
                return ResourceManager.GetString("MeteoBlueEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètre Meteo Blue {0}.
        /// </summary>
        internal static string MeteoBlueParameter {
            // The "MeteoBlueParameter" text carries a {0} placeholder, so it is meant to be passed
            // to String.Format.
            get {
                return ResourceManager.GetString("MeteoBlueParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catégorie de paramètres.
        /// </summary>
        internal static string MeteoBlueParameterGroup {
            get {
                return ResourceManager.GetString("MeteoBlueParameterGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètre.
        /// </summary>
        internal static string MeteoBlueParameterName {
            get {
                return ResourceManager.GetString("MeteoBlueParameterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélection des paramètres.
        /// </summary>
        internal static string MeteoBlueParameters {
            get {
                return ResourceManager.GetString("MeteoBlueParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier chargé par le Gestionnaire d&apos;acquisition Météo Blue. Méthode d&apos;acquisition {0}.
        /// </summary>
        internal static string MeteoBlueSource {
            // The "MeteoBlueSource" text also takes one format argument.
            get {
                return ResourceManager.GetString("MeteoBlueSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur min.
        /// </summary>
        internal static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle.
        /// </summary>
        internal static string ModelName {
            get {
                return ResourceManager.GetString("ModelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèles.
        /// </summary>
        internal static string Models {
            get {
                return ResourceManager.GetString("Models", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe.
        /// </summary>
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fermeture de la connection.
        /// </summary>
        internal static string ProgressEnd {
            get {
                return ResourceManager.GetString("ProgressEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nettoyage des données brutes.
        /// </summary>
        internal static string ProgressParseData {
            get {
                return ResourceManager.GetString("ProgressParseData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde.
        /// </summary>
        internal static string ProgressSaveData {
            get {
                return ResourceManager.GetString("ProgressSaveData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fournisseur.
        /// </summary>
        internal static string Provider {
            get {
                return ResourceManager.GetString("Provider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Proxy.
        /// </summary>
        internal static string Proxy {
            get {
                return ResourceManager.GetString("Proxy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètre.
        /// </summary>
        internal static string Quantity {
            // Quantity and MeteoBlueParameterName resolve to the same French text but are separate
            // keys, so they can diverge per culture.
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisation d&apos;une connection sécurisée (SSL).
        /// </summary>
        internal static string SSL {
            get {
                return ResourceManager.GetString("SSL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à URL API Meteoblue.
        /// </summary>
        internal static string URL {
            get {
                return ResourceManager.GetString("URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Username.
        /// </summary>
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
    }
}

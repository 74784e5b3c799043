/*
 * Gives typed static access to the localized strings of the
 * SCL_Template.Resources.TemplateResource resource set. Each property looks its key up through one
 * lazily created ResourceManager and passes the culture held in the shared resourceCulture field.
 * While Culture is left null, lookups resolve for the current thread's UI culture; setting it
 * redirects every lookup of this class at once. Warning 1591 (missing XML comment on a visible
 * member) is disabled for the whole file and restored at its end.
 */
#pragma warning disable 1591

namespace SCL_Template.Resources {
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TemplateResource {
        
        /// <summary>
        /// Cached manager, created on the first read of ResourceManager and reused for every lookup
        /// after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture handed to every GetString call; it stays null until assigned through Culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TemplateResource() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built only on first access. The base name must equal the embedded
                // resource's full name, namespace included, or GetString cannot find the resource
                // set.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SCL_Template.Resources.TemplateResource", typeof(TemplateResource).Assembly);
                    resourceMan = temp;
                }
                // Later calls return the same instance, so a culture change takes effect through
                // resourceCulture, not through a new manager.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Null here means no override: lookups follow the thread's CurrentUICulture.
                return resourceCulture;
            }
            set {
                // Assignment affects all properties below from their next read on; nothing is
                // cached per string.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each property reads its key again on every access. GetString returns null when the key
        /// is missing from the requested culture and all of its fallbacks.
        /// </summary>
        internal static string CheckDOName_AddList_1 {
            get {
                return ResourceManager.GetString("CheckDOName_AddList_1", resourceCulture);
            }
        }
        
        internal static string CheckDOName_AddList_2 {
            get {
                return ResourceManager.GetString("CheckDOName_AddList_2", resourceCulture);
            }
        }
        
        internal static string CheckDOName_DelList1 {
            get {
                return ResourceManager.GetString("CheckDOName_DelList1", resourceCulture);
            }
        }
        
        internal static string CheckDOName_DelList2 {
            get {
                return ResourceManager.GetString("CheckDOName_DelList2", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key text must match the resource entry exactly; a misspelled key gives null at run
        /// time, not a build error.
        /// </summary>
        internal static string CheckDOName_ErrorChange {
            get {
                return ResourceManager.GetString("CheckDOName_ErrorChange", resourceCulture);
            }
        }
        
        internal static string CheckDOName_ErrorDouble {
            get {
                return ResourceManager.GetString("CheckDOName_ErrorDouble", resourceCulture);
            }
        }
        
        internal static string CheckDOName_ErrorTemplate {
            get {
                return ResourceManager.GetString("CheckDOName_ErrorTemplate", resourceCulture);
            }
        }
        
        internal static string CheckDOName_ErrorTemplateChange {
            get {
                return ResourceManager.GetString("CheckDOName_ErrorTemplateChange", resourceCulture);
            }
        }
        
        internal static string CheckDOName_IsMandatory {
            get {
                return ResourceManager.GetString("CheckDOName_IsMandatory", resourceCulture);
            }
        }
        
        internal static string CheckDOName_RenameList_1 {
            get {
                return ResourceManager.GetString("CheckDOName_RenameList_1", resourceCulture);
            }
        }
        
        internal static string CheckDOName_RenameList_2 {
            get {
                return ResourceManager.GetString("CheckDOName_RenameList_2", resourceCulture);
            }
        }
        
        internal static string CheckDOName_SystemType {
            get {
                return ResourceManager.GetString("CheckDOName_SystemType", resourceCulture);
            }
        }
        
        /// <summary>
        /// Read in the same way as the CheckDOName_ keys; no formatting is applied here.
        /// </summary>
        internal static string DeleteDO_SystemType {
            get {
                return ResourceManager.GetString("DeleteDO_SystemType", resourceCulture);
            }
        }
        
        internal static string Dlg_DO_Add {
            get {
                return ResourceManager.GetString("Dlg_DO_Add", resourceCulture);
            }
        }
        
        internal static string Dlg_DO_Remove {
            get {
                return ResourceManager.GetString("Dlg_DO_Remove", resourceCulture);
            }
        }
        
        internal static string Dlg_Question {
            get {
                return ResourceManager.GetString("Dlg_Question", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned text is passed back unformatted, so any placeholders in it are left for the
        /// caller to fill.
        /// </summary>
        internal static string Log_Added {
            get {
                return ResourceManager.GetString("Log_Added", resourceCulture);
            }
        }
        
        internal static string Log_Deleted {
            get {
                return ResourceManager.GetString("Log_Deleted", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591

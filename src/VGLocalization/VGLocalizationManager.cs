/*
 * Serves localized text from a single process-wide LocalizationManager that owns one LanguageTable
 * and looks text up by the string hash of a key, giving an empty string for unknown keys.
 * InitLanguage loads the table for the detected system language and platform. SelectLanguage also
 * sets the thread culture and reloads only when container, language, country or platform differ
 * from what the table holds. LocalizedText wraps one key, resolves it lazily through the manager
 * and applies its own replacement maps. It caches the result until its key or replacements change
 * or the manager's table hash differs from the one recorded at the last resolve. The extension
 * class converts platform codes to and from display strings and Unity runtime platforms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Xml.XPath;
using System.Xml.Schema;
using UnityEngine;

namespace VGLocalization
{
    /// <summary>
    /// The Localization system has 4 different settings: Languages, Platforms, Countries, Tables.
    /// - The Language is the currently spoken language, ie English, French
    /// - The Country Code is a further localization of Language that may have its own set of word differences, ie United Kingdom v.s. United States English
    /// - The Platform is the OS the app is running on, ie Windows Phone 8 or Android
    /// - The Table describes a specific combination of the above three: Language, Country and Platform.
    /// 
    /// The LocalizationManager is the interface to fetch localized text by key.
    /// </summary>
    
    public class LocalizationManager
    {
        /// <summary>
        /// Fallbacks for GetSystemLanguage and GetSystemPlatform when detection yields None.
        /// </summary>
        public const LanguageCode DefaultLanguage = LanguageCode.EN;
        public const PlatformCode DefaultPlatform = PlatformCode.Android;
        public const CountryCode DefaultCountry = CountryCode.US;
        
        
        
        LanguageTable m_LanguageTable = new LanguageTable();
        
        public static  LocalizationManager instance { get { return m_Instance; } }
        
        /// <summary>
        /// Created when the type is initialized. The private constructor keeps this the only
        /// instance, and ResetState swaps its table rather than the manager itself.
        /// </summary>
        static LocalizationManager m_Instance = new LocalizationManager();
        
        LocalizationManager()
        {
            
        }
        
        /// <summary>
        /// The new table is empty and has table hash zero, so GetText returns empty strings until a
        /// language is loaded again.
        /// </summary>
        public static void ResetState()
        {            
            m_Instance.m_LanguageTable = new LanguageTable();
        }
        
        /// <summary>
        /// Goes through the instance reader without clearing, so if text is already loaded,
        /// existing keys keep their current text and only new keys are added.
        /// </summary>
        public void InitLanguage(string a_ContainerName, Action a_Finished)
        {
            m_LanguageTable.ReadLanguageFile(a_ContainerName, GetSystemLanguage(), GetSystemCountry(), GetSystemPlatform(), a_Finished);
        }
        
        public string GetText(string a_Key)
        {
            // Hashes with string.GetHashCode, matching how LanguageTable stores keys; a null key
            // throws here.
            return GetText(a_Key.GetHashCode());
        }
        
        public string GetText(int a_Key)
        {
            if(!m_LanguageTable.GetLanguageDictionary().ContainsKey(a_Key))
            {
                return String.Empty;
            }
            
            return m_LanguageTable.GetLanguageDictionary()[a_Key];
        }
         
        public int GetSelectedLanguageTableHashcode()
        {
            return m_LanguageTable.GetTableHashCode();
        }


        /// <summary>
        /// Tries Unity's system language, then the current culture's two-letter ISO name, then
        /// DefaultLanguage.
        /// </summary>
        public static LanguageCode GetSystemLanguage()
        {
            LanguageCode code = Application.systemLanguage.ToLanguageCode();
            
            if(code == LanguageCode.None)
            {
                code = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLanguageCode();
            }
            
            if(code == LanguageCode.None)
            {
                code = DefaultLanguage;
            }
            
            return code;
        }
        
        /// <summary>
        /// Platforms that ToPlatformCode does not map, such as desktop players, load the Android
        /// table.
        /// </summary>
        public static PlatformCode GetSystemPlatform()
        {
            PlatformCode code = Application.platform.ToPlatformCode();
            
            if(code == PlatformCode.None)
            {
                code = DefaultPlatform;
            }
            
            return code;
        }
        
        public static CountryCode GetSystemCountry()
        {
            CountryCode code = CountryCode.US;
             
            return code;
        }
        
        /// <summary>
        /// Reuses the table's current country and platform. Before any load or after Clear these
        /// are None, so the requested file name would then carry None as the platform.
        /// </summary>
        public void SelectLanguage(string a_ContainerName, LanguageCode a_Language, Action a_Finished)
        {
            SelectLanguage(a_ContainerName, a_Language, m_LanguageTable.GetCountryCode(), m_LanguageTable.GetPlatformCode(), a_Finished);
        }
        
        /// <summary>
        /// The thread culture is set on every call, even when nothing reloads; e.g. FR sets fr-FR
        /// on the calling thread.
        /// </summary>
        public void SelectLanguage(string a_ContainerName, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform, Action a_Finished)
        {
            string culturalLanguage = LanguageTable.GetLanguageCode(a_Language);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culturalLanguage);
            
            // Reloads only when some setting differs. Clear comes first because the loader never
            // overwrites existing keys, so stale text would otherwise survive.
            if(m_LanguageTable.GetContainerName() != a_ContainerName ||
               m_LanguageTable.GetLanguageCode() != a_Language ||
               m_LanguageTable.GetCountryCode() != a_Country ||
               m_LanguageTable.GetPlatformCode() != a_Platform)
            {
                m_LanguageTable.Clear();
                m_LanguageTable.ReadLanguageFile(a_ContainerName, a_Language, a_Country, a_Platform, a_Finished);
            }
            else
            {
                // The same table is already selected, so completion is reported through
                // Utils.SafeCall without touching the table.
                Utils.SafeCall(a_Finished);
            }
        }
        
        public LanguageCode GetLanguage()
        {
            return m_LanguageTable.GetLanguageCode();
        }
        
        public CountryCode GetCountry()
        {
            return m_LanguageTable.GetCountryCode();
        }
        
        public PlatformCode GetPlatform()
        {
            return m_LanguageTable.GetPlatformCode();
        }
        
        public string GetContainerName()
        {
            return m_LanguageTable.GetContainerName();
        }
        
        /// <summary>
        /// Returns the table object's own GetHashCode, not the settings-based table hash that
        /// LocalizedText compares.
        /// </summary>
        public int GetDictionaryHashCode()
        {
            return m_LanguageTable.GetHashCode();
        }
    }
    
    
    
   

    /// <summary>
    /// Resolves a key to display text on demand and caches it between calls to ToString.
    /// </summary>
    public class LocalizedText
    {
        string m_CachedString;
        int m_UsedLanguageTableHashcode;
        /// <summary>
        /// Starts true so the first ToString resolves the key.
        /// </summary>
        bool m_LocalizedTextChanged = true;

        /// <summary>
        /// Replacements applied after lookup: find text to literal text, key hash to literal text,
        /// and key hash to key hash.
        /// </summary>
        Dictionary<string,string> m_ReplaceStringWithStringDictionary;
        Dictionary<int,string> m_ReplaceKeyWithStringDictionary;
        Dictionary<int,int> m_ReplaceKeyWithKeyDictionary;

        //Constructor//////////////////////////////////////////////////
        public LocalizedText()
        {
            
        }
        
        public LocalizedText(string a_Key)
        {
            this.key = a_Key;
        }
        
        //Accessors////////////////////////////////////////////////////
        string m_Key = "$";
        public string key
        {
            get{return m_Key;}
            // Only a real change invalidates the cache; assigning the same key keeps the cached
            // text.
            set{if(m_Key !=value){ m_Key = value; m_LocalizedTextChanged = true;}}
        }
        
        public override string ToString()
        {
            if(IsChanged())
            {
                
                if(string.IsNullOrEmpty(key))
                {
                    m_CachedString = string.Empty;
                }
                else if(key[0] == '$')
                {
                    // A key starting with $ is shown as literal text with every leading $ removed
                    // and no lookup or replacements, e.g. $$Score 10 gives Score 10.
                    m_CachedString = key.TrimStart('$');
                }
                else
                {
                    // Replacements run in this order: string pairs, then key-to-string, then
                    // key-to-key, each in dictionary order. An earlier replacement's output can
                    // therefore be matched by a later one.
                    m_CachedString = LocalizationManager.instance.GetText(key);
                    
                    if(m_ReplaceStringWithStringDictionary != null)
                    {
                        foreach(KeyValuePair<string,string> kvp in m_ReplaceStringWithStringDictionary)
                        {
                            // Empty find strings are skipped because String.Replace rejects an
                            // empty old value.
                            if(!string.IsNullOrEmpty(kvp.Key))
                            {
                                m_CachedString = m_CachedString.Replace(kvp.Key, kvp.Value);
                            }
                        }
                    }
                    
                    if(m_ReplaceKeyWithStringDictionary != null)
                    {
                        foreach(KeyValuePair<int,string> kvp in m_ReplaceKeyWithStringDictionary)
                        {
                            // The text searched for is the key's localized text, not the key
                            // itself. E.g. if NAME resolves to {name}, every {name} becomes the
                            // given string. Keys with no text are skipped.
                            string replaceString = LocalizationManager.instance.GetText(kvp.Key);
                            if(!string.IsNullOrEmpty(replaceString))
                            {
                                m_CachedString = m_CachedString.Replace(replaceString, kvp.Value);
                            }
                        }
                    }
                    
                    if(m_ReplaceKeyWithKeyDictionary != null)
                    {
                        foreach(KeyValuePair<int,int> kvp in m_ReplaceKeyWithKeyDictionary)
                        {
                            string replaceString1 = LocalizationManager.instance.GetText(kvp.Key);
                            if(!string.IsNullOrEmpty(replaceString1))
                            {
                                // Both sides are localized; if the second key has no text, every
                                // match is deleted.
                                m_CachedString = m_CachedString.Replace(replaceString1, LocalizationManager.instance.GetText(kvp.Value));
                            }
                        }
                    }
                }
                
                // Records the table hash used, so IsChanged stays false until a different table is
                // selected or something marks a change.
                m_UsedLanguageTableHashcode = LocalizationManager.instance.GetSelectedLanguageTableHashcode();
                m_LocalizedTextChanged = false;
            }
            
            return m_CachedString;
        }
        
        public bool IsChanged()
        {
            // Check if a language file has been selected since we've updated the text, or mark that we changed
            return m_LocalizedTextChanged || LocalizationManager.instance.GetSelectedLanguageTableHashcode() != m_UsedLanguageTableHashcode;
        }



        /// <summary>
        /// Forces the next ToString to resolve again, e.g. when a reload leaves the table hash
        /// unchanged because the settings and entry count match.
        /// </summary>
        public void MarkChanged()
        {
            m_LocalizedTextChanged = true;
        }


        /// <summary>
        /// Replaces any earlier text for the same find string; a null a_Find throws from the
        /// dictionary.
        /// </summary>
        public void ReplaceStringWithString(string a_Find, string a_Text)
        {
            if(m_ReplaceStringWithStringDictionary == null)
            {
                m_ReplaceStringWithStringDictionary = new Dictionary<string,string>();
            }
            else
            {
                m_ReplaceStringWithStringDictionary.Remove(a_Find);
            }
            
            m_ReplaceStringWithStringDictionary.Add(a_Find,a_Text);
            
            m_LocalizedTextChanged = true;
        }
        

        /// <summary>
        /// Once the key-with-string map exists, setting a key also drops that key from the
        /// key-with-key map; the first call only creates the map.
        /// </summary>
        public void ReplaceKeyWithString(string a_Key, string a_Text)
        {
            if(m_ReplaceKeyWithStringDictionary == null)
            {
                m_ReplaceKeyWithStringDictionary = new Dictionary<int,string>();
            }
            else
            {
                m_ReplaceKeyWithStringDictionary.Remove(a_Key.GetHashCode());
                if(m_ReplaceKeyWithKeyDictionary != null)
                {
                    m_ReplaceKeyWithKeyDictionary.Remove(a_Key.GetHashCode());
                }
            }
            
            m_ReplaceKeyWithStringDictionary.Add(a_Key.GetHashCode(),a_Text);
            
            m_LocalizedTextChanged = true;
        }



        /// <summary>
        /// Mirrors ReplaceKeyWithString: after the first call it also drops a_Key1 from the
        /// key-with-string map. Both keys are stored as hashes and localized only when ToString
        /// runs.
        /// </summary>
        public void ReplaceKeyWithKey(string a_Key1, string a_Key2)
        {
            if(m_ReplaceKeyWithKeyDictionary == null)
            {
                m_ReplaceKeyWithKeyDictionary = new Dictionary<int,int>();
            }
            else
            {
                if(m_ReplaceKeyWithStringDictionary != null)
                {
                    m_ReplaceKeyWithStringDictionary.Remove(a_Key1.GetHashCode());
                }
                
                m_ReplaceKeyWithKeyDictionary.Remove(a_Key1.GetHashCode());
            }
            
            m_ReplaceKeyWithKeyDictionary.Add(a_Key1.GetHashCode(),a_Key2.GetHashCode());
            
            m_LocalizedTextChanged = true;
        }

        /// <summary>
        /// Marks a change only when some map actually held entries, so clearing empty maps keeps
        /// the cache.
        /// </summary>
        public void ClearReplacementStringsAndKeys()
        {
            if(m_ReplaceStringWithStringDictionary != null && m_ReplaceStringWithStringDictionary.Count > 0)
            {
                m_ReplaceStringWithStringDictionary.Clear(); 
                m_LocalizedTextChanged = true;
            }
            
            if(m_ReplaceKeyWithStringDictionary != null && m_ReplaceKeyWithStringDictionary.Count > 0)
            {
                m_ReplaceKeyWithStringDictionary.Clear(); 
                m_LocalizedTextChanged = true;
            }
            
            if(m_ReplaceKeyWithKeyDictionary != null && m_ReplaceKeyWithKeyDictionary.Count > 0)
            {
                m_ReplaceKeyWithKeyDictionary.Clear(); 
                m_LocalizedTextChanged = true;
            }
        }
    }

    public static class PlatformCodeExtentions
    {
        /// <summary>
        /// Display names for platform codes; any code not listed gives an empty string.
        /// </summary>
        public static string ToLongString(this PlatformCode a_Code)
        {
            switch(a_Code)
            {
                case PlatformCode.Android:
                    return "Android";
                
                case PlatformCode.WindowsPhone8:
                    return "Windows Phone 8";
                
                case PlatformCode.IOS:
                    return "iOS";

                case PlatformCode.None:
                    return "None";
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Case-insensitive match against each enum name or display name, e.g. windows phone 8
        /// gives WindowsPhone8. No match gives None, and a null argument throws.
        /// </summary>
        public static PlatformCode ToPlatformCode(this string a_Platform)
        {
            string platform = a_Platform.ToUpper();
            
            foreach(PlatformCode code in Enum.GetValues(typeof(PlatformCode)))
            {
                if(code.ToString().ToUpper() == platform || code.ToLongString().ToUpper() == platform)
                {
                    return code;
                }
            }
            
            return PlatformCode.None;
        }
        
        /// <summary>
        /// Editors are treated as devices: the Windows editor loads Android text and the macOS
        /// editor loads iOS text. Anything else gives None.
        /// </summary>
        public static PlatformCode ToPlatformCode(this RuntimePlatform a_Platform)
        {
            switch(a_Platform)
            {
                //Android Phone
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.Android:
                    return PlatformCode.Android;
                
                //iOS Phone
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.OSXEditor:
                    return PlatformCode.IOS;
                
                default:
                    return PlatformCode.None;
            }
        }
    }
}

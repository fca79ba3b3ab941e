/*
 * Loads one localization text asset through AssetManager, parses it as XML and fills a dictionary
 * that maps the string hash of each entry's key to its unescaped text. The static ReadLanguageFile
 * overloads build a file name from language and platform, then pass it to the one overload that
 * requests the asset and parses it in its callback. A LanguageTable instance does this for its own
 * dictionary. It records the settings it was asked to load and keeps a table hash derived from
 * those settings and the entry count, which callers compare to notice that a different table is in
 * place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Schema;

namespace VGLocalization
{
    public class LanguageTable
    {
        /// <summary>
        /// Keyed by key.GetHashCode(), so lookups must hash the key string the same way.
        /// </summary>
        Dictionary<int,string> m_LanguageDictionary = new Dictionary<int,string>();
        LanguageCode m_LanguageCode;
        PlatformCode m_PlatformCode;
        CountryCode m_CountryCode;
        string m_ContainerName = string.Empty;
        
        /// <summary>
        /// Stays zero until UpdateHashCode first runs, so a freshly constructed table reports zero.
        /// </summary>
        int m_TableHashCode = 0;
        
        public LanguageTable()
        {
            
        }
        
        public void ReadLanguageFile(string a_ContainerName, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform, Action a_Finished)
        {   
            ReadLanguageFile(a_ContainerName, a_Language, a_Country, a_Platform, false, a_Finished);
        }

        /// <summary>
        /// The settings and hash are stored right after the load is requested, so the count folded
        /// into the hash is whatever the dictionary holds at that moment. The dictionary is not
        /// cleared first, so keys already present keep their text.
        /// </summary>
        public void ReadLanguageFile(string a_ContainerName, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform, bool a_Verify, Action a_Finished)
        {
            ReadLanguageFile(a_ContainerName, null, m_LanguageDictionary, a_Language, a_Country, a_Platform, a_Verify, a_Finished);
            
            m_LanguageCode = a_Language;
            m_CountryCode = a_Country;
            m_PlatformCode = a_Platform;
            m_ContainerName = a_ContainerName;
            
            UpdateHashCode();
        }
        
        public static void ReadLanguageFile(string a_ContainerName, Dictionary<int,string> a_LanguageDictionary, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform, Action a_Finished)
        {
            ReadLanguageFile(a_ContainerName, null, a_LanguageDictionary, a_Language, a_Country, a_Platform, false, a_Finished);
        }
        
        public static void ReadLanguageFile(string a_ContainerName, Dictionary<int,string> a_KeyDictionary, Dictionary<int,string> a_LanguageDictionary, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform, bool a_Verify, Action a_Finished)
        {
            string filename = GetFilename(a_Language, a_Country, a_Platform);
            
            ReadLanguageFile(a_ContainerName, a_KeyDictionary, a_LanguageDictionary, filename, a_Verify, a_Finished);
        }
        
        public static void ReadLanguageFile(string a_ContainerName, Dictionary<int,string> a_LanguageDictionary, string a_Filename, Action a_Finished)
        {
            ReadLanguageFile(a_ContainerName, null, a_LanguageDictionary, a_Filename, false, a_Finished);
        }
        
        /// <summary>
        /// When a_KeyDictionary is given, it receives the original key string under the same hash
        /// for each entry this call adds.
        /// </summary>
        public static void ReadLanguageFile(string a_ContainerName, Dictionary<int,string> a_KeyDictionary, Dictionary<int,string> a_LanguageDictionary, string a_Filename, bool a_Verify, Action a_Finished)
        {
            // Every exit of this callback calls a_Finished, including a missing asset or an
            // unparsable document, so callers are told even when nothing was loaded.
            Action<TextAsset> LanguageFileFinished = delegate(TextAsset a_TextAsset) 
            {
                if(!a_TextAsset)
                {
                    a_Finished();
                    return;
                }
                
                XMLParser theParser = new XMLParser();
                XMLNode rootNode = theParser.Parse(a_TextAsset.text) as XMLNode;
                
                if(rootNode==null)
                {
                    a_Finished();
                    return;
                }
                
                // The layout read here is the root's D elements, of which only the first is used.
                // Each holds T entries with one L key and an optional S text, whose content sits
                // under _text.
                XMLNodeList localizationsNode = rootNode["D"] as XMLNodeList;
                // With a_Verify set, a document with no D element finishes early; more than one D
                // is still accepted.
                if(a_Verify && localizationsNode.Count != 1)
                {
                    if(localizationsNode.Count < 1)
                    {
                        a_Finished();
                        return;
                    }
                }
                
                XMLNode localizationNode = localizationsNode[0] as XMLNode;
                
                XMLNodeList transationNodes = localizationNode["T"] as XMLNodeList;
                
                foreach(XMLNode transationNode in transationNodes)
                {
                    XMLNodeList keyNodes = transationNode["L"] as XMLNodeList;
                    if(keyNodes.Count == 0)
                    {
                        continue;
                    }
                    
                    XMLNode keyNode = keyNodes[0] as XMLNode;
                    // Keys are trimmed before hashing, so surrounding whitespace in the file does
                    // not change the lookup key.
                    string key = keyNode["_text"].ToString().Trim();
                    string text = string.Empty;
                    
                    XMLNodeList valueNodes = transationNode["S"] as XMLNodeList;
                    // An entry without S is stored with an empty string.
                    if(valueNodes.Count != 0)
                    {
                        XMLNode valueNode = valueNodes[0] as XMLNode;
                        text = valueNode["_text"].ToString().UnescapeXML();
                    }

                    // Duplicate keys, or distinct keys with equal hashes, keep the first text
                    // loaded, and later ones are skipped.
                    if(!a_LanguageDictionary.ContainsKey(key.GetHashCode()))
                    {
                        a_LanguageDictionary.Add(key.GetHashCode(), text);
                        if(a_KeyDictionary != null)
                        {
                            a_KeyDictionary.Add(key.GetHashCode(), key);
                        }
                    }
                }
                
                a_Finished();
            };
            
            AssetManager.GetInstance().LoadContainedAsset<TextAsset>(a_ContainerName, a_Filename, LanguageFileFinished, LoadLevelUtil.EGamePhase.All);
        }
        
        /// <summary>
        /// Resets the settings to None and empties the dictionary. SelectLanguage calls this before
        /// reloading, since loading never overwrites existing keys.
        /// </summary>
        public void Clear()
        {
            m_LanguageCode = LanguageCode.None;
            m_PlatformCode = PlatformCode.None;
            m_CountryCode = CountryCode.None;
            m_ContainerName = string.Empty;
            m_LanguageDictionary.Clear();
            
            UpdateHashCode();
        }
        

        /// <summary>
        /// Maps a language to the culture name used both in file names and for CultureInfo, e.g. ES
        /// gives es-MX. Any unlisted language, including None, falls back to en-US.
        /// </summary>
        public static string GetLanguageCode(LanguageCode a_Language)
        {
            string result = String.Empty;
            
            switch(a_Language)
            {
                case LanguageCode.EN:
                    result = "en-US";
                break;
                
                case LanguageCode.DE: 
                    result = "de-DE";
                break;
                
                case LanguageCode.FR:
                    result = "fr-FR";
                    break;
                    
                case LanguageCode.ES:
                    result = "es-MX";
                break;

                case LanguageCode.PT:
                    result = "pt-BR";
                break;

				case LanguageCode.RU:
					result = "ru-RU";
				break;

                default:
                    result = "en-US";
                break;
            }
            
            return result;
        }
        
        /// <summary>
        /// E.g. EN on Android gives Languages/en-US-Android, Onscreen Text; the country is accepted
        /// but does not appear in the name.
        /// </summary>
        protected static string GetFilename(LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform)
        {
            return "Languages/" + GetLanguageCode(a_Language) + "-" + a_Platform.ToString() + ", Onscreen Text";
        }

        /// <summary>
        /// E.g. container UI, EN, US, Android with 120 entries hashes the string
        /// UI-EN-US-Android-120, so two tables with the same settings and entry count share a hash.
        /// </summary>
        public static int CalculateHashCode(Dictionary<int,string> a_Dictionary, string a_ContainerName, LanguageCode a_Language, CountryCode a_Country, PlatformCode a_Platform)
        {
            string dictionaryHash = a_ContainerName + "-" + a_Language.ToString() + "-" + a_Country.ToString() + "-" + a_Platform.ToString() + "-" + a_Dictionary.Count.ToString();

            return dictionaryHash.GetHashCode();
        }
        
        void UpdateHashCode()
        {
            m_TableHashCode = CalculateHashCode(m_LanguageDictionary, m_ContainerName, m_LanguageCode, m_CountryCode, m_PlatformCode);
        }

        public Dictionary<int,string> GetLanguageDictionary()
        {
            return m_LanguageDictionary;
        }

        public LanguageCode GetLanguageCode()
        {
            return m_LanguageCode;
        }
        
        public PlatformCode GetPlatformCode()
        {
            return m_PlatformCode;
        }
        
        public CountryCode GetCountryCode()
        {
            return m_CountryCode;
        }
        
        public string GetContainerName()
        {
            return m_ContainerName;
        }
        
        public int GetTableHashCode()
        {
            return m_TableHashCode;
        }
    }


	public static class  StringExtensions
    {
		/// <summary>
		/// Replaces the five XML entities and the newline reference. &amp;amp; is decoded after the
		/// others, so &amp;amp;lt; comes out as &amp;lt; rather than &lt;. Null or empty input is
		/// returned as is.
		/// </summary>
		public static string UnescapeXML(this string s)
        {
            if(string.IsNullOrEmpty(s))
                return s;
            string returnString = s;
			returnString = returnString.Replace("&apos;", "'");
			returnString = returnString.Replace("&quot;", "\"");
			returnString = returnString.Replace("&gt;", ">");
			returnString = returnString.Replace("&lt;", "<");
			returnString = returnString.Replace("&amp;", "&");
            returnString = returnString.Replace("&#10;", "\n");
			return returnString;
        }
    }
}

/*
 * Loads a pipe-separated translation table and serves strings for the current language. Setup must
 * run before any lookup: it reads the language count from the first line, creates one dictionary
 * per language, picks the language whose code matches currentLanguageCode, and fills each
 * dictionary from the following rows, keyed by the lowercased first field. languageDatas supplies
 * per-language settings by the same index, so it needs at least as many entries as the file
 * declares.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameLocalisationData : ScriptableResource {

    public TextAsset localisationFile;
    public string currentLanguageCode = "EN";

    public int NumLanguages { get; private set; }
    public LanguageData CurrentLanguageData { get { return languageDatas[CurrentLanguageIndex]; } }
    public int CurrentLanguageIndex { get; private set; }

    [System.Serializable]
    public struct LanguageData
    {
        public string code;
        public string name;
        public string sentenceSeperator;
        public Font defaultFont;

        public int maxSubtitleSentenceLength;
        public int maxSubtitleCharsPerLine;
        public float subtitleTimeDivider;
    }

    public List<LanguageData> languageDatas = new List<LanguageData>();

    private Dictionary<int, Dictionary<string, string>> translationDatas = new Dictionary<int, Dictionary<string, string>>();

    /// <summary>
    /// Keys are matched exactly and were stored lowercase, so callers must pass lowercase keys. A
    /// miss logs an error and returns a marker string naming the index and key instead of throwing.
    /// </summary>
    public string GetLocalisedText(string key)
    {
        Dictionary<string, string> specificTransDatas = null;
        string translatedString = null;

        if (translationDatas.TryGetValue(CurrentLanguageIndex, out specificTransDatas))
        {
            if (specificTransDatas.TryGetValue(key, out translatedString))
            {
                return translatedString;
            }
            else
            {
                Debug.LogError("Failed to find localisation key " + key + " in Language Index " + CurrentLanguageIndex);
            }
        }
        else
        {
            Debug.LogError("Failed to find translations for Language Index " + CurrentLanguageIndex);
        }

        return "MISSING TRANSLATION " + CurrentLanguageIndex + " | " + key;
    }

    public string GetCurrentLanguageCode()
    {
        return languageDatas[CurrentLanguageIndex].code;
    }

    public string GetCurrentLanguageFullName()
    {
        return languageDatas[CurrentLanguageIndex].name;
    }

    public void NextLanguage()
    {
        // Wraps around: with 3 languages, index 2 goes to 0.
        CurrentLanguageIndex = (CurrentLanguageIndex + 1) % NumLanguages;
    }

	public void Setup()
	{
		if (localisationFile == null)
		{
			throw new System.NullReferenceException ("Localisation file is null");
		}

        string[] localisationStringArray = localisationFile.text.Split("\n"[0]);
		for (int i = 0; i < localisationStringArray.Length; ++i)
		{
			// We want lowercase keys. No newlines allowed.
			localisationStringArray[i] = localisationStringArray[i].Replace("\r", string.Empty);
		}

        // Only the first header field is read, as the language count; a header starting with 3
        // yields three dictionaries.
        string[] languages = localisationStringArray[0].Split("|"[0]);
        NumLanguages = System.Convert.ToInt32(languages[0]);

        for (int i = 0; i < NumLanguages; ++i)
        {
            // Add throws if Setup runs twice on one instance, because index 0 already exists.
            translationDatas.Add(i, new Dictionary<string, string>());
            // If several entries match, the last wins; if none does, the index stays 0.
            if (languageDatas[i].code == currentLanguageCode)
            {
                CurrentLanguageIndex = i;
            }
        }

        // The last element of the split is skipped, which for a file ending in a newline is the
        // empty remainder; empty lines in between are skipped too.
        for (int i = 1; i < localisationStringArray.Length - 1; ++i)
        {
            if (localisationStringArray[i].Length == 0)
            {
                continue;
            }

            // Each row needs at least NumLanguages+1 fields or indexing throws, and a repeated key
            // throws from Dictionary.Add. With two languages, the row hello|Hi|Salut puts Hi in
            // language 0 and Salut in language 1, both under hello.
            string[] translations = localisationStringArray[i].Split("|"[0]);

            for (int j = 1; j <= NumLanguages; ++j)
            {
                string translation = translations[j];
                // ^n in the file marks a line break in the translated text.
                if (translation.Contains("^n"))
                {
                    translation = translation.Replace("^n", "\n");
                }
                translationDatas[j - 1].Add(translations[0].ToLower(), translation);
            }
        }
    }

    public Font GetDefaultFontForLanguage()
    {
        // Unity's object truth test returns an unassigned or destroyed font as null.
        return languageDatas[CurrentLanguageIndex].defaultFont ? languageDatas[CurrentLanguageIndex].defaultFont : null;
    }
}

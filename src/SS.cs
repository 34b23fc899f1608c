using System.Collections.Generic;

public static class SS
{
    static Dictionary<string, string> currentStrings;
    static AutoDictionary<string, Dictionary<string, string>> allStrings = new AutoDictionary<string, Dictionary<string, string>>();
    static List<string> availableLanguages = new List<string>();
    static HashSet<string> availableLanguagesSet = new HashSet<string>();

    public static void AddStrings(StringFile stringFile, string twoLetterCode)
    {
        if (!availableLanguagesSet.Contains(twoLetterCode))
        {
            availableLanguagesSet.Add(twoLetterCode);
            availableLanguages.Add(twoLetterCode);
        }

        Dictionary<string, string> stringDictionary = allStrings[twoLetterCode];
        foreach (string key in stringFile.Keys)
        {
            stringDictionary[key] = stringFile[key];
        }
    }

    /// <summary>
    /// Updates all models with tags related to language (like food tags)
    /// </summary>
    public static void SetLanguage(string twoLetterCode, bool updateSearchTags)
    {
        currentStrings = allStrings[twoLetterCode];

        if (updateSearchTags)
        {
            Backbone.instance.store.UpdateSearchTags();
        }
    }

    public static string Get(string id)
    {
        try
        {
            return currentStrings[id];
        }
        catch (KeyNotFoundException)
        {
#if UNITY_EDITOR
            UnityEngine.Debug.LogError("String not found for id: " + id.Color("yellow") + " and language code: " + allStrings.firstSource.Color("lightblue"));
#endif
            return id;
        }
    }

    public static string TryGet(string id)
    {
        try
        {
            return currentStrings[id];
        }
        catch (KeyNotFoundException)
        {
            return id;
        }
    }

    public static string GetForLanguage(string id, string languageCode)
    {
        try
        {
            return allStrings[languageCode][id];
        }
        catch (KeyNotFoundException)
        {
            UnityEngine.Debug.LogException(new System.Exception("String not found: {0}".Insert(id)));
            return id;
        }
    }

    public static string Get(string id, params object[] inserts)
    {
        try
        {
            return Get(id).Insert(inserts);
        }
        catch (System.Exception)
        {
            UnityEngine.Debug.LogException(new System.Exception("Format exception, {X} numbers are probably wrong in string: " + id + ", current language: " + GlobalSave.instance.language));
            return string.Empty;
        }
    }

    internal static bool Exists(string v)
    {
        return currentStrings.ContainsKey(v);
    }

    public static List<DropdownData> GetAvailableLanguagesForDropdown()
    {
        var dropdownList = new List<DropdownData>();
        foreach (string availableLanguage in availableLanguages)
        {
            dropdownList.Add(new DropdownData(availableLanguage, GetForLanguage("languageName", availableLanguage), GetForLanguage("font", availableLanguage)));
        }

        return dropdownList;
    }

    public static List<string> GetAvailableLanguages()
    {
        return availableLanguages;
    }

    internal static void Clear()
    {
        allStrings.Clear();
        currentStrings.Clear();
        availableLanguages.Clear();
        availableLanguagesSet.Clear();
    }
}

/*
 * Looks up a public static ConfigIni field by name and returns its value cast to T.
 */
using System.Reflection;

public class ConfigIni
{
 
    public ConfigIni()
    {
    }

    public static T GetGenericSetting<T>(string id)
    {
        return (T)typeof(ConfigIni).GetField(id, BindingFlags.Static | BindingFlags.Public).GetValue(null);
    }
}

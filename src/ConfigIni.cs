using System.Reflection;

public class ConfigIni
{
 
    public ConfigIni()
    {
    }

    public static T GetGenericSetting<T>(string id)
    {
        T result;
        // Only public static fields match, and a missing id makes GetField return null, so
        // GetValue throws.
        result = (T)((object)typeof(ConfigIni).GetField(id, BindingFlags.Static | BindingFlags.Public).GetValue(null));
        return result;
    }
}

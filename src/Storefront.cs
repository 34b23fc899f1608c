/*
 * Base class for a store platform integration. Achievement, stat and language members must be
 * implemented. Cloud file, user id and user name members default to doing nothing and returning
 * null, 0 or an empty string, so a subclass overrides only what its platform supports.
 */
using UnityEngine;

public abstract class Storefront
{
    public abstract bool FailedToInitialise();
    public abstract string GetStorefrontLanguage(); // Returns language as a two letter iso string like "en", "de", "zh", "pt", etcetera.
	public abstract void SetAchievement(string aId);
    public abstract void SetStat(string aId, int v);
    public abstract void ClearAchievement(string aId);
    public abstract void ResetStatsAndAchievements();

    public virtual void WriteAllBytes(string name, byte[] bytes) { }
    public virtual void Delete(string name) { }
    public virtual void Forget(string name) { }
    public virtual void ReadAndWriteToCloud() { }
    /// <summary>
    /// Default for storefronts without cloud storage: the timestamp is 0 and no data is returned.
    /// </summary>
    public virtual byte[] ReadAllBytes(string name, out long timestamp) { timestamp = 0; return null; }
    public virtual ulong GetUserId() { return 0; }
    public virtual string GetUserName() { return string.Empty; }
}

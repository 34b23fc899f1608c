/*
 * Holds at most one storefront: a SteamStorefront created in the constructor and set to null when
 * it reports it failed to initialise. Each call reaches the storefront only after a null check,
 * and otherwise does nothing or returns null, 0 or an empty string, so the game runs without the
 * platform. The file, cloud, user and achievement-check methods catch and log exceptions. The
 * language, achievement and stat setters let exceptions through. Text reads and writes convert to
 * and from UTF-8 and reuse the byte methods.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

public class StorefrontManager
{
	/// <summary>
	/// Counter names pushed by CheckStatAchievements. Each one is read as a key from
	/// GlobalSave.instance.values, and the same name is sent as the stat id.
	/// </summary>
	private static List<string> stats = new List<string>
	{
	    "fully_grown",
        "animals_purchased",
        "guests",
        "trades"
    };
    private Storefront currentStorefront;

    public StorefrontManager()
	{
        currentStorefront = new SteamStorefront();

        // Clearing the field here is what turns every later call into a no-op when Steam is
        // unavailable.
        if (currentStorefront.FailedToInitialise())
            currentStorefront = null;
	}

    public string GetStorefrontLanguage()
    {
        if (currentStorefront != null)
            return currentStorefront.GetStorefrontLanguage();

        return null;
    }

    public void ResetStatsAndAchievements()
    {
        if (currentStorefront != null)
        {
            Debug.Log("Reset all stats and achievements");
            currentStorefront.ResetStatsAndAchievements();
        }
    }

    public void SetAchievement(string aId)
    {
        if (currentStorefront != null)
        {
            Debug.Log("Set achievement " + aId);
            currentStorefront.SetAchievement(aId);
        }
    }

    /// <summary>
    /// Unlike SetAchievement, this does not log, so stat updates stay out of the log.
    /// </summary>
    public void SetStat(string aId, int v)
    {
        if (currentStorefront != null)
            currentStorefront.SetStat(aId, v);
    }

    public void ClearAchievement(string aId)
    {
        if (currentStorefront != null)
        {
            Debug.Log("Clear achievement " + aId);
            currentStorefront.ClearAchievement(aId);
        }
    }

    internal void CheckAllAchievements()
    {
        // Level achievements are checked before stats; each has its own try, so a failure in one
        // still lets the other run.
        CheckLevelAchievements();
        CheckStatAchievements();
    }

    internal void CheckLevelAchievements()
    {
        try
        {
            int playerLev = GlobalSave.instance.campaignProgress["campaign"];
            // Grants every campaign achievement up to the player's level, capped at 10. For
            // example, level 3 sets campaign_1 to campaign_3, and level 12 sets all ten.
            for (int i = 1; i <= 10; i++)
            {
                if (playerLev >= i)
                    SetAchievement("campaign_" + i);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void CheckStatAchievements()
    {
        try
        {
            // One try wraps the whole loop, so an exception on one stat skips the stats after it
            // in the list.
            foreach (string s in stats)
            {
                int v = GlobalSave.instance.values[s];
                SetStat(s, v);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    internal void CheckStat(string s, int v)
    {
        try
        {
            SetStat(s, v);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Contents are encoded as UTF-8 and passed to WriteAllBytes, which does its own null check and
    /// catch.
    /// </summary>
    public virtual void WriteAllText(string name, string contents)
    {
        if (currentStorefront != null)
        {
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();
                WriteAllBytes(name, encoding.GetBytes(contents));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void WriteAllBytes(string name, byte[] bytes)
    {
        if (currentStorefront != null)
        {
            try
            {
                currentStorefront.WriteAllBytes(name, bytes);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }        
        }
    }

    public void DeleteFile(string name)
    {
        if (currentStorefront != null)
        {
            try
            {
                currentStorefront.Delete(name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void ForgetFile(string name)
    {
        if (currentStorefront != null)
        {
            try
            {
                currentStorefront.Forget(name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal void ReadAndWriteToCloud()
    {
        if (currentStorefront != null)
        {
            try
            {
                currentStorefront.ReadAndWriteToCloud();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Both the no-storefront case and a caught exception end with a timestamp of 0 and a null
    /// result.
    /// </summary>
    public byte[] ReadAllBytes(string name, out long timestamp)
    {
        if (currentStorefront != null)
        {
            try
            {
                return currentStorefront.ReadAllBytes(name, out timestamp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        timestamp = 0;
        return null;
    }

    public string ReadAllText(string name, out long timestamp)
    {
        if (currentStorefront != null)
        {
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();
                // Calls this class's ReadAllBytes, which already catches storefront errors; if it
                // returns null, control falls through to the 0 timestamp and null return below.
                byte[] bytes = ReadAllBytes(name, out timestamp);
                if (bytes != null)
                    return encoding.GetString(bytes);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        timestamp = 0;
        return null;
    }

    /// <summary>
    /// Returns 0 both without a storefront and when the call throws.
    /// </summary>
    internal ulong GetStorefrontUserId()
    {
        if (currentStorefront != null)
        {
            try
            {
                return currentStorefront.GetUserId();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }

        return 0;
    }

    internal string GetStorefrontUsername()
    {
        if (currentStorefront != null)
        {
            try
            {
                return currentStorefront.GetUserName();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return String.Empty;
            }
        }

        return String.Empty;
    }
}

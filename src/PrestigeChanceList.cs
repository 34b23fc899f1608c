/*
 * Lists, for one tank, a text row per spec of its hosted animals and aquascaping, with count,
 * name, prestige value and enjoy chance, highest chance first. Rows come from a static pool shared
 * by every list and wait under a spacer on the UI canvas while unused. SetTankObject regroups the
 * hosted objects on each call but rebuilds rows on the render thread only when the ordered Data
 * sequence differs from the last one. Data equality compares spec, count and chance but not value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class PrestigeChanceList : Layout
{
    /// <summary>
    /// Static, so every list shares one pool and one parent; both are made lazily on the first
    /// CreateUI.
    /// </summary>
    static ObjectPool<PrestigeChanceRow> objectPool;
    static Spacer poolParent;

    List<PrestigeChanceRow> rows = new List<PrestigeChanceRow>();
    List<Data> lastOrderedData;

    public PrestigeChanceList() : base() { }

    // =========================================================================
    // Pool management
    // =========================================================================

    static void SetupGlobalPoolIfNeeded()
    {
        if (objectPool == null)
        {
            objectPool = new ObjectPool<PrestigeChanceRow>(CreateObject);
        }

        if (poolParent == null)
        {
            UIKit.uiCanvas.Add<Spacer>(out poolParent).Finish();
        }
    }

    static PrestigeChanceRow CreateObject()
    {
        // The styles are opened in this order and closed in reverse around the row's creation, so
        // pooled rows are styled as window content.
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.Window);
        poolParent.Add<PrestigeChanceRow>(out var newObject).Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();

        return newObject;
    }

    public static void ReturnToPool(PrestigeChanceRow row)
    {
        objectPool.ReturnToPool(row);
        // Reparented so that a returned row leaves the list's layout.
        row.transform.SetParent(poolParent.rectTransform);
    }

    // =========================================================================
    // UI
    // =========================================================================

    public override void CreateUI()
    {
        base.CreateUI();

        SetupGlobalPoolIfNeeded();

        Vertical().DisableChildForceExpandHeight().Padding(0f, 0f, 5f, 15f);
    }

    public void SetTankObject(ObjectData cachedObject)
    {
        var dict = new AutoDictionary<ObjectSpec, Data>();

        foreach (var o in cachedObject.hosting.GetObjectsHostedOnMe())
        {
            if (o.animal == null && o.aquascaping == null)
                continue;

            var spec = o.GetSpec();
            dict[spec].Add(o);
        }

        // First, order by chance.
        var orderedData = dict.Values.OrderBy(d => -d.chance).ToList();

        // Example: if only a spec's prestige value changes while counts and chances stay the same,
        // the sequences compare equal and nothing is rebuilt.
        if (lastOrderedData == null || !orderedData.SequenceEqual(lastOrderedData))
        {
            lastOrderedData = orderedData;

            RenderThread.Do(() =>
            {
                // Rows go back to the pool before the list is cleared, so they are reused rather
                // than lost.
                ReturnAllToPool();
                rows.Clear();

                if (orderedData.Count > 0)
                {
                    foreach (var data in orderedData)
                    {
                        var newRow = objectPool.GetInstance();
                        newRow.SetData(data);

                        newRow.rectTransform.SetParent(rectTransform);

                        rows.Add(newRow);
                    }
                }
                else
                {
                    // With nothing hosted, one pooled row shows a message instead.
                    var newRow = objectPool.GetInstance();
                    newRow.Text(SS.Get("thereIsNothingInThisTankYet"));

                    newRow.rectTransform.SetParent(rectTransform);

                    rows.Add(newRow);
                }
            });
        }
    }

    void ReturnAllToPool()
    {
        foreach (var row in rows)
        {
            ReturnToPool(row);
        }
    }

}

public class PrestigeChanceRow : TextWrapper
{
    Data lastData;

    public PrestigeChanceRow() : base() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Margin(2f, 2f, 5f, 5f);
    }

    public void SetData(Data d)
    {
        // The same Data instance is skipped; a rebuilt list makes new Data objects, so its rows
        // are refreshed.
        if (ReferenceEquals(lastData, d))
            return;

        lastData = d;

        Text(SS.Get("prestigeChanceRow", d.howMany, SS.Get(d.spec.id).Truncate(16), d.value, d.chance));
    }
}

public class Data
{
    public ObjectSpec spec;
    public int howMany;
    public int chance;
    public int value;

    public Data() { }

    public void Add(ObjectData o)
    {
        // In SetTankObject every object added to one Data has the same spec, so this rewrites an
        // equal value; value keeps the highest prestige seen.
        spec = o.GetSpec();
        howMany++;

        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (animalStats != null)
        {
            var prestige = animalStats.prestige;
            if (prestige != null)
            {
                value = Mathf.Max(value, prestige.value);
            }
        }

        // The first non-zero chance is kept: objects returning 0, then 30, then 50 give 30.
        if (chance == 0)
        {
            chance = o.Get<int>(Events.PrestigeEnjoyChance);
        }
    }

    public override bool Equals(object other)
    {
        Data otherData = other as Data;
        if (otherData == null)
            return false;

        return spec == otherData.spec && howMany == otherData.howMany && chance == otherData.chance;
    }

    public override int GetHashCode()
    {
        return (spec == null ? 0 : spec.id.GetHashCode()) + (howMany * 3739) + (chance * 1098353);
    }

    public static bool operator ==(Data one, Data two)
    {
        // The cast to object avoids calling this operator again; object.Equals then returns true
        // only when both are null.
        if ((object)one == null || (object)two == null)
            return Equals(one, two);

        return one.Equals(two);
    }

    public static bool operator !=(Data one, Data two)
    {
        return !(one == two);
    }
}

/*
 * Holds a tank's data-driven settings and derives its volume from the spec map. PostLoad computes
 * the volume, and the handlers registered in Load expose stickers, access height, tile hiding and
 * a context line to spec queries. CreateData gives each object of this spec a TankData, which
 * reads these values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class TankSpec : AbstractObjectSpec
{
    public float volumePerTile;
    public bool sunken;
    public int accessHeight;
    public bool isKreisel;
    public bool isRounded;
    public int subtractVolumeXM;
    public int subtractVolumeXN;
    public bool isNoSceneryOK;

    /// <summary>
    /// Derived in PostLoad from the map and left out of JSON.
    /// </summary>
    [JsonIgnore]
    public int volume;
    /// <summary>
    /// Volume of the largest size in this spec's multisize family, computed once by GetStickers; it
    /// stays 0 when the spec has no multisize.
    /// </summary>
    private int maxVolume;
    private bool checkedMaxVolume;
    
    private ObjectSpec spec;
                        
    public TankSpec() { }

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet(this, EventsSpec.GetStickers, GetStickers);
        spec.RegisterGet(this, EventsSpec.IsTileHider, IsTileHider);
        spec.RegisterGet(this, EventsSpec.GetAccessHeight, GetAccessHeight);
        spec.RegisterGet(this, EventsSpec.GetContext, GetContext);

        // GetStickers reads the multisize family through this stored spec, so Load must run first.
        this.spec = spec;
    }

    public override void UpdateSearchTags(ObjectSpec spec)
    {
        if (IsDeep())
        {
            spec.AddSearchTag(SS.Get("deepTank"));
        }
        if (isKreisel)
        {
            spec.AddSearchTag(SS.Get("kreiselTank"));
        }
        if (isRounded)
        {
            spec.AddSearchTag(SS.Get("roundedTank"));
        }
    }

    public override void PostLoad(ObjectSpec spec)
    {
        // The volume is ceil(number of 'x' cells × volumePerTile), minus subtractVolumeXM × M and
        // subtractVolumeXN × N taken from the spec id. For example, 6 cells at 2.5 per tile with
        // subtractVolumeXM 1, M 3 and no N term give 15 − 3 = 12.
        volume = Mathf.CeilToInt(spec.map.GetCoords(0, 'x').Count * volumePerTile) - subtractVolumeXM * MultisizeSpec.GetMFromId(spec.id) - subtractVolumeXN * MultisizeSpec.GetNFromId(spec.id);
    }

    public override void CreateData(ObjectData o)
    {
        if (o.tank == null)
            o.tank = new TankData();
    }

    private List<StickerData> GetStickers(Model m)
    {
        if (!checkedMaxVolume)
        {
            if (spec.multisize != null)
            {
                ObjectSpec maxspec = spec.multisize.GetMaxSpec();
                maxVolume = Mathf.CeilToInt(maxspec.map.GetCoords(0, 'x').Count * volumePerTile) - subtractVolumeXM * MultisizeSpec.GetMFromId(maxspec.id) - subtractVolumeXN * MultisizeSpec.GetNFromId(maxspec.id);
            }
            checkedMaxVolume = true;
        }

        var stickers = new List<StickerData>();
        // Shows a range such as "12-30" when the family's largest volume differs; otherwise shows
        // the single volume.
        if (maxVolume != 0 && maxVolume != volume)
        {
            stickers.Add(new StickerData("volume", volume + "-" + maxVolume, SS.Get("volumeSticker"), 10, false));
        }
        else
        {
            stickers.Add(new StickerData("volume", volume, SS.Get("volumeSticker"), 10));
        }
        if (IsDeep()) {
            stickers.Add(new StickerData("midwater", null, SS.Get("deepTankSticker"), 11, false));
        }
        if (isKreisel) {
            stickers.Add(new StickerData("needsKreisel", null, SS.Get("kreiselTankSticker"), 12, false));
        }
        if (isRounded) {
            stickers.Add(new StickerData("needsRounded", null, SS.Get("roundedTankSticker"), 13, false));
        }
        return stickers;
    }

    private bool IsTileHider()
    {
        return sunken;
    }

    public int GetAccessHeight()
    {
        return accessHeight;
    }

    private string GetContext()
    {
        return "  - <sprite name=\"volume\"> " + volume;
    }

    /// <summary>
    /// A tank is deep when it has an access height above 0 or is sunken.
    /// </summary>
    public bool IsDeep()
    {
        return GetAccessHeight() > 0 || sunken;
    }
}

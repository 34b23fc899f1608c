/*
 * Runs an automatic feeder placed on a host. It holds a chosen food type and a count of contents,
 * feeds the animals hosted on the same host, and is refilled at a cost. Feeding is tried when the
 * host changes, after a repair, on a new day and right after the first food choice, while
 * refilling happens after home time. SetFoodType is where food is chosen, and the spec decides
 * which items may be loaded and sets the capacity multiplier.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutofeederData : ObjectDataChild
{   private AutofeederSpec spec;
    /// <summary>
    /// True from creation until the first food type is chosen; that first choice refills and feeds
    /// at once, and while it stays true the sell factor is 1.
    /// </summary>
    public bool nextRefillInstant = false;
    public string foodType;
    public int contents;

    public AutofeederData()
    {
    }

    public override void RegisterCallbacks()
    {   o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.HostUpdated, HostUpdated);
        o.RegisterDo(this, Events.JustFixed, JustFixed);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.PostHomeTime, PostHomeTime);
        o.RegisterDo(this, Events.PostNewDay, PostNewDay);
        o.RegisterGet(this, Events.GetSellFactor, GetSellFactor);
        o.RegisterGet(this, Events.GetBubbleAddHeight, GetBubbleAddHeight);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        this.spec = o.GetSpec().autofeeder;
    }

    private void Create()
    {   nextRefillInstant = true;
    }

    private void HostUpdated()
    {   TryFeed();
    }

    private void JustFixed()
    {   TryFeed();
    }

    /// <summary>
    /// A saved food type that the spec no longer allows is dropped.
    /// </summary>
    private void PostLoad()
    {   if (!CanHaveItem(foodType))
        {   foodType = null;
        }
    }

    private void PostHomeTime()
    {   Refill();
    }

    private void PostNewDay()
    {   TryFeed();
    }

    /// <summary>
    /// Does nothing without a food type, with empty contents, without a host or while broken down.
    /// </summary>
    void TryFeed()
    {   if (foodType != null && contents != 0 && o.hosting.hostObject != null && !o.Get<bool>(Events.IsBrokenDown))
        {   int numFed = 0;
            List<ObjectData> scavengers = new List<ObjectData>();   //fish who eat any food when they're hungry
            bool atLeastOneWantedFeeding = true;    //whether could have given food to anyone but they had skills that overruled
            foreach (ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
            {   if (child.animal != null)
                {   if (foodType == "supplement")
                    {   if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement == 0)
                        {   if (child.animal.GetSkillNumber() > 0)
                            {   atLeastOneWantedFeeding = false;
                                // Animals with a feeding skill are skipped in both branches, and
                                // skipping one clears atLeastOneWantedFeeding so the host's task
                                // stays open.
                                continue;
                            }
                            // Each supplement costs 1; once contents run out the loop stops and
                            // the task is not marked done.
                            if (contents < 1)
                            {   contents = 0;
                                atLeastOneWantedFeeding = false;
                                break;
                            }
                            child.animal.SetFedSupplement();
                            contents -= 1;
                        }                        
                    }
                    else if (!child.animal.fed)
                    {   if (child.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null)
                        {   scavengers.Add(child);
                        }
                        else if (child.animal.GetFoodType() == foodType)
                        {   if (child.animal.GetSkillNumber() > 0)
                            {   atLeastOneWantedFeeding = false;
                                continue;
                            }
                            int cost = child.animal.GetFoodAmount();
                            // Short contents feed partly and stop, e.g. contents 10 and three fish
                            // costing 4 each: two are fed fully, the third gets SetFed(2),
                            // contents becomes 0 and the task stays open.
                            if (contents < cost)
                            {   child.animal.SetFed(contents);
                                contents = 0;
                                atLeastOneWantedFeeding = false;
                                break;
                            }
                            child.animal.SetFed(cost);
                            child.Do(Events.FeedAtLocation);
                            contents -= cost;
                            numFed++;
                        }
                    }
                }
            }
            // Scavengers collected in the loop get their full amount without taking from contents,
            // and only when at least one animal was fed in full.
            if (numFed > 0)
            {   foreach (ObjectData scavenger in scavengers)
                {   scavenger.animal.SetFed(scavenger.animal.GetFoodAmount());
                }
            }
            if (atLeastOneWantedFeeding)
            {   o.model.tasking.MarkTaskComplete(o.hosting.hostObject, AnimalData.GetFoodTask(foodType));
            }
        }
    }

    List<StickerData> GetStickers()
    {   List<StickerData> stickers = new List<StickerData>();
        if (foodType != null)
        {   ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[foodType];
            stickers.Add(GetSticker(itemSpec));
        }
        // This sticker is always added; the supplement one only when the spec refuses supplement.
        stickers.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20));
        if (!CanHaveItem("supplement"))
        {   stickers.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21));
        }
        return stickers;
    }

    StickerData GetSticker(ObjectSpec itemSpec)
    {   int capacity = GetCapacity(itemSpec);
        return StickerData.Model("{0}/{1}".Insert(contents, capacity), SS.Get("itemBoxManualRefillSticker", new object[] { capacity, SS.Get(itemSpec.id), SS.Get(itemSpec.id) }), itemSpec.id, 1);
    }

    public void SetFoodType(string type)
    {   if (foodType != type)
        {   o.model.tasking.RemoveAllTasksAssociatedWithObject(o);

            // A chosen "nothing" clears the type; the second comparison is needed because mapping
            // it to null can make it equal to the current type.
            if (type == "nothing")
            {   type = null;
            }
            //Set the food type, update the visual, and refill if required.
            if (foodType != type)
            {   foodType = type;
                // The visual object is read here and captured, so the render thread updates the
                // one that was current when the change was made.
                VisualObject cachedVO = o.GetVisualObject();
                RenderThread.Do(() => UpdateVisuals(cachedVO));
            }
            // Only the first choice after creation refills and feeds at once; any later change
            // sets contents to 0, leaving the feeder empty until the next PostHomeTime refill.
            if (nextRefillInstant)
            {   Refill();
                TryFeed();
                nextRefillInstant = false;
            }
            else
            {   contents = 0;
            }
        }
    }

    void Refill()
    {   if (foodType != null)
        {   ObjectSpec foodSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[foodType];
            // Tops up to capacity and charges only for what is added, e.g. pack 10 with multiplier
            // 1.5 gives capacity 15; contents 6 add 9, and a fractional cost of 2.4 charges
            // RoundToInt(-21.6) = -22.
            int refillAmount = GetCapacity(foodSpec) - contents;
            contents += refillAmount;
            o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(foodSpec) * refillAmount), o.Get<Vector3>(Events.GetPosition), foodSpec.item.resourceType);
        }
    }

    int GetCapacity(ObjectSpec itemSpec)
    {   return Mathf.RoundToInt(itemSpec.item.howManyInPack * spec.capacityMultiplier);
    }

    /// <summary>
    /// 1 while no food has been chosen yet, 0.5 when broken down, otherwise 0.75.
    /// </summary>
    float GetSellFactor()
    {   return nextRefillInstant ? 1 : o.Get<bool>(Events.IsBrokenDown) ? 0.5f : 0.75f;
    }

    float GetBubbleAddHeight()
    {   return -0.6f;
    }

    void EditVisualObject(VisualObject vo)
    {   UpdateVisuals(vo);
    }

    void UpdateVisuals(VisualObject vo)
    {   if (vo != null)
        {   vo.SetDynamicProperties(0, null, foodType == null ? null : "88_auto_feeder_" + foodType);
        }
    }

    internal bool CanHaveItem(string item)
    {   return spec.CanHaveItem(item);
    }
}

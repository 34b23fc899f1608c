/*
 * Shows a low-need bubble for each guest moodlet whose value has dropped below zero. The moodlet
 * values are copied on the calling thread, and only that copy is read in the render-thread loop,
 * which adds or removes one bubble per moodlet key.
 */
using System.Collections.Generic;

namespace InfoBubbleComponents
{
    public class Guest : AbstractInfoBubbleComponent
    {
        public Guest(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(
            infoBubbleByKey, manager)
        {
        }

        public override void EvaluateRequiredBubbles(ObjectData cachedObject)
        {
            var moodlets = cachedObject.guest.moodlets.CloneDictionary();
            RenderThread.Do(() =>
            {
                foreach (var moodletType in moodlets.Keys)
                {
                    var threshold = 0;
                    // The fun moodlet is skipped entirely, so this loop never adds or removes a
                    // bubble for it.
                    if (moodletType == GuestData.Moodlet.fun) continue;
                    var moodlet = GuestData.nameByMoodlet[moodletType];
                    // A value of 0 or more, or the needs-off switch, removes the bubble; for
                    // example, a value of -5 adds one unless that key already exists.
                    if (moodlets[moodletType] >= threshold ||
                        SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.needsAlwaysOff)
                        manager.RemoveType(moodlet);
                    else if (!infoBubbleByKey.ContainsKey(moodlet))
                        AddItem(moodlet);
                }
            });
        }

        void AddItem(string moodlet)
        {
            infoBubbleByKey[moodlet] = manager.GetInfoBubble(moodlet, bubble: false)
                                              .SetGetIcon(objectData => "low_" + moodlet)
                                              .SetGetTooltip(objectData => SS.Get(moodlet + "_tooltip"))
                                              .SetGetShowBackground(() => false);
        }

        public static string specName = "guest";
    }
}

/*
 * Shows an "empty" warning bubble for each item type an item box has run out of. The contents are
 * copied first, and the render-thread loop works only on that copy, keying each bubble by item
 * name.
 */
using System.Collections.Generic;

namespace InfoBubbleComponents
{
    public class ItemBox : AbstractInfoBubbleComponent
    {
        public ItemBox(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(
            infoBubbleByKey, manager)
        {
        }

        public override void EvaluateRequiredBubbles(ObjectData cachedObject)
        {
            var contents = cachedObject.itemBox.CloneContents();
            // When the spec names a refill item, nothing is queued at all, so bubbles already
            // present are neither added nor removed.
            var showLowItemBubbles = cachedObject.GetSpec().itemBox.refillItem == null;
            if (showLowItemBubbles)
            {
                RenderThread.Do(() =>
                {
                    foreach (var item in contents.Keys)
                        if (SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff ||
                            contents[item] > 0 ||
                            !ToolIsNoTool())
                            manager.RemoveType(item);
                        else if (!infoBubbleByKey.ContainsKey(item))
                            AddItem(item);
                });
            }
        }

        void AddItem(string item)
        {
            infoBubbleByKey[item] = manager.GetInfoBubble(item, bubble: true)
                                           .SetGetIcon(objectData => "empty")
                                           .SetGetTooltip(objectData =>
                                               objectData.HasTag("foodDispenser")
                                                   ? SS.Get("emptyTooltipFoodDispenser")
                                                   : SS.Get("emptyTooltip"));
        }

        static bool ToolIsNoTool()
        {
            return SingletonPrefab<Backbone>.instance.control.currentTool == NoTool.instance;
        }

        public static string specName = "itemBox";
    }
}

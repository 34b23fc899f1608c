/*
 * Decides whether an object gets an inaccessibility warning bubble. The coordinate checks run on
 * the calling thread, and the add-or-remove decision runs later in a render-thread closure. The
 * bubble is dropped when any coordinate is reachable or warnings are switched off; otherwise it is
 * added once, with an icon and tooltip fixed by a flag captured when it is made.
 */
using System;
using System.Collections.Generic;

namespace InfoBubbleComponents
{
    public class Accessible : AbstractInfoBubbleComponent
    {
        public Accessible(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(
            infoBubbleByKey, manager)
        {
        }

        public override void EvaluateRequiredBubbles(ObjectData cachedObject)
        {
            // True only when coordinates come back with the second argument false and the object's
            // access height is above zero; it selects the platform icon and tooltip instead of the
            // plain one.
            var accessibleIgnoreHeight = cachedObject.map.GetAccessibleCoords('c', false).Count > 0
                                         && cachedObject.Get<int>(Events.GetAccessHeight) > 0;
            var accessible = cachedObject.map.GetAccessibleCoords('c').Count > 0;
            RenderThread.Do(() =>
            {
                if (accessible ||
                    SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff)
                    manager.RemoveType(Type.Accessible);
                else if (!infoBubbleByKey.ContainsKey(Type.Accessible))
                    AddAccessible(accessibleIgnoreHeight);
            });
        }

        void AddAccessible(bool accessibleIgnoreHeight)
        {
            infoBubbleByKey[Type.Accessible] =
                manager.GetInfoBubble(Type.Accessible, bubble: true)
                       .SetGetIcon(objectData => accessibleIgnoreHeight ? "needs_platform" : "inaccessible2")
                       .SetGetTooltip(objectData =>
                           SS.Get("inaccessible" + (accessibleIgnoreHeight ? "Platform" : string.Empty)));
        }

        public static string specName = "immobile";
    }
}

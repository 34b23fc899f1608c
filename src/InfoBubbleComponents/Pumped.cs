/*
 * Shows a "not connected" bubble on a pump with no connected UIDs. The count is read on the
 * calling thread. The render-thread closure adds the bubble when it is missing, and removes it
 * with a 0.05 second fade once the pump is connected or the pipe connector tool is active.
 * Clicking the bubble starts that tool from this object.
 */
using System;
using System.Collections.Generic;

namespace InfoBubbleComponents
{
    public class Pumped : AbstractInfoBubbleComponent
    {
        public Pumped(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
        {
        }

        public override void EvaluateRequiredBubbles(ObjectData cachedObject)
        {
            var disconnected = cachedObject.pump.connectedToUID.Count == 0;
            RenderThread.Do(() =>
            {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != PipeConnectorTool.instance
                    && disconnected)
                {
                    if (!infoBubbleByKey.ContainsKey(Type.Disconnected)) AddDisconnected();
                }
                else
                    manager.RemoveType(Type.Disconnected, 0.05f);
            });
        }

        void AddDisconnected()
        {
            infoBubbleByKey[Type.Disconnected] =
                manager.GetInfoBubble(Type.Disconnected, bubble: true)
                       .SetGetIcon(objectData => "pipeEnd")
                       .SetGetTooltip(objectData => SS.Get("notConnected"))
                       .SetOnClick(objectData =>
                       {
                           // The start object is set before the tool is switched; once the tool is
                           // active, the next evaluation removes this bubble.
                           PipeConnectorTool.instance.SetStartObjectAndTool(objectData, NoTool.instance);
                           SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
                       });
        }

        public static string specName = "pump";
    }
}

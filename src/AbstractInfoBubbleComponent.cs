/*
 * Abstract base holding a keyed bubble dictionary and manager; subclasses decide which bubbles an
 * object needs.
 */
using System.Collections.Generic;
public abstract class AbstractInfoBubbleComponent {
    public Dictionary<string, InfoBubble> infoBubbleByKey;
    public ObjectInfoBubbleManager manager;

    public AbstractInfoBubbleComponent(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) {
        // Keeps the caller's dictionary reference, not a copy.
        this.infoBubbleByKey = infoBubbleByKey;
        this.manager = manager;
    }
    public abstract void EvaluateRequiredBubbles(ObjectData cachedObject);    
}

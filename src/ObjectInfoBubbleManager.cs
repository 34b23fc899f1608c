/*
 * Holds one object's bubbles, keyed by string, along with the components that decide which keys
 * should exist. Assign builds the component list from the object's specs. Each UpdateValues call
 * lets every component evaluate on the model thread, then refreshes all current bubbles on the
 * render thread. Components add to and remove from the shared dictionary directly, going through
 * GetInfoBubble and RemoveType here.
 */
using System.Collections.Generic;
using InfoBubbleComponents;

public class ObjectInfoBubbleManager
{
    List<AbstractInfoBubbleComponent> components;
    Dictionary<string, InfoBubble> infoBubbleByKey = new Dictionary<string, InfoBubble>();
    InfoBubbleManager manager;
    ObjectData o;

    /// <summary>
    /// These checks are not all the same as in Assign: guests ignore showGuestMoodlets here, and
    /// the Accessible spec uses CanBeInaccessible, so a manager can end up with fewer components
    /// than this test suggests.
    /// </summary>
    internal static bool RequiresManager(ObjectData potentialObject)
    {
        var requiresUI = false;
        requiresUI = requiresUI || potentialObject.HasSpec(Tank.specName);
        requiresUI = requiresUI || potentialObject.HasSpec(Pumped.specName);
        requiresUI = requiresUI || potentialObject.HasSpec(ItemBox.specName) &&
                     !potentialObject.GetSpec().itemBox.IsNonConsumable();
        requiresUI = requiresUI ||
                     potentialObject.HasSpec(Guest.specName);
        requiresUI = requiresUI || potentialObject.HasSpec(Accessible.specName) &&
                     potentialObject.GetSpec().map.CanBeInaccessible();
        return requiresUI;
    }


    public void Assign(ObjectData o, InfoBubbleManager manager)
    {
        this.o = o;
        this.manager = manager;
        components = new List<AbstractInfoBubbleComponent>();

        if (o.HasSpec(Tank.specName))
            components.Add(new Tank(infoBubbleByKey, this));
        if (o.HasSpec(Pumped.specName))
            components.Add(new Pumped(infoBubbleByKey, this));
        if (o.HasSpec(ItemBox.specName) && !o.GetSpec().itemBox.IsNonConsumable())
            components.Add(new ItemBox(infoBubbleByKey, this));
        if (o.HasSpec(Guest.specName) && SingletonPrefab<Backbone>.instance.store.parameters.showGuestMoodlets)
            components.Add(new Guest(infoBubbleByKey, this));
        if (o.HasSpec(Accessible.specName) &&
            o.GetSpec().map.HasAtLeastOne('c'))
            components.Add(new Accessible(infoBubbleByKey, this));
    }

    public void Unassign()
    {
        // Each bubble is faded out and pooled by the owner before the dictionary is cleared;
        // afterwards the manager has no components and evaluates nothing.
        foreach (var ib in infoBubbleByKey.Values) manager.Return(ib);
        infoBubbleByKey.Clear();
        components.Clear();
    }

    public void UpdateValues()
    {
        ModelThread.Do(() =>
        {
            // Dead objects, and objects not assigned to the game UI, are skipped without touching
            // any bubble.
            if (!o.isAlive || !o.assignedToGameUI) return;

            foreach (var component in components)
                component.EvaluateRequiredBubbles(o);

            // This refresh is queued after whatever render-thread work the components queued
            // during their evaluation.
            RenderThread.Do(() =>
            {
                foreach (var ib in infoBubbleByKey.Values) ib.UpdateValues(o);
            });
        });
    }

    internal InfoBubble GetInfoBubble(string name, bool bubble = true, float scale = 1f)
    {
        var infoBubble = manager.GetInfoBubble(o, bubble, scale);
        infoBubble.name = name;
        return infoBubble;
    }

    public void RemoveType(string type, float fadeDuration = 0.3f)
    {
        if (infoBubbleByKey == null) return;
        InfoBubble ib;
        if (infoBubbleByKey.TryGetValue(type, out ib))
        {
            manager.Return(ib, fadeDuration);
            infoBubbleByKey.Remove(type);
        }
    }

    internal void SetBubblesInteractable(bool value)
    {
        foreach (var item in infoBubbleByKey.Values) item.SetInteractable(value);
    }
}

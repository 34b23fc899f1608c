using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The VisualObjects of one spec, kept for reuse under the game scene. A returned object is
/// deactivated and taken out of its VO collection; a reused one is active again and rejoins it
/// (FBXData reassigns pooled objects to the scene without activating them), and the caller
/// places it.
/// </summary>
public class MonoPool
{
    private readonly ObjectSpec spec;
    private readonly Stack<VisualObject> pool = new Stack<VisualObject>();

    public MonoPool(ObjectSpec spec)
    {
        this.spec = spec;
    }

    public VisualObject GetInstance()
    {
        while (pool.Count > 0)
        {
            VisualObject pooled = pool.Pop();
            // Objects destroyed while pooled (e.g. by GameScene.Clear) are skipped.
            if (pooled != null)
            {
                pooled.gameObject.SetActive(true);
                pooled.PulledFromMonoPoolForReuse();
                return pooled;
            }
        }
        GameObject go = new GameObject(spec.id);
        go.transform.SetParent(SingletonPrefab<Backbone>.instance.gameScene.transform, false);
        VisualObject vo = go.AddComponent<VisualObject>();
        // World objects use the Standard material set; ModelWrapper builds its UI ones the same way.
        if (spec.fbx != null)
        {
            vo.AssignFBXModel(spec, ZalsaRix.Fbx.Geometry.Standard, false);
        }
        else
        {
            vo.AssignPrefabModel(spec);
        }
        return vo;
    }

    public void ReturnToPool(VisualObject vo)
    {
        if (vo.voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.RemoveVO(vo);
        }
        vo.gameObject.SetActive(false);
        pool.Push(vo);
    }
}

using UnityEngine;

/// <summary>
/// A floating world-space text ("+5") pooled by FloatTextManager; its AudioSource plays the
/// bubble's sound from where the text appears.
/// </summary>
public class FloatText : TextWrapper
{
    public AudioSource audioSource;

    public override void CreateUI()
    {
        base.CreateUI();
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1;
    }
}

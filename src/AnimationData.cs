/// <summary>
/// Settings for one animation, built with chained setters starting from Create.
/// </summary>
public class AnimationData
{
    public string id;
    public string fbxAnimationId;
    public float speed;
    public int cycles;
    public bool isMovementAnimation;
    public bool forwardAndReverse;
    public int period;

    public bool useBlendedTime; // uses the blend value to determine animation percent
    public float pause; // pauses this many milliseconds after each cycle
    public float pauseAtBeg;
    public string returnTo; // animates back to this state before changing states
    public float[] randomPauseOnCycle; // pause chosen at random between two values to pause after each cycle
    public float[] randomPauseAtBeg; // pause chosen at random between two values to pause after each cycle, before first cycle

    public string blendId; // used with blend for manual control over blends
    public string blendFbxId;
    public float blend; // used with blendId for manual control over blends (not used with update to update blending) (always animateTo blendId)
    public float blendAnimationSpeed; // used with blend for manual control over blends

    public float blendMagnitude; // used with blendId for values from -1 to 1, blendAnimationSpeed is the time for changing -1 to 1 and back to zero

    public bool ignorePause;
    public bool firstFrame;

    AnimationData(string id)
    {
        this.id = id;
        // By default the animation id also serves as the model's animation id.
        this.fbxAnimationId = id;
        this.speed = 1.0f;
        // Zero cycles is the default.
        this.cycles = 0;
        this.isMovementAnimation = false;
    }

    public static AnimationData Create(string id)
    {
        return new AnimationData(id);
    }

    public AnimationData Speed(float speed)
    {
        this.speed = speed;
        return this;
    }

    public AnimationData Cycles(int cycles)
    {
        this.cycles = cycles;
        return this;
    }

    public AnimationData ReturnTo(string returnTo)
    {
        this.returnTo = returnTo;
        return this;
    }

    public AnimationData IsMovement()
    {
        this.isMovementAnimation = true;
        return this;
    }

    public AnimationData ForwardAndReverse()
    {
        this.forwardAndReverse = true;
        return this;
    }

    internal AnimationData Period(int period)
    {
        this.period = period;
        return this;
    }

    internal AnimationData ManualBlend(string toAnimation, float blend, float blendAnimationSpeed = 1f)
    {
        blendId = toAnimation;
        this.blend = blend;
        this.blendAnimationSpeed = blendAnimationSpeed;
        return this;
    }

    internal AnimationData UseBlendedTime()
    {
        useBlendedTime = true;
        return this;
    }

    /// <summary>
    /// Sets blendMagnitude, not blend; the ManualBlend path uses blend instead.
    /// </summary>
    internal AnimationData BlendInOut(string id, float mag, float blendAnimationSpeed)
    {
        this.blendId = id;
        this.blendMagnitude = mag;
        this.blendAnimationSpeed = blendAnimationSpeed;
        return this;
    }

    internal AnimationData IgnorePause()
    {
        this.ignorePause = true;
        return this;
    }

    internal AnimationData FirstFrame()
    {
        this.firstFrame = true;
        return this;
    }

    internal AnimationData PauseOnCycle(float v)
    {
        this.pause = v;
        return this;
    }

    internal AnimationData PauseAtBeg(float v)
    {
        this.pauseAtBeg = v;
        return this;
    }

    internal AnimationData RandomPauseAtBeg(float v, float v2)
    {
        this.randomPauseAtBeg = new float[] { v, v2 };
        return this;
    }

    internal AnimationData RandomPauseOnCycle(float v, float v2)
    {
        this.randomPauseOnCycle = new float[] { v, v2 };
        return this;
    }
}

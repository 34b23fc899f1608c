/// <summary>
/// Plain float structs that mirror Unity's Vector3 and Vector2 field by field. Implicit conversions
/// in both directions let them be stored or serialized as these structs and passed straight to code
/// that expects Unity vectors.
/// </summary>
public struct SerializableVector3
{
  public float x;
  public float y;
  public float z;

  public SerializableVector3(float x, float y, float z)
  {
    this.x = x;
    this.y = y;
    this.z = z;
  }

  public static implicit operator UnityEngine.Vector3(SerializableVector3 rValue)
  {
    return new UnityEngine.Vector3(rValue.x, rValue.y, rValue.z);
  }

  public static implicit operator SerializableVector3(UnityEngine.Vector3 rValue)
  {
    return new SerializableVector3(rValue.x, rValue.y, rValue.z);
  }

  public override string ToString()
  {
    // Converting to the Unity type first gives the same text format as Unity's own vectors.
    return ((UnityEngine.Vector3)this).ToString();
  }
}

/// <summary>
/// Same pattern as above, for two components.
/// </summary>
public struct SerializableVector2
{
  public float x;
  public float y;

  public SerializableVector2(float x, float y)
  {
    this.x = x;
    this.y = y;
  }

  public static implicit operator UnityEngine.Vector2(SerializableVector2 rValue)
  {
    return new UnityEngine.Vector2(rValue.x, rValue.y);
  }

  public static implicit operator SerializableVector2(UnityEngine.Vector2 rValue)
  {
    return new SerializableVector2(rValue.x, rValue.y);
  }

  public override string ToString()
  {
    return ((UnityEngine.Vector2)this).ToString();
  }
}

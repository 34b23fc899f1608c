public class Colonies
{
    //arrays per sample
    public string[] meshNames;
    /// <summary>
    /// One row per meshNames entry; rows can differ in length.
    /// </summary>
    public float[][] positions;

    public bool doColoniesForSpecModel;
}

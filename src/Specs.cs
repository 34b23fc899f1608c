/// <summary>
/// Component names, as ObjectSpec.HasSpec and Model.GetObjectsByHasSpec take them: each is the name of
/// the component field of ObjectSpec and ObjectData (and its key in the data files).
/// </summary>
public static class Specs
{
    public const string guest = "guest";
    public const string dropaway = "dropaway";
}

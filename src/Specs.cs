/// <summary>
/// Component names, as ObjectSpec.HasSpec and Model.GetObjectsByHasSpec take them: each is the name of
/// the component field of ObjectSpec and ObjectData (and its key in the data files).
/// </summary>
public static class Specs
{
    public const string map = "map";
    public const string hosting = "hosting";
    public const string floor = "floor";
    public const string wall = "wall";
    public const string immobile = "immobile";
    public const string contained = "contained";
    public const string container = "container";
    public const string prefab = "prefab";
    public const string fbx = "fbx";
    public const string taskfinder = "taskfinder";
    public const string creator = "creator";
    public const string destroyer = "destroyer";
    public const string chemistry = "chemistry";
    public const string tank = "tank";
    public const string animal = "animal";
    public const string attraction = "attraction";
    public const string guest = "guest";
    public const string menu = "menu";
    public const string entrance = "entrance";
    public const string dropaway = "dropaway";
    public const string aquascaping = "aquascaping";
    public const string staff = "staff";
    public const string itemBox = "itemBox";
    public const string door = "door";
    public const string unlockable = "unlockable";
    public const string bar = "bar";
    public const string sound = "sound";
    public const string item = "item";
    public const string pointGenerator = "pointGenerator";
    public const string seat = "seat";
    public const string vendingMachine = "vendingMachine";
    public const string multisize = "multisize";
    public const string walkInside = "walkInside";
    public const string pump = "pump";
    public const string partition = "partition";
    public const string paintable = "paintable";
    public const string paint = "paint";
    public const string platform = "platform";
    public const string sectorMapInfluencer = "sectorMapInfluencer";
    public const string free = "free";
    public const string rubbish = "rubbish";
    public const string bin = "bin";
    public const string cornerMounted = "cornerMounted";
    public const string uglyEquipment = "uglyEquipment";
    public const string needsCleaning = "needsCleaning";
    public const string podium = "podium";
    public const string autofeeder = "autofeeder";
    public const string breakdown = "breakdown";
}

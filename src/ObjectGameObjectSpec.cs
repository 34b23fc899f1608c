/// <summary>
/// Shared names for object specs; skill holds the staff skill names that tasks and costs key by.
/// </summary>
public static class ObjectGameObjectSpec
{
    public static class skill
    {
        public const string feeding = "feeding";
        public const string fixing = "fixing";
        public const string talking = "talking";
        public const string cleaning = "cleaning";
        public const string giftShop = "giftShop";
    }
}

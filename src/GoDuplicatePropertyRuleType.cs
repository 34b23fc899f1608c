/// <summary>
/// Decides what happens when a new animation duplicates a running one.
/// </summary>
public enum GoDuplicatePropertyRuleType
{
    None,                   //No rule
    RemoveRunningProperty,  //Remove running properties, even if only a single property matches
    DontAddCurrentProperty, //Dont add new (duplicate) property
    DestroyOldTween,        //Destroy old properties
}

/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildInfoComponents
{
    public BuildInfoComponents()
    {
    }
}

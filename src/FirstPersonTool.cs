/*
 * Supplies one shared FirstPersonTool, a MouseTool created on first access whose select and
 * deselect hooks do nothing.
 */
using UnityEngine;


public class FirstPersonTool : MouseTool
{
    private static FirstPersonTool _instance;

    /// <summary>
    /// Private, so the instance property is the only way to obtain one.
    /// </summary>
    private FirstPersonTool()
    {
    }

    public static FirstPersonTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FirstPersonTool();
            }

            return _instance;
        }
    }

    public override void OnDeselectTool()
    {
    }

    public override void OnSelectTool()
    {
    }
}

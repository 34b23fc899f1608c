/*
 * Gives every subclass static access to the Backbone singleton instance.
 */
using UnityEngine;

public class BaseGameObject : MonoBehaviour
{
    public static Backbone backbone
    {
        get
        {
            return SingletonPrefab<Backbone>.instance;
        }
        private set
        {

        }
    }
}

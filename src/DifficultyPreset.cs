/*
 * Plain data holder pairing an id with four integer difficulty settings.
 */
using UnityEngine;

public class DifficultyPreset
{
    public string id;
    public int costs;
    public int animalFragility;
    public int guestDifficulty;
    public int breakdowns;
}

/*
 * Counts noticed sightings per spec id and keeps a prestige total.
 */
using System.Collections.Generic;

public class SeenHistory
{
    public Dictionary<string, int> unique = new Dictionary<string, int>();
    public int prestigeTotal;
}

/// <summary>
/// Best finish of one level in the global save: the highest difficulty it was completed on and the
/// fewest days taken on that difficulty.
/// </summary>
public class LevelStats
{
    public string highestDifficulty;
    public int days;

    /// <summary>
    /// Records a finish: a harder difficulty replaces the record, the same one keeps the fewer days.
    /// Difficulties rank by their preset steps (easy &lt; normal &lt; hard &lt; brutal); an unknown id ranks
    /// below them all.
    /// </summary>
    public void HighestDifficulty(string difficulty, int days)
    {
        int current = Rank(highestDifficulty);
        int other = Rank(difficulty);
        if (other > current || highestDifficulty == null)
        {
            highestDifficulty = difficulty;
            this.days = days;
        }
        else if (other == current && days < this.days)
        {
            this.days = days;
        }
    }

    static int Rank(string difficulty)
    {
        DifficultyPreset preset;
        if (difficulty != null && SandBox.DifficultyById.TryGetValue(difficulty, out preset))
        {
            return preset.costs + preset.animalFragility + preset.guestDifficulty + preset.breakdowns;
        }
        return int.MinValue;
    }
}

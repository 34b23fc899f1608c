/// <summary>
/// Scenario action data: the guest moodlet named moodlet (a key of GuestData.moodletByName) starts to
/// appear from the given rank.
/// </summary>
public class EnableMoodletAtRank
{
    public string moodlet;
    public int rank;
}

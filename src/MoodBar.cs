/*
 * Shows mood as a bar filled to mood/100, so 70 fills 0.7, coloured with BarIcon's colours at the
 * same cutoffs; zero or negative mood hides the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoodBar : ProgressBar
{
    public MoodBar() : base() { }

    public MoodBar SetMood(int mood)
    {
        if (mood <= 0)
        {
            this.gameObject.SetActive(false);
            return this;
        }

        this.gameObject.SetActive(true);

        SetProgress(mood / 100f);

        if (mood >= Parameters.values.happyMoodCutoff)
            Color(BarIcon.HappyColor);
        else if (mood >= Parameters.values.sadMoodCutoff)
            Color(BarIcon.MediumColor);
        else
            Color(BarIcon.SadColor);

        return this;
    }
}

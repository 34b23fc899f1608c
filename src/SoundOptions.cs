/*
 * Builds the sound settings page as four labeled volume sliders for main, music, interface and
 * atmosphere, each set from its saved value. Every slider change goes through OnValueChanged,
 * which rounds the value to two decimals and saves it under the slider's key. It then tells the
 * sound manager when the atmosphere or music level depends on the changed value.
 */
using TMPro;
using UnityEngine;

public class SoundOptions : Layout
{
    public SoundOptions() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().Spacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();

        // Each slider gets its label and setting key through SetLabel, and its callback passes the
        // same key on to OnValueChanged; the final CloseStyle closes the OptionsMenuLabels style
        // opened at the start of the chain.
        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>(out mainVolumeLabel).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add<Slider>(out mainVolume).SetLabel(mainVolumeLabel, "mainVolume").SetValueChangedVisualOnly((float v) => OnValueChanged("mainVolume", v)).Width(300).Height(25).Finish().CloseStyle()

        .Add<TextWrapper>(out musicVolumeLabel).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add<Slider>(out musicVolume).SetLabel(musicVolumeLabel, "musicVolume").SetValueChangedVisualOnly((float v) => OnValueChanged("musicVolume", v)).Width(300).Height(25).Finish().CloseStyle()

        .Add<TextWrapper>(out interfaceVolumeLabel).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add<Slider>(out interfaceVolume).SetLabel(interfaceVolumeLabel, "interfaceVolume").SetValueChangedVisualOnly((float v) => OnValueChanged("interfaceVolume", v)).Width(300).Height(25).Finish().CloseStyle()

        .Add<TextWrapper>(out atmosphereVolumeLabel).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add<Slider>(out atmosphereVolume).SetLabel(atmosphereVolumeLabel, "atmosphereVolume").SetValueChangedVisualOnly((float v) => OnValueChanged("atmosphereVolume", v)).Width(300).Height(25).Finish().CloseStyle()
        .CloseStyle();

        // A missing setting reads as 0f through default(float).
        mainVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("mainVolume", default(float)));
        musicVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("musicVolume", default(float)));
        interfaceVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("interfaceVolume", default(float)));
        atmosphereVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("atmosphereVolume", default(float)));
    }

    TextWrapper mainVolumeLabel;
    TextWrapper musicVolumeLabel;
    TextWrapper interfaceVolumeLabel;
    TextWrapper voiceVolumeLabel;
    TextWrapper atmosphereVolumeLabel;

    Slider mainVolume;
    Slider musicVolume;
    Slider interfaceVolume;
    Slider voiceVolume;
    Slider atmosphereVolume;

    public override void Style()
    {
        base.Style();
    }

    private void OnValueChanged(string which, float volume)
    {
        // The old product of atmosphere and main volume is taken before saving so the sound
        // manager gets both the old and the new factor: atmosphere 0.5 and main 0.8 give 0.4, and
        // moving main to 0.5 gives a new factor of 0.25.
        float previousFactor = GlobalSave.instance.GetGenericSetting("atmosphereVolume", default(float)) * GlobalSave.instance.GetGenericSetting("mainVolume", default(float));
        // Keeps two decimals: 0.456 becomes 45.6, rounds to 46 and is saved as 0.46.
        volume = Mathf.Round((volume * 100)) / 100;
        GlobalSave.instance.SetGenericSetting(which, volume);

        // Main volume takes both branches because it scales both atmosphere and music, while
        // interface volume is only saved.
        if (which == "atmosphereVolume" || which == "mainVolume")
        {
            SingletonPrefab<Backbone>.instance.soundManager.UpdateAllAtmosphereSounds(previousFactor, GlobalSave.instance.GetGenericSetting("atmosphereVolume", default(float)) * GlobalSave.instance.GetGenericSetting("mainVolume", default(float)));
        }
        if (which == "musicVolume" || which == "mainVolume")
        {
            SingletonPrefab<Backbone>.instance.soundManager.UpdateMusicVolume();
        }
    }
}

/*
 * Covers saving and loading through the main menu's save/load tab, and the autosave files. A game
 * is compared before saving and after loading by a tuple of model figures. The autosave is checked
 * as it rotates during play and as it is repaired at start. Shown finds a clickable by the start
 * of its visible text, Tab finds the tab even while hidden, and Listed gives the save buttons' ids
 * in hierarchy order for comparison with expected names. Saves follows Harness.UserData, the
 * current test's fresh folder.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class SaveLoadTests
{
    static string Saves => Path.Combine(Harness.UserData, "Saves");

    /// <summary>
    /// The clickable holding the first shown text that reads as given.
    /// </summary>
    static GameObject Shown(GameObject root, string text)
    {
        // A text whose parents hold no click handler gives null and is skipped. First throws if
        // nothing clickable matches.
        return root.GetComponentsInChildren<TMP_Text>().Where(t => t.text.StartsWith(text))
            .Select(t => t.GetComponentInParent<IPointerClickHandler>() as Component).First(c => c != null).gameObject;
    }

    static SaveLoadTab Tab(Backbone backbone) => backbone.mainMenu.GetComponentInChildren<SaveLoadTab>(true);

    static string[] Listed(Backbone backbone)
    {
        // Only buttons with an id count, which leaves out the tab's other buttons.
        return Tab(backbone).GetComponentsInChildren<FlatTextButton>().Select(b => b.id).Where(id => id != null).ToArray();
    }

    [Fact]
    public void AGameSavedOnTheSavePageLoadsBackTheSame()
    {
        Backbone backbone = Harness.StartSandbox();
        Model played = ModelThread.model;
        GameObject menu = backbone.mainMenu.gameObject;
        bool carved = false;
        // A tile is added at (12, 0) on the model thread, so the saved game differs from a freshly
        // started one.
        ModelThread.Do(() => { played.CreateTilesAtCoords(new[] { new Coord(12, 0) }, false); carved = true; });
        Assert.True(Harness.StepUntil(() => carved));

        Harness.Press(KeyCode.Escape);
        Assert.True(Harness.StepUntil(() => ModelThread.inMenu && !backbone.autosaving && menu.activeInHierarchy));
        Assert.True(File.Exists(Path.Combine(Saves, "autosave.sav")));
        // The four figures are taken once the game stands in the menu after its autosave, and a
        // reloaded game must match them.
        var before = (played.objects.Count, played.playerData.resources.money, played.dayTick.dayNumber, played.staffManager.availableStaffUIDs.Count);

        Harness.Click(Shown(menu, SS.Get("saveGame")));
        Harness.Step(60);
        // Focusing the input field and typing "mine\n" enters the name; the newline submits it. A
        // .png with the same name is written beside the save.
        Harness.Click(Tab(backbone).GetComponentInChildren<TMP_InputField>().gameObject);
        Input.SetInputString("mine\n");
        Assert.True(Harness.StepUntil(() => Listed(backbone).SequenceEqual(new[] { "mine" })));
        Assert.True(File.Exists(Path.Combine(Saves, "mine.png")));

        // A save that can't be written shows the save warning.
        Directory.CreateDirectory(Path.Combine(Saves, "locked.sav"));
        Tab(backbone).GetComponentInChildren<TMP_InputField>().text = "locked";
        Harness.Click(Shown(Tab(backbone).gameObject, SS.Get("saveGame")));
        Assert.True(Harness.StepUntil(() => backbone.gameUI.dialog != null && backbone.gameUI.dialog.gameObject.activeInHierarchy));
        Harness.Click(Shown(backbone.gameUI.dialog.gameObject, SS.Get("ok")));
        Assert.False(played.GetTempSavePause());

        Harness.Click(Shown(menu, SS.Get("backToMainMenu")));
        Harness.Step(60);
        Harness.Click(Shown(menu, SS.Get("loadGame")));
        // Both saves must be listed and both thumbnails loaded (two textures) before "mine" is
        // clicked.
        Assert.True(Harness.StepUntil(() => Listed(backbone).SequenceEqual(new[] { "autosave", "mine" })));
        Assert.True(Harness.StepUntil(() => Tab(backbone).GetComponentsInChildren<RawImageWrapper>().Count(r => r.image.texture != null) == 2));
        Harness.Click(Shown(Tab(backbone).gameObject, "mine"));
        // The wait is for a model other than the played one, so the still-kept old game cannot
        // pass it.
        Assert.True(Harness.StepUntil(() => ModelThread.model != played && ModelThread.model != null && ModelThread.model.assignedToScene && !backbone.initialisingNewGame));

        Model loaded = ModelThread.model;
        Assert.Equal(before, (loaded.objects.Count, loaded.playerData.resources.money, loaded.dayTick.dayNumber, loaded.staffManager.availableStaffUIDs.Count));
    }

    [Fact]
    public void PlayAutosavesAndTheMenuKeepsTheGameUntilTheReturnKeyDropsIt()
    {
        Backbone backbone = Harness.StartSandbox();
        Model played = ModelThread.model;
        GameObject menu = backbone.mainMenu.gameObject;

        // Over a minute of play in tenth-second frames: the second autosave rotates the first into
        // the old copy.
        for (int i = 0; i < 1000 && !File.Exists(Path.Combine(Saves, "autosave_old.sav")); i++) EngineLoop.Step(.1f);
        Assert.True(Harness.StepUntil(() => !backbone.autosaving) && File.Exists(Path.Combine(Saves, "autosave.sav")) && File.Exists(Path.Combine(Saves, "autosave_old.sav")));
        Assert.False(ModelThread.inMenu);

        // The game bar's last button is its menu button.
        Harness.Click(backbone.gameUI.gameBar.GetComponentsInChildren<FlatImageButton>().Last().gameObject);
        Assert.True(Harness.StepUntil(() => ModelThread.inMenu && !backbone.autosaving && menu.activeInHierarchy));
        Assert.True(backbone.mainMenu.saveButton.gameObject.activeInHierarchy);
        Harness.Click(Shown(menu, SS.Get("continue")));
        Harness.Step(60);
        Assert.Same(played, ModelThread.model);
        Assert.False(ModelThread.inMenu);

        // With return-to-menu bound to F9, pressing it drops the model, so the menu no longer
        // offers a save.
        backbone.control.SaveKeyCombination(Control.Key.RETURN_TO_MENU, new KeyCombination(KeyCode.F9), false);
        Harness.Press(KeyCode.F9);
        Assert.True(Harness.StepUntil(() => ModelThread.model == null && menu.activeInHierarchy));
        Assert.False(backbone.mainMenu.saveButton.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AtStartACorruptAutosaveIsReplacedByTheOldOneAndListedFirst()
    {
        // The corrupt autosave is an unparsable "{", and autosave_old holds a small JSON text that
        // can be recognised after the start.
        string old = "{\"mapName\":\"old\"}";
        Backbone backbone = Harness.Start(user =>
        {
            string saves = Directory.CreateDirectory(Path.Combine(user, "Saves")).FullName;
            File.WriteAllText(Path.Combine(saves, "autosave.sav"), "{");
            foreach (string name in new[] { "autosave_old", "a", "b" })
            {
                File.WriteAllText(Path.Combine(saves, name + ".sav"), name == "autosave_old" ? old : "{}");
            }
            // autosave_old is two days old, a.sav one day old, and b.sav is new. This gives the
            // list order autosave, b, a: the autosave first, then newest first.
            File.SetLastWriteTime(Path.Combine(saves, "autosave_old.sav"), DateTime.Now.AddDays(-2));
            File.SetLastWriteTime(Path.Combine(saves, "a.sav"), DateTime.Now.AddDays(-1));
        });
        Assert.True(Harness.StepUntil(() => backbone.reachedMainMenu && backbone.mainMenu.gameObject.activeInHierarchy));
        // At start, the corrupt autosave is replaced by autosave_old's exact text.
        Assert.Equal(old, File.ReadAllText(Path.Combine(Saves, "autosave.sav")));

        Harness.Click(Shown(backbone.mainMenu.gameObject, SS.Get("loadGame")));
        Assert.True(Harness.StepUntil(() => Listed(backbone).SequenceEqual(new[] { "autosave", "b", "a" })));
    }
}

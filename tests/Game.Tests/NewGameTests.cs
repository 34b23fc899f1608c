/*
 * Drives the New game menu the way a player does, through Harness. Each test starts a fresh game
 * to the main menu, opens an entry, clicks buttons found by their localized text and steps frames
 * until the model runs, then checks the model or GlobalSave. Shows finds visible text by string
 * key, and WriteSave lays a file into the user folder. Tests that need earlier state save it
 * during one start, then hand it to the next start's beforeStart action, which writes it before
 * the scene is built.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class NewGameTests
{
    [Fact]
    public void StartGameInTheSandboxPanelRunsTheSandboxMap()
    {
        // Merchants High on its set-up row (the preset turns custom): the game lists merchant events.
        Backbone backbone = Harness.StartToMainMenu();
        GameObject panel = Harness.OpenNewGame(backbone, "sandbox");
        // The merchants row is found by its shown label among the set-up rows; First throws if no
        // row shows it.
        GameObject merchants = panel.GetComponentsInChildren<ScenarioSetupRow>().First(r => Shows(r.gameObject, "merchants")).gameObject;
        // This label on that row is the setting the test's own comment calls High, which turns the
        // preset custom.
        Harness.Click(Harness.Button(merchants, SS.Get("defaultDifficultySetting.1")));
        Harness.Click(Harness.Button(panel, SS.Get("startGame")));
        Harness.StepUntilRunning(backbone);

        // The count runs on the model thread because the model changes while it ticks. Only tiles
        // in the game world count, and the sandbox map is expected to hold 144 of them.
        Assert.Equal(144, Harness.OnModel(() => ModelThread.model.objects.Count(o => o.specId == "tile" && o.inGameWorld)));
        Assert.Equal(2000, ModelThread.model.playerData.resources.money);
        // ToList runs on the model thread, so the assertion walks a snapshot of the triggers
        // rather than a list the model may still change.
        Assert.Contains(Harness.OnModel(() => ModelThread.model.playerData.scenario.globalTriggers.ToList()), t => t.doOnTrigger[0].merchant != null);
    }

    [Fact]
    public void ClickingACampaignCardLoadsItsMapAtTheChosenDifficulty()
    {
        Backbone backbone = Harness.StartToMainMenu();
        GameObject panel = Harness.OpenNewGame(backbone, "campaign");
        // The difficulty is set before any card is clicked. The cards load on the thread pool, so
        // the test waits for the card to show and then steps 60 more frames.
        Harness.Click(Harness.Button(panel, SS.Get("difficultyHard")));
        Assert.True(Harness.StepUntil(() => Shows(panel, "campaign-1-harbour")), "no card");
        Harness.Step(60);

        Harness.Click(Harness.Button(panel, SS.Get("campaign-1-harbour")));
        Harness.StepUntilRunning(backbone);

        Assert.Equal("campaign-1-harbour", ModelThread.model.mapName);
        Assert.Equal("hard", ModelThread.model.gameParameters.difficulty);
    }

    [Fact]
    public void TheOfficialContentEntryListsItsMapAndClickingItsCardRunsIt()
    {
        Backbone backbone = Harness.StartToMainMenu();
        GameObject panel = null;
        // The card shows the map's thumbnail.
        Assert.DoesNotContain("screenshot", Harness.ErrorsDuring(() =>
        {
            // "CoralReef" is passed as an entry key, so OpenNewGame clicks that entry's button
            // after the campaign list.
            panel = Harness.OpenNewGame(backbone, "CoralReef");
            Assert.True(Harness.StepUntil(() => Shows(panel, "coralReefMap")), "no card");
            Harness.Step(60);
        }));

        Harness.Click(Harness.Button(panel, SS.Get("coralReefMap")));
        Harness.StepUntilRunning(backbone);

        Assert.Equal("coralReefMap", ModelThread.model.mapName);
    }

    [Fact]
    public void ALockedCampaignLevelIsHiddenUntilTheOneBeforeIsDone()
    {
        Backbone backbone = Harness.StartToMainMenu();
        GameObject panel = Harness.OpenNewGame(backbone, "campaign");
        Assert.True(Harness.StepUntil(() => Shows(panel, "campaign-1-harbour")), "no card");
        // The second level must stay hidden until the first is completed.
        Assert.False(Shows(panel, "campaign-2-reef"));

        // The harbour is done through its objective: the doors opened with the clock, the money
        // taken at the door (at a raised speed), then the completion message's reply.
        Harness.Step(60);
        Harness.Click(Harness.Button(panel, SS.Get("campaign-1-harbour")));
        Harness.StepUntilRunning(backbone);
        GameUI ui = backbone.gameUI;
        Assert.True(Harness.StepUntil(() => Shows(ui.windowManager.objectivesWindow.gameObject, "harbourMoney")), "no objective");
        // The clock control is clicked to open the doors. The speed is then raised to 20 through
        // reflection, because SetSpeed cannot be reached from this assembly.
        Harness.Click(ui.gameBar.dateAndTimeControls.gameObject);
        Harness.Call(typeof(ModelThread), "SetSpeed", 20);
        // This allows up to 20000 frames of at least a millisecond each for the game bar to show
        // the new-message text.
        Assert.True(Harness.StepUntil(() => Shows(ui.gameBar.gameObject, "newMessage"), 20000), "the objective was not reached");
        Harness.Click(ui.gameBar.dateAndTimeControls.gameObject);
        Assert.True(Harness.StepUntil(() => Shows(ui.newMessage.gameObject, "harbourComplete.reply.0")), "no completion message");
        // Progress is in GlobalSave before the reply is clicked. The harbour counts as "normal"
        // because no difficulty was picked in this test.
        Assert.Equal(1, GlobalSave.instance.campaignProgress["campaign"]);
        Assert.Equal("normal", GlobalSave.instance.levelStats["campaign-1-harbour"].highestDifficulty);

        Harness.Click(Harness.Button(ui.newMessage.gameObject, SS.Get("harbourComplete.reply.0")));
        // After the reply, the reef card must appear in the same panel object that was opened
        // before the game started.
        Assert.True(Harness.StepUntil(() => Shows(panel, "campaign-2-reef")), "reached level hidden");
    }

    [Fact]
    public void ACustomPresetIsSavedAndOfferedAgain()
    {
        Backbone backbone = Harness.StartToMainMenu();
        // "3" is a literal label in the sandbox panel, not a string key. ForceSave then writes
        // global.data, so it can be read and carried over.
        Harness.Click(Harness.Button(Harness.OpenNewGame(backbone, "sandbox"), "3"));
        GlobalSave.instance.ForceSave();
        string global = File.ReadAllText(Path.Combine(Harness.UserData, "Saves", "global.data"));

        // The new start has a fresh HOME, so the copied global.data is the only thing carrying the
        // saved preset. A sandbox started on "custom" is then expected to begin with 6000 money.
        Harness.StartSandbox("custom", user => WriteSave(user, "global.data", global));

        Assert.Equal(6000, ModelThread.model.playerData.resources.money);
    }

    [Fact]
    public void ContinueLoadsTheAutosaveWrittenBefore()
    {
        Backbone backbone = Harness.StartSandbox();
        string path = Path.Combine(Harness.UserData, "Saves", "autosave.sav");
        backbone.AutosaveThenGotoMenu(false);
        // The test waits for the file and for autosaving to be false, so it never reads a
        // half-written autosave.
        Assert.True(Harness.StepUntil(() => File.Exists(path) && !backbone.autosaving), "no autosave");
        string autosave = File.ReadAllText(path);

        // The autosave is laid down before the new scene is built, so Continue has something to
        // load.
        backbone = Harness.StartToMainMenu(user => WriteSave(user, "autosave.sav", autosave));
        Harness.Click(Harness.Button(backbone.mainMenu.gameObject, SS.Get("continue")));
        Harness.StepUntilRunning(backbone);

        Assert.Equal("autosave", ModelThread.model.saveName);
        // Unlike the sandbox check, this count includes tiles outside the game world.
        Assert.Equal(144, Harness.OnModel(() => ModelThread.model.objects.Count(o => o.specId == "tile")));
    }

    /// <summary>
    /// Text is matched only on active objects. The key goes through SS.Get, so the match follows
    /// the current language.
    /// </summary>
    static bool Shows(GameObject panel, string key)
    {
        return panel.GetComponentsInChildren<TMP_Text>().Any(t => t.text == SS.Get(key) && t.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// The Saves folder is created under the given user folder if it is missing, and any file
    /// already at that name is overwritten.
    /// </summary>
    static void WriteSave(string user, string file, string text)
    {
        Directory.CreateDirectory(Path.Combine(user, "Saves"));
        File.WriteAllText(Path.Combine(user, "Saves", file), text);
    }
}

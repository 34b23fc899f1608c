/*
 * Boots the game through Harness and checks startup. The first test expects the main menu with its
 * six buttons and a global.data file under Saves. The second places a plain file at the Saves path
 * so the global save cannot load. It then expects a confirmation dialog instead of the menu, whose
 * quit button requests exit.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesTheMainMenuWithItsButtons()
    {
        Backbone backbone = Harness.StartToMainMenu();

        Assert.NotNull(backbone.store.parameters);
        GameObject menu = backbone.mainMenu.gameObject;
        foreach (string key in new[] { "continue", "newGame", "saveGame", "loadGame", "options", "modManager" })
        {
            // Buttons are matched by their displayed text, looked up from each key.
            Assert.NotNull(Harness.Button(menu, SS.Get(key)));
        }
        Assert.True(File.Exists(Path.Combine(Harness.UserData, "Saves", "global.data")));
    }

    [Fact]
    public void AGlobalSaveThatCannotBeWrittenOffersOnlyQuit()
    {
        // A file where the Saves folder should be makes every write of the global save fail.
        Backbone backbone = Harness.Start(user =>
        {
            Directory.CreateDirectory(user);
            File.WriteAllText(Path.Combine(user, "Saves"), "");
        });
        Harness.Step(120);

        Assert.True(GlobalSave.instance.loadFailed);
        Assert.False(backbone.reachedMainMenu);
        ConfirmationDialog dialog = Object.FindObjectOfType<ConfirmationDialog>();
        Assert.NotNull(dialog);

        Harness.Click(Harness.Button(dialog.gameObject, SS.Get("quit")));
        // Passes only if the quit flag is set within the 60-step limit.
        Assert.True(Harness.StepUntil(() => EngineLoop.quitRequested, 60));
    }
}

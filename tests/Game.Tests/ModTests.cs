/*
 * Tests mod loading and the mod manager. Each test starts the game to the main menu with a
 * callback that builds a user mod from the DLC mod's files in the user folder, then clicks through
 * the menu and checks the loaded specs, the static mod list and the files on disk. UserMod returns
 * the mod's info.data path, which tests read afterwards to see what the game saved. OpenModManager
 * expects the main menu and waits until a mod item is shown.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class ModTests
{
    /// <summary>
    /// A user mod copied from the DLC mod, its spec renamed; the DLC folder itself stays untouched.
    /// </summary>
    static string UserMod(string user, string spec, string data = null)
    {
        string mod = Path.Combine(user, "Mods", "UserReef");
        string dlc = Path.Combine(Harness.Assets, "GameData", "DLC", "CoralReef");
        // Every file under the DLC folder, nested ones included, is copied to the same relative
        // path. Replacing coralRock with the given spec gives the copy its own spec id, so a test
        // can tell it apart from the DLC's coralRock.
        foreach (string f in Directory.GetFiles(dlc, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(mod, Path.GetRelativePath(dlc, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.WriteAllText(to, File.ReadAllText(f).Replace("coralRock", spec));
        }
        // When data is given it overwrites the copied coral.data; null keeps the copy.
        if (data != null) File.WriteAllText(Path.Combine(mod, "Data", "coral.data"), data);
        return Path.Combine(mod, "info.data");
    }

    static GameObject OpenModManager(Backbone backbone, string button = null)
    {
        GameObject menu = backbone.mainMenu.gameObject;
        Harness.Click(Harness.Button(menu, SS.Get("modManager")));
        // Fails the test if no mod item becomes active within 300 steps.
        Assert.True(Harness.StepUntil(() => menu.GetComponentsInChildren<ModItem>().Any(m => m.gameObject.activeInHierarchy), 300));
        // The menu's tab button, not the tab's title of the same text.
        if (button != null) Harness.Click(menu.GetComponentsInChildren<FlatTextImageToggleButton>().Single(b => b.GetComponentInChildren<TMP_Text>().text == SS.Get(button)).gameObject);
        return menu;
    }

    [Fact]
    public void DisablingAModAndReloadingRemovesItsSpec()
    {
        string info = null;
        // The callback runs before loading and keeps the info path for the checks at the end.
        Backbone backbone = Harness.StartToMainMenu(user => info = UserMod(user, "userRock"));
        Assert.Contains("userRock", backbone.store.allObjectSpecs.Keys);

        GameObject menu = OpenModManager(backbone);
        // The checkbox inside the mod's button disables the mod.
        Harness.Click(Harness.Button(menu, "UserReef").GetComponentInChildren<CheckBox>().gameObject);
        Harness.Click(Harness.Button(menu, SS.Get("backToMainMenu")));
        Harness.Click(Harness.Button(Object.FindObjectOfType<ConfirmationDialog>().gameObject, SS.Get("reload")));
        // Waiting first for reachedMainMenu to turn false shows that the reload started; without
        // it, the next wait would pass at once on the old menu.
        Assert.True(Harness.StepUntil(() => !backbone.reachedMainMenu, 120));
        Assert.True(Harness.StepUntil(() => backbone.reachedMainMenu));

        Assert.DoesNotContain("userRock", backbone.store.allObjectSpecs.Keys);
        Assert.Contains("coralRock", backbone.store.allObjectSpecs.Keys);
        // The disabled state is saved to the mod's info file, not only held in memory.
        Assert.Contains("\"disabled\": true", File.ReadAllText(info));
    }

    [Fact]
    public void AModThatFailsToLoadIsDisabled()
    {
        string info = null;
        // The JSON is cut off after the opening bracket, so parsing the mod's data fails.
        Backbone backbone = Harness.StartToMainMenu(user => info = UserMod(user, "userRock", "{\"objects\": ["));

        Assert.DoesNotContain("userRock", backbone.store.allObjectSpecs.Keys);
        Assert.True(ModInfo.StaticModList.Single(m => m.folderName == "UserReef").disabled);
        Assert.Contains("\"disabled\": true", File.ReadAllText(info));
    }

    /// <summary>
    /// An empty data file and an empty strings file each fail the mod's load like a broken one.
    /// </summary>
    [Fact]
    public void AModWithAnEmptyFileIsDisabled()
    {
        // UserMod writes an empty coral.data, and an empty strings file is added beside the copied
        // ones.
        Backbone backbone = Harness.StartToMainMenu(user => File.WriteAllText(Path.Combine(Path.GetDirectoryName(UserMod(user, "userRock", "")), "Strings", "English_en", "empty.json"), ""));

        Assert.DoesNotContain("userRock", backbone.store.allObjectSpecs.Keys);
        Assert.True(ModInfo.StaticModList.Single(m => m.folderName == "UserReef").disabled);
    }

    [Fact]
    public void EditModWritesAnEditedFieldToTheDataFile()
    {
        // The player turns the editor on with a mod that sets the parameter.
        Backbone backbone = Harness.StartToMainMenu(user => File.WriteAllText(Path.Combine(Path.GetDirectoryName(UserMod(user, "userRock")), "Data", "editor.data"), "{\"parameters\": {\"showEditor\": true}}"));
        // The editor works on the game's Data folder; a copy keeps the repository's files as they are.
        string data = Path.Combine(Harness.home, "GameData", "Data", "coral.data");
        Directory.CreateDirectory(Path.GetDirectoryName(data));
        // File.Copy throws if the file is already there, so this expects a fresh home folder.
        File.Copy(Path.Combine(Harness.Assets, "GameData", "DLC", "CoralReef", "Data", "coral.data"), data);
        // Points the game's data path at the copy; the trailing slash is kept.
        Backbone.GAME_DATA_PATH = Path.Combine(Harness.home, "GameData") + "/";

        GameObject menu = OpenModManager(backbone, "editMod");
        Harness.Click(Harness.Button(menu, "coral.data"));
        Harness.Click(Harness.Button(menu, "coralRock"));
        Harness.Click(Harness.Button(menu, "id : "));
        // Four backspaces remove Rock from coralRock and Stone is typed in its place, giving
        // coralStone; the newline submits the field.
        Input.SetInputString("\b\b\b\bStone\n");
        Harness.Step(2);

        Assert.Contains("\"id\": \"coralStone\"", File.ReadAllText(data));

        // A second visit: back to the main menu, the mod manager again, the same file, another field.
        Harness.Click(Harness.Button(menu, SS.Get("backToMainMenu")));
        Harness.Step(60);
        OpenModManager(backbone, "editMod");
        // On the second visit the mod selector stays hidden and the editor goes straight to its
        // file list.
        Assert.False(backbone.mainMenu.modManagerTab.selectMod.gameObject.activeSelf);
        Harness.Click(Harness.Button(menu, "coral.data"));
        // The file's spec button, not the id field that shows the same text.
        Harness.Click(menu.GetComponentsInChildren<FlatTextToggleButton>().Single(b => b.GetComponentInChildren<TMP_Text>().text == "coralStone").gameObject);
        Harness.Click(Harness.Button(menu, "name : "));
        // Four backspaces and shark replace the last four characters of the name; the check
        // expects grey_shark.
        Input.SetInputString("\b\b\b\bshark\n");
        Harness.Step(2);

        Assert.Contains("\"name\": \"grey_shark\"", File.ReadAllText(data));
    }

    [Fact]
    public void UploadWithSteamNotRunningUploadsNothing()
    {
        string info = null;
        Backbone backbone = Harness.StartToMainMenu(user => info = UserMod(user, "userRock"));

        GameObject menu = OpenModManager(backbone);
        Harness.Click(Harness.Button(menu, "UserReef"));
        // Snapshot of the info file; an upload with Steam not running must leave it unchanged and
        // the workshop id at zero.
        string before = File.ReadAllText(info);
        Harness.Click(Harness.Button(menu, SS.Get("uploadToWorkshop")));
        Harness.Click(Harness.Button(menu, SS.Get("upload")));

        Assert.Contains(menu.GetComponentsInChildren<TMP_Text>(), t => t.text == SS.Get("steamNotRunning"));
        Assert.Equal(0UL, ModInfo.StaticModList.Single(m => m.folderName == "UserReef").workshopId);
        Assert.Equal(before, File.ReadAllText(info));
    }
}

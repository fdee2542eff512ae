/*
 * Builds the scene twice on one temporary prefs file. The first start must create a new profile
 * whose saved coin count is not stored as plain text, and the second must load that count back.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProfileTests {
    [Fact]
    public void NewProfileIsSavedEncryptedAndLoadedByTheNextStart() {
        string prefs = Path.GetTempFileName();
        // Deleting the temp file leaves a path with no prefs, so the first build starts from
        // nothing.
        File.Delete(prefs);
        Scene.Build(prefs);
        Assert.True(PlayerDataController.Instance.b_newSave);
        PlayerData.Instance.i_coins = 4321;
        PlayerData.SaveAndWrite();
        Assert.DoesNotContain("4321", File.ReadAllText(prefs));

        Scene.Build(prefs);
        Assert.False(PlayerDataController.Instance.b_newSave);
        Assert.Equal(4321, PlayerData.Instance.i_coins);
        Assert.Empty(PlayerLoop.exceptions);
    }
}

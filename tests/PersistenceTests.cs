using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PersistenceTests
{
    [Fact]
    public void SavedProgressIsReadBackAfterPlayerPrefsReload()
    {
        var folder = Path.Combine(Path.GetTempPath(), "persistence-" + Guid.NewGuid().ToString("N"));
        EngineHost.Reset();
        Application.persistentDataPath = folder;
        var day = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        using (var save = Persistence.BeginSave())
        {
            save.SetInt("Coins", 120);
            save.SetString("Name", "chef");
            save.SetDate("Day", day, DateTimeKind.Utc);
            save.SetBool("Flag", true);
        }

        EngineHost.Reset();
        Application.persistentDataPath = folder;

        Assert.Equal(120, Persistence.GetInt("Coins", 0));
        Assert.Equal("chef", Persistence.GetString("Name", null));
        Assert.Equal(day, Persistence.GetDate("Day", DateTimeKind.Utc));
        Assert.True(Persistence.GetBool("Flag", false));
        Assert.Equal(7, Persistence.GetInt("Missing", 7));
    }
}

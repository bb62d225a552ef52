/*
 * Checks how the core records are written by Newtonsoft.Json. A card and a game state built with
 * values equal to their declared defaults are saved without those properties, and reading the
 * trimmed JSON restores the defaults. Values that differ from the defaults survive a round trip
 * unchanged. Members derived from stored values, such as ActINum and IsStoryMode, are also
 * checked: they are never written, and they follow whatever the loaded JSON holds.
 */
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telmetra.Thronedream.Core;
using Xunit;

namespace Thronedream.Tests;

public class CoreTests
{
    /// <summary>
    /// Builds every card from one positional template, so each test passes only what it varies: id,
    /// cost, ownership, source, zone and position. The fixed arguments give the round-trip test
    /// known values to compare: North|East access, threatened locations 3 and 4, and a damage of 2.
    /// </summary>
    private static CardCore Card(int id, ResourceAmount cost, bool owned, CardSource source, CardZone zone, BoardPos? position) =>
        new CardCore(id, "Keep", "Old stones", null, cost, owned, source, CardType.Location, zone, 0, 2, 0, position,
                     AccessDirectionFlags.North | AccessDirectionFlags.East, false, ImmutableArray.Create(3, 4), null, -1, -1, true);

    [Fact]
    public void CardCoreLeavesDeclaredDefaultsOutOfTheSaveAndReadsThemBack()
    {
        // With id -1, a free cost, player ownership, Planning, Board and no position, each of
        // these properties holds its default, so the serializer is expected to leave it out.
        var json = JsonConvert.SerializeObject(Card(-1, ResourceAmount.Free, true, CardSource.Planning, CardZone.Board, null));
        var saved = JObject.Parse(json);
        // Each name is passed as the assertion message, so a failure names the property that was
        // written.
        foreach (var omitted in new[] { "ID", "Cost", "IsOwnedByPlayer", "CardSource", "Zone", "Strength", "BoardPosition", "Effects", "PrecipitatingEvent", "DependencyID" })
            Assert.False(saved.ContainsKey(omitted), omitted);

        // The JSON lacks all the listed keys, so every value asserted below comes from the
        // declared defaults or from a property that was written.
        var loaded = JsonConvert.DeserializeObject<CardCore>(json);
        Assert.Equal(-1, loaded.ID);
        Assert.True(loaded.IsOwnedByPlayer);
        Assert.Equal(CardSource.Planning, loaded.CardSource);
        Assert.Equal(CardZone.Board, loaded.Zone);
        Assert.Equal(-1, loaded.DefiningCharacteristic);
        Assert.Equal(ResourceAmount.Free, loaded.Cost);
        Assert.Null(loaded.BoardPosition);
        Assert.True(loaded.IsHomeLocation);
    }

    [Fact]
    public void CardCoreKeepsItsOtherValuesThroughARoundTrip()
    {
        // Every varied argument differs from its default here, so each one must be written and
        // then read back.
        var card = Card(7, new ResourceAmount(2, 1, 0), false, CardSource.Threat, CardZone.Hand, new BoardPos(2, 3));
        var loaded = JsonConvert.DeserializeObject<CardCore>(JsonConvert.SerializeObject(card));

        Assert.Equal(7, loaded.ID);
        Assert.Equal(new ResourceAmount(2, 1, 0), loaded.Cost);
        Assert.False(loaded.IsOwnedByPlayer);
        Assert.Equal(CardSource.Threat, loaded.CardSource);
        Assert.Equal(CardZone.Hand, loaded.Zone);
        Assert.Equal(new BoardPos(2, 3), loaded.BoardPosition);
        Assert.Equal(AccessDirectionFlags.North | AccessDirectionFlags.East, loaded.AccessDirection);
        // Assert.Equal compares the int array and the loaded collection element by element.
        Assert.Equal(new[] { 3, 4 }, loaded.ThreatenedLocations.Value);
        Assert.Equal(2, loaded.Damage);
    }

    [Fact]
    public void GameStateCoreReadsAnOldSaveWithItsDeclaredDefaults()
    {
        // Only VisualCategory of this setting is checked after loading; the empty collections and
        // the default member only fill the constructor.
        var setting = new Setting("A river kingdom", false, [], [], [], default, SettingVisualCategory.AncientMedieval);
        var state = new GameStateCore(NarrativeLevel.Full, "Queen Ysolde", "A young queen", setting, "", 4,
                                      [Card(1, ResourceAmount.Free, true, CardSource.Planning, CardZone.Board, new BoardPos(0, 0))],
                                      [new StoryCharacterCore("Ysolde", "queen")], [], 12, 2.5, 3.0, null, null,
                                      1, 1, ActProgress.Early, ActTimeLeft.Plenty, GameStatus.InProgress, 0);
        // The state is parsed into a JObject so that its keys can be checked, and later edited to
        // stand for a different save.
        var saved = JObject.Parse(JsonConvert.SerializeObject(state));
        // The list mixes stored values given at their defaults (act 1, Early, Plenty, InProgress,
        // 0) with derived members such as IsStoryMode and ActINum, which are not saved at all.
        foreach (var omitted in new[] { "NarrativeLevel", "ActStartTurn", "ActNumber", "ActProgress", "ActTimeLeft", "Status", "PlayerDomainSizeModifier", "NarrativeGoal", "IsStoryMode", "ActINum" })
            Assert.False(saved.ContainsKey(omitted), omitted);

        var loaded = JsonConvert.DeserializeObject<GameStateCore>(saved.ToString());
        Assert.Equal(NarrativeLevel.Full, loaded.NarrativeLevel);
        // Full narrative counts as story mode, and act 1 is shown as the Roman numeral I.
        Assert.True(loaded.IsStoryMode);
        Assert.Equal("I", loaded.ActINum);
        Assert.Equal(GameStatus.InProgress, loaded.Status);
        Assert.Equal("Queen Ysolde", loaded.PCName);
        Assert.Equal(4, loaded.NumTurn);
        Assert.Equal(new BoardPos(0, 0), loaded.CardList.Single().BoardPosition);
        Assert.Equal(SettingVisualCategory.AncientMedieval, loaded.Setting.VisualCategory);

        // Writing these keys into the JObject makes a save that carries them. Act 3 must then read
        // as "III", and the FistfulOfCards level must turn off continuation enrichment, so the
        // derived members follow the loaded values.
        saved["ActNumber"] = 3;
        saved["NarrativeLevel"] = (int)NarrativeLevel.FistfulOfCards;
        var later = JsonConvert.DeserializeObject<GameStateCore>(saved.ToString());
        Assert.Equal("III", later.ActINum);
        Assert.False(later.IsEnrichingContinuations);
    }
}

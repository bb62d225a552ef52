// Part of the server stand-in: plain content made from each request, in the shapes the client reads.
using System.Text.Json.Nodes;

namespace Thronedream.EnrichmentServer;

public class Content(string baseUrl, JsonNode request)
{
    public static readonly Dictionary<string, int> Costs = new()
    {
        ["generate-initial-position"] = 5, ["generate-intro"] = 5, ["generate-act-overview"] = 5, ["generate-act-details"] = 5,
        ["enrich-planning-cards"] = 2, ["enrich-threat-card"] = 2, ["enrich-initial-position"] = 2, ["enrich-event"] = 2,
        ["enrich-event-cards"] = 2, ["update-summary-plan"] = 1, ["enrich-end-game-event"] = 2,
    };

    static readonly string[] CardTypes = ["Location", "Unit", "Character", "Action", "Local condition", "Global condition"];
    const string GoalTypes = "Telmetra.Thronedream.Core.ActGoals.{0}ActGoalCore, Thronedream";

    JsonNode State => request["State"];
    string Ruler => (string)State?["PCName"] ?? "the ruler";
    string Setting => (string)State?["Setting"]?["Description"] ?? (string)request["Prompt"] ?? "an old kingdom";
    int Act => (int?)State?["ActNumber"] ?? 1;
    int image;

    public static JsonArray EstimatedCosts()
    {
        var costs = new JsonArray();
        // Each of the writer and artist levels the settings offer (quick, standard, deep), in every pairing.
        foreach (var writer in new[] { (1, 0, 0), (2, 1, 0), (3, 2, 1) })
        foreach (var artist in new[] { 8, 1, 2 })
            for (var level = 0; level < 3; level++)
                costs.Add(new JsonObject
                {
                    ["Config"] = new JsonObject
                    {
                        ["WriterSuite"] = new JsonObject { ["Lead"] = writer.Item1, ["Senior"] = writer.Item2, ["Junior"] = writer.Item3 },
                        ["ArtistSuite"] = new JsonObject { ["Main"] = artist }
                    },
                    ["NarrativeLevel"] = level,
                    ["TurnCost"] = (level + 1) * (writer.Item1 + 1)
                });
        return costs;
    }

    public JsonNode For(string operation) => operation switch
    {
        "generate-initial-position" => InitialPosition(),
        "generate-intro" => new JsonObject
        {
            ["NarrativeGoal"] = $"{Ruler} must hold the throne in {Setting}.", ["StyleToneGuide"] = "Plain and direct.",
            ["IntroText"] = $"{Ruler} takes the throne. {Setting}", ["IntroImageURL"] = Image("intro")
        },
        "generate-act-overview" => new JsonObject
        {
            ["NarrativeGoal"] = $"Act {Act}: {Ruler} must see the realm through its trials.", ["IntroTitle"] = $"Act {Act}",
            ["IntroText"] = $"The {Ordinal(Act)} act of {Ruler}'s reign begins.", ["IntroImageURL"] = Image("act")
        },
        "generate-act-details" => new JsonObject
        {
            ["Goal"] = Goal(), ["WithWinConstraint"] = Act == 3,
            ["RewardCard"] = Card(new JsonObject { ["Name"] = $"Reward of act {Act}", ["CardType"] = 0 }, 0)
        },
        "enrich-planning-cards" => new JsonObject { ["Cards"] = Cards(request["Cards"]) },
        "enrich-threat-card" => new JsonObject
        {
            ["Card"] = Card(request["Card"], 0), ["InstigatingCharacters"] = new JsonArray(), ["NewCharacters"] = new JsonArray()
        },
        "enrich-initial-position" => new JsonObject
        {
            ["InitialCard"] = Card(request["Card"], 0),
            ["InitialCharacters"] = new JsonArray(Character(Ruler, (string)State?["PCDescription"] ?? $"The ruler of {Setting}."))
        },
        "enrich-event" => Event(),
        "enrich-event-cards" => new JsonObject
        {
            ["Cards"] = new JsonArray(Card(new JsonObject { ["Name"] = "The first way", ["CardType"] = 3 }, 0),
                                      Card(new JsonObject { ["Name"] = "The second way", ["CardType"] = 3 }, 1))
        },
        "update-summary-plan" => new JsonObject
        {
            ["Summary"] = $"By turn {(int?)State?["NumTurn"] ?? 1}, {Ruler} had ruled through {(State?["History"] as JsonArray)?.Count ?? 0} events.",
            ["CharacterPlans"] = new JsonArray()
        },
        "enrich-end-game-event" => new JsonObject
        {
            ["Title"] = $"The end of {Ruler}'s reign", ["Text"] = $"So ends the story of {Ruler} in {Setting}.", ["ImageURL"] = Image("end")
        },
        _ => throw new ArgumentException(operation)
    };

    JsonNode InitialPosition()
    {
        var prompt = (string)request["Prompt"] ?? "";
        var words = prompt.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(3);
        var place = string.Join(' ', words.Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
        return new JsonObject
        {
            ["Name"] = place.Length == 0 ? "The Ruler" : $"The Ruler of {place}",
            ["Description"] = $"A ruler whose story begins with: {prompt}",
            ["ImageURL"] = Image("ruler"),
            ["Setting"] = new JsonObject
            {
                ["Description"] = prompt, ["IsAlternateHistory"] = false, ["NonHumans"] = new JsonArray(),
                ["AlternateDomainFeatures"] = new JsonArray(), ["AlternateMilitaryFeatures"] = new JsonArray(),
                ["AlternateElementsLevel"] = 0, ["VisualCategory"] = 0
            },
            ["Notes"] = ""
        };
    }

    JsonNode Goal()
    {
        var cards = (State?["CardList"] as JsonArray ?? []).ToList();
        var location = cards.FirstOrDefault(c => (int?)c["CardType"] == 0 && (bool?)c["IsOwnedByPlayer"] != false);
        return Act switch
        {
            1 => new JsonObject { ["$type"] = string.Format(GoalTypes, "RaiseArmy") },
            2 => new JsonObject { ["$type"] = string.Format(GoalTypes, "ExpandDomain") },
            _ => new JsonObject { ["$type"] = string.Format(GoalTypes, "Defend"), ["LocationCardID"] = (int?)location?["ID"] ?? 0 }
        };
    }

    JsonArray Cards(JsonNode cards) => new((cards as JsonArray ?? []).Select((card, i) => (JsonNode)Card(card, i)).ToArray());

    JsonObject Card(JsonNode card, int index)
    {
        var type = CardTypes[Math.Clamp((int?)card?["CardType"] ?? 0, 0, CardTypes.Length - 1)];
        var name = (string)card?["Name"] is { Length: > 0 } given ? given : $"{type} of {Ruler}";
        return new JsonObject
        {
            ["Name"] = name, ["FlavourText"] = $"{name}, in the time of {Ruler}.", ["ImageUrl"] = Image("card" + index),
            ["EnrichedEffects"] = new JsonArray(), ["EventText"] = (string)card?["PrecipitatingEvent"]
        };
    }

    JsonObject Event()
    {
        var first = (string)request["Event"]?["FirstOutcome"]?["RelatedCharacter"] ?? Ruler;
        var second = (string)request["Event"]?["SecondOutcome"]?["RelatedCharacter"] ?? Ruler;
        return new JsonObject
        {
            ["FirstContinuationFirstSentence"] = $"{first} takes the first way.", ["FirstContinuationSecondSentence"] = "The realm holds its breath.",
            ["FirstContinuationImageURL"] = Image("first"), ["FirstContinuationCharacters"] = new JsonArray(),
            ["SecondContinuationFirstSentence"] = $"{second} takes the second way.", ["SecondContinuationSecondSentence"] = "The realm waits.",
            ["SecondContinuationImageURL"] = Image("second"), ["SecondContinuationCharacters"] = new JsonArray(),
            ["NewCharacters"] = new JsonArray()
        };
    }

    JsonObject Character(string name, string description) =>
        new() { ["Name"] = name, ["Description"] = description, ["ImageURL"] = Image("character") };

    // Each image URL is new, as the client caches images by file name.
    string Image(string kind) => $"{baseUrl}/images/{kind}-{Guid.NewGuid():N}-{image++}.png";

    static string Ordinal(int act) => act switch { 1 => "first", 2 => "second", 3 => "third", _ => $"{act}th" };
}

namespace Telmetra.Thronedream.Core {
    // Three resources; the other names are other names for them. Each name follows its resource, in value order,
    // so that ToString gives Gold, Supplies or Influence (ResourceAnimation builds icon names from it).
    public enum Resource {
        Gold = 0,
        Abundance = Gold,
        Energy = Gold,
        Dominion = Gold,

        Supplies = 1,
        Blue = Supplies,
        Strife = Supplies,
        Wood = Supplies,
        VP = Supplies,
        Food = Supplies,
        Defense = Supplies,
        Piety = Supplies,

        Influence = 2,
        Red = Influence,
        Sorcery = Influence,
        Kingdom = Influence,
        Mana = Influence,
        Construction = Influence
    }
}

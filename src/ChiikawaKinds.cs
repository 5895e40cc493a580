/*
 * Enumerations whose integer values index balance tables and build item Ids.
 */
namespace ChiikawaAdventure
{
    public enum JobKind { Hunt, Weed, Drink, Work }
    public enum ItemKind { Outfit, Hat, Weapon, Accessory, Cape }
    public enum ItemRarity { Common, Rare, Epic, Legendary }
}

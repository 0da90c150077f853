// UserDataArmyModule compares MonsterData.Rarity values with Rarity.COMMON and imports ExtraActions.
global using Rarity = MonsterData.Rarity;

namespace ExtraActions { }

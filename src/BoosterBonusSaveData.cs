// BoosterBonusSaveData is the saved form of the booster bonuses: another name for CastleBonusSaveData.
global using BoosterBonusSaveData = CastleBonusSaveData;

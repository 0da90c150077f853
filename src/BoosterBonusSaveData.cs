// BoosterBonusSaveData is the saved form of the booster bonuses: the first commit's CastleBonusSaveData.
global using BoosterBonusSaveData = CastleBonusSaveData;

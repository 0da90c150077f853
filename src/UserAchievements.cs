using System;

/// <summary>
/// A player's achievement counters: kept in the profile and sent to the server, and read back for
/// another player (profile/get_achievements). Guild fields are empty outside a guild.
/// </summary>
[Serializable]
public class UserAchievements
{
	public string UserSocialId;
	public string GuildName;
	public string GuildBadge;
	public string GuildStatus;
	public int GuildStatusInt;
	public int GuildPlace;
	public int GuildDonated;
	public int GuildWarPoints;
	public bool isOpenGuild;
	public int PvpPlayed;
	public int PvpWins;
	public int GvgWins;
	public int RevengeSuccessTimes;
	public int TheLongestStrike;
	public int TopPVPDailyPosition;
	public int TopPVPMonthlyPosition;
	public int TournamentsPlayed;
	public int TournamentPoints;
	public int LastPlayTournamentId;
	public int PVEDefeated;
	public int StrongestHit;
	public int FriendsCount;
	public int MaxFriendsCount;
	public int GoldInGoldMineGot;
	public int PalPointsGot;
	public int MainQuestsCompleted;
	public int DailyQuestsCompleted;
	public int EpicQuestsCompleted;
	public int TrialsCompleted;
	public int SetsCompleted;
	public int UnitsInArmy;
	public int UnitsMet;
	public int UnitsCatched;
	public int UnitsSummoned;
	public int UnitsEvolved;
	public int UnitsFused;
	public int UnitsRevived;
	public int MegaEvolvedCount;
	public int EliteUnitsGot;
	public int OrbUnitsGot;
	public int EvoCatched;
	public int ShadowsInShadowCastleGot;
}

/// <summary>
/// The server's achievements answer for another player.
/// </summary>
[Serializable]
public class UserAchiev
{
	public UserAchievements achievements;
}

/// <summary>
/// The rows of the player info window, listed by section (ArchievementsSubType).
/// </summary>
public enum ArchievementsType
{
	GUILDWARPOINTS,
	GUILDDONATED,
	PVPBATTLES,
	PVPWINRATE,
	LONGESTSTRIKE,
	REVENGE,
	TOURNAMENTS,
	TOURNAMENTPOINTS,
	PLAYDAYS,
	FRIENDS,
	QUESTMAIN,
	QUESTDAILY,
	QUESTEPIC,
	TRIALS,
	STRONGESTHIT,
	GOLDMINEGOLD,
	DEATHS,
	PALLPOINTS,
	SETSCOMPLETED,
	ALLUNITS,
	UNITSMET,
	MONSTERSCATCH,
	UNITSSUMMONED,
	UNITSEVOLVE,
	UNITSEVO,
	UNITSMEGAEVOLVED,
	UNITSFUSE,
	UNITSRAISED,
	UNITSELIT,
	UNITSORBS,
	UNITSSHADOWS
}

/// <summary>
/// The sections of the player info window, in their order from the top.
/// </summary>
public enum ArchievementsSubType
{
	GUILD,
	PVP,
	ADVENTURE,
	CREATURES
}

/// <summary>
/// The rows of the guild info window.
/// </summary>
public enum ArchievementsGuildType
{
	LVL,
	GUILDRANK,
	PLACEINSEASON,
	GUILDMEMBERS,
	GUILDOFFICERS,
	GEMSINBANK,
	GVGPOINTS
}

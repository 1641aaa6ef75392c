/*
 * Declares the league store's operations: queries over members, games, results and rankings, the
 * monthly and yearly standings jobs, and the writes. IQueryable results are deferred queries that
 * run when enumerated, while IList results come back as lists. The ranking queries come in pairs,
 * one over all results and one limited to a start and end date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LeagueManager.Models
{
	public interface IMembershipRepository
	{
		IQueryable<Member> AllMembers();
		IQueryable<Game> AllActiveGames();
		IQueryable<DisplayResult> AllGameResults();
		IQueryable<MemberRanking> AllPlayersByOverallRanking();
		IQueryable<MemberRanking> AllPlayersByOverallRanking(DateTime start, DateTime end);
		IList<GameRanking> AllPlayersRankedByActiveGame();
		IList<GameRanking> AllPlayersRankedByActiveGame(DateTime start, DateTime end);
		IList<LeagueRanking> AllPlayersRankedByLeaguePoints(int year, int month);
		int GetLeagueValue(string valueName, DateTime date);
		void SeedLevels(int playersPerLevel, int numberOfLevels);
		void SetLevelBasedOnPreviousMonth(int year, int month);
		void UpdateStandingsForMonth(int year, int month);
		void UpdateStandingsForYear(int year);
		void SeedLevels();
		IEnumerable<LeagueProStanding> AllPlayersRankedByProPoints(int year);
		void AddResult(GameResult newResult);
		void RemoveGameResults(IList<long> gameIDs);
		void SaveMember(Member member);
		object GameResultsForMember(Member member);
		void SetFavoriteGamesFor(Member member, IEnumerable<Game> games);
		void IssueMembershipNumber(Member member, string number);
		IQueryable<Game> AllGames();
		void AddGame(Game game);
		void SaveChanges();
	}
}

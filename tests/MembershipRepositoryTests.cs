/*
 * Each test checks a repository's work through a second repository, so the checks see what was
 * stored rather than what the first one holds in memory. The league tests pin the scoring down
 * with small worked cases: stored levels are kept, levels move by the previous month's ranking,
 * seeding fills levels from the top, and pro points add each month's level and bonuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LeagueManager.Models;
using Xunit;

namespace LeagueManager.Tests
{
	// Each job through a new MembershipRepository, read back through another one.
	public class MembershipRepositoryTests : Database
	{
		/// <summary>
		/// Formats rankings as name, level and points joined by commas, so a whole table compares
		/// as one string.
		/// </summary>
		static string Levels(IEnumerable<LeagueRanking> rankings)
		{
			return string.Join(", ", rankings.Select(r => r.Name + " " + r.Level + " " + r.Points));
		}

		/// <summary>
		/// Saving Ann a second time updates her row, so only one member, Anne, is listed.
		/// </summary>
		[Fact]
		public void MembersAreSavedOnlyWithAName()
		{
			var ann = AddMember("Ann");
			ann.Name = "Anne";
			Repository.SaveMember(ann);
			Repository.SaveMember(new Member { Name = "" });

			Assert.Equal(new[] { "Anne" }, new MembershipRepository().AllMembers().Select(m => m.Name));
		}

		[Fact]
		public void GamesAreAddedAndListedActiveOrAll()
		{
			AddGame("Chess");
			AddGame("Go", false);

			var repository = new MembershipRepository();
			Assert.Equal(new[] { "Chess", "Go" }, repository.AllGames().Select(g => g.Name));
			Assert.Equal(new[] { "Chess" }, repository.AllActiveGames().Select(g => g.Name));
		}

		/// <summary>
		/// Today's result is listed before yesterday's, and removing its ID leaves only the older
		/// result.
		/// </summary>
		[Fact]
		public void ResultsAreListedNewestFirstAndRemovedByID()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			var chess = AddGame("Chess");
			AddResult(chess, ann, bob, DateTime.Today.AddDays(-1));
			AddResult(chess, bob, ann, DateTime.Today, tied: true, sanctioned: true);

			var results = new MembershipRepository().AllGameResults().ToList();
			Assert.Equal(new[] { "Bob Ann Chess True True", "Ann Bob Chess False False" },
				results.Select(r => string.Join(" ", r.Winner, r.Loser, r.Game, r.Tied, r.Sanctioned)));

			new MembershipRepository().RemoveGameResults(new[] { results[0].ID });
			Assert.Equal(new[] { results[1].ID }, new MembershipRepository().AllGameResults().Select(r => r.ID));
		}

		/// <summary>
		/// Ann won two Chess games and lost one. Go, which she never played, gets no row. Rows are
		/// anonymous objects, checked through their ToString text.
		/// </summary>
		[Fact]
		public void GameResultsForMemberCountsWinsAndLossesOfGamesPlayed()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			var chess = AddGame("Chess");
			AddGame("Go");
			AddResult(chess, ann, bob, DateTime.Today);
			AddResult(chess, ann, bob, DateTime.Today);
			AddResult(chess, bob, ann, DateTime.Today);

			var rows = (IEnumerable<object>)new MembershipRepository().GameResultsForMember(ann);
			Assert.Equal(new[] { "{ Name = Chess, Wins = 2, Losses = 1 }" }, rows.Select(r => r.ToString()));
		}

		/// <summary>
		/// The second call replaces the favourites rather than adding to them.
		/// </summary>
		[Fact]
		public void FavouriteGamesAreReplacedWhenSaved()
		{
			var ann = AddMember("Ann");
			var chess = AddGame("Chess");
			var go = AddGame("Go");
			Repository.SetFavoriteGamesFor(ann, new[] { chess });
			Repository.SaveChanges();
			Repository.SetFavoriteGamesFor(ann, new[] { go });
			Repository.SaveChanges();

			var saved = new MembershipRepository().AllMembers().Single();
			Assert.Equal(new[] { "Go" }, saved.MemberFavouriteGames.Select(f => f.Game.Name));
		}

		/// <summary>
		/// A number already issued is refused with InvalidOperationException, and it stays with
		/// Ann.
		/// </summary>
		[Fact]
		public void MembershipNumberIsIssuedOnce()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			Repository.IssueMembershipNumber(ann, "M1");
			Repository.SaveChanges();

			Assert.Throws<InvalidOperationException>(() => Repository.IssueMembershipNumber(bob, "M1"));
			Assert.Equal("M1", new MembershipRepository().AllMembers().Single(m => m.Name == "Ann").MembershipNumbers.Single().Number);
		}

		/// <summary>
		/// Only three of the six results count. The evening result on the last day counts, so the
		/// end date covers its whole day. The results from the days just outside the range, and the
		/// one in the inactive Go, are dropped. The tie counts only as a tie, giving Cy 1-0-1, Ann
		/// 1-1-0 and Bob 0-1-1.
		/// </summary>
		[Fact]
		public void RankingsCountWholeDaysOfActiveGames()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			var cy = AddMember("Cy");
			var chess = AddGame("Chess");
			var start = new DateTime(2025, 3, 1);
			var end = new DateTime(2025, 3, 31);
			AddResult(chess, ann, bob, start.AddHours(9));
			AddResult(chess, cy, ann, end.AddHours(18));
			AddResult(chess, bob, cy, start.AddDays(3), tied: true);
			AddResult(chess, bob, cy, start.AddDays(-1));
			AddResult(chess, bob, cy, end.AddDays(1));
			AddResult(AddGame("Go", false), bob, ann, start.AddDays(2));

			var overall = Repository.AllPlayersByOverallRanking(start, end);
			Assert.Equal(new[] { "Cy 1 0 1", "Ann 1 1 0", "Bob 0 1 1" },
				overall.ToList().Select(r => string.Join(" ", r.Name, r.WinCount, r.LossCount, r.TieCount)));
			var bygame = Repository.AllPlayersRankedByActiveGame(start, end);
			Assert.Equal(new[] { "Chess Cy 1", "Chess Ann 1", "Chess Bob 0" },
				bygame.Select(r => string.Join(" ", r.Game.Name, r.Player.Name, r.Player.WinCount)));
		}

		/// <summary>
		/// The 5 takes effect only after the day it is set. On that day the older 3 is returned,
		/// and a day later 5. An earlier date with no value, or an unknown name, gives 0.
		/// </summary>
		[Fact]
		public void LeagueValueIsTheNewestSetBeforeTheDate()
		{
			var dc = new MembershipDataContext();
			dc.LeagueValues.InsertOnSubmit(new LeagueValue { EventType = "casualwin", PointsValue = 5, DateSet = new DateTime(2020, 1, 1) });
			dc.SubmitChanges();

			Assert.Equal(0, Repository.GetLeagueValue("casualwin", new DateTime(2010, 1, 1)));
			Assert.Equal(3, Repository.GetLeagueValue("casualwin", new DateTime(2020, 1, 1)));
			Assert.Equal(5, Repository.GetLeagueValue("casualwin", new DateTime(2020, 1, 2)));
			Assert.Equal(0, Repository.GetLeagueValue("nosuchvalue", new DateTime(2020, 1, 2)));
		}

		/// <summary>
		/// Ann's 7 and Bob's 11 are odd, which two passes adding onto the same points could not
		/// give. So the second update rescores the month rather than adding to it. The list runs
		/// highest level first, then most points.
		/// </summary>
		[Fact]
		public void MonthlyStandingsScoreEachResultAndKeepStoredLevels()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			var cy = AddMember("Cy");
			var chess = AddGame("Chess");
			AddStanding(ann, 2025, 6, 1, 0);
			AddStanding(bob, 2025, 6, 0, 0);
			AddStanding(cy, 2025, 6, 0, 0);
			// Ann is a level above the others, so only Bob and Cy's draw is doubled.
			AddResult(chess, ann, bob, new DateTime(2025, 6, 2));
			AddResult(chess, bob, cy, new DateTime(2025, 6, 3), tied: true, sanctioned: true);
			AddResult(chess, cy, ann, new DateTime(2025, 6, 4), sanctioned: true);
			AddResult(chess, ann, bob, new DateTime(2025, 6, 5), tied: true);

			// A new repository reads the standings stored above, as the program does.
			var repository = new MembershipRepository();
			repository.UpdateStandingsForMonth(2025, 6);
			repository.UpdateStandingsForMonth(2025, 6);

			Assert.Equal("Ann 1 7, Cy 0 14, Bob 0 11", Levels(new MembershipRepository().AllPlayersRankedByLeaguePoints(2025, 6)));
		}

		/// <summary>
		/// January's previous month is December of the year before. On level 1, Ann's 10 is top and
		/// goes up to 2, Cy's 7 stays, and Bob's 5 drops to 0. On level 0, Dee's 3 rises to 1 and
		/// Eve stays at 0. Fin, with no standing, starts on 0.
		/// </summary>
		[Fact]
		public void LevelsFollowThePreviousMonthsScores()
		{
			var names = new[] { "Ann", "Bob", "Cy", "Dee", "Eve", "Fin" };
			var members = names.Select(AddMember).ToArray();
			AddStanding(members[0], 2025, 12, 1, 10);
			AddStanding(members[1], 2025, 12, 1, 5);
			AddStanding(members[2], 2025, 12, 1, 7);
			AddStanding(members[3], 2025, 12, 0, 3);
			AddStanding(members[4], 2025, 12, 0, 1);

			var repository = new MembershipRepository();
			repository.SetLevelBasedOnPreviousMonth(2026, 1);
			repository.SaveChanges();

			// Top of a level goes up, bottom goes down but not below 0, the new member starts on 0.
			Assert.Equal("Ann 2 0, Cy 1 0, Dee 1 0, Bob 0 0, Eve 0 0, Fin 0 0",
				Levels(new MembershipRepository().AllPlayersRankedByLeaguePoints(2026, 1).OrderByDescending(r => r.Level).ThenBy(r => r.Name)));
		}

		/// <summary>
		/// Seven players fill two places on each of three levels, and standings land in the current
		/// month. The winners Dee and Cy go to level 2, the losers Eve and Bob to level 1, and the
		/// three without games to level 0.
		/// </summary>
		[Fact]
		public void SeedLevelsFillsLevelsFromTheTop()
		{
			var names = new[] { "Ann", "Bob", "Cy", "Dee", "Eve", "Fin", "Gus" };
			var members = names.Select(AddMember).ToArray();
			var chess = AddGame("Chess");
			AddResult(chess, members[3], members[4], DateTime.Today, sanctioned: true);
			AddResult(chess, members[2], members[1], DateTime.Today);

			Repository.SeedLevels(2, 3);

			// Every player left over after the levels above goes on the bottom one.
			Assert.Equal("Dee 2 0, Cy 2 0, Eve 1 0, Bob 1 0, Gus 0 0, Fin 0 0, Ann 0 0",
				Levels(new MembershipRepository().AllPlayersRankedByLeaguePoints(DateTime.Now.Year, DateTime.Now.Month)));
		}

		/// <summary>
		/// March gives Ann level 1 plus the winner's 5, making 6, and Bob 1 plus the runner-up's 3,
		/// making 4. Cy gets only 1, and Dee, alone on level 0, gets 5. April adds 1 plus 5 for Cy,
		/// alone on level 1, making 7. Dee's December standing adds nothing.
		/// </summary>
		[Fact]
		public void ProStandingsAddLevelAndBonusesForEachMonthButDecember()
		{
			var names = new[] { "Ann", "Bob", "Cy", "Dee" };
			var members = names.Select(AddMember).ToArray();
			AddStanding(members[0], 2025, 3, 1, 9);
			AddStanding(members[1], 2025, 3, 1, 5);
			AddStanding(members[2], 2025, 3, 1, 1);
			AddStanding(members[3], 2025, 3, 0, 4);
			AddStanding(members[2], 2025, 4, 1, 3);
			AddStanding(members[3], 2025, 12, 3, 9);

			Repository.UpdateStandingsForYear(2025);

			var standings = new MembershipRepository().AllPlayersRankedByProPoints(2025);
			Assert.Equal(new[] { "Cy 7", "Ann 6", "Dee 5", "Bob 4" }, standings.Select(p => p.Member.Name + " " + p.ProPoints));
		}

		/// <summary>
		/// Months 0 and 13 are out of range, and so is a year after the current one. Each is
		/// refused with ArgumentException.
		/// </summary>
		[Fact]
		public void BadMonthOrFutureYearIsRefused()
		{
			Assert.Throws<ArgumentException>(() => Repository.UpdateStandingsForMonth(2025, 13));
			Assert.Throws<ArgumentException>(() => Repository.SetLevelBasedOnPreviousMonth(2025, 0));
			Assert.Throws<ArgumentException>(() => Repository.UpdateStandingsForYear(DateTime.Now.Year + 1));
		}
	}
}

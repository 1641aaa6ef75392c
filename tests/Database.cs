/*
 * Rebuilds the shared LeagueManager.db file before each test, and offers helpers that add members,
 * games, results and standings. Every test deletes and recreates that one file, so the assembly
 * attribute runs tests one at a time.
 */
using System;
using System.IO;

using LeagueManager.Models;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LeagueManager.Tests
{
	// Each test starts on a fresh database made from Membership.sql, where App.config points.
	public abstract class Database
	{
		/// <summary>
		/// This is a field initializer, so the repository exists before the constructor body
		/// rebuilds the file.
		/// </summary>
		protected readonly MembershipRepository Repository = new MembershipRepository();

		protected Database()
		{
			// File.Delete does nothing when the file is missing, so the first run needs no
			// existing file.
			File.Delete("LeagueManager.db");
			using (var connection = new SqliteConnection("Data Source=LeagueManager.db"))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = File.ReadAllText("Membership.sql");
				command.ExecuteNonQuery();
			}
		}

		protected Member AddMember(string name)
		{
			var member = new Member { Name = name };
			Repository.SaveMember(member);
			return member;
		}

		protected Game AddGame(string name, bool active = true)
		{
			var game = new Game { Name = name, Active = active };
			Repository.AddGame(game);
			return game;
		}

		protected void AddResult(Game game, Member winner, Member loser, DateTime date, bool tied = false, bool sanctioned = false)
		{
			Repository.AddResult(new GameResult { Game = game, WinningMember = winner, LosingMember = loser, ReportedDate = date, Tied = tied, SanctionedGame = sanctioned });
		}

		/// <summary>
		/// Writes a standing through its own data context, bypassing the repository. It reads
		/// member.ID, so the member must already be saved.
		/// </summary>
		protected static void AddStanding(Member member, int year, int month, int level, int points)
		{
			var dc = new MembershipDataContext();
			dc.LeagueStandings.InsertOnSubmit(new LeagueStanding { MemberID = member.ID, Year = year, Month = month, Level = level, CurrentPoints = points });
			dc.SubmitChanges();
		}
	}
}

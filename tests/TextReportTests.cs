/*
 * Checks the exact text of each report: numbered lines, tabs, trailing spaces and CRLF line ends.
 * Each test first adds members and results, and runs the monthly update where a report needs
 * standings.
 */
using System;

using LeagueManager.Reports;
using Xunit;

namespace LeagueManager.Tests
{
	public class TextReportTests : Database
	{
		/// <summary>
		/// TextReport reads a static repository. Pointing it at this test's repository makes the
		/// reports read the freshly built database.
		/// </summary>
		public TextReportTests()
		{
			TextReport.MembershipRepository = Repository;
		}

		/// <summary>
		/// The tie, recorded with Bob as winner, adds a tie to both players. That makes Ann 1 0 1
		/// and Bob 0 1 1.
		/// </summary>
		[Fact]
		public void OverallReportNumbersPlayersByWinsLossesAndTies()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			var chess = AddGame("Chess");
			AddResult(chess, ann, bob, DateTime.Today);
			AddResult(chess, bob, ann, DateTime.Today, tied: true);

			Assert.Equal("1. Ann\t1 0 1 \r\n2. Bob\t0 1 1 \r\n", TextReport.GenerateOverallReport());
		}

		/// <summary>
		/// Each game's name is underlined with one asterisk per letter: five for Chess and two for
		/// Go.
		/// </summary>
		[Fact]
		public void ByGameReportHasASectionForEachActiveGame()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			AddResult(AddGame("Chess"), bob, ann, DateTime.Today);
			AddResult(AddGame("Go"), ann, bob, DateTime.Today);

			Assert.Equal("\r\nChess\r\n*****\r\n\r\n1. Bob\t1 0 0 \r\n2. Ann\t0 1 0 \r\n"
				+ "\r\nGo\r\n**\r\n\r\n1. Ann\t1 0 0 \r\n2. Bob\t0 1 0 \r\n", TextReport.GenerateByGameReport());
		}

		[Fact]
		public void LeagueReportListsThisMonthsStandings()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			AddResult(AddGame("Chess"), ann, bob, DateTime.Today);
			Repository.UpdateStandingsForMonth(DateTime.Now.Year, DateTime.Now.Month);

			// Both start on level 0, so a casual win's 3 and loss's 1 are doubled.
			Assert.Equal("1.\tLevel 0 \t Points 6 \tAnn\r\n2.\tLevel 0 \t Points 2 \tBob\r\n", TextReport.GenerateLeagueReport());
		}

		[Fact]
		public void ProPointReportRecalculatesThisYearFromMonthlyStandings()
		{
			var ann = AddMember("Ann");
			var bob = AddMember("Bob");
			AddResult(AddGame("Chess"), ann, bob, new DateTime(DateTime.Now.Year, 1, 15));
			Repository.UpdateStandingsForMonth(DateTime.Now.Year, 1);

			// Level 0 plus the level winner's bonus of 5 and the runner-up's of 3.
			Assert.Equal("1.\tAnn \t Points 5\r\n2.\tBob \t Points 3\r\n", TextReport.GenerateLeagueProPointReport());
		}
	}
}

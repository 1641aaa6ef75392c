/*
 * Plain property bags without table mappings, so LINQ to SQL never stores them. DisplayResult
 * carries names in place of member and game entities, and GameRanking pairs a game entity with one
 * player's counts in that game.
 */
using System;

namespace LeagueManager.Models
{
	// The rows that MembershipRepository's queries fill and the reports read.
	public class DisplayResult
	{
		public long ID { get; set; }
		public string Winner { get; set; }
		public string Loser { get; set; }
		public bool Tied { get; set; }
		public bool Sanctioned { get; set; }
		public string Game { get; set; }
		public DateTime Date { get; set; }
	}

	public class MemberRanking
	{
		public string Name { get; set; }
		public int WinCount { get; set; }
		public int LossCount { get; set; }
		public int TieCount { get; set; }
	}

	public class GameRanking
	{
		public Game Game { get; set; }
		public MemberRanking Player { get; set; }
	}

	public class LeagueRanking
	{
		public string Name { get; set; }
		public int Level { get; set; }
		public int Points { get; set; }
	}
}

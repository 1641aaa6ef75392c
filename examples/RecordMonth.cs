/*
 * Builds a small league in one repository and scores it. Games and members are saved before any
 * result, since each GameResult points at those saved entities. Then three results dated today are
 * added, and the current month's standings are worked out from them.
 */
using System;

using LeagueManager.Models;

namespace LeagueManager.Examples
{
	// Records this month's games through the model layer, then updates this month's standings.
	class RecordMonth
	{
		static void Main()
		{
			var repository = new MembershipRepository();

			var chess = new Game { Name = "Chess", Active = true };
			var go = new Game { Name = "Go", Active = true };
			repository.AddGame(chess);
			repository.AddGame(go);

			var ann = new Member { Name = "Ann" };
			var bob = new Member { Name = "Bob" };
			var cy = new Member { Name = "Cy" };
			repository.SaveMember(ann);
			repository.SaveMember(bob);
			repository.SaveMember(cy);

			repository.AddResult(new GameResult { Game = chess, WinningMember = ann, LosingMember = bob, ReportedDate = DateTime.Today });
			repository.AddResult(new GameResult { Game = chess, WinningMember = ann, LosingMember = cy, ReportedDate = DateTime.Today, SanctionedGame = true });
			// A draw still fills both member slots. The Tied flag, not which player is named
			// winner, marks it a draw.
			repository.AddResult(new GameResult { Game = go, WinningMember = cy, LosingMember = bob, ReportedDate = DateTime.Today, Tied = true });

			repository.UpdateStandingsForMonth(DateTime.Now.Year, DateTime.Now.Month);
		}
	}
}

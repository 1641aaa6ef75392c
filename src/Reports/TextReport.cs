/*
 * Builds plain-text ranking reports as strings from the shared MembershipRepository, each row
 * numbered by a local counter in the order the repository returns and ended with CRLF. The overall
 * and per-game reports show win, loss and tie counts. The league report uses the current local
 * year and month. The pro-point report uses the current year and updates that year's standings
 * before reading them.
 */
using System;
using System.Linq;
using System.Text;
using LeagueManager.Models;

namespace LeagueManager.Reports
{
    class TextReport
    {
        // One repository for the process; a test gives it one on its own database.
        internal static MembershipRepository MembershipRepository = new MembershipRepository();

        public static string GenerateOverallReport()
        {
            StringBuilder sb = new StringBuilder();

            // The number only counts rows, so players with equal records still get different
            // numbers; a row reads like "1. Name\t3 1 0 " with a space before the CRLF.
            int n = 1;
            foreach (var rank in MembershipRepository.AllPlayersByOverallRanking())
            {
                sb.Append(n);
                sb.Append(". ");
                sb.Append(rank.Name);
                sb.Append("\t");
                sb.Append(rank.WinCount);
                sb.Append(" ");
                sb.Append(rank.LossCount);
                sb.Append(" ");
                sb.Append(rank.TieCount);
                sb.Append(" ");
                sb.Append("\r\n");
                n++;
            }
            return sb.ToString();
        }

        public static string GenerateByGameReport()
        {
            StringBuilder sb = new StringBuilder();

            var games = MembershipRepository.AllPlayersRankedByActiveGame();
            int n;
            // The inner query below scans all of games again for every distinct name, so the work
            // grows with rows times games.
            foreach (var currentgame in (from r in games select r.Game.Name).Distinct())
            {
                // Reset per game so each section numbers its players from 1.
                n = 1;
                sb.Append("\r\n");
                sb.Append(currentgame);
                sb.Append("\r\n");
                // Gives an underline of asterisks as long as the name, e.g. "Chess" gives "*****";
                // an empty name still gives one asterisk.
                sb.Append("*".PadLeft(currentgame.Length, '*'));
                sb.Append("\r\n\r\n");
                foreach (var rank in from r in games where r.Game.Name==currentgame select r)
                {
                    sb.Append(n);
                    sb.Append(". ");
                    sb.Append(rank.Player.Name);
                    sb.Append("\t");
                    // These are the player's overall counts, the same in every game section.
                    sb.Append(rank.Player.WinCount);
                    sb.Append(" ");
                    sb.Append(rank.Player.LossCount);
                    sb.Append(" ");
                    sb.Append(rank.Player.TieCount);
                    sb.Append(" ");
                    sb.Append("\r\n");
                    n++;
                }
            }
            return sb.ToString();
        }
        public static string GenerateLeagueReport()
        {
            StringBuilder sb = new StringBuilder();

            int n = 1;
            foreach (var rank in MembershipRepository.AllPlayersRankedByLeaguePoints(DateTime.Now.Year, DateTime.Now.Month))
            {
                sb.Append(n);
                sb.Append(".\tLevel ");
                sb.Append(rank.Level);
                sb.Append(" \t Points ");
                sb.Append(rank.Points);
                sb.Append(" \t");
                sb.Append(rank.Name);
                sb.Append("\r\n");
                n++;
            }
            return sb.ToString();
        }
        public static string GenerateLeagueProPointReport()
        {
            StringBuilder sb = new StringBuilder();

            int n = 1;
            // Called before the query so the ranking reads standings after this update.
            MembershipRepository.UpdateStandingsForYear(DateTime.Now.Year);
            foreach (var rank in MembershipRepository.AllPlayersRankedByProPoints(DateTime.Now.Year))
            {
                sb.Append(n);
                sb.Append(".\t");
                sb.Append(rank.Member.Name);
                sb.Append(" \t Points ");
                sb.Append(rank.ProPoints);
                sb.Append("\r\n");
                n++;
            }
            return sb.ToString();
        }
    }
}

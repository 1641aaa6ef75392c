using System.Linq;

using LeagueManager.Models;

namespace Trinity.LeagueManager.Utilities
{
	public static class MemberExtensions
	{
		// The member's level in that month; a member with no standing yet is on level 0, as
		// MembershipRepository starts new members.
		public static int GetLeagueStandingInMonth(this Member member, int year, int month)
		{
			var standing = member.LeagueStandings.FirstOrDefault(s => s.Year == year && s.Month == month);
			return standing == null ? 0 : standing.Level;
		}
	}
}

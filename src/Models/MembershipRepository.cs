using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Trinity.LeagueManager.Utilities;

namespace LeagueManager.Models
{
	public class MembershipRepository : IMembershipRepository
	{
		MembershipDataContext dc;

		// Query Methods

		public IQueryable<Member> AllMembers()
		{
			EnsureContext();
			return dc.Members.Select(m => m);
		}

		public IQueryable<Game> AllActiveGames()
		{
			EnsureContext();
			return dc.Games.Where(g => g.Active == true);
		}

		public IQueryable<DisplayResult> AllGameResults()
		{
			EnsureContext();
			// Newest results first.
			return from g in dc.GameResults.OrderByDescending(g => g.ReportedDate)
				   select new DisplayResult
				   {
					   ID = g.ID,
					   Winner = g.WinningMember.Name,
					   Loser = g.LosingMember.Name,
					   Tied = g.Tied,
					   Sanctioned = g.SanctionedGame,
					   Game = g.Game.Name,
					   Date = g.ReportedDate
				   };
		}



		public IQueryable<MemberRanking> AllPlayersByOverallRanking()
		{
			return AllPlayersByOverallRanking(DateTime.Today.AddMonths(-1), DateTime.Today);
		}
		/// <summary>
		/// Both ends of the range are whole days, so every result on the end date counts. Only
		/// results for active games are counted.
		/// </summary>
		public IQueryable<MemberRanking> AllPlayersByOverallRanking(DateTime start, DateTime end)
		{
			EnsureContext();
			//get all results for given period
			var results = dc.GameResults.Where(g => start <= g.ReportedDate.Date && end >= g.ReportedDate.Date && g.Game.Active == true);

			//get all players, and select their game stats against results in date range
			var allplayers = (from m in dc.Members
							  join w in results on m.ID equals w.Winner
							  select m)
							  .Union(
							  from m in dc.Members
							  join l in results on m.ID equals l.Loser
							  select m)
							  .Distinct();

			return (from m in allplayers
				   select new MemberRanking
				   {
					   Name = m.Name,
					   WinCount = results.Where(win => m.ID == win.Winner && win.Tied == false).Count(),
					   LossCount = results.Where(loss => m.ID == loss.Loser && loss.Tied == false).Count(),
					   TieCount = results.Where(win => m.ID == win.Winner && win.Tied == true).Count() + results.Where(loss => m.ID == loss.Loser && loss.Tied == true).Count()
				   })
				   .OrderByDescending(r => r.WinCount).ThenBy(r => r.LossCount).ThenBy(r => r.TieCount);
		}

		public IList<GameRanking> AllPlayersRankedByActiveGame()
		{
			return AllPlayersRankedByActiveGame(DateTime.Today.AddMonths(-1), DateTime.Today);
		}
		public IList<GameRanking> AllPlayersRankedByActiveGame(DateTime start, DateTime end)
		{
			EnsureContext();
			var rankings = new List<GameRanking>();
			// AddRange runs each game's query inside the loop, so the results are fixed per game
			// before the next one.
			foreach (Game activegame in dc.Games.Where(g => g.Active))
			{
				//get all game results played within the date period
				var results = dc.GameResults.Where(g => start <= g.ReportedDate.Date && end >= g.ReportedDate.Date && g.Game.ID == activegame.ID);

				//select all players who won or lost at least one game
				var allplayers = (from m in dc.Members
								  join w in results on m.ID equals w.Winner
								  select m)
								  .Union(
								  from m in dc.Members
								  join l in results on m.ID equals l.Loser
								  select m)
								  .Distinct();

				//select playerstats based on results in the period
				rankings.AddRange((from m in allplayers
								  select new GameRanking
								  {
									  Game = activegame,
									  Player = new MemberRanking
									  {
										  Name = m.Name,
										  WinCount = results.Where(win => m.ID == win.Winner && win.Tied == false).Count(),
										  LossCount = results.Where(loss => m.ID == loss.Loser && loss.Tied == false).Count(),
										  TieCount = results.Where(win => m.ID == win.Winner && win.Tied == true).Count() + results.Where(loss => m.ID == loss.Loser && loss.Tied == true).Count()
									  },
								  })
								  .OrderBy(r => r.Game.Name).ThenByDescending(r => r.Player.WinCount).ThenBy(r => r.Player.LossCount).ThenBy(r => r.Player.TieCount).ThenBy(r => r.Player.Name));
			}
			return rankings;
		}

		public IList<LeagueRanking> AllPlayersRankedByLeaguePoints(int year, int month)
		{
			EnsureContext();
			var results = from r in dc.LeagueStandings
						  where r.Year == year && r.Month == month
						  orderby r.Level descending, r.CurrentPoints descending
						  select new LeagueRanking
						  {
							  Name = r.Member.Name,
							  Level = r.Level,
							  Points = r.CurrentPoints
						  };
			//return a copy of the query results (the query isn't run until ToList() is called on it)
			return results.ToList<LeagueRanking>();
		}

		/// <summary>
		/// Returns the newest value set strictly before the date, or 0 when none exists.
		/// </summary>
		public int GetLeagueValue(string valueName, DateTime date)
		{
			EnsureContext();
			//get newest
			var q = from v in dc.LeagueValues
					where v.EventType == valueName && v.DateSet < date
					orderby v.DateSet descending
					select v.PointsValue;

			return q.FirstOrDefault<int>();
		}

		public void SeedLevels(int playersPerLevel, int numberOfLevels)
		{
			EnsureContext();
			//just in case there are no standings yet for this month, ensure the standings contains a reasonable-looking list of players who are active
			UpdateStandingsForMonth(DateTime.Now.Year, DateTime.Now.Month);

			//now that there are standings, we can seed the standings (THIS OVERWRITES ALL POINTS AND LEVELS for THIS MONTH'S STANDINGS)
			//select players with the most recent standing that's active, without duplicates
			var players = (from s in dc.LeagueStandings
						   orderby s.Year descending, s.Month descending, s.CurrentPoints descending, s.MemberID descending
						   select s.MemberID)
						   .AsEnumerable()
						   .Distinct()
						   .ToList<int>();

			//clean out the recent months of standings, so no dupes are created
			dc.LeagueStandings.DeleteAllOnSubmit(dc.LeagueStandings.Where(s => s.Year == DateTime.Now.Year && s.Month == DateTime.Now.Month));
			// The deletes are submitted before any insert so this month never holds two standings
			// for one member.
			dc.SubmitChanges();

			//start from the top
			int level = numberOfLevels - 1;
			int playersonthislevel = playersPerLevel;
			foreach (int memberid in players)
			{
				var s = new LeagueStanding();
				s.Member = dc.Members.Single(m => m.ID == memberid);
				s.Year = DateTime.Now.Year;
				s.Month = DateTime.Now.Month;
				s.Level = level;
				s.CurrentPoints = 0;
				dc.LeagueStandings.InsertOnSubmit(s);

				playersonthislevel--;
				// the bottom level (0) takes every player left over
				if (playersonthislevel == 0 && level > 0)
				{
					playersonthislevel = playersPerLevel;
					level--;
				}
			}
			dc.SubmitChanges();
		}

		public void SetLevelBasedOnPreviousMonth(int year, int month)
		{
			if (month < 1 || month > 12)
			{
				throw new ArgumentException("Month must be between 1 and 12");
			}

			EnsureContext();

			// For January, the previous month is December of the year before.
			int prevmonth = month - 1;
			int prevyear = year;
			if (prevmonth == 0) // must be in the range of 1 to 12 (database constraint)
			{
				prevmonth = 12; // January follows December of the previous year
				prevyear--;
			}

			foreach (var member in dc.Members)
			{
				LeagueStanding standing = new LeagueStanding();

				//March 2010 might be the starting period before any standings are calculated (in which case, the query bombs since one member has no level info for February 2010, the previous month)
				if (dc.LeagueStandings.Count(s => s.Year == prevyear && s.Month == prevmonth) > 0)
				{
					if (member.LeagueStandings.Count(s => s.Year == prevyear && s.Month == prevmonth) > 0)
					{
						//get last month's member level
						var level = member.LeagueStandings.Single(s => s.Year == prevyear && s.Month == prevmonth).Level;

						// if they have the highest or lowest points for that level
						var lastmonthpoints = member.LeagueStandings.Single(s => s.Year == prevyear && s.Month == prevmonth).CurrentPoints;
						// Everyone sharing the top score of their level goes up. A player alone on
						// a level, or a level where all scores are equal, matches the maximum and
						// so goes up rather than down.
						var upgradepoints = dc.LeagueStandings.Where(s => s.Year == prevyear && s.Month == prevmonth && s.Level == level).Max(s => s.CurrentPoints);
						var downgradepoints = dc.LeagueStandings.Where(s => s.Year == prevyear && s.Month == prevmonth && s.Level == level).Min(s => s.CurrentPoints);
						standing.Year = year;
						standing.Month = month;
						if (lastmonthpoints == upgradepoints)
						{
							//ensure they go up
							standing.Level = level + 1;
						}
						else if (lastmonthpoints == downgradepoints && level > 0)
						{
							//knock down a level (if they're not in the minimum level!)
							standing.Level = level - 1;
						}
						else
						{
							standing.Level = level;
						}
					}
					else //if the member is new, it doesn't matter what the level is - it's changing over the months anyway...
					{
						standing.Year = year;
						standing.Month = month;
						standing.Level = 0;
					}
				}
				else
				{
					standing.Year = year;
					standing.Month = month;
					standing.Level = 0;
				}


				standing.CurrentPoints = 0;
				// The new standings are only attached to the member; they reach the database when
				// the caller calls SubmitChanges.
				member.LeagueStandings.Add(standing);
			}
		}

		public void UpdateStandingsForMonth(int year, int month)
		{
			if (month < 1 || month > 12)
			{
				throw new ArgumentException("Month must be between 1 and 12");
			}

			EnsureContext();

			// Levels are set only when the month has no standings yet, so a rerun keeps the levels
			// already stored.
			if (dc.LeagueStandings.Count(l => l.Year == year && l.Month == month) == 0)
			{
				SetLevelBasedOnPreviousMonth(year, month);
			}

			//find membership standing, or add or reactivate and start them off in Level 0
			var standings = new Dictionary<Member, LeagueStanding>();
			foreach (var result in dc.GameResults.Where(g => g.ReportedDate.Year == year && g.ReportedDate.Month == month))
			{
				int winpoints, losepoints;
				if (result.Tied)
				{
					if (result.SanctionedGame)
					{
						// In a draw, both players get the same draw value.
						winpoints = GetLeagueValue("sanctioneddraw", result.ReportedDate);
						losepoints = GetLeagueValue("sanctioneddraw", result.ReportedDate);
					}
					else
					{
						winpoints = GetLeagueValue("casualdraw", result.ReportedDate);
						losepoints = GetLeagueValue("casualdraw", result.ReportedDate);
					}
				}
				else if (result.SanctionedGame)
				{
					winpoints = GetLeagueValue("sanctionedwin", result.ReportedDate);
					losepoints = GetLeagueValue("sanctionedloss", result.ReportedDate);
				}
				else
				{
					winpoints = GetLeagueValue("casualwin", result.ReportedDate);
					losepoints = GetLeagueValue("casualloss", result.ReportedDate);
				}

				//if the players have the same standing, both players' points are doubled
				if (result.WinningMember.GetLeagueStandingInMonth(year, month) == result.LosingMember.GetLeagueStandingInMonth(year, month))
				{
					winpoints *= 2;
					losepoints *= 2;
				}

				SetStandingsAfterGame(standings, result.WinningMember, winpoints, year, month);
				SetStandingsAfterGame(standings, result.LosingMember, losepoints, year, month);


			}
			dc.SubmitChanges();
		}

		public void UpdateStandingsForYear(int year)
		{
			// The current year is allowed even though its later months may have no standings yet.
			if (year > DateTime.Now.Year)
			{
				throw new ArgumentException("Year must be this year or in the past.");
			}

			EnsureContext();

			//Pro Eligibility bonus points for each top two players at the end of each month
			var propoints = new Dictionary<Member, int>();
			//foreach month, check their stats, and accumlate how many points they accrued during the top two spots that month
			for (int month = 1; month < 12; month++) //look for every month except December
			{
				var date = new DateTime(year, month, 1);

				//the bonuses may have changed over time, so query them by month

				var levelwinnerbonus = GetLeagueValue("levelwinnerbonus", date);
				var levelrunnerupbonus = GetLeagueValue("levelrunnerupbonus", date);

				var levels = dc.LeagueStandings.Where(l => l.Year == year && l.Month == month);
				if (levels.Count() > 0)
				{
					var stats = from r in levels
								orderby r.Level descending, r.CurrentPoints descending
								select new { Level = r.Level, Points = r.CurrentPoints, Member = r.Member };

					int highestlevel = stats.Max(r => r.Level);

					// Starting above the highest level makes the first entry reset the counters.
					int currentlevel = highestlevel + 1;
					bool firstwinner = false;
					bool runnerup = false;
					foreach (var entry in stats)
					{
						if (currentlevel != entry.Level) // if we're onto a new level descending, reset the counters
						{
							currentlevel = entry.Level;
							firstwinner = false;
							runnerup = false;
						}

						// Every standing earns its level number. The first two entries on each
						// level also get the winner and runner-up bonuses, so with a winner bonus
						// of 5, the top player on level 2 gets 7. Among equal points, query order
						// decides who gets the bonus.
						int points = entry.Level;
						if (!firstwinner)
						{
							points += levelwinnerbonus;
							firstwinner = true;
						}
						else if (!runnerup)
						{
							points += levelrunnerupbonus;
							runnerup = true;
						}

						if (propoints.Keys.Contains(entry.Member)) //if the member has earned some points previously, add those points to the value in the dictionary
						{
							propoints[entry.Member] += points;
						}
						else //for the first time, initialize the value in the dictionary
						{
							propoints[entry.Member] = points;
						}
					}
				}

				//delete pro standings for the selected year
				dc.LeagueProStandings.DeleteAllOnSubmit(dc.LeagueProStandings.Where(s => s.Year == year));

				//save results back to db
				foreach (Member key in propoints.Keys)
				{
					var p = new LeagueProStanding
					{
						Member = key,
						ProPoints = propoints[key],
						Year = year
					};
					dc.LeagueProStandings.InsertOnSubmit(p);
				}

				dc.SubmitChanges();
			}
		}

		public void SeedLevels()
		{
			var playersperlevel = GetLeagueValue("playersperlevel", DateTime.Now);
			var numberoflevels = GetLeagueValue("numberoflevels", DateTime.Now);

			this.SeedLevels(playersperlevel, numberoflevels);
		}

		public IEnumerable<LeagueProStanding> AllPlayersRankedByProPoints(int year)
		{
			EnsureContext();
			var standings = dc.LeagueProStandings.Where(l => l.Year == year);
			var results = from r in standings
						  orderby r.ProPoints descending
						  select r;
			return results.ToList<LeagueProStanding>();
		}

		public void AddResult(GameResult newResult)
		{
			EnsureContext();
			dc.GameResults.InsertOnSubmit(newResult);
			dc.SubmitChanges();
		}

		public void RemoveGameResults(IList<long> gameIDs)
		{
			EnsureContext();
			dc.GameResults.DeleteAllOnSubmit(dc.GameResults.Where(g => Enumerable.Contains(gameIDs, g.ID)));
			dc.SubmitChanges();
		}

		public void SaveMember(Member member)
		{
			EnsureContext();
			// only insert new members that have a name
			if (!dc.Members.Contains(member) &&
				!string.IsNullOrEmpty(member.Name))
			{
				dc.Members.InsertOnSubmit(member);
			}
			dc.SubmitChanges();
		}

		public object GameResultsForMember(Member member)
		{
			EnsureContext();
			return (from g in dc.Games
					select new
					{
						Name = g.Name,
						Wins = dc.GameResults.Where(r => r.GameID == g.ID && r.Winner == member.ID).Count(),
						Losses = dc.GameResults.Where(r => r.GameID == g.ID && r.Loser == member.ID).Count()
					}).Where(g => g.Wins > 0 || g.Losses > 0); //limit query to only games played
		}

		public void SetFavoriteGamesFor(Member member, IEnumerable<Game> games)
		{
			EnsureContext();
			// The deletes and new favourites are only queued; nothing is saved until SaveChanges.
			dc.MemberFavouriteGames.DeleteAllOnSubmit(dc.MemberFavouriteGames.Where(mfg => mfg.MemberID == member.ID));
			foreach (var game in games)
			{
				var mfg = new MemberFavouriteGame();
				mfg.Game = game;
				member.MemberFavouriteGames.Add(mfg);
			}
		}

		public void IssueMembershipNumber(Member member, string number)
		{
			EnsureContext();
			// Only numbers already saved are checked; two unsaved members can be queued with the
			// same number.
			if (dc.MembershipNumbers.Where(n => n.Number == number).Count() > 0)
			{
				throw new InvalidOperationException("Membership Number has already been assigned");
			}
			else
			{
				member.MembershipNumbers.Add(new MembershipNumber { Number = number });
			}
		}

		// Utility Methods

		public IQueryable<Game> AllGames()
		{
			EnsureContext();
			return dc.Games;
		}

		public void AddGame(Game game)
		{
			EnsureContext();
			dc.Games.InsertOnSubmit(game);
			dc.SubmitChanges();
		}

		public void SaveChanges()
		{
			EnsureContext();
			dc.SubmitChanges();
		}

		// ***** PRIVATE/HELPER METHODS

		//allows the ctor to not require the datacontext instance, created upon method call if it's not there.
		private void EnsureContext()
		{
			// The named mutex lets only one caller at a time, in this or any other process using
			// the same name, check and create the shared context.
			Mutex mutex = new Mutex(false, "LeagueManager.Models.MembershipRepository");
			mutex.WaitOne();
			if (dc == null)
			{
				dc = new MembershipDataContext();
			}
			mutex.ReleaseMutex();
			mutex.Dispose();
		}

		private void SetStandingsAfterGame(Dictionary<Member, LeagueStanding> standings, Member currentMember, int points, int year, int month)
		{
			if (standings.ContainsKey(currentMember))
			{
				standings[currentMember].CurrentPoints += points;
			}
			else //create it if not in runtime yet
			{
				LeagueStanding standing = currentMember.LeagueStandings.Where(s => s.Year == year && s.Month == month).FirstOrDefault();

				if (standing == null)
				{
					standing = new LeagueStanding();
					standing.Member = currentMember;
					standing.Year = year;
					standing.Month = month;
					dc.LeagueStandings.InsertOnSubmit(standing);
				}

				standing.CurrentPoints = points;

				standings[currentMember] = standing;
			}
		}
	}
}

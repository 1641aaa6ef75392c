/*
 * Maps the league's tables onto entity classes through LINQ to SQL attributes, and reaches them
 * through a DataContext opened on the LeagueManager connection string. Member is the parent side:
 * it owns sets of its standings, favourite games and membership numbers. Those children's Member
 * setters call Member.Assign, so the parent's set and the child's reference change together. Other
 * references, such as a result's game and players, are set one way only.
 */
using System;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using LeagueManager.Stubs;

namespace LeagueManager.Models
{
	// The LINQ to SQL mapping of the tables in Membership.sql.
	public class MembershipDataContext : DataContext
	{
		/// <summary>
		/// Static, so every context shares one attribute mapping that is read from the classes
		/// once.
		/// </summary>
		static MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// Throws if the configuration has no LeagueManager entry, because the indexer then yields
		/// null before ConnectionString is read.
		/// </summary>
		public MembershipDataContext()
			: base(new SqlServerConnection(ConfigurationManager.ConnectionStrings["LeagueManager"].ConnectionString), mappingSource)
		{
		}

		public Table<Member> Members { get { return GetTable<Member>(); } }
		public Table<Game> Games { get { return GetTable<Game>(); } }
		public Table<GameResult> GameResults { get { return GetTable<GameResult>(); } }
		public Table<LeagueStanding> LeagueStandings { get { return GetTable<LeagueStanding>(); } }
		public Table<LeagueValue> LeagueValues { get { return GetTable<LeagueValue>(); } }
		public Table<LeagueProStanding> LeagueProStandings { get { return GetTable<LeagueProStanding>(); } }
		public Table<MemberFavouriteGame> MemberFavouriteGames { get { return GetTable<MemberFavouriteGame>(); } }
		public Table<MembershipNumber> MembershipNumbers { get { return GetTable<MembershipNumber>(); } }
	}

	[Table(Name = "Members")]
	public class Member
	{
		EntitySet<LeagueStanding> leagueStandings;
		EntitySet<MemberFavouriteGame> memberFavouriteGames;
		EntitySet<MembershipNumber> membershipNumbers;

		public Member()
		{
			// These actions run when a child is added to or removed from a set. They point the
			// child's Member at this member, or clear it, so the child's side stays in step with
			// the set.
			leagueStandings = new EntitySet<LeagueStanding>(s => s.Member = this, s => s.Member = null);
			memberFavouriteGames = new EntitySet<MemberFavouriteGame>(f => f.Member = this, f => f.Member = null);
			membershipNumbers = new EntitySet<MembershipNumber>(n => n.Member = this, n => n.Member = null);
		}

		[Column(IsPrimaryKey = true, IsDbGenerated = true)]
		public int ID { get; set; }

		[Column]
		public string Name { get; set; }

		[Association(Name = "FK_LeagueStandings_Members", Storage = "leagueStandings", OtherKey = "MemberID")]
		public EntitySet<LeagueStanding> LeagueStandings
		{
			get { return leagueStandings; }
			// Assign copies the given rows into the existing set instead of replacing it, so the
			// hooks made in the constructor stay attached.
			set { leagueStandings.Assign(value); }
		}

		[Association(Name = "FK_MemberFavouriteGames_Members", Storage = "memberFavouriteGames", OtherKey = "MemberID")]
		public EntitySet<MemberFavouriteGame> MemberFavouriteGames
		{
			get { return memberFavouriteGames; }
			set { memberFavouriteGames.Assign(value); }
		}

		[Association(Name = "FK_MembershipNumbers_Members", Storage = "membershipNumbers", OtherKey = "MemberID")]
		public EntitySet<MembershipNumber> MembershipNumbers
		{
			get { return membershipNumbers; }
			set { membershipNumbers.Assign(value); }
		}

		// Keeps both ends of a child's association with its member in step, as LINQ to SQL's
		// generated classes do.
		internal static void Assign<T>(ref EntityRef<Member> reference, T child, Member value, Func<Member, EntitySet<T>> children) where T : class
		{
			Member previous = reference.Entity;
			if (previous != value)
			{
				// The reference is cleared before the old set's Remove, and set before the new
				// set's Add, because those calls fire the set hooks, which set the child's Member
				// again. By then reference.Entity already equals what the hook assigns, so the
				// nested Assign sees no change and returns. Moving a standing from Ann to Bob
				// removes it from Ann's set, adds it to Bob's, and stops.
				reference.Entity = null;
				if (previous != null)
				{
					children(previous).Remove(child);
				}
				reference.Entity = value;
				if (value != null)
				{
					children(value).Add(child);
				}
			}
		}
	}

	[Table(Name = "Games")]
	public class Game
	{
		[Column(IsPrimaryKey = true, IsDbGenerated = true)]
		public int ID { get; set; }

		[Column]
		public string Name { get; set; }

		[Column]
		public bool Active { get; set; }
	}

	[Table(Name = "GameResults")]
	public class GameResult
	{
		/// <summary>
		/// The game and both players are held only as entity references. Their setters fill these
		/// references, with no collection on the other side to update.
		/// </summary>
		EntityRef<Game> game;
		EntityRef<Member> winningMember;
		EntityRef<Member> losingMember;

		[Column(IsPrimaryKey = true, IsDbGenerated = true)]
		public long ID { get; set; }

		[Column]
		public int GameID { get; set; }

		[Column]
		public int Winner { get; set; }

		[Column]
		public int Loser { get; set; }

		[Column]
		public bool Tied { get; set; }

		[Column]
		public bool SanctionedGame { get; set; }

		[Column]
		public DateTime ReportedDate { get; set; }

		[Association(Name = "FK_GameResults_Games", Storage = "game", ThisKey = "GameID", IsForeignKey = true)]
		public Game Game
		{
			get { return game.Entity; }
			set { game.Entity = value; }
		}

		[Association(Name = "FK_GameResults_Winner", Storage = "winningMember", ThisKey = "Winner", IsForeignKey = true)]
		public Member WinningMember
		{
			get { return winningMember.Entity; }
			set { winningMember.Entity = value; }
		}

		[Association(Name = "FK_GameResults_Loser", Storage = "losingMember", ThisKey = "Loser", IsForeignKey = true)]
		public Member LosingMember
		{
			get { return losingMember.Entity; }
			set { losingMember.Entity = value; }
		}
	}

	[Table(Name = "LeagueStandings")]
	public class LeagueStanding
	{
		EntityRef<Member> member;

		/// <summary>
		/// MemberID, Year and Month together form the key, so a member has at most one standing per
		/// month.
		/// </summary>
		[Column(IsPrimaryKey = true)]
		public int MemberID { get; set; }

		[Column(IsPrimaryKey = true)]
		public int Year { get; set; }

		[Column(IsPrimaryKey = true)]
		public int Month { get; set; }

		[Column]
		public int Level { get; set; }

		[Column]
		public int CurrentPoints { get; set; }

		[Association(Name = "FK_LeagueStandings_Members", Storage = "member", ThisKey = "MemberID", IsForeignKey = true)]
		public Member Member
		{
			get { return member.Entity; }
			// Inside this class, Member.Assign names the static method on the Member type, not the
			// property. Calling it also adds this row to the member's LeagueStandings.
			set { Member.Assign(ref member, this, value, m => m.LeagueStandings); }
		}
	}

	[Table(Name = "LeagueValues")]
	public class LeagueValue
	{
		/// <summary>
		/// EventType and DateSet together form the key, so one event can hold several values, each
		/// stamped with its own DateSet.
		/// </summary>
		[Column(IsPrimaryKey = true)]
		public string EventType { get; set; }

		[Column]
		public int PointsValue { get; set; }

		[Column(IsPrimaryKey = true)]
		public DateTime DateSet { get; set; }
	}

	[Table(Name = "LeagueProStandings")]
	public class LeagueProStanding
	{
		EntityRef<Member> member;

		[Column(IsPrimaryKey = true)]
		public int MemberID { get; set; }

		[Column(IsPrimaryKey = true)]
		public int Year { get; set; }

		[Column]
		public int ProPoints { get; set; }

		[Association(Name = "FK_LeagueProStandings_Members", Storage = "member", ThisKey = "MemberID", IsForeignKey = true)]
		public Member Member
		{
			get { return member.Entity; }
			set { member.Entity = value; }
		}
	}

	[Table(Name = "MemberFavouriteGames")]
	public class MemberFavouriteGame
	{
		EntityRef<Member> member;
		EntityRef<Game> game;

		/// <summary>
		/// The MemberID and GameID pair is the key, so a game is a member's favourite at most once.
		/// </summary>
		[Column(IsPrimaryKey = true)]
		public int MemberID { get; set; }

		[Column(IsPrimaryKey = true)]
		public int GameID { get; set; }

		[Association(Name = "FK_MemberFavouriteGames_Members", Storage = "member", ThisKey = "MemberID", IsForeignKey = true)]
		public Member Member
		{
			get { return member.Entity; }
			set { Member.Assign(ref member, this, value, m => m.MemberFavouriteGames); }
		}

		[Association(Name = "FK_MemberFavouriteGames_Games", Storage = "game", ThisKey = "GameID", IsForeignKey = true)]
		public Game Game
		{
			get { return game.Entity; }
			set { game.Entity = value; }
		}
	}

	[Table(Name = "MembershipNumbers")]
	public class MembershipNumber
	{
		EntityRef<Member> member;

		/// <summary>
		/// MemberID is a plain column while Number is the key. A number therefore belongs to one
		/// member, but a member may hold several numbers.
		/// </summary>
		[Column]
		public int MemberID { get; set; }

		[Column(IsPrimaryKey = true)]
		public string Number { get; set; }

		[Association(Name = "FK_MembershipNumbers_Members", Storage = "member", ThisKey = "MemberID", IsForeignKey = true)]
		public Member Member
		{
			get { return member.Entity; }
			set { Member.Assign(ref member, this, value, m => m.MembershipNumbers); }
		}
	}
}

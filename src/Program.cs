using System;

using LeagueManager.Reports;

namespace LeagueManager
{
	class Program
	{
		// Prints the four reports from the database that App.config names.
		static void Main()
		{
			Console.Write(TextReport.GenerateOverallReport());
			Console.Write(TextReport.GenerateByGameReport());
			Console.Write(TextReport.GenerateLeagueReport());
			Console.Write(TextReport.GenerateLeagueProPointReport());
		}
	}
}

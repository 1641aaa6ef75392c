-- The LeagueManager database, in SQLite's dialect: sqlite3 LeagueManager.db < src/Models/Membership.sql
CREATE TABLE Members (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	Name NVARCHAR(100) NOT NULL
);

CREATE TABLE Games (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	Name NVARCHAR(100) NOT NULL,
	Active BIT NOT NULL DEFAULT 1
);

CREATE TABLE GameResults (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	GameID INT NOT NULL REFERENCES Games (ID),
	Winner INT NOT NULL REFERENCES Members (ID),
	Loser INT NOT NULL REFERENCES Members (ID),
	Tied BIT NOT NULL,
	SanctionedGame BIT NOT NULL,
	ReportedDate DATETIME NOT NULL
);

CREATE TABLE LeagueStandings (
	MemberID INT NOT NULL REFERENCES Members (ID),
	Year INT NOT NULL,
	Month INT NOT NULL CHECK (Month BETWEEN 1 AND 12),
	Level INT NOT NULL,
	CurrentPoints INT NOT NULL,
	PRIMARY KEY (MemberID, Year, Month)
);

CREATE TABLE LeagueValues (
	EventType NVARCHAR(50) NOT NULL,
	PointsValue INT NOT NULL,
	DateSet DATETIME NOT NULL,
	PRIMARY KEY (EventType, DateSet)
);

CREATE TABLE LeagueProStandings (
	MemberID INT NOT NULL REFERENCES Members (ID),
	Year INT NOT NULL,
	ProPoints INT NOT NULL,
	PRIMARY KEY (MemberID, Year)
);

CREATE TABLE MemberFavouriteGames (
	MemberID INT NOT NULL REFERENCES Members (ID),
	GameID INT NOT NULL REFERENCES Games (ID),
	PRIMARY KEY (MemberID, GameID)
);

CREATE TABLE MembershipNumbers (
	Number NVARCHAR(50) PRIMARY KEY,
	MemberID INT NOT NULL REFERENCES Members (ID)
);

INSERT INTO LeagueValues (EventType, PointsValue, DateSet) VALUES
	('casualwin', 3, '2010-01-01 00:00:00'),
	('casualloss', 1, '2010-01-01 00:00:00'),
	('casualdraw', 2, '2010-01-01 00:00:00'),
	('sanctionedwin', 6, '2010-01-01 00:00:00'),
	('sanctionedloss', 2, '2010-01-01 00:00:00'),
	('sanctioneddraw', 4, '2010-01-01 00:00:00'),
	('levelwinnerbonus', 5, '2010-01-01 00:00:00'),
	('levelrunnerupbonus', 3, '2010-01-01 00:00:00'),
	('playersperlevel', 8, '2010-01-01 00:00:00'),
	('numberoflevels', 4, '2010-01-01 00:00:00');

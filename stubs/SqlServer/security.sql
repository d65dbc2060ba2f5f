-- Stand-in for the SQL Server `Security` schema, in MariaDB's dialect: the tables and the procedures
-- that DomainMembershipProvider, DomainRoleProvider and DomainProfileProvider call.
-- @AuthMode is 'Forms' (user name = Email) or 'Windows' (user name = WindowsUserName).
CREATE DATABASE IF NOT EXISTS Security CHARACTER SET utf8mb4;
USE Security;

CREATE TABLE IF NOT EXISTS Users (
    UserID BIGINT AUTO_INCREMENT PRIMARY KEY,
    Email VARCHAR(256) NOT NULL UNIQUE,
    WindowsUserName VARCHAR(256) NULL,
    FirstName VARCHAR(100) NULL,
    LastName VARCHAR(100) NULL,
    PasswordSalt VARCHAR(64) NULL,
    PasswordHash VARCHAR(64) NULL,
    PasswordQuestion VARCHAR(256) NULL,
    AnswerSalt VARCHAR(64) NULL,
    AnswerHash VARCHAR(64) NULL,
    Challenge VARCHAR(64) NULL,
    FingerprintTemplate VARBINARY(4096) NULL,
    IsPasswordExpired BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Roles (
    RoleID INT PRIMARY KEY,
    AppName VARCHAR(256) NOT NULL,
    RoleName VARCHAR(256) NOT NULL
);

CREATE TABLE IF NOT EXISTS UserRoles (
    UserID BIGINT NOT NULL,
    RoleID INT NOT NULL,
    PRIMARY KEY (UserID, RoleID)
);

CREATE TABLE IF NOT EXISTS Securables (
    UserID BIGINT NOT NULL,
    SecurableID BIGINT NOT NULL,
    CanRead BOOLEAN NOT NULL,
    CanEdit BOOLEAN NOT NULL,
    PRIMARY KEY (UserID, SecurableID)
);

CREATE TABLE IF NOT EXISTS UserSettings (
    UserID BIGINT NOT NULL,
    Name VARCHAR(100) NOT NULL,
    Value VARCHAR(1000) NOT NULL,
    PRIMARY KEY (UserID, Name)
);

CREATE TABLE IF NOT EXISTS WorkflowBuddies (
    UserID BIGINT NOT NULL,
    WorkflowID BIGINT NOT NULL,
    BuddyUserID BIGINT NOT NULL,
    PRIMARY KEY (UserID, WorkflowID)
);

DELIMITER //

CREATE OR REPLACE FUNCTION UserNameOf(Email VARCHAR(256), WindowsUserName VARCHAR(256), AuthMode VARCHAR(10))
RETURNS VARCHAR(256) DETERMINISTIC
RETURN IF(AuthMode = 'Windows', WindowsUserName, Email) //

-- Roles

CREATE OR REPLACE PROCEDURE Pr_GetAllRoles(AppName VARCHAR(256))
SELECT r.RoleName FROM Roles r WHERE r.AppName = AppName ORDER BY r.RoleName //

CREATE OR REPLACE PROCEDURE Pr_GetRolesForUser(AppName VARCHAR(256), UserName VARCHAR(256), AuthMode VARCHAR(10))
SELECT r.RoleName FROM Roles r
JOIN UserRoles ur ON ur.RoleID = r.RoleID
JOIN Users u ON u.UserID = ur.UserID
WHERE r.AppName = AppName AND UserNameOf(u.Email, u.WindowsUserName, AuthMode) = UserName
ORDER BY r.RoleName //

CREATE OR REPLACE PROCEDURE Pr_GetUsersInRole(AppName VARCHAR(256), RoleName VARCHAR(256), AuthMode VARCHAR(10))
SELECT UserNameOf(u.Email, u.WindowsUserName, AuthMode) FROM Users u
JOIN UserRoles ur ON ur.UserID = u.UserID
JOIN Roles r ON r.RoleID = ur.RoleID
WHERE r.AppName = AppName AND r.RoleName = RoleName AND UserNameOf(u.Email, u.WindowsUserName, AuthMode) IS NOT NULL
ORDER BY 1 //

CREATE OR REPLACE PROCEDURE Pr_IsUserInRole(AppName VARCHAR(256), RoleName VARCHAR(256), UserName VARCHAR(256), AuthMode VARCHAR(10))
SELECT EXISTS (SELECT 1 FROM Users u
    JOIN UserRoles ur ON ur.UserID = u.UserID
    JOIN Roles r ON r.RoleID = ur.RoleID
    WHERE r.AppName = AppName AND r.RoleName = RoleName AND UserNameOf(u.Email, u.WindowsUserName, AuthMode) = UserName) //

CREATE OR REPLACE PROCEDURE Pr_RoleExists(AppName VARCHAR(256), RoleName VARCHAR(256))
SELECT EXISTS (SELECT 1 FROM Roles r WHERE r.AppName = AppName AND r.RoleName = RoleName) //

CREATE OR REPLACE PROCEDURE Pr_FindUsersInRole(AppName VARCHAR(256), RoleName VARCHAR(256), UserName VARCHAR(256), AuthMode VARCHAR(10))
SELECT UserNameOf(u.Email, u.WindowsUserName, AuthMode) FROM Users u
JOIN UserRoles ur ON ur.UserID = u.UserID
JOIN Roles r ON r.RoleID = ur.RoleID
WHERE r.AppName = AppName AND r.RoleName = RoleName
  AND UserNameOf(u.Email, u.WindowsUserName, AuthMode) LIKE CONCAT('%', UserName, '%')
ORDER BY 1 //

-- Profile: the lists go out as XML in the shapes DomainProfileProvider parses.

CREATE OR REPLACE PROCEDURE Pr_GetProfileForUser(UserName VARCHAR(256), AuthMode VARCHAR(10))
BEGIN
    DECLARE Securables, Roles, Settings, WorkflowBuddies LONGTEXT;
    DECLARE Id BIGINT;
    SELECT u.UserID INTO Id FROM Users u WHERE UserNameOf(u.Email, u.WindowsUserName, AuthMode) = UserName;
    SELECT CONCAT('<Securables>', IFNULL(GROUP_CONCAT(CONCAT('<Securable><SecurableID>', s.SecurableID,
        '</SecurableID><CanRead>', s.CanRead, '</CanRead><CanEdit>', s.CanEdit, '</CanEdit></Securable>') SEPARATOR ''), ''), '</Securables>')
        INTO Securables FROM Securables s WHERE s.UserID = Id;
    SELECT CONCAT('<Roles>', IFNULL(GROUP_CONCAT(CONCAT('<RoleID>', ur.RoleID, '</RoleID>') SEPARATOR ''), ''), '</Roles>')
        INTO Roles FROM UserRoles ur WHERE ur.UserID = Id;
    SELECT CONCAT('<Settings>', IFNULL(GROUP_CONCAT(CONCAT('<Setting><Name>', st.Name, '</Name><Value>', st.Value, '</Value></Setting>') SEPARATOR ''), ''), '</Settings>')
        INTO Settings FROM UserSettings st WHERE st.UserID = Id;
    SELECT CONCAT('<WorkflowBuddies>', IFNULL(GROUP_CONCAT(CONCAT('<Buddy><WorkflowID>', w.WorkflowID, '</WorkflowID><BuddyUserID>', w.BuddyUserID, '</BuddyUserID></Buddy>') SEPARATOR ''), ''), '</WorkflowBuddies>')
        INTO WorkflowBuddies FROM WorkflowBuddies w WHERE w.UserID = Id;
    SELECT u.UserID, u.Email, u.FirstName, u.LastName, CONCAT_WS(' ', u.FirstName, u.LastName) AS FullName,
        u.IsPasswordExpired, Securables, Roles, Settings, WorkflowBuddies
    FROM Users u WHERE u.UserID = Id;
END //

-- Membership

CREATE OR REPLACE PROCEDURE Pr_GetUserID(UserName VARCHAR(256), AuthMode VARCHAR(10))
SELECT u.UserID FROM Users u WHERE UserNameOf(u.Email, u.WindowsUserName, AuthMode) = UserName //

CREATE OR REPLACE PROCEDURE Pr_GetUserName(WindowsUserName VARCHAR(256))
SELECT u.Email FROM Users u WHERE u.WindowsUserName = WindowsUserName //

CREATE OR REPLACE PROCEDURE Pr_GetToken(UserName VARCHAR(256), Challenge VARCHAR(64))
BEGIN
    UPDATE Users u SET u.Challenge = Challenge WHERE u.Email = UserName;
    SELECT u.PasswordSalt FROM Users u WHERE u.Email = UserName;
END //

CREATE OR REPLACE PROCEDURE Pr_GetResetToken(UserName VARCHAR(256), Challenge VARCHAR(64))
BEGIN
    UPDATE Users u SET u.Challenge = Challenge WHERE u.Email = UserName;
    SELECT u.PasswordQuestion, u.AnswerSalt FROM Users u WHERE u.Email = UserName;
END //

CREATE OR REPLACE PROCEDURE Pr_GetCredentials(UserName VARCHAR(256))
SELECT u.PasswordHash, u.AnswerHash, u.Challenge FROM Users u WHERE u.Email = UserName //

CREATE OR REPLACE PROCEDURE Pr_GetPasswordQuestion(UserName VARCHAR(256))
SELECT u.PasswordQuestion FROM Users u WHERE u.Email = UserName //

CREATE OR REPLACE PROCEDURE Pr_GetUserFingerprintTemplates()
SELECT u.UserID, u.Email, u.FingerprintTemplate FROM Users u WHERE u.FingerprintTemplate IS NOT NULL ORDER BY u.UserID //

CREATE OR REPLACE PROCEDURE Pr_SetPassword(UserName VARCHAR(256), PasswordSalt VARCHAR(64), PasswordHash VARCHAR(64))
UPDATE Users u SET u.PasswordSalt = PasswordSalt, u.PasswordHash = PasswordHash, u.Challenge = NULL WHERE u.Email = UserName //

DELIMITER ;

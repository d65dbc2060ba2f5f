-- Example users, roles and profile data for the Security schema (stubs/SqlServer/security.sql).
-- Passwords and reset answers are stored as SecurePassword.Hash(SecurePassword.Hash(text), salt).
USE Security;
DELETE FROM WorkflowBuddies; DELETE FROM UserSettings; DELETE FROM Securables; DELETE FROM UserRoles; DELETE FROM Roles; DELETE FROM Users;

INSERT INTO Users (UserID, Email, WindowsUserName, FirstName, LastName, PasswordSalt, PasswordHash, PasswordQuestion, AnswerSalt, AnswerHash, FingerprintTemplate, IsPasswordExpired) VALUES
(1, 'ada@example.local', 'EXAMPLE\\ada', 'Ada', 'Lovelace', 'c2FsdC1hZGE=',
    TO_BASE64(UNHEX(SHA1(CONCAT(TO_BASE64(UNHEX(SHA1('Passw0rd!'))), 'c2FsdC1hZGE=')))),
    'First pet?', 'YW5zd2VyLWFkYQ==',
    TO_BASE64(UNHEX(SHA1(CONCAT(TO_BASE64(UNHEX(SHA1('Rex'))), 'YW5zd2VyLWFkYQ==')))),
    0x01020304, 0),
(2, 'bob@example.local', NULL, 'Bob', 'Builder', 'c2FsdC1ib2I=',
    TO_BASE64(UNHEX(SHA1(CONCAT(TO_BASE64(UNHEX(SHA1('Secret#42'))), 'c2FsdC1ib2I=')))),
    'Home town?', 'YW5zd2VyLWJvYg==',
    TO_BASE64(UNHEX(SHA1(CONCAT(TO_BASE64(UNHEX(SHA1('Oslo'))), 'YW5zd2VyLWJvYg==')))),
    0x0A0B0C0D, 1);

INSERT INTO Roles (RoleID, AppName, RoleName) VALUES
(1, 'Lannera.Afx.Example', 'Administrators'), (2, 'Lannera.Afx.Example', 'Editors'), (3, 'Lannera.Afx.Example', 'Viewers');
INSERT INTO UserRoles (UserID, RoleID) VALUES (1, 1), (1, 2), (2, 2);
INSERT INTO Securables (UserID, SecurableID, CanRead, CanEdit) VALUES (1, 10, 1, 1), (1, 11, 1, 0);
INSERT INTO UserSettings (UserID, Name, Value) VALUES (1, 'Theme', 'dark'), (1, 'PageSize', '20');
INSERT INTO WorkflowBuddies (UserID, WorkflowID, BuddyUserID) VALUES (1, 5, 2);

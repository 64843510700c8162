-- Table read by PasswordSecurityCheck.CheckPwned: the upper-case hex SHA-1 of each breached password.
CREATE TABLE haveibeenpwned (sha_key VARCHAR(40) PRIMARY KEY);

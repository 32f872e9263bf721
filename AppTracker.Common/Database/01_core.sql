-- Core schema and seed rows: users and the terminals' config rows.
CREATE TABLE AT_User (
  UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(50) NOT NULL,
  IsAdministrator BOOLEAN NOT NULL DEFAULT 0
);

-- One row per config section and terminal; ConfigValue is the section as XML.
CREATE TABLE AT_Config (
  TerminalID INT NOT NULL,
  ConfigName VARCHAR(100) NOT NULL,
  ConfigValue TEXT NOT NULL,
  PRIMARY KEY (TerminalID, ConfigName)
);

INSERT INTO AT_User (UserName, IsAdministrator) VALUES ('Administrator', 1);

INSERT INTO AT_Config (TerminalID, ConfigName, ConfigValue) VALUES
(1, 'GeneralConfig', '<GeneralConfig><CompanyConfig><SiteID>1</SiteID></CompanyConfig><HardwareConfig><TouchScreenConfig><TouchScreenEnabled>false</TouchScreenEnabled></TouchScreenConfig></HardwareConfig></GeneralConfig>'),
(1, 'ThemeConfig', '<ThemeConfig><TouchScreenKeyboardTheme>Default</TouchScreenKeyboardTheme></ThemeConfig>'),
(1, 'ApplicationSiteConfig', '<ApplicationSiteConfig><MultiSiteConfig><DefaultShareProduct>true</DefaultShareProduct><DefaultShareCategory>true</DefaultShareCategory><DefaultShareCustomer>true</DefaultShareCustomer><DefaultShareServiceMinutes>false</DefaultShareServiceMinutes></MultiSiteConfig></ApplicationSiteConfig>'),
(1, 'VersionConfig', '<VersionConfig />'),
(1, 'CalendarConfig', '<CalendarConfig />');

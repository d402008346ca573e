-- SuperTicker Gears database (MySQL/MariaDB): every table and column the code reads or writes.
-- Chameleon publishing: Sybefen.Chameleon (Data/Access.cs, ViewModel/ProjectPublishModel.cs).
-- ReaderUtils: ReaderUtils (MySqlDbHelper, SourceTracking, AgentStatus) and the Flow preferences.
-- Load into an empty database: mysql superticker < SuperTicker.Gears/sql/superticker.sql

CREATE TABLE `sr_users_hub` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `hub_name` VARCHAR(255) NOT NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `project` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NOT NULL,
  `path` VARCHAR(1024) NULL,
  `details` TEXT NULL,
  `publishedFrom` VARCHAR(255) NULL,
  `publishedBy` VARCHAR(255) NULL,
  `lastPublished` DATETIME NULL,
  `format` VARCHAR(64) NULL,
  `hubID` INT NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `zone` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NOT NULL,
  `layer` INT NOT NULL DEFAULT 1,
  `custom` TINYINT(1) NOT NULL DEFAULT 0,
  `projectID` INT NOT NULL,
  `order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `scene_type` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NOT NULL,
  `table` VARCHAR(255) NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `scene` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NOT NULL,
  `available` TINYINT(1) NOT NULL DEFAULT 1,
  `zoneID` INT NULL,
  `sceneTypeID` INT NULL,
  `projectID` INT NOT NULL,
  `order` INT NOT NULL DEFAULT 100,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `asset` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `scene` VARCHAR(512) NOT NULL,
  `available` TINYINT(1) NOT NULL DEFAULT 1,
  `explicitTagCount` INT NOT NULL DEFAULT 0,
  `hascountdown` TINYINT(1) NOT NULL DEFAULT 0,
  `format` VARCHAR(64) NULL,
  `hubID` INT NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `asset_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `assetID` INT NOT NULL,
  `key` VARCHAR(255) NOT NULL,
  `type` VARCHAR(16) NOT NULL,
  `isImplicit` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `show` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `projectID` INT NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `show_scene` (
  `showID` INT NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `rundown_set` (
  `projectID` INT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `channel` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `hubID` INT NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `branding_player` (
  `channelID` INT NULL,
  `graphicsNeedUpdating` TINYINT(1) NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `data_source` (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `data_type` VARCHAR(32) NOT NULL,
  `name` VARCHAR(255) NULL,
  `short_name` VARCHAR(64) NULL,
  `app_guid` VARCHAR(64) NOT NULL,
  `app_name` VARCHAR(255) NULL,
  `url` VARCHAR(1024) NULL,
  `customID` VARCHAR(255) NULL,
  PRIMARY KEY (`ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `utility_status` (
  `id` INT NOT NULL AUTO_INCREMENT,
  `Module` VARCHAR(255) NOT NULL,
  `UtilityName` VARCHAR(255) NOT NULL,
  `Status` CHAR(1) NOT NULL,
  `StatusDetail` TEXT NULL,
  `StatusTime` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `NextRunTime` DATETIME NULL,
  `Version` VARCHAR(64) NULL,
  `SystemIP` VARCHAR(64) NULL,
  `SystemName` VARCHAR(255) NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `smc_preferences` (
  `KeyGroupName` VARCHAR(255) NULL,
  `KeyName` VARCHAR(255) NOT NULL,
  `KeyValue` TEXT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Scene types of Chameleon's templates (Sybefen.Chameleon/Chameleon.xml): `table` is a template's
-- DatabaseLink; the background template has none and is found by its name.
INSERT INTO `scene_type` (`name`, `table`) VALUES ('Background', NULL), ('News', 'news'), ('Weather', 'weather'), ('Scores', 'scores');

-- TELSANIA database, with the user of web.config's connection string.
CREATE DATABASE IF NOT EXISTS telsania CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'telsania'@'%' IDENTIFIED BY 'telsania';
GRANT ALL PRIVILEGES ON telsania.* TO 'telsania'@'%';
USE telsania;

CREATE TABLE ProgramPropertyValue (
  ProgramTypeID INT NOT NULL,
  PropertyID INT NOT NULL,
  KeyID INT NOT NULL,
  PropertyValue VARCHAR(255),
  PRIMARY KEY (ProgramTypeID, PropertyID, KeyID)
);

CREATE TABLE productpricegroup (
  PriceGroupID INT NOT NULL PRIMARY KEY,
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE productpricegroupdate (
  PriceGroupDateID INT NOT NULL,
  PriceGroupID INT NOT NULL,
  FromDate DATE,
  ToDate DATE,
  Deleted TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (PriceGroupDateID, PriceGroupID)
);

CREATE TABLE productpricegroupdata (
  ProductPriceID INT NOT NULL PRIMARY KEY,
  PriceGroupDateID INT NOT NULL DEFAULT 0,
  PriceGroupID INT NOT NULL,
  ProductID INT NOT NULL,
  ProductPrice DECIMAL(18,4),
  MainPrice TINYINT NOT NULL DEFAULT 0,
  SaleMode INT NOT NULL DEFAULT 1,
  PriceRemark VARCHAR(255),
  PrepaidPrice DECIMAL(18,4) NOT NULL DEFAULT 0,
  AddingFromBranch INT NOT NULL DEFAULT 0
);

-- Program type 2, property 14, key 1: the price group date feature; '1' opens it.
INSERT INTO ProgramPropertyValue VALUES (2, 14, 1, '1');

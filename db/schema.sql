-- 每個資料來源代碼(B、F…)的資料庫都是同一份結構
CREATE TABLE IF NOT EXISTS actMain (
  acmYear INT NOT NULL,
  acmWordNum VARCHAR(8) NOT NULL,
  acmNo1 INT NOT NULL DEFAULT 0,
  acmNo INT,
  acmMoney DECIMAL(14,2) DEFAULT 0,
  acmPassFlag INT DEFAULT 0,
  acmPassDate DATE,
  acmPassDtime DATETIME,
  acmPassUser VARCHAR(50),
  acmUnitPassFlag INT DEFAULT 0,
  acmUnitPassDate DATE,
  acmUnitPassDtime DATETIME,
  acmUnitPassUser VARCHAR(50),
  BPMFlag INT DEFAULT 0,
  PRIMARY KEY (acmYear, acmWordNum, acmNo1)
);

CREATE TABLE IF NOT EXISTS actPay (
  acmYear INT NOT NULL,
  acmNo INT NOT NULL,
  acpPayYear INT NOT NULL,
  acpPayNo INT NOT NULL,
  acpPassFlag INT DEFAULT 0,
  acpPassDate DATE,
  acpPassMoney DECIMAL(14,2),
  acpPassMemo VARCHAR(200),
  acpPassDTime DATETIME,
  acpPassUser VARCHAR(50),
  PRIMARY KEY (acmYear, acmNo, acpPayYear, acpPayNo)
);

-- BPM 送來的欄位照原文字保存
CREATE TABLE IF NOT EXISTS BPMHistoryList (
  SN VARCHAR(50),
  TaskID VARCHAR(50),
  StepID VARCHAR(50),
  NodeName VARCHAR(100),
  HandleLeadTitle VARCHAR(100),
  HandleAccount VARCHAR(50),
  HandleDate VARCHAR(50),
  HandleStatus VARCHAR(10),
  HandleCommit TEXT,
  HandleEndFlag VARCHAR(10),
  HandleEndStatus VARCHAR(10),
  acmYear INT,
  acmNo1 INT,
  acmWordNum VARCHAR(8)
);

CREATE TABLE IF NOT EXISTS WSProcessCommit_Log (
  SendDateTime DATETIME,
  JsonData LONGTEXT,
  Account VARCHAR(50),
  Password VARCHAR(50)
);

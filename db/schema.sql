-- SingleFeeder translation database, as far as the satellite reads and writes it.
-- Load into an empty database: mysql -u root <database> < db/schema.sql

CREATE TABLE tbl_settings (
  name VARCHAR(64) NOT NULL PRIMARY KEY,
  value TEXT NULL
);

CREATE TABLE tbl_languages (
  short_id VARCHAR(10) NOT NULL PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  editable TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE tbl_seperator (
  id_seperator INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  languages_short_id VARCHAR(10) NOT NULL,
  seperator VARCHAR(10) NOT NULL
);

CREATE TABLE tbl_span (
  id_span INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  languages_short_id VARCHAR(10) NOT NULL,
  span TEXT NOT NULL,
  KEY (languages_short_id)
);

CREATE TABLE tbl_translation_set (
  id_translation INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE tbl_style_set (
  id_style_set INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  translation_id INT NOT NULL,
  span_id INT NOT NULL,
  KEY (translation_id),
  KEY (span_id)
);

CREATE TABLE tbl_style (
  id_style INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  style_set_id INT NOT NULL,
  FormatStartIndex INT NULL,
  FormatLength INT NULL,
  StyleName VARCHAR(255) NULL,
  FieldCode TEXT NULL,
  FieldValue TEXT NULL,
  KEY (style_set_id)
);

CREATE TABLE tbl_status (
  id_status INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  showInSatellite TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE tbl_translation_set_has_tbl_status (
  translation_id INT NOT NULL,
  status_id INT NOT NULL,
  PRIMARY KEY (translation_id, status_id)
);

CREATE TABLE tbl_document (
  id_document INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  tree INT NOT NULL,
  name VARCHAR(255) NOT NULL
);

CREATE TABLE tbl_paragraph (
  paraunique VARCHAR(64) NOT NULL PRIMARY KEY,
  StyleName VARCHAR(255) NULL,
  LatentStyleName VARCHAR(255) NULL,
  DisplayStyleName VARCHAR(255) NULL,
  IsNumberedHeading TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE tbl_document_has_tbl_paragraph (
  document_id INT NOT NULL,
  paraunique VARCHAR(64) NOT NULL,
  paranum INT NOT NULL,
  PRIMARY KEY (document_id, paraunique)
);

CREATE TABLE tbl_paragraph_has_tbl_translation_set (
  paraunique VARCHAR(64) NOT NULL,
  translation_id INT NOT NULL,
  pos INT NOT NULL,
  PRIMARY KEY (paraunique, pos),
  KEY (translation_id)
);

CREATE VIEW view_tbl_document_has_tbl_translation_set AS
  SELECT DISTINCT dp.document_id, pt.translation_id
  FROM tbl_document_has_tbl_paragraph dp
  INNER JOIN tbl_paragraph_has_tbl_translation_set pt ON pt.paraunique = dp.paraunique;

CREATE TABLE tbl_docx_document (
  id_docx_document INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  document_id INT NOT NULL,
  filename VARCHAR(255) NOT NULL,
  originalcontent LONGBLOB NULL,
  content LONGBLOB NULL,
  ClipboardHTML LONGTEXT NULL,
  KEY (document_id)
);

CREATE TABLE tbl_docx_linkfile (
  docx_document_id INT NOT NULL,
  filename VARCHAR(255) NOT NULL,
  data LONGBLOB NOT NULL,
  PRIMARY KEY (docx_document_id, filename)
);

CREATE TABLE tbl_framemaker_document (
  id_framemaker_document INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  document_id INT NOT NULL,
  filename VARCHAR(255) NOT NULL,
  mif_original LONGBLOB NULL,
  mif_clipboard_xml LONGBLOB NULL,
  KEY (document_id)
);

CREATE TABLE tbl_category (
  id_category INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  parent_id INT NULL,
  tree INT NOT NULL,
  name VARCHAR(255) NOT NULL
);

CREATE TABLE tbl_picture_set (
  id_picture_set INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  category_id INT NULL,
  name VARCHAR(255) NOT NULL
);

CREATE TABLE tbl_picture (
  id_picture INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  picture_set_id INT NOT NULL,
  languages_short_id VARCHAR(10) NOT NULL,
  width INT NULL,
  height INT NULL,
  extension VARCHAR(10) NULL,
  crc32 VARCHAR(8) NULL,
  unsupported TINYINT NOT NULL DEFAULT 0,
  preview LONGBLOB NULL,
  original LONGBLOB NULL,
  UNIQUE KEY (picture_set_id, languages_short_id)
);

CREATE TABLE tbl_picture_file (
  filename VARCHAR(255) NOT NULL PRIMARY KEY,
  crc32 VARCHAR(8) NOT NULL
);

INSERT INTO tbl_languages (short_id, name) VALUES ('de', 'Deutsch');
INSERT INTO tbl_settings (name, value) VALUES
  ('DatabaseId', UUID()),
  ('Version', '100101'),
  ('BaseLanguage', 'de');
INSERT INTO tbl_seperator (languages_short_id, seperator) VALUES
  ('uni', '.'), ('uni', ','), ('uni', ';'), ('uni', ':'), ('uni', '!'), ('uni', '?'), ('uni', '('), ('uni', ')'), ('uni', '"');

-- The database the sample report package (examples/SampleReport) reads: one day's sunbed sessions.
CREATE DATABASE IF NOT EXISTS apptracker_sample_report;
USE apptracker_sample_report;
CREATE OR REPLACE TABLE Sessions (Bed VARCHAR(20), Customer VARCHAR(50), Minutes INT);
INSERT INTO Sessions VALUES ('Bed 1', 'A. Smith', 6), ('Bed 1', 'B. Jones', 12), ('Bed 2', 'C. Brown', 9);

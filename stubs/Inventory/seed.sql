-- Stand-in for the inventory database (SQL Server catalog Specops3) on PostgreSQL: the table the heartbeat column
-- reads, with rows for some computers of stubs/ActiveDirectory/forest.xml (Guid = the objectGUID as Guid.ToString()).
-- Run: createdb Specops3 && psql -d Specops3 -f seed.sql
CREATE TABLE soPrincipal (Guid text PRIMARY KEY, LastHeartBeat timestamp);
INSERT INTO soPrincipal VALUES
  ('82e344b0-9c34-492e-9a35-29e1dac84c81', '2026-12-01 08:30:00'), -- PC01 (OU=Workstations)
  ('f4d172ba-f33c-40ee-9daf-8452fce2e2f6', '2026-11-20 14:05:00'), -- PC04 (OU=Laptops,OU=Workstations)
  ('0bb18a4a-aa80-458f-9bcf-4303ea052b2c', NULL),                  -- PC05 (OU=Laptops,OU=Workstations)
  ('e3f6fe7a-f12a-433e-a606-b2ea379fa2e2', '2026-10-02 17:45:00'); -- PC06 (CN=Computers)

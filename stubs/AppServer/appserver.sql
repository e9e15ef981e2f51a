-- Data of the stand-in application server, loaded into an in-memory SQLite database at start.
CREATE TABLE users (code TEXT PRIMARY KEY, password TEXT NOT NULL, user_type TEXT NOT NULL);
INSERT INTO users VALUES ('ADMIN', 'admin1', 'A'), ('ANA', 'ana123', 'U');

CREATE TABLE companies (code TEXT PRIMARY KEY, name TEXT NOT NULL);
INSERT INTO companies VALUES ('01', 'Empresa Uno'), ('02', 'Empresa Dos');

CREATE TABLE programs (code TEXT PRIMARY KEY, path TEXT NOT NULL, user_type TEXT NOT NULL, exits INTEGER NOT NULL DEFAULT 0);
INSERT INTO programs VALUES ('NM001', 'Kactus\NmNomina.exe', 'A', 0), ('NM002', 'Kactus\NmConsulta.exe', 'U', 0);

-- The sample table for the provider (AS_*) calls.
CREATE TABLE employees (id INTEGER PRIMARY KEY, name TEXT NOT NULL, salary DOUBLE);
INSERT INTO employees VALUES (1, 'Ana Gomez', 2500.5), (2, 'Luis Perez', 1800), (3, 'Marta Ruiz', NULL);

CREATE TABLE rmt (id INTEGER PRIMARY KEY, user_code TEXT NOT NULL, company TEXT, data TEXT);

-- Data of the stand-in Kactus application server, loaded into an SQLite database in memory at its start.
create table USUARIOS (USUARIO text primary key, CLAVE text not null, NOMBRE text, EMPRESA text);
insert into USUARIOS values ('ana', 'clave1', 'Ana Torres', '1'), ('luis', 'clave2', 'Luis Pardo', '2');
create table PROGRAMAS (CODIGO text primary key, RUTA text);
insert into PROGRAMAS values ('NMINGRES', 'C:\Kactus\NMINGRES.exe'), ('NMLIQUID', 'C:\Kactus\NMLIQUID.exe');
create table SALIDAS (USUARIO text, PROGRAMA text, FECHA text);
create table RMT (USUARIO text, DATOS text);
create table EMPLEADOS (CODIGO integer primary key, NOMBRE text not null, SALARIO integer);
insert into EMPLEADOS values (1, 'Pedro Gomez', 1500000), (2, 'Marta Ruiz', 2300000), (3, 'Jorge Diaz', 3100000);

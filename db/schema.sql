-- The site's tables (PostgreSQL) and their reference data.
create table visitreason (id serial primary key, name text not null);
create table pettype (id serial primary key, name text not null);
create table breed (id serial primary key, name text not null);
create table account (
    id serial primary key, email text not null unique, password text not null, firstname text, lastname text, phone text,
    name text, address1 text, address2 text, notifyemail boolean, notifysms boolean);
create table pet (
    id serial primary key, userid int not null references account, petname text not null, weight numeric, dob timestamp,
    pettypeid int not null references pettype, breedid int not null references breed, gender text);
create table professional (
    id serial primary key, accountid int not null references account, firstname text, lastname text, image bytea,
    notifyemail boolean, notifysms boolean);
create table availabletime (
    id serial primary key, professionalid int not null references professional, start timestamp not null, finish timestamp not null);
create table appointment (
    id serial primary key, availabletimeid int not null references availabletime, userid int not null references account,
    reasonid int not null references visitreason, pettype text, specialinstructions text, created timestamp not null);

insert into visitreason (name) values ('Check-up'), ('Vaccination'), ('Grooming'), ('Dental care'), ('Illness or injury');
insert into pettype (name) values ('Dog'), ('Cat'), ('Rabbit'), ('Bird');
insert into breed (name) values ('Mixed'), ('Labrador Retriever'), ('German Shepherd'), ('Beagle'), ('Poodle'), ('Other');

-- The stand-ins' own tables: the framework's database parameters and secured vault, and the
-- document store's files.
create schema if not exists stub;

create table if not exists stub.parameters (
    name varchar(100) primary key,
    value text
);

create table if not exists stub.secrets (
    name varchar(100) primary key,
    secret text
);

create sequence if not exists stub.ele_seq;

create table if not exists stub.ele_files (
    ixb varchar(12) primary key,
    ixs_ulo varchar(12) unique,
    owner_key varchar(12),
    file_name varchar(254),
    description varchar(254),
    content bytea
);

-- The open-data portal stand-in's dataset of UPVS e-services (stubs/opendata.py).
create schema if not exists opendata;

create table if not exists opendata."e4de2c28-15a0-4f22-aa70-b27f65cb3f1b" (
    "_id" serial primary key,
    "IdServiceInstance" integer,
    "ExternalCode" text,
    "MetaISCode" text,
    "ServiceName" text,
    "ExtId" text,
    "InstitutionName" text,
    "ValidFrom" timestamp,
    "ValidTo" timestamp,
    "ServiceUrl" text,
    "ServiceInfoURL" text,
    "FormURL" text
);

-- Schéma PostgreSQL de Polaris : les tables et colonnes que lisent et écrivent les traitements.

-- Exécutions des tâches cron enregistrées par l'hôte.
CREATE TABLE cronexecution (
    no_cronexecution bigserial PRIMARY KEY,
    tache varchar(200) NOT NULL,
    date_debut timestamp NOT NULL,
    iserror boolean NOT NULL,
    message text
);

CREATE TABLE magasin (
    no_magasin bigint PRIMARY KEY,
    magasin varchar(100)
);

CREATE TABLE familleclient (
    no_familleclient bigint PRIMARY KEY,
    no_magasin bigint,
    no_adresses bigint,
    date_create timestamp DEFAULT now(),
    t_lastmaj timestamp DEFAULT now()
);

CREATE TABLE membre (
    no_membre bigint PRIMARY KEY,
    no_familleclient bigint,
    nom varchar(40),
    prenom varchar(50),
    sexe integer,
    mail varchar(255) DEFAULT '',
    tel1 varchar(30) DEFAULT '',
    tel2 varchar(30) DEFAULT '',
    jj1 integer,
    mm1 integer,
    aa1 integer,
    quarantaine integer NOT NULL DEFAULT 0,
    t_lastmaj timestamp DEFAULT now(),
    t_lastmodif timestamp DEFAULT now()
);

CREATE TABLE carte (
    no_carte bigint PRIMARY KEY,
    no_membre bigint,
    quarantaine integer NOT NULL DEFAULT 0,
    t_lastmodif timestamp DEFAULT now()
);

-- Fusions et correspondances d'identifiants : vno_interne, l'identifiant remplacé ; no_interne, celui qui le remplace.
CREATE TABLE mappage (
    no_mappage bigserial PRIMARY KEY,
    nomtable varchar(64) NOT NULL,
    vno_interne varchar(64),
    no_interne bigint,
    t_lastmodif timestamp DEFAULT now()
);

-- Ventes : entvte (entête), ligvte (ticket).
CREATE TABLE entvte (
    no_entvte bigint PRIMARY KEY,
    no_magasin bigint,
    date_vte timestamp
);

CREATE TABLE ligvte (
    no_ligvte bigint PRIMARY KEY,
    no_entvte bigint,
    no_carte bigint,
    heure timestamp,
    pvtttc numeric(12,2) DEFAULT 0,
    remisettc numeric(12,2) DEFAULT 0,
    annulation boolean DEFAULT false,
    no_ligvteann bigint,
    t_lastmodif timestamp DEFAULT now()
);

-- Paramètres utilisateur (ParamsAvomarkUse, ParamsImpFileSerialise, ...) : nom et valeur en texte.
CREATE TABLE parametres (
    nom varchar(100) PRIMARY KEY,
    valeur text
);

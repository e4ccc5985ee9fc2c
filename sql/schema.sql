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

CREATE TABLE pays (
    no_pays bigint PRIMARY KEY,
    pays varchar(50),
    codeiso char(2)
);

CREATE TABLE adresses (
    no_adresses bigint PRIMARY KEY,
    adresse1 varchar(40),
    adresse2 varchar(40),
    adresse3 varchar(40),
    code_postal varchar(10),
    ville varchar(50),
    no_pays bigint,
    t_lastmaj timestamp DEFAULT now()
);

-- Abonnements d'un membre aux diffusions (32768 : e-mail, 49152 : SMS).
CREATE TABLE clidiffusionlien (
    no_membre bigint NOT NULL,
    no_clidiffusion bigint NOT NULL
);

-- Liens d'un membre avec un système extérieur (prefix : avomark, avomark-carte, avomark-nocarte).
CREATE TABLE cachemembre (
    no_cachemembre bigserial PRIMARY KEY,
    no_membre bigint NOT NULL,
    prefix varchar(30) NOT NULL,
    cle varchar(100)
);

-- Valeurs internes des traitements (curseurs de reprise...).
CREATE TABLE internaldatas (
    data_name varchar(100) PRIMARY KEY,
    data_value text NOT NULL
);

-- Lignes de détail d'un ticket.
CREATE TABLE detvte (
    no_detvte bigint PRIMARY KEY,
    no_ligvte bigint,
    no_article bigint,
    qt_vte numeric(12,3) DEFAULT 0,
    pv numeric(12,2) DEFAULT 0,
    pvtttc numeric(12,2) DEFAULT 0,
    remise numeric(12,2) DEFAULT 0,
    remiseartttc numeric(12,2) DEFAULT 0,
    libelle varchar(100)
);

CREATE TABLE article (
    no_article bigint PRIMARY KEY,
    no_critmod bigint,
    no_libtaille bigint
);

CREATE TABLE critcode (
    no_critmod bigint,
    no_libtaille bigint,
    no_code bigint
);

-- Codes-barres (types 0, 1, 14 : articles ; 5 : bons).
CREATE TABLE code (
    no_code bigserial PRIMARY KEY,
    code varchar(30),
    type integer,
    no_bon bigint
);

-- Règlements d'un ticket.
CREATE TABLE modreg (
    no_modreg bigint PRIMARY KEY,
    no_ligvte bigint,
    no_bon bigint,
    rg numeric(12,2) DEFAULT 0,
    quarantaine integer DEFAULT 0
);

-- Bons : pourcentage NULL pour un bon en montant ; quarantaine 2 : neutralisé.
CREATE TABLE bon (
    no_bon bigserial PRIMARY KEY,
    transac_guid varchar(64),
    quarantaine integer NOT NULL DEFAULT 0,
    n_retour integer NOT NULL DEFAULT 0,
    pourcentage integer,
    montant numeric(12,2) DEFAULT 0,
    libelle varchar(100),
    no_monnaies bigint,
    no_membre bigint,
    date_emis timestamp,
    date_validite timestamp,
    type_bon integer,
    exterieur boolean DEFAULT false
);

-- Modèles importés en attente (fichiers fournisseurs) ; modele : le modèle en JSON.
CREATE TABLE tmpmodele (
    no_tmpmodele bigserial PRIMARY KEY,
    modele text,
    dateinsert timestamp,
    datemodification timestamp,
    groupinsert varchar(100),
    no_fournisseur bigint,
    no_classification bigint,
    no_collection bigint,
    no_marque bigint,
    no_critmod bigint,
    auto_importation boolean NOT NULL DEFAULT false,
    no_modele bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Articles : modèle (critmod -> modele), prix ; le modèle porte son format d'étiquette.
ALTER TABLE article ADD COLUMN pv numeric(12,2) DEFAULT 0;

CREATE TABLE critmod (
    no_critmod bigint PRIMARY KEY,
    no_modele bigint
);

CREATE TABLE modele (
    no_modele bigint PRIMARY KEY,
    libelle varchar(100),
    no_etiquette varchar(20)
);

-- Formats d'étiquettes : planche de lignes x colonnes, tailles en mm, imprimante préférée.
CREATE TABLE etiquette (
    no_etiquette bigint PRIMARY KEY,
    libelle varchar(100),
    lignes integer NOT NULL DEFAULT 1,
    colonnes integer NOT NULL DEFAULT 1,
    largeur numeric(8,2) NOT NULL,
    hauteur numeric(8,2) NOT NULL,
    largeur_page numeric(8,2),
    hauteur_page numeric(8,2),
    imprimante varchar(100)
);

-- Imprimantes d'étiquettes proposées au choix (port : « IP:hôte:port »).
CREATE TABLE imprimante (
    no_imprimante bigint PRIMARY KEY,
    libelle varchar(100),
    port varchar(100)
);

-- Documents de stock et leurs lignes : mouvements, commandes clients, mouvements de magasin ;
-- print compte les impressions d'étiquettes.
CREATE TABLE entmvt (no_entmvt bigint PRIMARY KEY, print integer NOT NULL DEFAULT 0);
CREATE TABLE ligmvt (no_ligmvt bigint PRIMARY KEY, no_entmvt bigint, no_article bigint, qte numeric(12,3));
CREATE TABLE entcde (no_entcde bigint PRIMARY KEY, print integer NOT NULL DEFAULT 0);
CREATE TABLE ligcde (no_ligcde bigint PRIMARY KEY, no_entcde bigint, no_article bigint, qte numeric(12,3));
CREATE TABLE mvtmagasin (no_mvtmagasin bigint PRIMARY KEY, print integer NOT NULL DEFAULT 0);
CREATE TABLE ligmvtmagasin (no_ligmvtmagasin bigint PRIMARY KEY, no_mvtmagasin bigint, no_article bigint, qte numeric(12,3));

-- Jetons de la réplication (vidés par TechUtils pour être regénérés par le service).
CREATE TABLE rep_token (no_rep_token bigserial PRIMARY KEY, jeton varchar(100));
CREATE TABLE rep_wanted_token (no_rep_wanted_token bigserial PRIMARY KEY, jeton varchar(100));

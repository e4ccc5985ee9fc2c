/*
 * Builds and updates tmpmodele rows from an imported model structure, and fills blank text
 * properties from configured formulas. UpdateTmpModele normalises Booléen properties, fills empty
 * LibelleEtendu ones through calculFormule, resolves the supplier from the marque, serialises the
 * model to JSON and passes an update for an existing tmpmodele number to SendToReplicateur.
 * InstTmpModele prepares the same row as an insert instruction and returns it for the caller to
 * send. MettreAJourQuantitesShowroom merges showroom store orders into sizes when the import maps
 * the store field. Both row builders call CalculCde before ToJSON, and both write zero or missing
 * reference ids as null columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using mellaNia.Common;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Thread;
using RepGestionSQL;
using TemplateObjet.ParamsControl;
using static RepGestionBase.ContexteMetier;
using Field = RepGestionBase.Replication.Field;
using TypePropriete = TemplateObjet.ParamsControl.LocalComportement.TypePropriete;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {
        /// <summary>
        /// Updates the tmpmodele row identified by noTmpModele from stModele. The model is changed
        /// in place (properties, Fournisseur, computed values) before it is serialised, so the
        /// caller's object carries these changes afterwards. The update goes to SendToReplicateur
        /// instead of being returned, unlike InstTmpModele.
        /// </summary>
        public void UpdateTmpModele(ContexteMetier ctx, long noTmpModele, StructureModele stModele, GroupRef Fournisseur,string groupe)
        {
            // Only properties configured as Booléen reach the normalisation below; an empty
            // LibelleEtendu is filled from its formula, and every other type, and any unknown
            // value, skips it through continue. The byte counter cannot overflow because the loop
            // breaks at 61.
            for (byte i = 1; i <= stModele.ProprieteModele.Length; i++)
            {
                if (i > 60)
                {
                    break;
                }
                // isModele is fixed to true here, so the settings keys use the "Mod" prefix. For i
                // = 3 the type key is "ParamsModTypePropriete3" and the formula key is
                // "ParamsModFormulePropriete3".
                bool isModele = true;
                TypePropriete type = (TypePropriete)ctx.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + i);
                string formule = ctx.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + i);
                switch (type)
                {
                    // Pas de propriété
                    case TypePropriete.NePasTraiter:
                        continue;

                    // String     Stocke un Libellé étendu
                    case TypePropriete.LibelleEtendu:
                        // calculFormule builds a value only when the current one is null or empty
                        // and a formula is configured; otherwise it returns the existing text
                        // unchanged.
                        stModele.ProprieteModele[i - 1] = calculFormule(stModele.ProprieteModele[i - 1], formule, stModele);
                        continue;

                    // Date       Stocke une Date ddmmaaaa
                    case TypePropriete.Date:
                        continue;

                    // TypePResta Stocke un type de prestation Polaris
                    case TypePropriete.TypePrestation:
                        continue;

                    // Entier     Stocke un caractère "0"-"2"-"A"-"H"-"T"-"E"-"M"-"U"
                    case TypePropriete.Entier:
                        continue;

                    // Numérique  Stocke un Numérique Standard 12 chiffres avec décimal
                    case TypePropriete.Numérique:
                        continue;

                    // Table      Stocke un enregistrement de Table Polaris
                    case TypePropriete.Table:
                        continue;

                    // Booleen    Stocke True ou False
                    case TypePropriete.Booléen:
                        break;

                    // Multiple   Aucun contrôle de syntaxe, pour Poids et Volume
                    case TypePropriete.Multiple:
                        continue;

                    default:
                        continue;
                }
                // Normalises the value to "1" or "0". "", "0" and "false" in any letter case give
                // "0"; any other text, such as "oui" or "True", gives "1".
                stModele.ProprieteModele[i - 1] = (stModele.ProprieteModele[i - 1] != "" && stModele.ProprieteModele[i - 1] != "0" && stModele.ProprieteModele[i - 1]?.ToLower() != "false" ? "1" : "0");
            }

            // Gives the criterion properties the same treatment, processing at most 40 entries and
            // reading settings keys under the "Crit" prefix.
            for (byte i = 1; i <= stModele.ProprieteCritmod.Length; i++)
            {
                if (i > 40)
                {
                    break;
                }
                // false selects the "Crit" prefix, for example "ParamsCritTypePropriete5" for i =
                // 5.
                bool isModele = false;
                TypePropriete type = (TypePropriete)ctx.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + i);
                string formule = ctx.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + i);
                switch (type)
                {
                    // Pas de propriété
                    case TypePropriete.NePasTraiter:
                        continue;

                    // String     Stocke un Libellé étendu
                    case TypePropriete.LibelleEtendu:
                        stModele.ProprieteCritmod[i - 1] = calculFormule(stModele.ProprieteCritmod[i - 1], formule, stModele);
                        continue;

                    // Date       Stocke une Date ddmmaaaa
                    case TypePropriete.Date:
                        continue;

                    // TypePResta Stocke un type de prestation Polaris
                    case TypePropriete.TypePrestation:
                        continue;

                    // Entier     Stocke un caractère "0"-"2"-"A"-"H"-"T"-"E"-"M"-"U"
                    case TypePropriete.Entier:
                        continue;

                    // Numérique  Stocke un Numérique Standard 12 chiffres avec décimal
                    case TypePropriete.Numérique:
                        continue;

                    // Table      Stocke un enregistrement de Table Polaris
                    case TypePropriete.Table:
                        continue;

                    // Booleen    Stocke True ou False
                    case TypePropriete.Booléen:
                        break;

                    // Multiple   Aucun contrôle de syntaxe, pour Poids et Volume
                    case TypePropriete.Multiple:
                        continue;

                    default:
                        continue;
                }
                // Applies the same rule as for model properties: "", "0" or "false" in any case
                // give "0", and anything else gives "1".
                stModele.ProprieteCritmod[i - 1] = (stModele.ProprieteCritmod[i - 1] != "" && stModele.ProprieteCritmod[i - 1] != "0" && stModele.ProprieteCritmod[i - 1]?.ToLower() != "false" ? "1" : "0");
            }

            // The supplier is replaced by the one GetFournVsMarque derives from the model's
            // Marque, the supplier passed in and dicMarque. The no_fournisseur column below
            // therefore follows that result, not the argument directly.
            stModele.Fournisseur = GetFournVsMarque(ctx, stModele.Marque, Fournisseur, dicMarque);

            // The ids are read after the supplier lookup, so no_fournisseur reflects the resolved
            // supplier.
            long? noClassif = stModele.Classification.No;
            long? noFournisseur = stModele.Fournisseur.No;
            long? noColl = stModele.Collection.No;
            long? noMarq = stModele.Marque.No;
            // Zero and null ids both become SQL null; for example, a Collection.No of 0 writes
            // no_collection as null. groupinsert keeps at most the first 100 characters of groupe:
            // a 130-character group is cut to 100, and a 20-character one is kept whole. No
            // dateinsert field is sent on this update path.
            List<Field> lstFields = new List<Field>
            {
                new Field("dateModification", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("groupinsert", groupe.Substring(0,Math.Min(100, groupe.Length))),
                new Field("no_fournisseur", noFournisseur == null || noFournisseur == 0 ? null : noFournisseur),
                new Field("no_classification", noClassif == null || noClassif == 0 ? null : noClassif),
                new Field("no_collection", noColl == null || noColl == 0 ? null : noColl),
                new Field("no_marque", noMarq == null || noMarq == 0 ? null : noMarq)
            };

            if (stModele != null)
            {
                // CalculCde runs before ToJSON so that its computed values are part of the stored
                // JSON.
                stModele.CalculCde();
                lstFields.Add(new Field("modele", stModele.ToJSON()));
            }

            // A non-zero critmod number links the row and sets auto_importation; otherwise neither
            // column is written.
            if (stModele.No_CritMod.HasValue && stModele.No_CritMod != 0)
            {
                lstFields.Add(new Field("no_critmod", stModele.No_CritMod));
                lstFields.Add(new Field("auto_importation", true));
            }
            if (stModele.No_Modele.HasValue && stModele.No_Modele != 0)
            {
                lstFields.Add(new Field("no_modele", stModele.No_Modele));
            }

            // quarantaine is set back to 0 on every update.
            lstFields.Add(new Field("quarantaine", 0));

            // noTmpModele identifies the row to update. The instruction is sent with MODERATE
            // priority and the JOB_NEW job type.
            ctx.SendToReplicateur(new InsUpdateMagic("tmpmodele", lstFields.ToArray(), noTmpModele), Constantes.RepPriorities.MODERATE, Constantes.JobTypes.JOB_NEW, null, false);
        }

        /// <summary>
        /// Builds, without sending, the insert instruction for a new tmpmodele row; the caller must
        /// pass it on. The supplier passed in is assigned as is, with no marque lookup, and the
        /// structure is changed before serialisation.
        /// </summary>
        public static Instruction InstTmpModele(ContexteMetier ctx, StructureModele StructureModele, GroupRef Fournisseur, string groupe)
        {
            StructureModele.Fournisseur = Fournisseur;
            long? noClassif = StructureModele.Classification.No;
            long? noFournisseur = StructureModele.Fournisseur.No;
            long? noColl = StructureModele.Collection.No;
            long? noMarq = StructureModele.Marque.No;

            // isFTaille is recomputed from scratch: it ends true only if at least one size has a
            // non-null FTaille other than 0.
            StructureModele.isFTaille = false;
            foreach (structureTaille t in StructureModele.Tailles)
            {
                // Clears size-level prices that equal the model-level price, so each size keeps
                // only values that differ. With a model Pv of 49.90, a size at 49.90 gets null,
                // while one at 54.90 keeps its price.
                if (t.PCF == StructureModele.PCF)
                {
                    t.PCF = null;
                }
                if (t.Pv == StructureModele.Pv)
                {
                    t.Pv = null;
                }
                if (t.PvHT == StructureModele.PvHT)
                {
                    t.PvHT = null;
                }
                if (t.FTaille.HasValue)
                {
                    if (t.FTaille != 0.0m)
                    {
                        StructureModele.isFTaille = true;
                    }
                }
            }

            // Called after the size prices are cleared and isFTaille is set, so both the
            // computation and the JSON see the trimmed sizes.
            StructureModele.CalculCde();

            // Follows the same column rules as the update path, plus dateinsert. no_tmpmodele is
            // given as a MagicField instead of a value, and no quarantaine column is set here.
            List<Field> lstFields = new List<Field>
            {
                new Field("modele", StructureModele.ToJSON()),
                new Field("dateinsert", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("dateModification", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("groupinsert", groupe.Substring(0,Math.Min(100, groupe.Length))),
                new Field("no_fournisseur", noFournisseur == null || noFournisseur == 0 ? null : noFournisseur),
                new Field("no_classification", noClassif == null || noClassif == 0 ? null : noClassif),
                new Field("no_collection", noColl == null || noColl == 0 ? null : noColl),
                new Field("no_marque", noMarq == null || noMarq == 0 ? null : noMarq),
                new MagicField("no_tmpmodele")
            };

            // no_critmod and auto_importation are written together, and only for a non-zero
            // critmod number.
            if (StructureModele.No_CritMod.HasValue && StructureModele.No_CritMod != 0)
            {
                lstFields.Add(new Field("no_critmod", StructureModele.No_CritMod));
                lstFields.Add(new Field("auto_importation", true));
            }
            if (StructureModele.No_Modele.HasValue && StructureModele.No_Modele != 0)
            {
                lstFields.Add(new Field("no_modele", StructureModele.No_Modele));
            }


            return new InsInsertMagic("tmpmodele", lstFields.ToArray());
        }

        /// <summary>
        /// Merges showroom store orders into the sizes of stModele. It acts only when the import
        /// maps the Magasin field and at least one of the showroom quantity, eclat quantity or
        /// order date fields.
        /// </summary>
        private void MettreAJourQuantitesShowroom(ContexteMetier contextemetier, StructureModele stModele)
        {
            InfoChamp qteShowroom = _InfoImportation[ChampDImportation.qteCdeShowroom];
            InfoChamp qteEclaShowroom = _InfoImportation[ChampDImportation.qteEclatShowroom];
            InfoChamp MagasinShwRoom = _InfoImportation[ChampDImportation.Magasin];
            InfoChamp Gcd = _InfoImportation[ChampDImportation.Gencod];
            InfoChamp dateCdeShowroom = _InfoImportation[ChampDImportation.dateCdeShowroom];

            if (MagasinShwRoom.Actif)
            {
                if (qteShowroom.Actif || qteEclaShowroom.Actif || dateCdeShowroom.Actif)
                {
                    // sm is the same object as stModele, not a copy, so the sizes searched and
                    // rewritten below are those of stModele.
                    StructureModele sm = stModele;
                    List<structureTaille> lstTailles = new List<structureTaille>();
                    if (dateCdeShowroom.Actif)
                    {
                        sm.Dateprecde = stModele.Dateprecde;
                    }

                    // For each size and each of its store orders, every size of sm with the same
                    // Taille label is visited; tailleFound records whether any of them matched.
                    foreach (structureTaille taille in stModele.Tailles)
                    {
                        bool tailleFound = false;
                        foreach (CdeMagasin cdeMagasin in taille._CdeMagasins.Values)
                        {
                            foreach (structureTaille sourcetaille in sm.Tailles)
                            {
                                if (sourcetaille.Taille != taille.Taille)
                                {
                                    continue;
                                }
                                tailleFound = true;
                                bool isMagasinFound = false;
                                foreach (CdeMagasin cdeMagasin2 in sourcetaille._CdeMagasins.Values)
                                {
                                    // Stores are matched by CodeMagasin. On a match, Qte and
                                    // QteEcla are copied only for the fields enabled in the
                                    // import.
                                    if (cdeMagasin.CodeMagasin != cdeMagasin2.CodeMagasin)
                                    {
                                        continue;
                                    }
                                    isMagasinFound = true;
                                    if (qteShowroom.Actif)
                                    {
                                        cdeMagasin2.Qte = cdeMagasin.Qte;
                                    }
                                    if (qteEclaShowroom.Actif)
                                    {
                                        cdeMagasin2.QteEcla = cdeMagasin.QteEcla;
                                    }
                                }
                                if (isMagasinFound)
                                {
                                    continue;
                                }
                                // A store missing from the matching size is added under its
                                // CodeMagasin as text; for example, code 12 goes under the key
                                // "12".
                                sourcetaille._CdeMagasins.Add(cdeMagasin.CodeMagasin.ToString(), cdeMagasin);
                            }
                        }
                        // Sizes that matched no size in sm are collected in lstTailles.
                        if (tailleFound)
                        {
                            continue;
                        }
                        lstTailles.Add(taille);
                    }
                    // The rebuilt array puts the unmatched sizes first, followed by all sizes
                    // already in sm in their original order.
                    lstTailles.AddRange(sm.Tailles);
                    sm.Tailles = lstTailles.ToArray();
                }
            }
        }


        /// <summary>
        /// Fills an empty value from a formula. data is returned unchanged when it already has text
        /// or when formule is null or empty. Placeholders take the form &lt;field&gt;,
        /// &lt;field:transform&gt; or &lt;field:cases:list&gt;, and all text outside them is kept
        /// as written. For example, the formula "&lt;Marque:upper&gt;-&lt;Code_Modele&gt;" with a
        /// Marque label "Bleu" and code "a12" gives "BLEU-a12".
        /// </summary>
        public static string calculFormule(string data, string formule, StructureModele stModele)
        {
            if (formule != "" && formule != null)
            {
                if (data == "" || data == null)
                {
                    // Splitting on '<' and keeping what comes before the first '>' in each piece
                    // collects the placeholder bodies. A piece without '>' (text before the first
                    // '<', or an unclosed tag) yields none. "x<A>y<B:lower>" gives "A" and
                    // "B:lower".
                    string[] morceaux = formule.Split('<');

                    List<string> formules = new List<string>();

                    foreach (string f in morceaux)
                    {
                        if (f.IndexOf('>') >= 0)
                        {
                            formules.Add(f.Split('>')[0]);
                        }
                    }
                    string reps = formule;
                    foreach (string f in formules)
                    {
                        // The body is split into at most three parts so that a cases list may
                        // itself contain ':'. "Saison:cases:E§Eté" gives the field "Saison", the
                        // transform "cases" and the list "E§Eté". Without a transform, trans is
                        // empty and the value is used as is.
                        string[] fParams = f.Split(new char[] { ':' }, 3);
                        object rep = null;
                        string trans = fParams.Length > 1 ? fParams[1] : string.Empty;
                        string champ = fParams[0];

                        if (champ.StartsWith("ProprieteCritmod"))
                        {
                            // The number after the prefix is a 1-based index, so
                            // "ProprieteCritmod3" reads ProprieteCritmod[2]. int.Parse throws if
                            // the suffix is not a number, and an index of 0 or beyond the array
                            // leaves rep null.
                            int iPropVal = int.Parse(champ.Replace("ProprieteCritmod", ""));

                            if (iPropVal > 0 && stModele.ProprieteCritmod.Length > (iPropVal - 1))
                            {
                                rep = stModele.ProprieteCritmod[iPropVal - 1] ?? string.Empty;
                            }
                        }
                        else if (champ.StartsWith("ProprieteModele"))
                        {
                            int iPropVal = int.Parse(champ.Replace("ProprieteModele", ""));

                            if (iPropVal > 0 && stModele.ProprieteModele.Length > (iPropVal - 1))
                            {
                                rep = stModele.ProprieteModele[iPropVal - 1] ?? string.Empty;
                            }
                        }
                        else
                        {
                            // Field names are matched exactly and case-sensitively, and an unknown
                            // name leaves rep null. Reference fields use their LibellePolaris. A
                            // null value becomes the empty string, so the placeholder is still
                            // replaced.
                            switch (champ)
                            {
                            case "Code_Modele":
                                rep = stModele.Code_Modele ?? string.Empty;
                                break;

                            case "ZoneModele":
                                rep = stModele.ZoneModele ?? string.Empty;
                                break;

                            case "Fournisseur":
                                rep = stModele.Fournisseur.LibellePolaris ?? string.Empty;
                                break;

                            case "ZoneCritmod":
                                rep = stModele.ZoneCritmod ?? string.Empty;
                                break;

                            case "Collection":
                                rep = stModele.Collection.LibellePolaris ?? string.Empty;
                                break;

                            case "Marque":
                                rep = stModele.Marque.LibellePolaris ?? string.Empty;
                                break;

                            case "Classification":
                                rep = stModele.Classification.LibellePolaris ?? string.Empty;
                                break;

                            case "Categorie1":
                                rep = stModele.Categorie1.LibellePolaris ?? string.Empty;
                                break;

                            case "Categorie2":
                                rep = stModele.Categorie2.LibellePolaris ?? string.Empty;
                                break;

                            case "Categorie3":
                                rep = stModele.Categorie3.LibellePolaris ?? string.Empty;
                                break;

                            case "Categorie4":
                                rep = stModele.Categorie4.LibellePolaris ?? string.Empty;
                                break;

                            case "Niveau1":
                                rep = stModele.Niveau1.LibellePolaris ?? string.Empty;
                                break;


                            case "Niveau2":
                                rep = stModele.Niveau2.LibellePolaris ?? string.Empty;
                                break;


                            case "Niveau3":
                                rep = stModele.Niveau3.LibellePolaris ?? string.Empty;
                                break;


                            case "Niveau4":
                                rep = stModele.Niveau4.LibellePolaris ?? string.Empty;
                                break;

                            case "GrilleTaille":
                                rep = stModele.GrilleTaille.LibellePolaris ?? string.Empty;
                                break;

                            case "LibelleModele":
                                rep = stModele.LibelleModele ?? string.Empty;
                                break;

                            case "LibelleCritere":
                                rep = stModele.LibelleCritere ?? string.Empty;
                                break;

                            case "Largeurs":
                                rep = stModele.Largeurs ?? string.Empty;
                                break;

                            case "Hauteurs":
                                rep = stModele.Hauteurs ?? string.Empty;
                                break;

                            case "Longueurs":
                                rep = stModele.Longueurs ?? string.Empty;
                                break;

                            case "CodeDouane":
                                rep = stModele.CodeDouane ?? string.Empty;
                                break;

                            case "TagCritere":
                                rep = stModele.TagCritere ?? string.Empty;
                                break;

                            case "garantiedure":
                                rep = stModele.garantiedure ?? string.Empty;
                                break;

                            case "garantielegale":
                                rep = stModele.garantielegale ?? string.Empty;
                                break;

                            case "Indices":
                                rep = stModele.Indices ?? string.Empty;
                                break;

                            case "Poids":
                                rep = stModele.Poids ?? string.Empty;
                                break;

                            case "Pays":
                                rep = stModele.Pays.LibellePolaris ?? string.Empty;
                                break;

                            case "Saison":
                                rep = stModele.Saison.LibellePolaris ?? string.Empty;
                                break;
                            }
                        }

                        // When rep is null, the placeholder is left in the result as written; for
                        // example, "<Inconnu>" stays in the text.
                        if (rep != null)
                        {
                            // The transform name is compared in lower case, and an unrecognised
                            // transform leaves the value unchanged.
                            switch (trans.ToLower())
                            {
                                case "upper":
                                    rep = rep.ToString().ToUpper();
                                    break;

                                case "lower":
                                    rep = rep.ToString().ToLower();
                                    break;

                                // Only the first character is raised and the rest are lowered:
                                // "bLEU marine" becomes "Bleu marine".
                                case "capitalize":
                                    rep = rep.ToString().Length > 0
                                        ? char.ToUpper(rep.ToString()[0]) + rep.ToString().Substring(1).ToLower()
                                        : rep;
                                    break;

                                // Each space-separated word is capitalised: "bleu MARINE" becomes
                                // "Bleu Marine". Splitting on single spaces keeps empty words, so
                                // doubled spaces survive.
                                case "title":
                                    rep = string.Join(" ", rep.ToString().Split(' ').Select(word => word.Length > 0 ? char.ToUpper(word[0]) + word.Substring(1).ToLower() : string.Empty));
                                    break;

                                case "cases":

                                    if (fParams.Length > 2 && rep != null)
                                    {

                                        // The list alternates values and replacements, separated
                                        // by '§'. An odd count gets an empty replacement appended,
                                        // so "E§Eté§H" maps "H" to "". The first exact match wins,
                                        // and no match leaves the value unchanged.
                                        string[] cases = fParams[2].Split('§');
                                        if ((cases.Length % 2) == 1)
                                        {
                                            Array.Resize(ref cases, cases.Length + 1);
                                            cases[cases.Length - 1] = String.Empty;
                                        }
                                        for (int i = 0; i < cases.Length; i += 2)
                                        {
                                            if (rep.ToString() == cases[i])
                                            {
                                                rep = cases[i + 1];
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }


                            // Every occurrence of the placeholder is replaced at once. A repeated
                            // placeholder is therefore filled on its first pass, and later passes
                            // find nothing to replace.
                            reps = reps.Replace("<" + f + ">", rep.ToString());
                        }
                    }

                    // Reached only for empty data. reps started as the whole formula, so any
                    // literal text around the placeholders is kept.
                    return reps;
                }
            }

            return data;
        }
    }
}

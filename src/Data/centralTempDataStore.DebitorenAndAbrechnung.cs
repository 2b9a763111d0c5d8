/*
 * Loads debtor numbers into DebitorenDictionary and builds billing wrappers (abrechnungsWrapper)
 * from course-participant entries (tblNMKurseTeilnehmer). Both copyAbrechnungsWrapper overloads
 * copy the entry's fields into the caller's wrapper. They then work out hourly rates from two
 * sources: the person's creditor record in dictKreditoren and the course template in dictKurspool.
 * The first overload compares the two rates, adds a location surcharge, and can scale the fee by
 * how much of the course price each participant has paid, using CashLoaders cash records and the
 * class flags nutzeTrainerHonorarJeTeilnehmer and kursleiterAbrechnungMitQuote. The second
 * overload multiplies course duration by the teamleader rate. Both return null when the entry has
 * no timeline, even though the wrapper has already been partly filled by then.
 */
using DevExpress.Xpo;

using K3Daten;

using KursOrganizer;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace K3Daten.Data
{
public partial class centralTempDataStore : IDisposable
	{
        /// <summary>
        /// Clears and refills DebitorenDictionary, mapping each participant reference to its
        /// Debitorennummer1. Only rows with a non-empty number are read, through the session passed
        /// in. Any earlier contents are lost.
        /// </summary>
        public void loadDebitoren(Session session)
        {
                DebitorenDictionary.Clear();
                var stringList = new List<string>();
                var xpQuery = new XPQuery<tblDebitorenKreditorenManagement>(session);
                var queryResult = from c in xpQuery
                                  where !String.IsNullOrEmpty(c.Debitorennummer1)
                                  select c;

                foreach (var item in queryResult)
                {
                        try
                        {
                                // If two rows reference the same participant, the first one
                                // enumerated keeps its number and later ones are skipped. The
                                // query has no ordering, so which one wins depends on the order
                                // the data source returns.
                                if (!DebitorenDictionary.ContainsKey(item.RefTotblTeilnehmerDeKr))
                                        DebitorenDictionary.Add(item.RefTotblTeilnehmerDeKr, item.Debitorennummer1);
                        }
                        catch (Exception)
                        {
                        }

                }
        }

        /// <summary>
        /// Fills the caller's wrapper a in place and returns that same instance, or null when
        /// eintrag has no timeline. Four-argument calls bind here rather than to the overload with
        /// optional parameters, because C# prefers the candidate that needs no default values.
        /// </summary>
        public abrechnungsWrapper copyAbrechnungsWrapper(abrechnungsWrapper a, tblNMKurseTeilnehmer eintrag, Dictionary<int, tblKursPool> dictKurspool, Dictionary<int, tblDebitorenKreditorenManagement> dictKreditoren)
		{

            // This is deferred LINQ: cashWrapperList is read only when the per-participant loops
            // below enumerate it. With no timeline, the filter yields nothing.
            var ergebnis = CashLoaders.Instance().cashWrapperList.Where(c => (eintrag.RefIDtblKursTimeline != null && c.GuidIDKurs == eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()));



            var xpQ2 = new XPQuery<tblKursTimelineMainEntry>(DevExpress.Xpo.XpoDefault.Session);
            // The gross course price is looked up through XpoDefault.Session, not a passed
            // session. It becomes 0 when no main entry matches, and it is the denominator of the
            // paid-share calculation below.
            var einzel = xpQ2.Where(c => c.GuidKursID == eintrag.GuidIDKurs).FirstOrDefault();
            decimal einzelPreis;
            if (einzel != null)
                einzelPreis = einzel.BruttoPreis;
            else
                einzelPreis = default;

            a.Datensatz = eintrag;
            a.Abrechnungsnummer = eintrag.AbrechnungsID;
			a.Anwesend = eintrag.Anwesend;
			a.DatensatzNMKursTeilnehmer = eintrag.AutoIDNMKursTeilnehmer;
			a.DisplayName = eintrag.RefIDtblTeilnehmer.DisplayName;
			a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;
			// The combined stored amount is not recalculated later, so it can differ from
			// genutzerBetrag once a rate is derived.
			a.genutzerGesamtBetrag = eintrag.AbrechnungsbetragKursleiter + eintrag.AbrechnungsBetragKursleiterZuschlag;
			a.inAbrechnungEingetragen = eintrag.InAbrechnungEingetragen;
			a.isAssistent = eintrag.Assistent;

            a.CostCentre = eintrag.CostCentre;
            a.Note = eintrag.Note;
            if (eintrag.RefIDtblKursTimeline != null)
			{
				a.Uhrzeiten = eintrag.RefIDtblKursTimeline.Uhrzeiten;
				// Converts minutes to hours rounded to two places, e.g. 90 → 1.5 and 50 → 0.83.
				a.DauerInStunden = Math.Round(Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60.0), 2); ;
				a.Kursname = eintrag.RefIDtblKursTimeline.DisplayedKursName;
				a.Kursnummer = eintrag.RefIDtblKursTimeline.Kursnummer;
				a.Nachname = eintrag.RefIDtblTeilnehmer.Nachname;
				a.StartTime = eintrag.RefIDtblKursTimeline.StartTime; ;
				a.kursStatus = eintrag.RefIDtblKursTimeline.Status;
			}
			// Flags absence only for reasons longer than two characters, e.g. "ab" → false, "xyz"
			// → true.
			if (!String.IsNullOrEmpty(eintrag.AbwesenheitsGrund) && eintrag.AbwesenheitsGrund.Length > 2)
				a.isKrankheitstag = true;
			else
				a.isKrankheitstag = false;
			a.isTeamleiter = eintrag.Teamleiter;
			a.KrankheitsText = eintrag.AbwesenheitsGrund;
            bool nutzeReduziertenHonorarbetrag = false;
            bool UseOverrideRuleCourseLeaderPament = false;
            bool nutzeKeineHonorarAbrechnung = false;


            // provisionsBetrag is the calculated fee minus the personal teamleader rate, e.g. 40 −
            // 30 = 10. Without a creditor record, all three rates are 0 and the three flags stay
            // false.
            if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID))
                      {
                                a.StundensatzAssistent = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].AssistentenHonorarJeStunde;
                                a.StundensatzTeamleiter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
                                a.provisionsBetrag = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].HonorarKalkulation - dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde; ;
                                nutzeReduziertenHonorarbetrag = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeReduziertenHonorarbetragAusKursPool;

                                UseOverrideRuleCourseLeaderPament = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].UseOverrideRuleCourseLeaderPament;

                                nutzeKeineHonorarAbrechnung = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeKeineHonorarAbrechnung;
                    }
                      else
                      {
                                a.StundensatzTeamleiter = 0;
                                a.StundensatzAssistent = 0;
                                a.provisionsBetrag = 0;
                      }

                      // Template rates apply only when the course's pool entry is in dictKurspool.
                      // The personal flag nutzeReduziertenHonorarbetrag switches the template
                      // teamleader rate to its reduced value.
                      if (eintrag.RefIDtblKursTimeline != null && dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
                      {
                                a.StundensatzAssistentVonKursGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AssistentenHonorarJeStunde;
                                if (nutzeReduziertenHonorarbetrag)
                                        a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleiterHonorarJeStundeReduziert;
                                else
                                        a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleaderHonorarJeStunde;

                                bool nutzeKeineHonorarAbrechnungImTTV = false;
                                if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID))
                                {

                                        nutzeKeineHonorarAbrechnungImTTV = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeKeineHonorarAbrechnung;
                                        // Only the template teamleader rate is zeroed; the
                                        // template assistant rate is kept.
                                        if (nutzeKeineHonorarAbrechnungImTTV)
                                                a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                                }

                        }
                      else
                      {
                                a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                                a.StundensatzAssistentVonKursGrundlagen = 0;
                      }

                      // The dictKreditoren indexer cannot miss here, because
                      // UseOverrideRuleCourseLeaderPament can only be true when the creditor
                      // record was found above.
                      if (UseOverrideRuleCourseLeaderPament && !nutzeKeineHonorarAbrechnung)
                      {
                                a.StundensatzTeamleiter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
                      }


                      if (eintrag.RefIDtblKursTimeline != null)
			{
				decimal Dauer = Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60.0);
				decimal honorarnachKalkulationTeamleiter = Dauer * a.StundensatzTeamleiter;

				decimal zusatzBetragAssistent = 0;
				decimal zusatzBetragKursleiter = 0;

				// The location surcharges are only looked up when the course template is present
				// in dictKurspool. Otherwise both surcharges stay 0.
				if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
				{
					var ergebnisXYZ = globaleWerteZentral.Instance().AbweichenderBetragJeLocation(dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AbweichendeHonorareJeLocation);
					var ergebnis2 = ergebnisXYZ.ClientConfiguration.Where(c => c.locID == eintrag.RefIDtblKursTimeline.KursRaumID.IDtblStandortDetails);
					if (ergebnis2.Count() > 0)
					{
						// The first location entry whose locID matches the course room's location
						// supplies both the assistant and the teamleader surcharge.
						AbrechnungsbetragJeLocation ergebniswert = ergebnis2.FirstOrDefault();
						zusatzBetragAssistent = ergebniswert.BetragAssistent;
						zusatzBetragKursleiter = ergebniswert.BetragKL;

					}
				}



				a.TNIDTeilnehmer = eintrag.RefIDtblTeilnehmer.TNID;

				a.Vorname = eintrag.RefIDtblTeilnehmer.Vorname;
				a.GuidIDKurs = eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
				// A stored amount of 0 means the rate is derived here. The higher of the personal
				// and template rate for the role is taken, plus the location surcharge. Ties go to
				// the template rate because the comparison is strict. Example: personal 30,
				// template 35, surcharge 5 → 40, streamTL. The result is an hourly rate; duration
				// is not multiplied in.
				if (eintrag.AbrechnungsbetragKursleiter == 0)
				{



					// Any entry without the Teamleiter flag takes the assistant branch, whatever
					// its Assistent flag is.
					if (eintrag.Teamleiter)
					{
						if (a.StundensatzTeamleiter > a.StundensatzTeamleiterVonKrusGrundlagen) //also worst case
						{
							a.genutzerBetrag = a.StundensatzTeamleiter + zusatzBetragKursleiter;
							a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.eigenerTL;
						}
						else
						{
							a.genutzerBetrag = a.StundensatzTeamleiterVonKrusGrundlagen + zusatzBetragKursleiter;

							a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.streamTL;
						}
					}
					else
					{
						if (a.StundensatzAssistent > a.StundensatzAssistentVonKursGrundlagen) //also worst case
						{
							a.genutzerBetrag = a.StundensatzAssistent + zusatzBetragAssistent;
							a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.eigenerASS;
						}
						else
						{
							a.genutzerBetrag = a.StundensatzAssistentVonKursGrundlagen + zusatzBetragAssistent;
							a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.streamASS;
						}


					}
				}
				else
					a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;


				// Per-participant fees are controlled by the class flag. The empty catch means an
				// exception keeps whatever was already written to a, including a genutzerBetrag
				// from before this block.
				if (nutzeTrainerHonorarJeTeilnehmer)
				{
					try
					{
						// The utilisation entry is only null-checked in the non-quota branch.
						var ErgebnisASB = AuslastungsList.Where(x => eintrag.RefIDtblKursTimeline != null && x.AutoIDKursdates == eintrag.RefIDtblKursTimeline.AutoIDKursDates).FirstOrDefault();

						// Reloading the timeline makes the participant and Nachholer counts come
						// from the database rather than from cached object state.
						DevExpress.Xpo.XpoDefault.Session.Reload(eintrag.RefIDtblKursTimeline);

						int AnzTN = eintrag.RefIDtblKursTimeline.countParticipants + eintrag.RefIDtblKursTimeline.countNachholer;
						if (kursleiterAbrechnungMitQuote)
						{
							if (!UseOverrideRuleCourseLeaderPament)
							{
								if (AnzTN > 0)
								{
									a.AnzahlValiderTeilnehmer = AnzTN;
									// If there are fewer participants than the course minimum, the
									// fee is 0 and KrankheitsText is overwritten. isKrankheitstag
									// keeps its earlier value.
									if (eintrag.RefIDtblKursTimeline.minParticipantsNeededForThisCourse > AnzTN)
									{
										a.genutzerBetrag = 0;
										a.KrankheitsText = "zu wenig Teilnehmer";
									}
									else
									{
										// The paid-share sum runs only for derived amounts; a
										// stored amount is left untouched.
										if (eintrag.AbrechnungsbetragKursleiter == 0)
										{
											var xpQuery = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
											// Selects the Teilnehmer rows of the same course and
											// timeline; each one contributes at most one rate to
											// the total.
											var queryResult = from c in xpQuery
																where c.GuidIDKurs == eintrag.GuidIDKurs && c.Teilnehmer == true && c.RefIDtblKursTimeline != null && c.RefIDtblKursTimeline == eintrag.RefIDtblKursTimeline
																select c;
											var gesamtwachsen = 0m;
											foreach (var einzelDaten in queryResult)
											{
												var abrechnung = ergebnis.Where(c => c.TNID == einzelDaten.RefIDtblTeilnehmer.TNID);
												var summe = 0m;
												// Credits (IsGutschrift) subtract, so the result is
												// the participant's net payment for this course.
												foreach (var einzelTermin in abrechnung)
												{
													if (!einzelTermin.IsGutschrift)
														summe += einzelTermin.CashBetrag;
													else
														summe -= einzelTermin.CashBetrag;
												}
												// A participant with no cash records contributes
												// nothing.
												if (abrechnung.Count() == 0)
												{
													continue;
												}
												else
												{
													// Underpayment earns a proportional share of the
													// rate. Example: rate 40, price 100, paid 60 → 24;
													// paid 120 → 40. A net credit gives a negative
													// share. When the price is 0, only a negative sum
													// gets here, the decimal division throws, and the
													// catch drops that participant.
													if (einzelPreis > summe)
													{
														try
														{
															decimal anteilBezahltenCash = summe / einzelPreis;
															gesamtwachsen += a.genutzerBetrag * anteilBezahltenCash;
														}
														catch
														{
														}
													}
													else
													{
														gesamtwachsen += a.genutzerBetrag;
													}
												}
											}
											// Every share above used the rate from before the
											// loop, because genutzerBetrag is replaced only here.
											// Example: payments of 100, 50 and none at rate 40,
											// price 100 → 40 + 20 + 0 = 60.
											a.genutzerBetrag = gesamtwachsen;

										}
										
									}

								}
								else
									a.genutzerBetrag = 0;
							}
							else
							{
								a.AnzahlValiderTeilnehmer = AnzTN;
								// Under the override rule, the personal teamleader rate is paid
								// regardless of participant count, role or surcharge.
								a.genutzerBetrag = a.StundensatzTeamleiter;
							}
						}
						else
						{
							// Without the quota, billing needs a matching utilisation entry but
							// applies no minimum or zero-count check. The paid-share sum below
							// works the same way as above.
							if (ErgebnisASB != null)
							{
								a.AnzahlValiderTeilnehmer = AnzTN;

								if (eintrag.AbrechnungsbetragKursleiter == 0)
								{
									var xpQuery = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
									var queryResult = from c in xpQuery
														where c.GuidIDKurs == eintrag.GuidIDKurs && c.Teilnehmer == true && c.RefIDtblKursTimeline != null && c.RefIDtblKursTimeline == eintrag.RefIDtblKursTimeline
														select c;
									var gesamtwachsen = 0m;
									foreach (var einzelDaten in queryResult)
									{
										var abrechnung = ergebnis.Where(c => c.TNID == einzelDaten.RefIDtblTeilnehmer.TNID);
										var summe = 0m;
										foreach (var einzelTermin in abrechnung)
										{
											if (!einzelTermin.IsGutschrift)
												summe += einzelTermin.CashBetrag;
											else
												summe -= einzelTermin.CashBetrag;
										}
										if (abrechnung.Count() == 0)
										{
											continue;
										}
										else
										{
											if (einzelPreis > summe)
											{
												try
												{
													decimal anteilBezahltenCash = summe / einzelPreis;
													gesamtwachsen += a.genutzerBetrag * anteilBezahltenCash;
												}
												catch
												{
												}
											}
											else 
											{
												gesamtwachsen += a.genutzerBetrag;
											}
										}
									}
									a.genutzerBetrag = gesamtwachsen;




								}
							}
							else
								a.genutzerBetrag = 0;
						}
					}
					catch { }


				}
				// Returns the same instance that was passed in.
				return a;
			}
			else
				return null;
		}

		/// <summary>
		/// Same field copying as the first overload, plus two changes. The pool flag
		/// OverwriteLoanFromPersonalData forces the template teamleader rate. The amount is derived
		/// as duration × teamleader rate, without the comparison, surcharge or per-participant
		/// steps.
		/// </summary>
		public abrechnungsWrapper copyAbrechnungsWrapper(abrechnungsWrapper a, tblNMKurseTeilnehmer eintrag, Dictionary<int, tblKursPool> dictKurspool, Dictionary<int, tblDebitorenKreditorenManagement> dictKreditoren, bool Stundenumrechnung=true, bool nothing = false, bool nothing2 = false)
        {

            var ergebnis = CashLoaders.Instance().cashWrapperList.Where(c => (eintrag.RefIDtblKursTimeline != null && c.GuidIDKurs == eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()));



            var xpQ2 = new XPQuery<tblKursTimelineMainEntry>(DevExpress.Xpo.XpoDefault.Session);
            var einzel = xpQ2.Where(c => c.GuidKursID == eintrag.GuidIDKurs).FirstOrDefault();
            decimal einzelPreis;
            if (einzel != null)
                einzelPreis = einzel.BruttoPreis;
            else
                einzelPreis = default;

            a.Datensatz = eintrag;
            a.Abrechnungsnummer = eintrag.AbrechnungsID;
			a.Anwesend = eintrag.Anwesend;
			a.DatensatzNMKursTeilnehmer = eintrag.AutoIDNMKursTeilnehmer;
			a.DisplayName = eintrag.RefIDtblTeilnehmer.DisplayName;
			a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;
			a.genutzerGesamtBetrag = eintrag.AbrechnungsbetragKursleiter + eintrag.AbrechnungsBetragKursleiterZuschlag;
			a.inAbrechnungEingetragen = eintrag.InAbrechnungEingetragen;
			a.isAssistent = eintrag.Assistent;

            a.CostCentre = eintrag.CostCentre;
            a.Note = eintrag.Note;
            if (eintrag.RefIDtblKursTimeline != null)
			{
				a.Uhrzeiten = eintrag.RefIDtblKursTimeline.Uhrzeiten;
				a.DauerInStunden = Math.Round(Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60.0), 2); ;
				a.Kursname = eintrag.RefIDtblKursTimeline.DisplayedKursName;
				a.Kursnummer = eintrag.RefIDtblKursTimeline.Kursnummer;
				a.StartTime = eintrag.RefIDtblKursTimeline.StartTime; ;
				a.kursStatus = eintrag.RefIDtblKursTimeline.Status;
			}
			if (!String.IsNullOrEmpty(eintrag.AbwesenheitsGrund) && eintrag.AbwesenheitsGrund.Length > 2)
				a.isKrankheitstag = true;
			else
				a.isKrankheitstag = false;
			a.isTeamleiter = eintrag.Teamleiter;
			a.KrankheitsText = eintrag.AbwesenheitsGrund;
			// Nachname is set here even when the entry has no timeline.
			a.Nachname = eintrag.RefIDtblTeilnehmer.Nachname;
			bool nutzeReduziertenHonorarbetrag = false;

            bool UseOverrideRuleCourseLeaderPament = false;
            bool nutzeKeineHonorarAbrechnung = false;

            
            if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID))
			{
				a.StundensatzAssistent = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].AssistentenHonorarJeStunde;
				a.StundensatzTeamleiter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
				a.provisionsBetrag = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].HonorarKalkulation - dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde; ;
				nutzeReduziertenHonorarbetrag = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeReduziertenHonorarbetragAusKursPool;

                UseOverrideRuleCourseLeaderPament = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].UseOverrideRuleCourseLeaderPament;

                nutzeKeineHonorarAbrechnung = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeKeineHonorarAbrechnung;
            }
			else
			{
                a.StundensatzTeamleiter = 0;
				a.StundensatzAssistent = 0;
				a.provisionsBetrag = 0;
			}

            if (eintrag.RefIDtblKursTimeline != null && dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
            {
                a.StundensatzAssistentVonKursGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AssistentenHonorarJeStunde;
                if (nutzeReduziertenHonorarbetrag)
                    a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleiterHonorarJeStundeReduziert;
                else
                    a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleaderHonorarJeStunde;

                bool nutzeKeineHonorarAbrechnungImTTV = false;
                if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID))
                {

                        nutzeKeineHonorarAbrechnungImTTV = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeKeineHonorarAbrechnung;
                    if (nutzeKeineHonorarAbrechnungImTTV)
                        a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                }

            }
            else
            {
                a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                a.StundensatzAssistentVonKursGrundlagen = 0;
            }

            if (UseOverrideRuleCourseLeaderPament && !nutzeKeineHonorarAbrechnung)
            {
                a.StundensatzTeamleiter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
                if (eintrag.RefIDtblKursTimeline!=null && eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.OverwriteLoanFromPersonalData)
                    a.StundensatzTeamleiter = eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.TeamleaderHonorarJeStunde;
            }

            // Applies whatever the creditor flags say, so a flagged template rate wins even when
            // no creditor record was found.
            if (eintrag.RefIDtblKursTimeline != null && eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.OverwriteLoanFromPersonalData)
                a.StundensatzTeamleiter = eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.TeamleaderHonorarJeStunde;

            if (eintrag.RefIDtblKursTimeline != null)
			{
				// Unrounded hours, unlike DauerInStunden, e.g. 90 minutes at 30 per hour → 45.
				decimal Dauer = Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60.0);
				decimal honorarnachKalkulationTeamleiter = Dauer * a.StundensatzTeamleiter;

				decimal zusatzBetragAssistent = 0;
				decimal zusatzBetragKursleiter = 0;


				// As in the first method, the surcharges are only looked up when the course
				// template is present in dictKurspool.
				// The surcharges read below are not used afterwards in this variant.
				if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
				{
					var ergebnisXYZ = globaleWerteZentral.Instance().AbweichenderBetragJeLocation(dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AbweichendeHonorareJeLocation);
					var ergebnis2 = ergebnisXYZ.ClientConfiguration.Where(c => c.locID == eintrag.RefIDtblKursTimeline.KursRaumID.IDtblStandortDetails);


					if (ergebnis2.Count() > 0)
					{
						AbrechnungsbetragJeLocation ergebniswert = ergebnis2.FirstOrDefault();
						zusatzBetragAssistent = ergebniswert.BetragAssistent;
						zusatzBetragKursleiter = ergebniswert.BetragKL;

					}
				}



				a.TNIDTeilnehmer = eintrag.RefIDtblTeilnehmer.TNID;

				a.Vorname = eintrag.RefIDtblTeilnehmer.Vorname;
				a.GuidIDKurs = eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
				if (eintrag.AbrechnungsbetragKursleiter == 0)
				{

					// Only entries not yet entered into billing get a derived amount, and it is
					// labelled eigenerTL even for assistants. An entered entry with a stored 0
					// keeps 0.
					if (!eintrag.InAbrechnungEingetragen)
                    {
                        a.genutzerBetrag = honorarnachKalkulationTeamleiter;
						a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.eigenerTL;
					}

				}

                return a;
			}
			else
				return null;
		}
	}
}

/*
 * Rebuilds the shared discount list discountData for the current participant teil and course main,
 * and also fills the display table dtRabattkartenChangeSpeicher and the third-party billing list
 * RabattKartenMitWeiterberechnung. It first prunes stale entries, then sets the special-price
 * amount, then turns each card in xpRabattKarte into a fixed, course-unit or percentage discount
 * entry. After that it may add credit-hour discounts, let an override card absorb the rest of the
 * price, and add or remove the "Sonderrabatt" and family entries. All state lives in static fields
 * of the partial class, so teil, main, PreisBrutto, courseUnitsForCalculation and xpRabattKarte
 * must be set before the call.
 */
using DevExpress.Xpo;
using K3.classes;
using K3.program;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static K3.constants;

namespace K3Daten
{
    public static partial class BookingMethods
    {
        /// <summary>
        /// NutzeKursPoolDaten gates every psychological-price step. withMessageBoxes is not read
        /// anywhere in this body.
        /// </summary>
        public static void handleRabattkarten(bool NutzeKursPoolDaten, bool withMessageBoxes = true)
        {
            // The third-party list starts empty on every call. discountData is kept between calls,
            // so cards that already have an entry are matched through exists and are not added a
            // second time.
            RabattKartenMitWeiterberechnung.Clear();

            string korrekterRabattWert = string.Empty;

            // Only the psychological-price block near the end sets this back to true, and only
            // when the participant has no cards.
            rabattKArteVorhanden = false;

            // With this option on, every entry is rebuilt from scratch, so no earlier entry (and
            // none of its settings) carries over.
            if (publicProperties.Instance().PropertiesClass.clearAllDiscountItemsOnEachBookingEvent)
                discountData.Clear();

            // Each removal leaves the foreach at once and starts a fresh scan, so the collection
            // is never enumerated after it has changed. The loop ends when a full pass removes
            // nothing, or when the list is empty.
            while (discountData.Count > 0 )
            {
                bool removed = false;

                foreach (rabattItems rabt in discountData)
                {
                    // An entry whose card belongs to another participant means the list is left
                    // over from an earlier booking. The whole list is dropped; removed stays false
                    // and Count is zero, so the outer loop ends.
                    if (rabt.discountItem != null && rabt.discountItem.RefToTeilnehmer.TNID != teil.TNID)
                    {
                        discountData.Clear();
                        break;
                    }   

                    //remove expired items not automatically removed
                    if (rabt.discountItem != null && rabt.discountItem.Expired)
                    {
                        discountData.Remove(rabt);
                        removed = true;
                        break;
                    }

                    // Entries without a card are manual entries. A special-discount entry is
                    // dropped when the course has no psychological price; otherwise it is kept and
                    // the Sonderrabatt block below reuses it.
                    if (rabt.discountItem == null && !main.hatPsychologischenPreis && rabt.Description.ToLower().Contains("sonderrab"))
                    {
                        discountData.Remove(rabt);
                        removed = true;
                        break;
                    }

                    // Family entries are always dropped here. The last block of the method adds a
                    // new one on every call where it still applies, so the entry never doubles.
                    if (rabt.discountItem == null && rabt.Description.ToLower().Contains("familien"))
                    {
                        discountData.Remove(rabt);
                        removed = true;
                        break;
                    }
                }

                if (!removed)
                    break;
            }

            // The value stays zero unless pool data is used and the whole course, with its
            // original unit count, is being booked with a psychological price.
            sonderRabattBerechnung = default(decimal);
            // Psychologischer Preis
            if (NutzeKursPoolDaten && main.hatPsychologischenPreis && courseUnitsForCalculation == AnzahlKurseinheitenOriginal)
            {
                sonderRabattBerechnung = main.PsychologischerPreis;
            }


            // Set to true at the end of the card block whenever xpRabattKarte has any entry,
            // whatever the count.
            mehrAlsEineRabattkarte = false;
            if (xpRabattKarte.Count > 0)
            {

                // RabattkartenAnzeigeText is assigned, not appended, for each card, so after the
                // loop it holds only the last card's text.
                RabattkartenAnzeigeText = string.Empty;
                dtRabattkartenChangeSpeicher.Rows.Clear();

                // Cards that draw on general course-unit credits are left out here. The
                // credit-hour block below handles them and queries them again from the database.
                foreach (tblTarifeTeilnehmer t in xpRabattKarte.Where(x => !x.RefIDToTarif.useGeneralCourseUnitCredits))
                {
                    // Reloads the card from the default session so that Expired and the stored
                    // values reflect the database and not a cached copy.
                    XpoDefault.Session.Reload(t);

                    bool exists = false;
                    bool expired = false;

                    // Matching is by card object reference. A match means an entry was built on an
                    // earlier call; it is not rebuilt, so its fields stay as they were set before.
                    rabattItems existing = discountData.Where(c1 => c1.discountItem == t).FirstOrDefault();

                    if (existing != null)
                    {
                        exists = true;

                        if (existing.discountItem.Expired)
                            expired = true;
                    }
                    // A voucher card with its own value gives a fixed discount of exactly that
                    // value. Example: abweichenderRabattkartenwert 20 gives a fixed discount of 20
                    // and a table row of 20.
                    if (!string.IsNullOrEmpty(t.GutscheinCode) && t.abweichenderRabattkartenwert > 0) //Wert für Gutscheincode bereitgestellt
                    {
                        korrekterRabattWert = getCurVal(t.abweichenderRabattkartenwert);
                        RabattkartenAnzeigeText = string.Format("{0}\t{1}{2}", t.Description, korrekterRabattWert, Environment.NewLine);

                        DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                        rRabat[0] = t.Description;
                        rRabat[1] = t.abweichenderRabattkartenwert;

                        dtRabattkartenChangeSpeicher.Rows.Add(rRabat);
                        if (!exists)
                        {
                            rabattItems discount = new rabattItems();
                            discount.Description = t.Description;
                            discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                            discount.fixedDiscount = t.abweichenderRabattkartenwert;
                            discount.Selected = true;
                            discount.discountItem = t;

                            discountData.Add(discount);
                        }

                        // Because exists was true, no new entry was added above, so an expired
                        // card ends up with no entry at all. Remove sits in an empty try so that a
                        // failure is ignored.
                        if (expired)
                        {
                            try
                            {
                                discountData.Remove(existing);
                            }
                            catch { }
                        }
                    }
                    else
                        //neue Kurseinheiten gelten
                        if (t.RefIDToTarif.PaymentForSingleEvents     //Kurseinheiten im Preis
                            && t.RefIDToTarif.BasePrice == decimal.Zero
                            && !t.RefIDToTarif.RabattkarteProzent)  //Prozent
                    {
                        // This branch covers single-event tariffs with a base price of zero that
                        // are not percentage cards.
                        korrekterRabattWert = string.Empty;
                        // A currency value above 0.1 or a card-specific value makes this a fixed
                        // discount, and the card-specific value wins. Example: RabattInWaehrung 25
                        // with abweichenderRabattkartenwert 0 gives 25; with 30 set on the card it
                        // gives 30.
                        if (t.RefIDToTarif.RabattInWaehrung > Convert.ToDecimal(0.1) || t.abweichenderRabattkartenwert > 0) //Wert
                        {
                            decimal addValue;
                            if (t.abweichenderRabattkartenwert > 0)
                                addValue = t.abweichenderRabattkartenwert;
                            else
                                addValue = t.RefIDToTarif.RabattInWaehrung;

                            korrekterRabattWert = getCurVal(addValue);
                            RabattkartenAnzeigeText = string.Format("{0}\t{1}", t.RefIDToTarif.Description, korrekterRabattWert);

                            DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                            rRabat[0] = t.RefIDToTarif.Description;
                            rRabat[1] = addValue;
                            dtRabattkartenChangeSpeicher.Rows.Add(rRabat);

                            if (!exists)
                            {
                                rabattItems discount = new rabattItems();
                                discount.Selected = true;
                                discount.fixedDiscount = addValue;
                                discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                                discount.Description = t.RefIDToTarif.Description;
                                discount.discountItem = t;

                                discountData.Add(discount);
                            }

                            if (expired)
                            {
                                try
                                {
                                    discountData.Remove(existing);
                                }
                                catch { }
                            }
                        }
                        else //Kurseinheiten
                        {
                            // In the course-unit case korrekterRabattWert is still empty, so the
                            // display text shows only the tariff name.
                            priceDetails pri = getSelectedPriceItem;
                            RabattkartenAnzeigeText = string.Format("{0}\t{1}{2}", t.RefIDToTarif.Description, korrekterRabattWert, Environment.NewLine);

                            DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                            // Column 0 stays empty in this row. The value is the net price of one
                            // unit times the card's unit count.
                            rRabat[1] = pri.baseAmountNetto * t.RefIDToTarif.CountSingleEvents;

                            dtRabattkartenChangeSpeicher.Rows.Add(rRabat);
                            if (!exists)
                            {
                                rabattItems discount = new rabattItems();
                                discount.basePriceCourse = PreisBrutto;
                                discount.courseUnits = courseUnitsForCalculation;
                                discount.Description = t.RefIDToTarif.Description;
                                discount.discountType = rabattItems.discountCalculationBase.discountIsCourseUnitBased;
                                discount.Selected = true;
                                discount.discountItem = t;

                                // The units to discount are capped at the units being booked.
                                // Example: booking 8 units with a 10-unit card gives 8; booking 12
                                // units gives 10.
                                if (courseUnitsForCalculation < t.RefIDToTarif.CountSingleEvents)
                                {
                                    discount.courseUnitsForDiscount = courseUnitsForCalculation;
                                }
                                else
                                    discount.courseUnitsForDiscount = t.RefIDToTarif.CountSingleEvents;
                                discountData.Add(discount);
                            }

                            if (expired)
                            {
                                try
                                {
                                    discountData.Remove(existing);
                                }
                                catch { }
                            }
                        }
                    }
                    else
                         if (t.RefIDToTarif.PaymentForDuration     //Kurseinheiten im Preis
                            && t.RefIDToTarif.BasePrice == decimal.Zero
                            && !t.RefIDToTarif.RabattkarteProzent)  //Prozent
                    {
                        // Duration tariffs follow the same value/unit split as single-event
                        // tariffs, but the value case can also create a third-party billing entry.
                        korrekterRabattWert = string.Empty;
                        if (t.RefIDToTarif.RabattInWaehrung > Convert.ToDecimal(0.1) || t.abweichenderRabattkartenwert > 0) //Wert
                        {
                            decimal addValue;
                            if (t.abweichenderRabattkartenwert > 0)
                                addValue = t.abweichenderRabattkartenwert;
                            else
                                addValue = t.RefIDToTarif.RabattInWaehrung;

                            korrekterRabattWert = getCurVal(addValue);
                            RabattkartenAnzeigeText = string.Format("{0}\t{1}", t.RefIDToTarif.Description, korrekterRabattWert);

                            DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                            rRabat[0] = t.RefIDToTarif.Description;
                            rRabat[1] = addValue;
                            dtRabattkartenChangeSpeicher.Rows.Add(rRabat);

                            // The third-party entry is added even when the discount entry already
                            // exists, because the third-party list was emptied at the start. A
                            // zero gross third-party amount falls back to the card's own value.
                            if (t.RefIDToTarif.nutze3rdParty)
                            {
                                AbrechnungAnDritteParteiRabattkarte abrechnungAnDritte = new AbrechnungAnDritteParteiRabattkarte();
                                abrechnungAnDritte.Amount = t.RefIDToTarif.Betrag3rdPartyBrutto;
                                abrechnungAnDritte.Datensatz = t;
                                abrechnungAnDritte.Description = RabattkartenAnzeigeText;

                                if (abrechnungAnDritte.Amount == decimal.Zero && t.abweichenderRabattkartenwert > 0)
                                    abrechnungAnDritte.Amount = t.abweichenderRabattkartenwert;

                                RabattKartenMitWeiterberechnung.Add(abrechnungAnDritte);
                            }

                            if (!exists)
                            {
                                rabattItems discount = new rabattItems();
                                discount.Selected = true;
                                discount.fixedDiscount = addValue;
                                discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                                discount.Description = t.RefIDToTarif.Description;
                                discount.discountItem = t;

                                discountData.Add(discount);
                            }

                            if (expired)
                            {
                                try
                                {
                                    discountData.Remove(existing);
                                }
                                catch { }
                            }
                        }
                        else //Kurseinheiten
                        {
                            priceDetails pri = getSelectedPriceItem;
                            RabattkartenAnzeigeText = string.Format("{0}\t{1}{2}", t.RefIDToTarif.Description, korrekterRabattWert, Environment.NewLine);

                            DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                            rRabat[1] = pri.baseAmountNetto * t.RefIDToTarif.CountSingleEvents;

                            dtRabattkartenChangeSpeicher.Rows.Add(rRabat);
                            if (!exists)
                            {
                                rabattItems discount = new rabattItems();
                                discount.basePriceCourse = PreisBrutto;
                                discount.courseUnits = courseUnitsForCalculation;
                                // Unlike the single-event branch, the card's full unit count is
                                // used here with no cap at courseUnitsForCalculation.
                                discount.courseUnitsForDiscount = Convert.ToDecimal(t.RefIDToTarif.CountSingleEvents);
                                discount.Description = t.RefIDToTarif.Description;
                                discount.discountType = rabattItems.discountCalculationBase.discountIsCourseUnitBased;
                                discount.Selected = true;
                                discount.discountItem = t;

                                discountData.Add(discount);
                            }

                            if (expired)
                            {
                                try
                                {
                                    discountData.Remove(existing);
                                }
                                catch { }
                            }
                        }
                    }

                    else
                    {
                        // All remaining cards end up here: percentage cards and any card that
                        // matches none of the branches above. For non-percentage cards, val stays
                        // empty.
                        string val;

                        // RabattInProzent is stored as a fraction, so 0.1 is shown as "10 %".
                        if (t.RefIDToTarif.RabattkarteProzent)
                            val = (t.RefIDToTarif.RabattInProzent * 100).ToString() + " %";
                        else
                            val = string.Empty;

                        RabattkartenAnzeigeText = string.Format("{0} \t{1}", t.RefIDToTarif.Description, val);

                        decimal betrag;
                        betrag = default(decimal);

                        DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                        rRabat[0] = RabattkartenAnzeigeText;

                        // With a psychological price the base is PreisBrutto minus the gap between
                        // list price and special price. Example: PreisBrutto 100, BruttoPreis 100,
                        // special price 90 gives a base of 90, so 10 % gives 9. In every other
                        // case sonderRabattBerechnung is zero and the base is simply PreisBrutto.
                        if (main.hatPsychologischenPreis && sonderRabattBerechnung != decimal.Zero)
                            betrag = (PreisBrutto - (main.BruttoPreis - sonderRabattBerechnung)) * t.RefIDToTarif.RabattInProzent;
                        else
                            betrag = (PreisBrutto - sonderRabattBerechnung) * t.RefIDToTarif.RabattInProzent;

                        rRabat[1] = betrag;

                        // The third-party amount is the base times the third-party percentage,
                        // capped at the maximum; a card-specific value replaces both. Example:
                        // base 200 at 0.5 gives 100, capped to a maximum of 80.
                        if (t.RefIDToTarif.nutze3rdParty && t.RefIDToTarif.MaxAmountForThirdPartyAmountOnRabattcard > 0)
                        {
                            betrag = (PreisBrutto - sonderRabattBerechnung) * t.RefIDToTarif.PercentageForThirdPartyAmountOnRabattcard;

                            if (betrag > t.RefIDToTarif.MaxAmountForThirdPartyAmountOnRabattcard)
                                betrag = t.RefIDToTarif.MaxAmountForThirdPartyAmountOnRabattcard;

                            if (t.abweichenderRabattkartenwert > 0)
                                betrag = t.abweichenderRabattkartenwert;
                        }

                        // This overwrites the value set above, so the row shows the third-party
                        // amount whenever that branch ran.
                        rRabat[1] = betrag;

                        if (t.RefIDToTarif.nutze3rdParty)
                        {
                            AbrechnungAnDritteParteiRabattkarte abrechnungAnDritte = new AbrechnungAnDritteParteiRabattkarte();
                            abrechnungAnDritte.Amount = betrag;
                            abrechnungAnDritte.Datensatz = t;
                            abrechnungAnDritte.Description = RabattkartenAnzeigeText;

                            RabattKartenMitWeiterberechnung.Add(abrechnungAnDritte);
                        }

                        if (!exists)
                        {
                            rabattItems discount = new rabattItems();

                            discount.Selected = true;
                            discount.percentDiscount = t.RefIDToTarif.RabattInProzent;
                            discount.discountType = rabattItems.discountCalculationBase.discountIsPercentageBased;
                            discount.Description = t.RefIDToTarif.Description;

                            // The entry's base price follows the same psychological-price rule as
                            // betrag. Otherwise it takes the gross price of the selected price
                            // item.
                            if (main.hatPsychologischenPreis
                                && courseUnitsForCalculation == AnzahlKurseinheitenOriginal
                                )
                                discount.basePriceCourse = PreisBrutto - (main.BruttoPreis - sonderRabattBerechnung);
                            else
                            {
                                priceDetails pri = getSelectedPriceItem;
                                discount.basePriceCourse = pri.baseAmountBrutto;
                            }
                            // For third-party cards, the discount is capped at betrag by switching
                            // the entry to a fixed value whenever its computed output is larger.
                            if (t.RefIDToTarif.nutze3rdParty)
                            {
                                if (discount.DiscountOutput > betrag)
                                {
                                    discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                                    discount.fixedDiscount = betrag;
                                }
                            }


                            discount.discountItem = t;

                            discountData.Add(discount);
                        }

                        if (expired)
                        {
                            try
                            {
                                discountData.Remove(existing);
                            }
                            catch { }
                        }
                        // Unlike the other branches, the row is added after the discount entry has
                        // been handled.
                        dtRabattkartenChangeSpeicher.Rows.Add(rRabat);
                    }
                }

                // Writes every current entry's description to the console; it has no effect on the
                // result.
                foreach (rabattItems rab in BookingMethods.discountData)
                    Console.WriteLine(rab.Description);
            
                // With credit-hour billing on, each unexpired general-credit card of the
                // participant becomes a fixed discount worth the course units its credit covers.
                if (publicProperties.Instance().PropertiesClass.nutzeGutschriftsgewährungAufVerrechnungsstunden)
                {
                    XPQuery<tblTarifeTeilnehmer> query = new XPQuery<tblTarifeTeilnehmer>(XpoDefault.Session);

                    IQueryable<tblTarifeTeilnehmer> tblRabattkartenVerrechn = query.Where(c => c.RefIDToTarif.useGeneralCourseUnitCredits && c.Expired == false && c.RefToTeilnehmer == teil);
                    // Bonuspunkte aktiv und Rabattkarte vorhanden
                    foreach (tblTarifeTeilnehmer t in tblRabattkartenVerrechn)
                    {
                        // Any earlier credit entry is removed, so the credit is recalculated on
                        // every call and never counted twice.
                        rabattItems previousCredit = discountData.Where(c => c.discountItem == t).FirstOrDefault();
                        if (previousCredit != null)
                            discountData.Remove(previousCredit);

                        BindingList<PauseTimes> pausenZeiten = t.getPauseStorage(t.PauseTimeStorage).Data;
                        var pausentime = pausenZeiten.Where(c => c.PauseStart <= main.StartTime && c.PauseEnd >= main.StartTime);

                        // A pause period covering the course start ends the whole loop (break, not
                        // continue), so any later credit cards are skipped as well.
                        if (pausentime.Count() > 0)
                            break;

                        decimal coursePointsCalculation = default(decimal);
                        // The course's unit count comes from DifferentCourseUnits. If that is
                        // empty, it is the sum of the per-lesson credit points.
                        string stellenanteil = main.KursIDReftblKursPool.DifferentCourseUnits;

                        if (string.IsNullOrEmpty(stellenanteil))
                        {
                            CreditPointDetailsList lessonInformation = main.KursIDReftblKursPool.getCreditPointInformationPerLesson(main.KursIDReftblKursPool.CreditPointInformationPerLesson);
                            stellenanteil = lessonInformation.CreditPointsList.Sum(x => x.CreditPoints).ToString();

                        }

                        if (string.IsNullOrEmpty(stellenanteil) || stellenanteil == "0")
                            break;

                        decimal _allCourseUnitsConct = default(decimal);
                        // The "Gesamt: " prefix is removed before parsing. If the text still
                        // cannot be parsed, the value is zero and the loop ends.
                        if (stellenanteil.Contains("Gesamt")) stellenanteil = stellenanteil.Replace("Gesamt: ", "");

                        decimal.TryParse(stellenanteil, out _allCourseUnitsConct);

                        if (_allCourseUnitsConct == decimal.Zero)
                            break;

                        // Only credit left for the year in which the course starts is used. If
                        // none is left, the loop ends.
                        decimal restValueVerrechnungUnits = teil.getCourseUnitCounters().RestValueVerrechnungThisYearWithYear(main.StartTime.Year);

                        if (restValueVerrechnungUnits <= 0)
                            break;


                        // The credit used is the smaller of the remaining credit and the course's
                        // units. Example: 3 remaining on a 5-unit course gives 3.
                        if (restValueVerrechnungUnits > _allCourseUnitsConct)
                            coursePointsCalculation = _allCourseUnitsConct;
                        else
                            coursePointsCalculation = restValueVerrechnungUnits;

                        decimal kurvehveG = default(decimal);

                        priceDetails pri = getSelectedPriceItem;
                        // Updates the shared PreisNetto as a side effect, using the selected price
                        // item.
                        PreisNetto = pri.baseAmountNetto;

                        int amountCoursePointsCalculation = Convert.ToInt32(coursePointsCalculation);

                        if (discountData.Count > 0)
                        {
                            rabattItems rabItem1 = null;

                            if (publicProperties.Instance().PropertiesClass.NutzeUeberschreibmodusFuerRabattkartenTyp)
                            {
                                rabItem1 = discountData.Where(c => c.Description.Contains(publicProperties.Instance().PropertiesClass.BeschreibungUeberschreibmodusFuerRabattkartenTyp)).FirstOrDefault();
                            }

                            // Other discounts are summed without "orga" entries and without the
                            // override card, since those two are handled separately.
                            decimal sumRabattValue = discountData.Where(x1 => !x1.Description.ToLower().Contains("orga") && x1 != rabItem1).Sum(x => x.DiscountOutput);


                            if (sumRabattValue > Decimal.Zero)
                                amountCoursePointsCalculation = Convert.ToInt32(_allCourseUnitsConct - (PreisBrutto / sumRabattValue));
                            else
                                amountCoursePointsCalculation = 0;


                            kurvehveG = PreisBrutto / _allCourseUnitsConct * (coursePointsCalculation - amountCoursePointsCalculation);

                            // If fewer units are covered than credited and some price would still
                            // remain, the full credit is used. Example continued: a credit of 3
                            // gives 10 × 3 = 30, and 100 − 30 − 10 > 0, so the credit is 30.
                            if (amountCoursePointsCalculation < coursePointsCalculation && PreisBrutto - kurvehveG - sumRabattValue > Decimal.Zero)
                                kurvehveG = PreisBrutto / _allCourseUnitsConct * coursePointsCalculation;
                            else
                            {
                                // Example: credit 4 and covered 6 give -2 points, which is
                                // limited to 0.
                                coursePointsCalculation -= amountCoursePointsCalculation;
                                if (coursePointsCalculation < decimal.Zero)
                                    coursePointsCalculation = decimal.Zero;
                                // The value of one unit is PreisBrutto divided by the course's
                                // units, applied to the points left after the covered ones.
                                kurvehveG = PreisBrutto / _allCourseUnitsConct * coursePointsCalculation;
                            }
                        }
                        else
                            kurvehveG = PreisBrutto / _allCourseUnitsConct * coursePointsCalculation;


                        // An unexpired "orga" card of the participant scales both points and
                        // amount down by its percentage. Example: 3 points at 0.5 gives 1.498,
                        // which Convert.ToInt32 turns into 1, and an amount of 30 becomes 15.
                        IQueryable<tblTarifeTeilnehmer> tblRabattkartenVerrechnOrga = query.Where(c => c.Expired == false && c.RefToTeilnehmer.TNID == teil.TNID && c.RefIDToTarif.Description.ToLower().Contains("orga"));

                        if (tblRabattkartenVerrechnOrga.Count() > 0)
                        {
                            tblTarifeTeilnehmer r = tblRabattkartenVerrechnOrga.FirstOrDefault();
                            decimal RabattValOrga = r.RefIDToTarif.RabattInProzent;

                            coursePointsCalculation = Convert.ToInt32(coursePointsCalculation * (1 - RabattValOrga) - Convert.ToDecimal(0.002));
                            kurvehveG *= 1 - RabattValOrga;
                        }

                        // The credit entry is always a fixed value. courseUnitsForDiscount records
                        // the points that were charged.
                        rabattItems discount = new rabattItems();
                        discount.fixedDiscount = kurvehveG;
                        discount.basePriceCourse = PreisBrutto;
                        discount.courseUnits = courseUnitsForCalculation;
                        discount.courseUnitsForDiscount = coursePointsCalculation;
                        discount.Description = t.RefIDToTarif.Description;
                        discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                        discount.Selected = true;
                        discount.discountItem = t;

                        discountData.Add(discount);

                    }
                }

                // In override mode, the first entry whose description contains the configured text
                // takes whatever price the other discounts leave. Example: PreisBrutto 100 and
                // other discounts of 70 give it a base of 30.
                if (publicProperties.Instance().PropertiesClass.NutzeUeberschreibmodusFuerRabattkartenTyp)
                {
                    rabattItems rabItem = discountData.Where(c => c.Description.Contains(publicProperties.Instance().PropertiesClass.BeschreibungUeberschreibmodusFuerRabattkartenTyp)).FirstOrDefault();
                    if (rabItem != null)
                    {
                        decimal otherRabatItems = discountData.Where(c => c != rabItem).Sum(x=>x.DiscountOutput);

                        // Both values are rounded to cents only for this check. If nothing is
                        // left, the override entry is removed.
                        decimal rest = decimal.Round(PreisBrutto,2) - decimal.Round(otherRabatItems,2);
                        if (rest > decimal.Zero)
                        {
                            rabItem.basePriceCourse = rest;
                            rabItem.basePriceCourse = PreisBrutto - otherRabatItems;
                        }
                        else
                        {
                            discountData.Remove(rabItem);
                        }
                    }


                }
                mehrAlsEineRabattkarte = true;
            }

            // When the full course is booked from pool data with a psychological price and the
            // option flag is set, one "Sonderrabatt" entry is ensured. Its fixed value is list
            // price minus special price; example: 120 − 99 = 21.
            if (NutzeKursPoolDaten && main.hatPsychologischenPreis &&  courseUnitsForCalculation == AnzahlKurseinheitenOriginal  
                && SetRabattOptionsAndTarifOptions )
            {
                // Marks that a discount exists even though the participant has no card.
                if (xpRabattKarte.Count == 0)
                {
                    rabattKArteVorhanden  = true;
                }

                DataRow rRabat = dtRabattkartenChangeSpeicher.NewRow();
                rRabat[0] = "Sonderrabatt";
                rRabat[1] = PsychologischerPreisBrutto;
                dtRabattkartenChangeSpeicher.Rows.Add(rRabat);

                // Matching is by exact description, so the entry kept by the pruning loop is
                // reused and not added again.
                rabattItems existing = discountData.Where(c => c.Description == "Sonderrabatt").FirstOrDefault();

                if (existing == null)
                {
                    rabattItems discount = new rabattItems();
                    discount.Description = "Sonderrabatt";
                    discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                    discount.fixedDiscount = main.BruttoPreis - main.PsychologischerPreis;
                    discount.Selected = true;

                    discountData.Add(discount);
                }
            }
            else if (NutzeKursPoolDaten && main.hatPsychologischenPreis
                && courseUnitsForCalculation < AnzahlKurseinheitenOriginal)
            {
                // Booking fewer units than the course has removes the special discount. If no
                // entry exists, Remove gets null inside the empty try.
                rabattItems existing = discountData.Where(c => c.Description == "Sonderrabatt").FirstOrDefault();

                try
                {
                    discountData.Remove(existing);
                }
                catch { }
            }

            // The family discount needs the participant's discount indicator for the first three
            // characters of the course number, and a configured customer name that contains a
            // fixed text.
            if (getRabattIndikator(teil, main.Kursnummer.Substring(0, 3)) && !String.IsNullOrEmpty(publicProperties.Instance().PropertiesClass.NameDesKunden) && publicProperties.Instance().PropertiesClass.NameDesKunden.ToLower().Contains("quabetec"))
            {

                rabattItems discount = new rabattItems();
                discount.basePriceCourse = PreisBrutto;
                discount.courseUnits = AnzahlKurseinheiten;
                discount.courseUnitsForDiscount = courseUnitsForCalculation;
                discount.Description = "Familienrabatt";
                discount.discountType = rabattItems.discountCalculationBase.discountIsFixedValue;
                // The value is 15 per multiplier step. Example: RabattMultiplikator 2 gives 30.
                // The pruning loop drops this entry on the next call, so it never doubles.
                discount.fixedDiscount = 15 * RabattMultiplikator;
                discount.Selected = true;
                discountData.Add(discount);
            }
        }
    }
}

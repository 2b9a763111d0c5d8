/*
 * Fills the in-memory caches of centralTempDataStore from XPO queries: participants picked by id,
 * the dates of a course, course leader and assistant assignments, attendance wrappers, postal
 * codes, and email and contact-detail maps keyed by participant. The methods share fields such as
 * xpKursTermineLeiterIntern, xpKursTermineIntern, mailingList, eMailMethodames and contactDetails,
 * plus the global collector lists. Order matters in places. The
 * addCourseLeaderDatesToCommonCollection overloads need the leader collection to exist already,
 * which one of the xpKursTermineLeiterLoad methods ensures. LoadMails and
 * loadContactDetailsToCollection need a matching collector in the global lists, which their
 * calling loops create first.
 */
using DevExpress.Data.Filtering;
using DevExpress.Utils.Extensions;
using DevExpress.Xpo;
using K3.classes;
using K3Daten.KoronaConditions;
using KursOrganizer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using K3Daten;
using static System.Console;

using System.Threading.Tasks;

namespace K3Daten.Data
{
	public partial class centralTempDataStore : IDisposable
	{
		/// <summary>
		/// Creates a fresh collection and copies into it the cached participants whose TNID is in
		/// TNListe, by briefly filtering xpTeilnehmerIntern. For example, TNListe {3, 7} returns
		/// only cached participants 3 and 7; an id that is not in the cache adds nothing.
		/// </summary>
		public XPCollection<tblTeilnehmer> getGefilterteTeilnehmer(List<int> TNListe)
		{
			xpTeilnehmerFilter = null;
			if (xpTeilnehmerFilter == null)
				xpTeilnehmerFilter = new XPCollection<tblTeilnehmer>();
			// With loading disabled, the collection never reads from the database, so it holds
			// only the objects added to it.
			xpTeilnehmerFilter.LoadingEnabled = false;
			CriteriaOperator operator1 = new InOperator("TNID", TNListe);
			xpTeilnehmerIntern.Filter = operator1;
			xpTeilnehmerFilter.AddRange(xpTeilnehmerIntern);
			// Removing the filter again lets other code see the full cached participant list.
			xpTeilnehmerIntern.Filter = CriteriaOperator.Parse(string.Empty);
			return xpTeilnehmerFilter;
		}

		public XPCollection<tblKursTimeline> internXPKalender
		{
			get
			{
				try
				{
					return _internXPKalender;
				}
				catch
				{
					_internXPKalender.Reload();
					return _internXPKalender;
				}

			}
			set { _internXPKalender = value; }
		}


		/// <summary>
		/// Each call replaces internXPKalender with a new collection of the dates of the course
		/// with this guid. A caller still holding the previous collection keeps the old contents.
		/// If the LINQ query on the default session throws, xpKursTermineIntern is reloaded and
		/// filtered in memory instead.
		/// </summary>
		public XPCollection<tblKursTimeline> getTermineDesKursesKalender(Guid guid)
		{
			internXPKalender = null;
			if (internXPKalender == null)
				internXPKalender = new XPCollection<tblKursTimeline>();
			internXPKalender.LoadingEnabled = false;
			try
			{
				var lkstk = new XPQuery<tblKursTimeline>(XpoDefault.Session);
				var ikte = lkstk.Where(c => c.GuidKursID.GuidKursID == guid);
				internXPKalender.AddRange(ikte);

			}
			catch
			{
				xpKursTermineIntern.Reload();
				var ikte = xpKursTermineIntern.Where(c => c.GuidKursID.GuidKursID == guid);
				internXPKalender.AddRange(ikte);
			}
			return internXPKalender;
		}

		/// <summary>
		/// Creates the shared leader collection on first use; any Criteria assigned to it earlier
		/// stays on the instance.
		/// </summary>
		public void xpKursTermineLeiterLoad()
		{
			if (xpKursTermineLeiterIntern == null)
				xpKursTermineLeiterIntern = new XPCollection<tblNMKurseTeilnehmer>();
			xpKursTermineLeiterIntern.LoadingEnabled = false;
			xpKursTermineLeiterIntern.Load();
		}

		/// <summary>
		/// Keeps team leader or assistant assignments whose date starts on or after midnight today
		/// minus rueckblickendeTageTermine days. With a value of 30, a date 30 days ago at 08:00 is
		/// kept and one 31 days ago is dropped.
		/// </summary>
		public void xpKursTermineLeiterLoadPersonalPlanung()
        {
			if (xpKursTermineLeiterIntern == null)
				xpKursTermineLeiterIntern = new XPCollection<tblNMKurseTeilnehmer>();
			xpKursTermineLeiterIntern.LoadingEnabled = true;
			var d1 = DateTime.Today;
			d1 = d1.AddDays(-1 * globaleWerte.Instance().rueckblickendeTageTermine);
			DateTime d = d1.Date;
			CriteriaOperator c1 = new BinaryOperator(new OperandProperty("RefIDtblKursTimeline.StartTime"), new OperandValue(d), BinaryOperatorType.GreaterOrEqual) ;

			// c1 is embedded through its text form, so the date operand has to survive being
			// formatted and parsed back.
			CriteriaOperator c2 =
				CriteriaOperator.Parse(string.Format("([Teamleiter] = True Or [Assistent] = True) AND {0}", c1));
			xpKursTermineLeiterIntern.Criteria = c2;
			xpKursTermineLeiterIntern.Load();
		}

		public void xpKursTermineLeiterLoad(bool allData)
		{
			xpKursTermineLeiterLoad();
		}
		/// <summary>
		/// Appends every team leader or assistant assignment of this participant, read through the
		/// given session, to the shared collection.
		/// </summary>
		public void addCourseLeaderDatesToCommonCollection(tblTeilnehmer courseleader, Session ses)
		{
			var xq = new XPQuery<tblNMKurseTeilnehmer>(ses);
			var liste = xq.Where(c => c.RefIDtblTeilnehmer == courseleader && (c.Teamleiter == true || c.Assistent == true));
			xpKursTermineLeiterIntern.AddRange(liste.ToList() );
		}
		/// <summary>
		/// Rows without a linked date are excluded before comparing the course. Changed events are
		/// suspended around AddRange so listeners are not notified once per added row.
		/// </summary>
		public void addCourseLeaderDatesToCommonCollection(tblKursTimelineMainEntry main, Session ses)
		{
			var xq = new XPQuery<tblNMKurseTeilnehmer>(ses);
			var liste = xq.Where(c => c.RefIDtblKursTimeline != null && c.RefIDtblKursTimeline.GuidKursID == main && (c.Teamleiter == true || c.Assistent == true));
			xpKursTermineLeiterIntern.SuspendChangedEvents();
			xpKursTermineLeiterIntern.AddRange(liste.ToList());
			xpKursTermineLeiterIntern.ResumeChangedEvents();
		}
		/// <summary>
		/// Adds all dates of the course to xpKursTermineIntern, then adds its team leader
		/// assignments, but not assistants, one by one. A failing row is reported on the console
		/// and skipped, and a failure in the first step does not stop the second.
		/// </summary>
		public void extendXpCollectionForAllDates(tblKursTimelineMainEntry guid)
		{
			try
			{
				xpKursTermineIntern.AddRange(guid.KursTimeLine);
			}
			catch
			{
				Console.WriteLine("Fehler beim nachladen von alten Kursterminen");
			}
			
			var xq = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
			var liste = xq.Where(c => c.GuidIDKurs == guid.GuidKursID && c.Teamleiter == true);
			foreach (var item in liste)
			{
				try
				{
					xpKursTermineLeiterIntern.Add(item);
				}
				catch
				{
					Console.WriteLine("Fehler beim nachladen von alten Kursterminen");
				}
				
			}
		}


		public void loadAnwesenheiten()
		{
			// A new unit of work is used, so the attendance objects loaded below belong to it
			// rather than to the default session.
			UnitOfWork uow = (UnitOfWork)globaleWerte.Instance().dbConnect.GetNewUnitOfWork();
			// The XPO reentrancy and thread check is switched off for this load and switched back
			// on at the end of the method.
			DevExpress.Xpo.SimpleDataLayer.SuppressReentrancyAndThreadSafetyCheck = true;

			var tarifxq = new XPQuery<tblTarifeTeilnehmer>(uow);
			// Tariffs by AutoID, participants by TNID and course main entries by guid are indexed
			// first, so each wrapper copy looks them up without a query per row. ToDictionary
			// throws on a repeated key, which ends the load before the list is cleared.
			dictTarif = tarifxq.ToDictionary(x => x.AutoIDNMTeilnehmerTarife);
			dictT = xpTeilnehmerIntern.ToDictionary(x => x.TNID);
			var kmexq = new XPQuery<tblKursTimelineMainEntry>(uow);
			mainKursliste = kmexq.ToDictionary(x => x.GuidKursID);
			xpAnwesenheiten = new XPCollection<tblNMKurseTeilnehmer>(uow);
			xpAnwesenheiten.Load();

			// List-changed events stay off while rows are added; ResetBindings then sends one
			// reset so bound controls refresh once.
			AnwesenheitsList.RaiseListChangedEvents = false;
			AnwesenheitsList.Clear();
			var anzahl = xpAnwesenheiten.Count;
			var abw = new tnListAbweichendeLocaitons();
			// Collects, for each active course pool, its per-location maximum participant data
			// keyed by IDKursPool; this set is handed to every wrapper copy.
			var kpoliste = new XPQuery<tblKursPool>(XpoDefault.Session);
			foreach (var item in kpoliste.Where(c => c.Aktiv))
			{
				var xyc = new abwweichendeTNJeLocation();
				var cp = globaleWerteZentral.Instance().AbweichendeMaxTNLocations(item.AbweichendeMaxTeilnehmer);
				xyc.classData = cp;
				xyc.poID = item.IDKursPool;
				abw.poTNJeLocaitonList.Add(xyc);
			}

			int k = 0;
			foreach (var item in xpAnwesenheiten)
			{
				k++;
				// A row whose copy throws is left out silently, so AnwesenheitsList can end up
				// shorter than xpAnwesenheiten.
				try
				{
					var aw = new anwesenheitsWrapper();
					globaleWerteZentral.copyAnwesenheitsTermineWrapper(aw, item, dictT, mainKursliste, dictTarif, 0, abw);
					AnwesenheitsList.Add(aw);
				}
				catch
				{
				}
			}
			AnwesenheitsList.RaiseListChangedEvents = true;
			AnwesenheitsList.ResetBindings();
			DevExpress.Xpo.SimpleDataLayer.SuppressReentrancyAndThreadSafetyCheck = false;

		}


		/// <summary>
		/// Because rows come sorted by PLZ and only the first entry per participant is kept, a
		/// participant with addresses "10115" and "80331" gets "10115". The map is not cleared, so
		/// existing entries are never replaced.
		/// </summary>
		public void loadPLZs()
		{
			var tq = new XPQuery<tblAdresse>(XpoDefault.Session);
			var xp = tq.Where(c => c.RefToTblTeilnehmerAd != null && !string.IsNullOrEmpty(c.PLZ)).OrderBy(c => c.PLZ);
			foreach (var item in xp)
			{
				if (!mailingListPLZ.ContainsKey(item.RefToTblTeilnehmerAd))
					mailingListPLZ.Add(item.RefToTblTeilnehmerAd, item.PLZ);
			}
		}
		/// <summary>
		/// Rebuilds mailingList with the first valid address per participant, lowercased and
		/// trimmed. It then rebuilds mailingListE_Invoice, where a later valid address overwrites
		/// an earlier one and case is kept. Mystified or deleted participants are skipped in both.
		/// </summary>
		public void loadMails()
		{
			mailingList.Clear();
			var dublikatCheck = new List<string>();


			// The whole load is retried only when a failure carries an inner
			// InvalidOperationException. mailingList is cleared only before the loop, so entries
			// from a failed attempt stay, and the ContainsKey check keeps them from being added
			// twice.
			while (true)
			{
				try
				{
					var xq = new XPQuery<tblContactDetails>(XpoDefault.Session);

					var cq = xq.Where(c => globaleWerte.Instance().vergleichsListeEmails.Contains(c.methodName));
					foreach (var item in cq)
					{
						if (!string.IsNullOrEmpty(item.itemContent) && item.itemContent.Length > 5 && item.RefTotblTeilnehmerCD != null && !item.RefTotblTeilnehmerCD.IsMystified && !item.RefTotblTeilnehmerCD.IsDeleted)
						{
							try
							{
								bool mailValid = Validator.EmailIsValid(item.itemContent.Trim());
								if (mailValid)
								{
									if (!mailingList.ContainsKey(item.RefTotblTeilnehmerCD))
										mailingList.Add(item.RefTotblTeilnehmerCD, item.itemContent.Trim().ToLower());
								}
								else
								{
									dublikatCheck.Add(string.Format("{0} - KDNR: {1}", item.RefTotblTeilnehmerCD.DisplayName, item.RefTotblTeilnehmerCD.ZusatzID));
								}
							}
							catch
							{
							}

						}
					}

					mailingListE_Invoice.Clear();

					var dq = xq.Where(c => K3.classes.publicProperties.Instance().PropertiesClass.E_RechnungsIndikatorKontaktDetails == c.methodName);

					foreach (var item in dq)
					{
						if (!string.IsNullOrEmpty(item.itemContent) && item.itemContent.Length > 5 && item.RefTotblTeilnehmerCD != null && !item.RefTotblTeilnehmerCD.IsMystified && !item.RefTotblTeilnehmerCD.IsDeleted)
						{
							try
							{
								bool mailValid = Validator.EmailIsValid(item.itemContent.Trim());
								if (mailValid)
								{
									if (!mailingListE_Invoice.ContainsKey(item.RefTotblTeilnehmerCD))
										mailingListE_Invoice.Add(item.RefTotblTeilnehmerCD, item.itemContent.Trim());
									else
										mailingListE_Invoice[item.RefTotblTeilnehmerCD] = item.itemContent.Trim();
								}
								else
								{
									dublikatCheck.Add(string.Format("{0} - KDNR: {1}", item.RefTotblTeilnehmerCD.DisplayName, item.RefTotblTeilnehmerCD.ZusatzID));
								}
							}
							catch
							{
							}

						}
					}

					if (dublikatCheck.Count > 0 && K3.classes.publicProperties.Instance().PropertiesClass.useEmailValidationCheckOnStartup)
					{
						string xyMessage = TranslationStrings.TLS_Emailkontrollieren + Environment.NewLine;
						foreach (var item in dublikatCheck)
							xyMessage += item + Environment.NewLine;
					}


				}
				catch (Exception e)
				{
					if (e.InnerException != null && e.InnerException.GetType() == typeof(InvalidOperationException))
					{
						continue;
					}
				}
				break;
			}

		}
		/// <summary>
		/// Keeps each Kontaktart name, taken from the first column, that contains one of the global
		/// email substrings. A name matching two substrings is added twice.
		/// </summary>
		public void loadEMailMethodNamesFromConfig()
		{
			eMailMethodames.Clear();
			foreach (DataRow item in K3Daten.globaleWerte.Instance().dsLegacy.Tables["Kontaktart"].Rows)
			{
				foreach (var item2 in K3Daten.globaleWerte.Instance().vergleichsListeEmailsGlobal)
				{
					if (item[0].ToString().Contains(item2))
					{
						eMailMethodames.Add(item[0].ToString());
					}
				}
			}

		}
		/// <summary>
		/// contactDetails is appended to without being cleared, so each call adds every Kontaktart
		/// name again.
		/// </summary>
		public void loadContactdetails()
		{
			eMailMethodames.Clear();
			foreach (DataRow item in K3Daten.globaleWerte.Instance().dsLegacy.Tables["Kontaktart"].Rows)
			{
				contactDetails.Add(item[0].ToString());
			}

		}

		/// <summary>
		/// Runs the load on a thread-pool thread. The loaded flag is set only after the load
		/// finishes; if it throws, the exception surfaces through await and the flag stays unset.
		/// </summary>
		public async Task LoadContactDetailsList()
        {
			await Task.Run(() => loadContactDetailsList());
            CashLoaders.Instance().ContactDetailsLoaded = true;
		}

        /// <summary>
        /// A collector is created for each contact type before loadContactDetailsToCollection runs,
        /// because that method calls Clear on the matching dictionary.
        /// </summary>
        public void loadContactDetailsList()
		{
			loadContactdetails();
			List<string> logString = new List<string>();
            foreach (string item in contactDetails)
            {
				var xs = GlobalContactDetailsCollectorList.internalList.Where(c => c.CollectionNameOfEmailIdentifier == item).Select(c => c.mailingList).FirstOrDefault();
                if (xs == null)
				{
					var xyz = new GlobalContactDetailsCollector();
					xyz.CollectionNameOfEmailIdentifier = item;
					GlobalContactDetailsCollectorList.internalList.Add(xyz);
				}
				loadContactDetailsToCollection(item);
			}
		}
		/// <summary>
		/// Maps TNID to trimmed content for one method name, keeping the first row per TNID. It
		/// queries through a new session from dbConnect rather than the default session, since it
		/// runs on the worker thread started by LoadContactDetailsList.
		/// </summary>
		public void loadContactDetailsToCollection(string contactDetialsMethodName)
		{
			List<ContactDetailsForMapper> tmpList = new List<ContactDetailsForMapper>();
			var xs = GlobalContactDetailsCollectorList.internalList.Where(c => c.CollectionNameOfEmailIdentifier == contactDetialsMethodName).Select(c => c.mailingList).FirstOrDefault();

			xs.Clear();

			var xq = new XPQuery<tblContactDetails>(globaleWerte.Instance().dbConnect.GetNewSession());
			tmpList = xq.Where(x => x.methodName == contactDetialsMethodName && !string.IsNullOrEmpty(x.itemContent) && x.RefTotblTeilnehmerCD != null).Select(x => new ContactDetailsForMapper
			{
				TNID = x.RefTotblTeilnehmerCD.TNID,
				ItemContent = x.itemContent
			}).ToList();
			foreach (ContactDetailsForMapper item in tmpList)
			{
				if (!xs.ContainsKey(item.TNID))
					xs.Add(item.TNID, item.ItemContent.Trim());
			}
		}


		/// <summary>
		/// Returns without doing anything when no configured Kontaktart name matches an email
		/// substring. Otherwise it ensures one GlobalEMailCollector per method name before
		/// LoadMails fills it.
		/// </summary>
		public void loadMailsForDifferentEMailMethodNames()
		{
			loadEMailMethodNamesFromConfig();

			if (eMailMethodames.Count == 0)
				return;
			WriteLine("Mail Methoden: " + eMailMethodames.Count.ToString());

			List<string> list = new List<string>();
			list.AddRange(eMailMethodames);
			foreach (string item in list)
            {
				WriteLine("Mail Methoden foreach: " + list.Count.ToString());
				var xs = GlobalEMailCollectorList.allEMailsList.Where(c => c.CollectionNameOfEmailIdentifier == item).Select(c => c.mailingList).FirstOrDefault();
				if (xs == null)
				{
					var xyz = new GlobalEMailCollector();
					xyz.CollectionNameOfEmailIdentifier = item;
					GlobalEMailCollectorList.allEMailsList.Add(xyz);
				}
				LoadMails(item);
			}



		}
		/// <summary>
		/// Fills the shared mailingList from one method name, lowercased. Mystified participants
		/// are not excluded here. Deleted ones are checked only after validation, so their invalid
		/// addresses still reach dublikatCheck.
		/// </summary>
		public void loadMails(string eMailMethodName, bool withDefinedStandardMethod)
		{
			mailingList.Clear();
			var dublikatCheck = new List<string>();


			var xq = new XPQuery<tblContactDetails>(XpoDefault.Session);
				var xp = xq.Where(c => c.methodName == eMailMethodName && c.RefTotblTeilnehmerCD != null);
			foreach (var item in xp)
			{

				if (!string.IsNullOrEmpty(item.itemContent) && item.itemContent.Length > 5)
				{
					try
					{

						bool mailValid = Validator.EmailIsValid(item.itemContent.Trim());
						if (mailValid)
						{
							if (!mailingList.ContainsKey(item.RefTotblTeilnehmerCD) && !item.RefTotblTeilnehmerCD.IsDeleted)
								mailingList.Add(item.RefTotblTeilnehmerCD, item.itemContent.ToLower().Trim());
						}
						else
						{
							dublikatCheck.Add(string.Format("{0} - KDNR: {1}", item.RefTotblTeilnehmerCD.DisplayName, item.RefTotblTeilnehmerCD.ZusatzID));
						}

					}
					catch
					{
					}

				}
			}

			if (dublikatCheck.Count > 0 && K3.classes.publicProperties.Instance().PropertiesClass.useEmailValidationCheckOnStartup)
			{
				string xyMessage = TranslationStrings.TLS_Emailkontrollieren + Environment.NewLine;
				foreach (var item in dublikatCheck)
					xyMessage += item + Environment.NewLine;
			}


		}
        /// <summary>
        /// Fills the collector dictionary for this method name with trimmed addresses in their
        /// original case, keeping the first valid one per participant. Mystified participants are
        /// filtered in the query and deleted ones in the loop.
        /// </summary>
        public void LoadMails(string eMailMethodName)
		{
			var xs = GlobalEMailCollectorList.allEMailsList.Where(c => c.CollectionNameOfEmailIdentifier == eMailMethodName).Select(c => c.mailingList).FirstOrDefault();
			// Throws NullReferenceException if no collector with this name exists yet.
			xs.Clear();
			var dublikatCheck = new List<string>();

			var xq = new XPQuery<tblContactDetails>(XpoDefault.Session);
			var xp = xq.Where(c => c.methodName == eMailMethodName 
			&& c.RefTotblTeilnehmerCD != null 
			&& !c.RefTotblTeilnehmerCD.IsMystified);
			foreach (var item in xp)
			{
				if (!string.IsNullOrEmpty(item.itemContent) && item.itemContent.Length > 5)
				{
					try
					{

						bool mailValid = Validator.EmailIsValid(item.itemContent.Trim());
						if (mailValid)
						{
							if (!xs.ContainsKey(item.RefTotblTeilnehmerCD) && !item.RefTotblTeilnehmerCD.IsDeleted)
								xs.Add(item.RefTotblTeilnehmerCD, item.itemContent.Trim());
						}
						else
						{
							dublikatCheck.Add(string.Format("{0} - KDNR: {1}", item.RefTotblTeilnehmerCD.DisplayName, item.RefTotblTeilnehmerCD.ZusatzID));
						}

					}
					catch
					{
					}

				}
			}

			if (dublikatCheck.Count > 0 && K3.classes.publicProperties.Instance().PropertiesClass.useEmailValidationCheckOnStartup)
			{
				string xyMessage = TranslationStrings.TLS_Emailkontrollieren + Environment.NewLine;
				foreach (var item in dublikatCheck)
					xyMessage += item + Environment.NewLine;
			}
		}
		/// <summary>
		/// Rebuilds mailingList like the first pass of the parameterless loadMails, but through the
		/// caller's session, without a retry, without the e-invoice list and without excluding
		/// mystified participants.
		/// </summary>
		public void loadMails(Session session)
		{
			mailingList.Clear();
			var dublikatCheck = new List<string>();
			var xq = new XPQuery<tblContactDetails>(session);
			var xp = xq.Where(c => K3Daten.globaleWerte.Instance().vergleichsListeEmails.Contains(c.methodName));

			foreach (var item in xp)
			{
				if (!string.IsNullOrEmpty(item.itemContent) && item.itemContent.Length > 5)
				{
					try
					{

						bool mailValid = Validator.EmailIsValid(item.itemContent.Trim());
						if (mailValid)
						{
							if (!mailingList.ContainsKey(item.RefTotblTeilnehmerCD) && !item.RefTotblTeilnehmerCD.IsDeleted)
								mailingList.Add(item.RefTotblTeilnehmerCD, item.itemContent.ToLower().Trim());
						}
						else
						{
							dublikatCheck.Add(string.Format("{0} - KDNR: {1}", item.RefTotblTeilnehmerCD.DisplayName, item.RefTotblTeilnehmerCD.ZusatzID));
						}

					}
					catch
					{
					}

				}
			}



		}
    }
}

/*
 * Builds the lists of webinars and videos that a participant or contract can reach through channel
 * sets and booked online products. GetChannelSetsDatasForHistory produces BookingHistoryForWeb
 * rows for one contract: webinar dates from a channel set, then available channel-set products,
 * skipping titles already in its own result or in PreviousData. The GetAllVideos overloads produce
 * ChannelSetsData lists and hand webinars and remaining channel-set products to
 * GetChannelSetsDatas, which returns only items whose titles are not yet in the list it is given.
 * Duplicates are detected by title alone, and a running counter a supplies each item's ID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DevExpress.Xpo;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Helpers.Controls;
using KursOrganizer.Klassen;
using DevExpress.XtraEditors.Registrator;
using DevExpress.Xpo.Helpers;
using KursOrganizer;
using Newtonsoft.Json.Serialization;
using static System.Net.Mime.MediaTypeNames;
using DevExpress.Xpo.DB;
using static System.Collections.Specialized.BitVector32;
using System.ComponentModel.Design;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraPrinting.Native;
using MailBee.Mime;
namespace K3Daten
{
	public partial class HelperClassStreamHelper
	{
		/// <summary>
		/// Returns history rows for one contract. Webinar dates of the channel set come first,
		/// ordered newest first. Products of the channel set follow. Every row copies the same
		/// contract data: description, participant, notes, expiry and cancellation flag.
		/// </summary>
		public static List<BookingHistoryForWeb> GetChannelSetsDatasForHistory(string ChannelSetToSearch, Session session, string ContractRepGuid, tblTarifeTeilnehmer contract, List<BookingHistoryForWeb> PreviousData, int number = 0)
		{
			List<BookingHistoryForWeb> result = new List<BookingHistoryForWeb>();
			// Only course dates whose pool course is a webinar and whose pool ChannelSet contains
			// ChannelSetToSearch as a substring are selected. A search for "A1" therefore also
			// matches a set named "A12".
			var criteria = new BinaryOperator("KursIDReftblKursPool.IsWebinar", true);
			var teilnahmeCriteria = new FunctionOperator(FunctionOperatorType.Contains,
								new OperandProperty("KursIDReftblKursPool.ChannelSet"),
								new OperandValue(ChannelSetToSearch));
			// Dates in status Storniert, TeilnahmeAbgesagt or Nachrücker are excluded; all five
			// conditions are joined with And.
			var statusCriteria = CriteriaOperator.Parse("Status != ?", buchungsStatus.Storniert);
			var statusCriteria1 = CriteriaOperator.Parse("Status != ?", buchungsStatus.TeilnahmeAbgesagt);
			var statusCriteria2 = CriteriaOperator.Parse("Status != ?", buchungsStatus.Nachrücker);

			// Descending StartTime puts the latest date first, so it gets ID 0.
			XPCollection<tblKursTimelineMainEntry> KursesFromChannelSetOrdered = new XPCollection<tblKursTimelineMainEntry>(session, CriteriaOperator.And(criteria, teilnahmeCriteria, statusCriteria, statusCriteria1, statusCriteria2), new SortProperty("StartTime", DevExpress.Xpo.DB.SortingDirection.Descending));
			// Shared ID counter for both loops; it is incremented after every row added, so IDs
			// run 0, 1, 2… across webinars and products.
			int a = 0;

			foreach (tblKursTimelineMainEntry kurs in KursesFromChannelSetOrdered)
			{
				// The first element of the list returned for the pool course's KursShort with "_"
				// becomes the short code. Indexing [0] requires that list to have at least one
				// element.
				List<string> StrKursids = convertToList(kurs.KursIDReftblKursPool.KursShort, "_");
				string shortCode = StrKursids[0];

				// ToDate is the course end plus two hours, and TimesForCourses formats the
				// persistent times, e.g. 09:00 and 12:30 give "09:00 - 12:30".
				BookingHistoryForWeb cackInstance = new BookingHistoryForWeb
				{
					DescriptionLong = kurs.KursIDReftblKursPool.TextBaustein1,
					Length = "00:00:00",
					Product = "Webinar",
					ProductType = ChannelSetsData.productTypes.Webinar,
					Titel = kurs.DisplayedKursName,
					Type = "Webinar",
					URL = kurs.WebinarLink,
					GuidKurs = kurs.GuidKursID.ToString(),
					ProductIDInitialShortCode = shortCode,
					URLWithAuthParameter = kurs.WebResourseLinkWithAuthentication(ContractRepGuid),
					ID = a,
					IsFromChannelSet = true,
					Description = contract.Description,
					ToDate = kurs.EndTime.AddHours(2),
					RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
					CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
					AutoIDNMTeilnehmerTarife = contract.AutoIDNMTeilnehmerTarife,
					BestaetigungBrief1 = contract.anmeldungGenerated,
					InternalNote = contract.InternalNote,
					Expired = contract.Expired,
					Kursnummer = kurs.Kursnummer,
					DisplayedKursName = kurs.DisplayedKursName,
					Beschriftung = $"{kurs.Kursnummer} | {kurs.DisplayedKursName}",
					FromDate = kurs.StartTime,
					TimesForCourses = kurs.StartTimePersistent.ToString("HH:mm") + " - " + kurs.EndTimePersistent.ToString("HH:mm")
				};

				// If reading the pool course's repGuid throws, UID falls back to an empty string
				// instead of aborting the whole list.
				try
				{
					cackInstance.UID = kurs.KursIDReftblKursPool.repGuid.ToString();
				}
				catch
				{
					cackInstance.UID = string.Empty;
				}




				// Once a date has ended and a recording link is set, the row is turned into an
				// instantly available video. Dates that have ended without a recording stay
				// webinar rows.
				if (kurs.EndTimePersistent <= DateTime.Now)
				{
					if (!string.IsNullOrEmpty(kurs.WebinarAfterVideoLink))
					{

						// The product list is read from the course's own session when that list is
						// non-empty. Otherwise it falls back to the session passed in. In both
						// branches the title, length, short code, category and UID come from the
						// product whose ID equals ProductIDAfterWebinar, if one is found.
						if (procHelper.getProductList(kurs.Session).Count > 0 && kurs.ProductIDAfterWebinar != null && kurs.ProductIDAfterWebinar != Guid.Empty)
						{
							var product = procHelper.getProductList(kurs.Session).Where(p => p.ID == kurs.ProductIDAfterWebinar).FirstOrDefault();

							if (product is not null)
							{
								cackInstance.Titel = product.ProductName;
								cackInstance.Length = product.VideoLength;
								cackInstance.ProductIDInitialShortCode = product.InternalShortCode;
								cackInstance.Product = product.Categories;
								cackInstance.Type = product.Categories;
								cackInstance.UID = product.ID.ToString();
							}

						}
						else if (kurs.ProductIDAfterWebinar != null && kurs.ProductIDAfterWebinar != Guid.Empty)
						{
							var product = procHelper.getProductList(session).Where(p => p.ID == kurs.ProductIDAfterWebinar).FirstOrDefault();
							if (product is not null)
							{
								cackInstance.Titel = product.ProductName;
								cackInstance.Length = product.VideoLength;
								cackInstance.ProductIDInitialShortCode = product.InternalShortCode;
								cackInstance.Product = product.Categories;
								cackInstance.Type = product.Categories;
								cackInstance.UID = product.ID.ToString();
							}


						}

						// These fields are set whether or not a product was found, so a recording
						// with no linked product keeps the course title but still becomes a video
						// row.
						cackInstance.ProductType = ChannelSetsData.productTypes.Video;
						cackInstance.LocationCity = "Online";
						cackInstance.TimesForCourses = "sofort verfügbar";
						cackInstance.URL = kurs.WebinarAfterVideoLink;
						cackInstance.URLWithAuthParameter = kurs.WebResourseLinkAuthenticationAfterWebinar(ContractRepGuid);

						// Available is set to true only on this path; webinar rows that are still
						// upcoming are left at the type's default.
						cackInstance.Available = true;


					}
				}

				// A row counts as cancelled only when the contract note contains " Kursbuchung
				// annuliert" (with a leading space) or "Kursstorno" and the contract is expired.
				// The contract is the same for every row, so all rows get the same value.
				if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") || contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
				{
					cackInstance.Storno = true;

				}
				else
				{
					cackInstance.Storno = false;
				}



				// SeminarNr is the first five characters of the short code. For example, "ABCDEFG"
				// gives "ABCDE", while "ABC" stays "ABC"; an empty code leaves SeminarNr unset.
				if (!string.IsNullOrEmpty(shortCode))
				{
					if (shortCode.Length > 5)
					{
						cackInstance.SeminarNr = shortCode.Substring(0, 5);
					}
					else
					{
						cackInstance.SeminarNr = shortCode;
					}
				}

				


				a = a + 1;

				result.Add(cackInstance);


			}

			// Products are filtered in memory from procHelper.getProductList. They must have a
			// non-empty ChannelSet containing the search text and be Available.
			IEnumerable<tblProducts> AllProducts = procHelper.getProductList(session).Where(d => !string.IsNullOrEmpty(d.ChannelSet) && (d.ChannelSet.Contains(ChannelSetToSearch) && d.Available == true));

			foreach (var cack in AllProducts)
			{
				BookingHistoryForWeb matchingAlreadyItem = result.Where(c => c.Titel == cack.ProductName).FirstOrDefault();
				BookingHistoryForWeb matchingAlreadyItem2 = PreviousData.Where(c => c.Titel == cack.ProductName).FirstOrDefault();
				// A product is skipped if its name already appears as a title in this result,
				// including a recording renamed above, or in PreviousData.
				if (matchingAlreadyItem == null && matchingAlreadyItem2 == null)
				{
					// Without MultiTargetUrls the product becomes one row. The authenticated URL
					// is its link minus the last character plus the product's authentication
					// suffix, and ToDate is DateTime.MaxValue when there is no expiry date.
					if (string.IsNullOrEmpty(cack.MultiTargetUrls))
					{
						BookingHistoryForWeb cackInstance = new BookingHistoryForWeb
						{
							DescriptionLong = cack.TextBaustein1,
							ID = a,
							Length = cack.VideoLength,
							ProductType = ChannelSetsData.productTypes.Video,
							Titel = cack.ProductName,
							Type = cack.Categories,
							URL = cack.LinkToRessource,
							ProductIDInitialShortCode = cack.InternalShortCode,
							URLWithAuthParameter = cack.LinkToRessource.TrimLastCharacter() + cack.WebResourseLinkWithAuthentication(ContractRepGuid),
							Product = cack.Categories,
							IsFromChannelSet = true,
							Description = contract.Description,
							ToDate = cack.ExpiredDate.HasValue ? Convert.ToDateTime(cack.ExpiredDate) : DateTime.MaxValue,
							RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
							CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
							AutoIDNMTeilnehmerTarife = contract.AutoIDNMTeilnehmerTarife,
							BestaetigungBrief1 = contract.anmeldungGenerated,
							InternalNote = contract.InternalNote,
							Expired = contract.Expired,
							Available = cack.IsWebVisible
						};


						if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") || contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
						{
							cackInstance.Storno = true;

						}
						else
						{
							cackInstance.Storno = false;
						}



						try
						{
							cackInstance.UID = cack.ID.ToString();
						}
						catch
						{
							cackInstance.UID = string.Empty;
						}


						if (!string.IsNullOrEmpty(cack.InternalShortCode))
						{
							if (cack.InternalShortCode.Length > 5)
							{
								cackInstance.SeminarNr = cack.InternalShortCode.Substring(0, 5);
							}
							else
							{
								cackInstance.SeminarNr = cack.InternalShortCode;
							}
						}




						a = a + 1;

						result.Add(cackInstance);
					}
					else
					{
						List<PDFDetails> videosLinksNew = new List<PDFDetails>();
						// MultiTargetUrls holds a JSON list of PDFDetails. Each entry becomes its
						// own row with its own title and URL, but all entries share the product's
						// UID, category and short code.
						List<PDFDetails> videosLinks = JsonConvert.DeserializeObject<List<PDFDetails>>(cack.MultiTargetUrls);
						foreach (var doc in videosLinks)
						{
							BookingHistoryForWeb matchingAlreadyItemBHfW = result.Where(c => c.Titel == doc.Title).FirstOrDefault();
							BookingHistoryForWeb matchingAlreadyItemBHfW2 = PreviousData.Where(c => c.Titel == doc.Title).FirstOrDefault();
							// Each entry is checked by its own title against both lists, so one
							// entry can be skipped while its siblings are still added.
							if (matchingAlreadyItemBHfW is null && matchingAlreadyItemBHfW2 is null)
							{
								BookingHistoryForWeb cackInstanceBHfW = new BookingHistoryForWeb
								{
									DescriptionLong = cack.TextBaustein1,
									ID = a,
									Length = cack.VideoLength,
									LocationCity = "Online",
									TimesForCourses = "sofort verfügbar",
									ProductType = ChannelSetsData.productTypes.Video,
									Titel = doc.Title,
									Type = cack.Categories,
									ProductIDInitialShortCode = cack.InternalShortCode,
									URL = doc.URL,
									URLWithAuthParameter = doc.URL.TrimLastCharacter() + doc.validationCode(contract.repGuid, cack.ID.ToString(), session),
									Product = cack.Categories,

									Description = contract.Description,
									ToDate = cack.ExpiredDate.HasValue ? Convert.ToDateTime(cack.ExpiredDate) : DateTime.MaxValue,
									RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
									CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
									AutoIDNMTeilnehmerTarife = contract.AutoIDNMTeilnehmerTarife,
									BestaetigungBrief1 = contract.anmeldungGenerated,
									InternalNote = contract.InternalNote,
									Expired = contract.Expired,
									Available = true,
								};



								if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") || contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
								{
									cackInstanceBHfW.Storno = true;

								}
								else
								{
									cackInstanceBHfW.Storno = false;
								}



								try
								{
									cackInstanceBHfW.UID = cack.ID.ToString();
								}
								catch
								{
									cackInstanceBHfW.UID = string.Empty;
								}


								if (!string.IsNullOrEmpty(cack.InternalShortCode))
								{
									if (cack.InternalShortCode.Length > 5)
									{
										cackInstanceBHfW.SeminarNr = cack.InternalShortCode.Substring(0, 5);
									}
									else
									{
										cackInstanceBHfW.SeminarNr = cack.InternalShortCode;
									}
								}

								a = a + 1;

								result.Add(cackInstanceBHfW);
							}
						}
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Lists every product flagged IsWebRessource whose ChannelSet contains the search text,
		/// queried directly with XPQuery. Unlike GetChannelSetsDatas, this query has no Available
		/// or expiry filter. The authentication suffixes are built with an empty contract guid.
		/// </summary>
		public static List<ChannelSetsData> GetAllVideos(tblTeilnehmer participant, string ChannelSetToSearch, Session session)
		{
			List<ChannelSetsData> result = new List<ChannelSetsData>();

			List<String> alreadyProcessedTarifsRepGuid = new List<string>();

			IQueryable<tblProducts> productsFromChannelSet = new XPQuery<tblProducts>(session).Where(d => d.IsWebRessource == true && !string.IsNullOrEmpty(d.ChannelSet) && d.ChannelSet.Contains(ChannelSetToSearch));
			int a = 0;

			foreach (tblProducts cack in productsFromChannelSet)
			{
				// Titles are compared only against this method's result, so a product whose name
				// was already added is skipped.
				if (string.IsNullOrEmpty(cack.MultiTargetUrls))
				{
					ChannelSetsData matchingAlreadyItem = result.Where(c => c.Titel == cack.ProductName).FirstOrDefault();
					if (matchingAlreadyItem == null)
					{
						ChannelSetsData cackInstance = new ChannelSetsData
						{
							DescriptionLong = cack.TextBaustein1,
							IsFromChannelSet = true,
							ID = a,
							Length = cack.VideoLength,
							ProductType = ChannelSetsData.productTypes.Video,
							Titel = cack.ProductName,
							Type = cack.Categories,
							URL = cack.LinkToRessource,
							URLWithAuthParameter = cack.LinkToRessource.TrimLastCharacter() + cack.WebResourseLinkWithAuthentication(string.Empty),
							Product = cack.Categories
						};
						a = a + 1;

						result.Add(cackInstance);
					}
				}
				else
				{


					List<PDFDetails> videosLinksNew = new List<PDFDetails>();
					// Each JSON entry is deduplicated by its own title and is authenticated
					// through validationCode with an empty guid and the product ID.
					List<PDFDetails> videosLinks = JsonConvert.DeserializeObject<List<PDFDetails>>(cack.MultiTargetUrls);
					foreach (var doc in videosLinks)
					{
						ChannelSetsData matchingAlreadyItem = result.Where(c => c.Titel == doc.Title).FirstOrDefault();
						if (matchingAlreadyItem == null)
						{
							ChannelSetsData cackInstance = new ChannelSetsData
							{
								DescriptionLong = cack.TextBaustein1,
								IsFromChannelSet = true,
								ID = a,
								Length = cack.VideoLength,
								ProductType = ChannelSetsData.productTypes.Video,
								Titel = doc.Title,
								Type = cack.Categories,
								URL = doc.URL,
								URLWithAuthParameter = doc.URL.TrimLastCharacter() + doc.validationCode(string.Empty, cack.ID.ToString(), session),
								Product = cack.Categories
							};


							a = a + 1;

							result.Add(cackInstance);
						}
					}

				}
			}


			// Webinars and remaining channel-set products are appended. Passing result lets
			// GetChannelSetsDatas skip titles already listed, and its own IDs start again at 0.
			result.AddRange(GetChannelSetsDatas(ChannelSetToSearch, session, string.Empty, result, a));


			return result;


		}


		/// <summary>
		/// Collects videos for a participant in two passes. The first pass covers products booked
		/// as online orders on unexpired contracts. The second covers channel sets of unexpired
		/// contracts that had no such order.
		/// </summary>
		public static List<ChannelSetsData> GetAllVideos(tblTeilnehmer participant, Session session)
		{
			List<ChannelSetsData> result = new List<ChannelSetsData>();

			List<String> alreadyProcessedTarifsRepGuid = new List<string>();



			XPQuery<tblOrders> AllBookedContracts = new XPQuery<tblOrders>(session);
			// Only orders flagged IsOnlineResource are read, and only those whose contract belongs
			// to this participant (matched by TNID) and is not expired.
			var CurrentContractFiltered = AllBookedContracts.Where(d => d.IsOnlineResource == true && d.TarifReference.RefToTeilnehmer.TNID == participant.TNID && d.TarifReference.Expired == false);

			int a = 0;


			// The repGuids of these contracts are recorded so that the channel-set pass below
			// leaves them out.
			alreadyProcessedTarifsRepGuid.AddRange(CurrentContractFiltered.Select(x => x.TarifReference.repGuid).Distinct().ToList());



			foreach (var cackInformation in CurrentContractFiltered)
			{
				// Orders whose product name is already a title in the result are skipped.
				ChannelSetsData matchingAlreadyItem = result.Where(c => c.Titel == cackInformation.ProductInfos?.ProductName).FirstOrDefault();
				if (matchingAlreadyItem == null)
				{
					if (string.IsNullOrEmpty(cackInformation.ProductInfos?.MultiTargetUrls))
					{
						ChannelSetsData cackInstance = new ChannelSetsData
						{
							DescriptionLong = cackInformation.ProductInfos?.TextBaustein1,
							ID = a,
							Length = cackInformation.ProductInfos?.VideoLength,
							ProductType = ChannelSetsData.productTypes.Video,
							Titel = cackInformation.ProductInfos?.ProductName,
							Type = cackInformation.ProductInfos?.Categories,
							URL = cackInformation.ProductInfos?.LinkToRessource,
							URLWithAuthParameter = cackInformation.URLToProduct.TrimLastCharacter() + cackInformation.ProductInfos?.WebResourseLinkWithAuthentication(cackInformation.TarifReference.repGuid),
							Product = cackInformation.ProductInfos?.Categories
						};
						a = a + 1;

						result.Add(cackInstance);
					}
					else
					{
						List<PDFDetails> videosLinksNew = new List<PDFDetails>();
						List<PDFDetails> videosLinks = JsonConvert.DeserializeObject<List<PDFDetails>>(cackInformation.ProductInfos?.MultiTargetUrls);
						// Each JSON entry is added without a title check, so entries here can
						// repeat titles already in the result.
						foreach (var doc in videosLinks)
						{
							ChannelSetsData cackInstance = new ChannelSetsData
							{
								DescriptionLong = cackInformation.ProductInfos?.TextBaustein1,
								ID = a,
								Length = cackInformation.ProductInfos?.VideoLength,
								ProductType = ChannelSetsData.productTypes.Video,
								Titel = doc.Title,
								Type = cackInformation.ProductInfos?.Categories,
								URL = doc.URL,
								URLWithAuthParameter = doc.URL.TrimLastCharacter() + doc.validationCode(cackInformation.TarifReference.repGuid, cackInformation.ProductInfos?.ID.ToString(), session),
								Product = cackInformation.ProductInfos?.Categories
							};


							a = a + 1;

							result.Add(cackInstance);
						}
					}
				}
			}



			// Only unexpired contracts of this participant whose tariff has a non-empty ChannelSet
			// and whose repGuid was not handled in the order pass are selected.
			var ChannelSetsWithAccessFiltered = session.Query<tblTarifeTeilnehmer>().Where(d => d.Expired == false && !string.IsNullOrEmpty(d.RefIDToTarif.ChannelSet) && d.RefToTeilnehmer.TNID == participant.TNID && !alreadyProcessedTarifsRepGuid.Contains(d.repGuid));

			foreach (var tarifTN in ChannelSetsWithAccessFiltered)
			{

				// The tariff's ChannelSet string is split by convertToList into set names. Each
				// set is resolved with this contract's repGuid.
				List<string> ItemsStr = convertToList(tarifTN.RefIDToTarif.ChannelSet);
				foreach (string c in ItemsStr)
				{
					// Passing result as datas1 makes each set skip titles added by the order pass
					// and by earlier sets, because AddRange runs before the next call.
					result.AddRange(GetChannelSetsDatas(c, session, tarifTN.repGuid, result, a));
				}
				// The counter rises once per contract, not per item, and GetChannelSetsDatas
				// numbers its own items from 0.
				a = a + 1;

			}



			return result;
		}

		/// <summary>
		/// Returns only new items for one channel set and leaves merging to the caller. Webinar
		/// dates whose title appears in datas1 or in its own result are skipped, and products are
		/// then filtered the same way.
		/// </summary>
		public static List<ChannelSetsData> GetChannelSetsDatas(string ChannelSetToSearch, Session session, string ContractRepGuid, List<ChannelSetsData> datas1, int number = 0)
		{
			List<ChannelSetsData> result = new List<ChannelSetsData>();

			XPQuery<tblKursTimelineMainEntry> KursesFromChannelSet = new XPQuery<tblKursTimelineMainEntry>(session);
			// The filter matches GetChannelSetsDatasForHistory: webinar pool courses containing
			// the set name, excluding Storniert, TeilnahmeAbgesagt and Nachrücker. No sort order
			// is requested here.
			var KursesFromChannelSetFiltered = KursesFromChannelSet.Where(c => c.KursIDReftblKursPool.IsWebinar == true && c.KursIDReftblKursPool.ChannelSet.Contains(ChannelSetToSearch) && c.Status != buchungsStatus.Storniert && c.Status != buchungsStatus.TeilnahmeAbgesagt && c.Status != buchungsStatus.Nachrücker);

			int a = 0;

			foreach (var kurs in KursesFromChannelSetFiltered)
			{
				// The title check runs on DisplayedKursName before any renaming below, so a
				// renamed recording is not itself checked for duplicates.
				ChannelSetsData MatchingItem = datas1.Where(c => c.Titel == kurs.DisplayedKursName).FirstOrDefault();
				ChannelSetsData MatchingItem2 = result.Where(c => c.Titel == kurs.DisplayedKursName).FirstOrDefault();

				if (MatchingItem == null && MatchingItem2 == null)
				{
					ChannelSetsData cackInstance = new ChannelSetsData
					{
						DescriptionLong = kurs.KursIDReftblKursPool.TextBaustein1,
						IsFromChannelSet = true,
						Length = "00:00:00",
						Product = "Webinar",
						ProductType = ChannelSetsData.productTypes.Webinar,
						Titel = kurs.DisplayedKursName,
						Type = "Webinar",
						URL = kurs.WebinarLink,
						URLWithAuthParameter = kurs.WebResourseLinkWithAuthentication(ContractRepGuid),
						ID = a
					};

					// After the end with a recording link, the URL becomes the recording and
					// GuidKurs is set, which happens only on this path. If ProductIDAfterWebinar
					// matches a product, its name, length, short code and category replace the
					// course values.
					if (kurs.EndTimePersistent <= DateTime.Now)
					{
						if (!string.IsNullOrEmpty(kurs.WebinarAfterVideoLink))
						{
							cackInstance.URL = kurs.WebinarAfterVideoLink;
							cackInstance.GuidKurs = kurs.GuidKursID.ToString();
							cackInstance.URLWithAuthParameter = kurs.WebResourseLinkAuthenticationAfterWebinar(ContractRepGuid);
							if (kurs.ProductIDAfterWebinar != null && kurs.ProductIDAfterWebinar != Guid.Empty)
							{
								var product = procHelper.getProductList(session).Where(p => p.ID == kurs.ProductIDAfterWebinar).FirstOrDefault();
								if (product is not null)
								{
									cackInstance.Titel = product.ProductName;
									cackInstance.Length = product.VideoLength;
									cackInstance.ProductIDInitialShortCode = product.InternalShortCode;
									cackInstance.Product = product.Categories;
								}
							}
							cackInstance.ProductType = ChannelSetsData.productTypes.Video;

						}
					}




					a = a + 1;

					result.Add(cackInstance);

				}

			}




			// Products must be Available, contain the set name, and have no expiry date or one on
			// or after today. A product expiring today is still listed.
			IEnumerable<tblProducts> productsFromChannelSet = procHelper.getProductList(session).Where(d => d.ChannelSet != null && d.ChannelSet.Contains(ChannelSetToSearch) == true && d.Available == true && (d.ExpiredDate is null || d.ExpiredDate >= DateTime.Today));

			foreach (tblProducts cack in productsFromChannelSet)
			{
				// Each matching product's name, ChannelID and ChannelSet are written to the
				// console before it is processed.
				Console.WriteLine(cack.ProductName + " " + cack.ChannelID + " ---- "  + cack.ChannelSet );

				if (string.IsNullOrEmpty(cack.MultiTargetUrls))
				{
					
					ChannelSetsData matchingAlreadyItem = result.Where(c => c.Titel == cack.ProductName).FirstOrDefault();
					ChannelSetsData matchingAlreadyItem3 = datas1.Where(c => c.Titel == cack.ProductName).FirstOrDefault();

					// A product becomes one item only if its name is absent from both the new
					// result and datas1.
					if (matchingAlreadyItem == null && matchingAlreadyItem3 == null)
					{
						ChannelSetsData cackInstance = new ChannelSetsData
						{
							DescriptionLong = cack.TextBaustein1,
							ID = a,
							Length = cack.VideoLength,
							ProductType = ChannelSetsData.productTypes.Video,
							Titel = cack.ProductName,
							Type = cack.Categories,
							URL = cack.LinkToRessource,
							URLWithAuthParameter = cack.LinkToRessource.TrimLastCharacter() + cack.WebResourseLinkWithAuthentication(ContractRepGuid),
							Product = cack.Categories
						};
						a = a + 1;

						result.Add(cackInstance);
					}
				}
				else
				{
					List<PDFDetails> videosLinksNew = new List<PDFDetails>();
					// Each JSON entry is checked by its own title against both lists, and its
					// authenticated URL uses validationCode with the contract repGuid and product
					// ID.
					List<PDFDetails> videosLinks = JsonConvert.DeserializeObject<List<PDFDetails>>(cack.MultiTargetUrls);
					foreach (var doc in videosLinks)
					{
						ChannelSetsData matchingAlreadyItem = result.Where(c => c.Titel == doc.Title).FirstOrDefault();
						ChannelSetsData matchingAlreadyItem3 = datas1.Where(c => c.Titel == doc.Title).FirstOrDefault();

						if (matchingAlreadyItem == null && matchingAlreadyItem3 == null)
						{
							ChannelSetsData cackInstance = new ChannelSetsData
							{
								DescriptionLong = cack.TextBaustein1,
								ID = a,
								Length = cack.VideoLength,
								ProductType = ChannelSetsData.productTypes.Video,
								Titel = doc.Title,
								Type = cack.Categories,
								URL = doc.URL,
								URLWithAuthParameter = doc.URL.TrimLastCharacter() + doc.validationCode(ContractRepGuid, cack.ID.ToString(), session),
								Product = cack.Categories
							};


							a = a + 1;

							result.Add(cackInstance);
						}
					}
				}
			}

			return result;
		}



	}
}
